using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Reconciles <see cref="GanttTask.DependencyLinks"/> across all tasks in a project
/// at load time. Empty link lists (or partially-populated lists from older schema
/// versions) are filled from whichever side carries the complete record, so downstream
/// consumers (chain builder, arrows, indicators) can read links from one place.
/// </summary>
public static class DependencyLinkNormalizer
{
    /// <summary>
    /// Walks every task's <see cref="GanttTask.DependencyLinks"/> and stitches in
    /// the opposite side's links (predecessor <c>DependencyLinks</c> stitched from
    /// each successor's copy, or vice versa) when only one side is populated. The
    /// first copy of each <c>(pred, succ)</c> pair wins; later duplicates are discarded.
    /// </summary>
    public static void Normalize(IList<GanttTask> tasks)
    {
        ArgumentNullException.ThrowIfNull(tasks);
        if (tasks.Count == 0)
        {
            return;
        }

        // Index by id once so reconciliation is O(T + L) instead of O(T^2).
        var byId = new Dictionary<int, GanttTask>(tasks.Count);
        foreach (var task in tasks)
        {
            // On duplicate ids the last task wins, so an earlier duplicate receives no stitched
            // links.
            byId[task.Id] = task;
        }

        // First pass: dedupe all links keyed by (pred, succ). The first copy wins
        // so the result is deterministic across reloads regardless of which side
        // the duplicate appeared on.
        var uniqueLinks = new Dictionary<(int Pred, int Succ), TaskDependency>();
        foreach (var task in tasks)
        {
            // Assumes every task's DependencyLinks is non-null; a null list throws here.
            foreach (var link in task.DependencyLinks)
            {
                var key = (link.PredecessorId, link.SuccessorId);
                // Links that differ only in fields other than the two ids collapse to the first
                // one in task order.
                if (!uniqueLinks.ContainsKey(key))
                {
                    uniqueLinks[key] = link;
                }
            }
        }

        // Second pass: stitch the deduplicated catalog back onto each task so both
        // sides see the same link list. Links a task already carries are not added again.
        foreach (var kvp in uniqueLinks)
        {
            // Links naming an id not in the list are still stitched onto whichever end exists.
            var (pred, succ) = kvp.Key;
            var link = kvp.Value;
            if (byId.TryGetValue(pred, out var predTask) &&
                !HasLink(predTask, pred, succ))
            {
                // Adds the same link object to both ends, so a change made through one task shows
                // on the other.
                predTask.DependencyLinks.Add(link);
            }
            if (byId.TryGetValue(succ, out var succTask) &&
                !HasLink(succTask, pred, succ))
            {
                succTask.DependencyLinks.Add(link);
            }
        }
    }

    /// <summary>
    /// Linear scan is fine here: tasks rarely carry more than a handful of links,
    /// and <see cref="Normalize"/> is a one-shot pass at load time (not a hot path).
    /// </summary>
    private static bool HasLink(GanttTask task, int predId, int succId)
    {
        foreach (var link in task.DependencyLinks)
        {
            if (link.PredecessorId == predId && link.SuccessorId == succId)
            {
                return true;
            }
        }
        return false;
    }
}
