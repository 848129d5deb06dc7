using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Pushes overlapping tasks of each row apart; returns the tasks it moved.
/// </summary>
public interface IRowOverlapResolver
{
    IReadOnlyList<GanttTask> ResolveAll(
        IEnumerable<GanttTask> tasks,
        Func<GanttTask, IWorkCalendarService> calendarResolver);
}
