using SyncGantt.Models;

namespace SyncGantt.Components;

/// <summary>
/// Works out which dependency links to highlight for a task: its direct links, or the whole
/// chain of links reachable from it (via a <see cref="DependencyChainIndex"/>), returned as a
/// key set for renderers to highlight selectively.
/// </summary>
public static class DependencyHighlightCalculator
{
    /// <summary>
    /// Returns the keys of all links directly attached to <paramref name="taskId"/>
    /// (as predecessor or successor)
    /// </summary>
    public static HashSet<(int PredecessorId, int SuccessorId)> GetDirectLinkKeys(
        int taskId,
        IEnumerable<GanttTask> tasks)
    {
        // Scans every link of every task per call, with no index involved.
        var result = new HashSet<(int, int)>();
        foreach (var task in tasks)
        {
            foreach (var link in task.DependencyLinks)
            {
                if (link.PredecessorId == taskId || link.SuccessorId == taskId)
                {
                    result.Add((link.PredecessorId, link.SuccessorId));
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the set of dependency links reachable from <paramref name="taskId"/>
    /// (the chains leading up to it and away from it)
    /// </summary>
    public static HashSet<(int PredecessorId, int SuccessorId)> GetChainLinkKeys(
        int taskId,
        IEnumerable<GanttTask> tasks)
        => GetChainLinkKeys(new[] { taskId }, tasks);

    /// <summary>
    /// The full set of dependency links reachable from any of the given tasks: the union of
    /// each seed's dependency chains, with links shared between several chains (diamonds)
    /// reported once.
    /// </summary>
    public static HashSet<(int PredecessorId, int SuccessorId)> GetChainLinkKeys(
        IEnumerable<int> taskIds,
        IEnumerable<GanttTask> tasks)
    {
        // Null inputs give an empty set instead of throwing.
        if (taskIds == null || tasks == null)
        {
            return new HashSet<(int, int)>();
        }

        var index = new DependencyChainIndex();
        // A fresh index is built on every call, so this overload pays the whole build cost each
        // time.
        index.EnsureBuilt(tasks as IList<GanttTask> ?? tasks.ToList());
        return GetChainLinkKeys(taskIds, index);
    }

    internal static HashSet<(int PredecessorId, int SuccessorId)> GetChainLinkKeys(
        IEnumerable<int> taskIds,
        DependencyChainIndex index)
    {
        var result = new HashSet<(int, int)>();
        if (taskIds == null || index == null)
        {
            return result;
        }

        // Materialised once, because the sequence is read again by both walks.
        var anchors = taskIds as IReadOnlyCollection<int> ?? taskIds.ToList();
        if (anchors.Count == 0 || index.Links.Count == 0)
        {
            return result;
        }

        // Two bounded walks: everything upstream of a seed (collected through incoming
        // links, keyed by their predecessor) and everything downstream (outgoing links,
        // keyed by their successor). The result is every link walked by either pass.
        var upstream = CollectReachable(anchors, index.Incoming, link => link.PredecessorId);
        // Upstream and downstream nodes are kept apart, so each contributes only the links in
        // its own direction.
        var downstream = CollectReachable(anchors, index.Outgoing, link => link.SuccessorId);

        // The incoming links of every upstream node and the outgoing links of every downstream
        // node are gathered. For the chain A→B→C seeded at B, upstream is {A,B}, downstream is
        // {B,C}, and the result is A→B and B→C.
        foreach (int nodeId in upstream)
        {
            foreach (var link in index.Incoming(nodeId))
            {
                result.Add(link);
            }
        }
        foreach (int nodeId in downstream)
        {
            foreach (var link in index.Outgoing(nodeId))
            {
                result.Add(link);
            }
        }

        return result;
    }

    /// <summary>Adds the task's direct outgoing and incoming links to an in-progress chain set.</summary>
    internal static void AddDirectLinkKeys(
        int taskId,
        DependencyChainIndex index,
        HashSet<(int PredecessorId, int SuccessorId)> keys)
    {
        foreach (var link in index.Outgoing(taskId))
        {
            keys.Add(link);
        }
        foreach (var link in index.Incoming(taskId))
        {
            keys.Add(link);
        }
    }

    private static HashSet<int> CollectReachable(
        IReadOnlyCollection<int> seeds,
        Func<int, IReadOnlyList<(int PredecessorId, int SuccessorId)>> adjacency,
        Func<(int PredecessorId, int SuccessorId), int> nextNode)
    {
        // Seeds start out visited, so a cycle back to a seed stops the walk.
        var visited = new HashSet<int>(seeds);
        // Breadth-first; the visited set keeps the walk bounded by the node count, even with
        // cycles.
        var queue = new Queue<int>(visited);
        while (queue.Count > 0)
        {
            var links = adjacency(queue.Dequeue());
            for (int i = 0; i < links.Count; i++)
            {
                int candidate = nextNode(links[i]);
                if (visited.Add(candidate))
                {
                    queue.Enqueue(candidate);
                }
            }
        }
        return visited;
    }
}
