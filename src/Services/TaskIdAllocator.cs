using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Picks the id for a new or returning task: one above every id in use, so it collides with no
/// live task and no parked task that may later come back.
/// </summary>
public static class TaskIdAllocator
{
    /// <summary>
    /// Next free id over the live tasks and the parked ones.
    /// </summary>
    public static int AllocateNextFreeId(IEnumerable<GanttTask> tasks, IEnumerable<ParkedTask> parked)
    {
        return AllocateNextFreeId(tasks.Select(t => t.Id).Concat(parked.Select(p => p.Task.Id)));
    }

    /// <summary>
    /// One above the highest id in <paramref name="usedIds"/>; 1 when none is positive.
    /// </summary>
    public static int AllocateNextFreeId(IEnumerable<int> usedIds)
    {
        var max = 0;
        foreach (var id in usedIds)
            if (id > max) max = id;
        return max + 1;
    }
}
