using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Gives each summary task the span of its children: the earliest child start and the latest
/// child end. Parents are found by the rule of <see cref="TaskHierarchyService"/>, whose
/// metadata (<see cref="GanttTask.HierarchyDepth"/>) must be fresh.
/// </summary>
public class TaskRollupService : ITaskRollupService
{
    private readonly TaskHierarchyService _hierarchy = new();

    /// <summary>
    /// Deepest summaries go first, so a summary nested in another is rolled up before its parent
    /// reads it. Dates that already match are not written, so no change is announced.
    /// </summary>
    public void RollupAll(IReadOnlyList<GanttTask> tasks)
    {
        var childrenIndex = _hierarchy.BuildChildrenIndex(tasks);
        foreach (var summary in tasks.Where(t => childrenIndex.ContainsKey(t.Id))
                     .OrderByDescending(t => t.HierarchyDepth).ToList())
        {
            var children = childrenIndex[summary.Id];
            var start = children.Min(c => c.StartDate);
            var end = children.Max(c => c.EndDate);

            // Start first: the StartDate setter pulls an earlier end up to it, and the end set
            // next is never before the new start.
            if (summary.StartDate != start) summary.StartDate = start;
            if (summary.EndDate != end) summary.EndDate = end;
        }
    }
}
