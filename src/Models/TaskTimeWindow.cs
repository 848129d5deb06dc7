/*
 * Pairs start and end times; when End is not after Start, the window is empty with zero duration.
 */
namespace SyncGantt.Models;

public readonly record struct TaskTimeWindow(DateTime Start, DateTime End)
{
    public TimeSpan Duration => End > Start ? End - Start : TimeSpan.Zero;

    public bool IsEmpty => End <= Start;

    public TaskTimeWindow Shift(TimeSpan delta)
    {
        return delta == TimeSpan.Zero ? this : new TaskTimeWindow(Start + delta, End + delta);
    }
}
