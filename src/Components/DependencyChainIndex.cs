using SyncGantt.Models;

namespace SyncGantt.Components;

/// <summary>
/// Adjacency index over the dependency links of all tasks (each distinct
/// (predecessor, successor) pair once). Rebuilt only when the DependencyLinkIndex signature
/// moves, so chain-highlight hover queries become two bounded walks instead of a
/// whole-task-list scan per query.
/// </summary>
internal sealed class DependencyChainIndex
{
    private readonly HashSet<(int PredecessorId, int SuccessorId)> _links = new();
    private readonly Dictionary<int, List<(int PredecessorId, int SuccessorId)>> _outgoing = new();
    private readonly Dictionary<int, List<(int PredecessorId, int SuccessorId)>> _incoming = new();
    private long? _signature;

    /// <summary>Number of rebuilds performed — observable for cache-stability assertions.</summary>
    public int RebuildCount { get; private set; }

    /// <summary>All indexed links (matches the set shape of the direct-link key calculator).</summary>
    public ISet<(int, int)> Links => _links;

    public void EnsureBuilt(IList<GanttTask> tasks)
    {
        // The signature alone decides whether to rebuild, so link changes it does not capture
        // leave the index stale.
        long signature = DependencyLinkIndex.ComputeSignature(tasks);
        if (_signature == signature) return;

        _signature = signature;
        RebuildCount++;
        _links.Clear();
        _outgoing.Clear();
        _incoming.Clear();

        for (int i = 0; i < tasks.Count; i++)
        {
            var links = tasks[i].DependencyLinks;
            for (int j = 0; j < links.Count; j++)
            {
                var key = (links[j].PredecessorId, links[j].SuccessorId);
                // Duplicate pairs are skipped, so each adjacency bucket lists a link only once.
                if (!_links.Add(key)) continue;
                // A link is filed under its predecessor in _outgoing and under its successor in
                // _incoming, whichever task's list holds it.
                Bucket(_outgoing, key.PredecessorId).Add(key);
                Bucket(_incoming, key.SuccessorId).Add(key);
            }
        }
    }

    /// <summary>Links rooted at this task (<c>TaskId</c> is the predecessor).</summary>
    public IReadOnlyList<(int PredecessorId, int SuccessorId)> Outgoing(int taskId)
        => _outgoing.TryGetValue(taskId, out var bucket) ? bucket : Array.Empty<(int, int)>();

    /// <summary>Links ending at this task (<c>TaskId</c> is the successor).</summary>
    public IReadOnlyList<(int PredecessorId, int SuccessorId)> Incoming(int taskId)
        => _incoming.TryGetValue(taskId, out var bucket) ? bucket : Array.Empty<(int, int)>();

    private static List<(int PredecessorId, int SuccessorId)> Bucket(
        Dictionary<int, List<(int, int)>> index,
        int nodeId)
    {
        if (!index.TryGetValue(nodeId, out var bucket))
        {
            index[nodeId] = bucket = new List<(int, int)>();
        }
        return bucket;
    }
}
