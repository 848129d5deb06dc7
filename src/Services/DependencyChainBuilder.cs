using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Builds the order-gantt chain with a single forward BFS plus a single reverse BFS,
/// then projects the union of reachable tasks back onto the raw dependency graph.
/// Cost is O(T + D) regardless of fan-in/fan-out topology. 
/// </summary>
/// <remarks>
/// This class assumes <see cref="DependencyLinkNormalizer.Normalize"/> has already
/// populated every task's <see cref="GanttTask.DependencyLinks"/>. If you call
/// <see cref="Build"/> without having normalized first, links that only one side
/// carries may be missed.
/// </remarks>
public sealed class DependencyChainBuilder : IDependencyChainBuilder
{
    public OrderGanttChain Build(
        int? selectedTaskId,
        IReadOnlyList<GanttTask> allTasks)
    {
        // No selection, null list or empty list all give the empty chain rather than throwing.
        if (!selectedTaskId.HasValue || allTasks == null || allTasks.Count == 0)
        {
            return OrderGanttChain.Empty;
        }

        int startId = selectedTaskId.Value;

        // Index tasks once by id; avoids a per-call rebuild in callers.
        var byId = new Dictionary<int, GanttTask>(allTasks.Count);
        GanttTask? selected = null;
        for (var i = 0; i < allTasks.Count; i++)
        {
            var task = allTasks[i];
            // With duplicate ids the last task wins in byId, while selected keeps the first match.
            byId[task.Id] = task;
            if (task.Id == startId)
            {
                selected = task;
            }
        }

        // The selected id may not be in the list, for example after a filter; that yields the
        // empty chain.
        if (selected == null)
        {
            return OrderGanttChain.Empty;
        }

        // Build adjacency dicts: fwd (driver -> driven), rev (driven -> driver), and
        // stitch the deduplicated link map in the same pass.
        var fwd = new Dictionary<int, List<int>>();
        var rev = new Dictionary<int, List<int>>();
        var linkMap = new Dictionary<(int Pred, int Succ), TaskDependency>();

        for (var t = 0; t < allTasks.Count; t++)
        {
            var links = allTasks[t].DependencyLinks;
            if (links is null || links.Count == 0)
            {
                continue;
            }
            for (var i = 0; i < links.Count; i++)
            {
                var link = links[i];
                // Skipping self-loops keeps a task from listing itself as its own driver.
                if (link.PredecessorId == link.SuccessorId)
                {
                    continue; // defensive: ignore self-loops.
                }
                var key = (link.PredecessorId, link.SuccessorId);
                // The same link normally appears on both its predecessor and successor after
                // normalization; without this check each edge would be added to the adjacency
                // lists and output twice.
                if (linkMap.ContainsKey(key))
                {
                    continue;
                }
                linkMap[key] = link;

                if (!fwd.TryGetValue(link.PredecessorId, out var fwdList))
                {
                    fwdList = [];
                    fwd[link.PredecessorId] = fwdList;
                }
                fwdList.Add(link.SuccessorId);

                if (!rev.TryGetValue(link.SuccessorId, out var revList))
                {
                    revList = [];
                    rev[link.SuccessorId] = revList;
                }
                revList.Add(link.PredecessorId);
            }
        }

        // Forward and reverse BFS from the selected task.
        var descendants = BfsTransitive(fwd, startId);
        var ancestors = BfsTransitive(rev, startId);

        // Remove the start node so it appears only as the origin of each side, not as a member.
        descendants.Remove(startId);
        ancestors.Remove(startId);

        var reachable = new HashSet<int>(ancestors.Count + descendants.Count + 1)
        {
            startId
        };
        foreach (var id in ancestors) reachable.Add(id);
        foreach (var id in descendants) reachable.Add(id);

        // Keep every link whose both ends are in the reachable set.
        var edges = new List<TaskDependency>();
        // This keeps links between two ancestors or two descendants as well, not only links on a
        // path through the selected task. Example: with A->S, B->S and A->B, all three links are
        // kept.
        foreach (var kvp in linkMap)
        {
            (int pred, int succ) = kvp.Key;
            if (reachable.Contains(pred) && reachable.Contains(succ))
            {
                edges.Add(kvp.Value);
            }
        }

        // Both sides are sorted by start date.
        var orderedPredecessors = new List<GanttTask>(ancestors.Count);
        foreach (var id in ancestors)
        {
            // Ids that appear only in links but not in allTasks get no task entry, though their
            // links can still be in Dependencies.
            if (byId.TryGetValue(id, out var task))
            {
                orderedPredecessors.Add(task);
            }
        }
        // Ties on StartDate have no defined order because List.Sort is unstable.
        orderedPredecessors.Sort(static (a, b) => a.StartDate.CompareTo(b.StartDate));

        var orderedSuccessors = new List<GanttTask>(descendants.Count);
        foreach (var id in descendants)
        {
            if (byId.TryGetValue(id, out var task))
            {
                orderedSuccessors.Add(task);
            }
        }
        orderedSuccessors.Sort(static (a, b) => a.StartDate.CompareTo(b.StartDate));

        return new OrderGanttChain
        {
            SelectedTask = selected,
            Predecessors = orderedPredecessors,
            Successors = orderedSuccessors,
            Dependencies = edges
        };
    }

    /// <summary>
    /// BFS over <paramref name="adj"/> starting at <paramref name="start"/>; returns every
    /// reachable neighbor (excluding <paramref name="start"/> itself).
    /// </summary>
    private static HashSet<int> BfsTransitive(
        Dictionary<int, List<int>> adj,
        int start)
    {
        var visited = new HashSet<int>();
        var queue = new Queue<int>();
        queue.Enqueue(start);
        visited.Add(start);

        while (queue.Count > 0)
        {
            var cur = queue.Dequeue();
            if (!adj.TryGetValue(cur, out var neighbors))
            {
                continue;
            }
            for (var i = 0; i < neighbors.Count; i++)
            {
                var next = neighbors[i];
                // Marking on enqueue keeps each node queued at most once, so cycles end and cost
                // stays linear in links.
                if (visited.Add(next))
                {
                    queue.Enqueue(next);
                }
            }
        }
        visited.Remove(start);
        return visited;
    }
}
