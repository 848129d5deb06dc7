using SyncGantt.Models;

namespace SyncGantt.Components
{
    /// <summary>
    /// Single-pass index over dependency-link data.
    ///
    /// One EnsureBuilt call walks every task of the shape being read exactly once and derives:
    ///
    ///   - Links: every distinct (predecessor, successor) pair, in first-seen order. Later
    ///     links with an endpoint pair already seen are skipped.
    ///   - PredecessorCounts / SuccessorCounts: O(1) "how many links does this endpoint have"
    ///     answers.
    ///   - FanOutIndex: position (0-based) of each link among links sharing its predecessor, in
    ///     link order.
    ///   - PredecessorRank / SuccessorRank: 0-based first-appearance ordinal among the links
    ///     for each endpoint task id.
    ///
    /// The index is rebuilt only when the signature of the tasks' links changes.
    /// </summary>
    internal sealed class DependencyLinkIndex
    {
        /// <summary>
        /// Incremented once per rebuild that actually runs; calls whose signature is unchanged
        /// leave it as is.
        /// </summary>
        public int RebuildCount { get; private set; }

        public IReadOnlyList<TaskDependency> Links => _links;

        public IReadOnlyDictionary<int, int> PredecessorCounts => _predCounts;

        public IReadOnlyDictionary<int, int> SuccessorCounts => _succCounts;

        public IReadOnlyDictionary<(int Pred, int Succ), int> FanOutIndex => _fanOutIndex;

        public IReadOnlyDictionary<int, int> PredecessorRank => _predRank;

        public IReadOnlyDictionary<int, int> SuccessorRank => _succRank;

        /// <summary>
        /// Starts at NoSignature, so the first EnsureBuilt always rebuilds because Normalize never
        /// returns zero.
        /// </summary>
        private long _signature;

        private readonly List<TaskDependency> _links = new();

        private readonly HashSet<(int Predecessor, int Successor)> _seen = new();

        private readonly Dictionary<int, int> _predCounts = new();

        private readonly Dictionary<int, int> _succCounts = new();

        private readonly Dictionary<(int Pred, int Succ), int> _fanOutIndex = new();

        // Maps each predecessor task id → bucket of indices of the links leaving it, in link order.
        private readonly Dictionary<int, List<int>> _outgoing = new();

        // First-appearance maps (task id → 0-based ordinal among distinct endpoints of
        // the links), kept separate from the per-endpoint counts.
        private readonly Dictionary<int, int> _predRank = new();

        private readonly Dictionary<int, int> _succRank = new();

        // Recycled bucket lists, reused across rebuilds instead of being reallocated.
        private readonly Stack<List<int>> _bucketPool = new();

        // Rebuild gate. The signature hashes task counts, link endpoints and link identity,
        // so an unchanged set of links reuses the cached index.
        private const long NoSignature = 0;
        /// <summary>
        /// 64-bit FNV-1a offset basis, reinterpreted as a signed long without overflow checking.
        /// </summary>
        private const long FnvOffsetBasis = unchecked((long)0xcbf29ce484222325);
        private const long FnvPrime = 1099511628211;

        /// <summary>
        /// Builds the index from tasks grouped by resource. Does nothing when the links
        /// are unchanged since the last build.
        /// </summary>
        public void EnsureBuilt(IReadOnlyDictionary<int, List<GanttTask>> tasksByResource)
        {
            long signature = ComputeSignature(tasksByResource);
            // Equal signatures skip the rebuild and keep every map as it was. A hash collision
            // between different link sets would also skip it.
            if (signature == _signature) return;
            BeginRebuild(signature);
            // Walks resources in dictionary enumeration order, which sets first-seen order for
            // Links and both rank maps.
            foreach (var resourceTasks in tasksByResource.Values)
            {
                for (int i = 0; i < resourceTasks.Count; i++)
                    Ingest(resourceTasks[i]);
            }
        }

        public void EnsureBuilt(IList<GanttTask> tasks)
        {
            long signature = ComputeSignature(tasks);
            if (signature == _signature) return;
            BeginRebuild(signature);
            for (int i = 0; i < tasks.Count; i++)
                Ingest(tasks[i]);
        }

        // Links whose predecessor is predecessorId, in link order, or null when none.
        public bool TryGetOutgoing(int predecessorId, out List<int>? linkIndices)
            => _outgoing.TryGetValue(predecessorId, out linkIndices);

        /// <summary>
        /// Empty buckets go back to the pool before _outgoing is cleared, so lists handed out by
        /// TryGetOutgoing are reused and changed by later rebuilds.
        /// </summary>
        private void BeginRebuild(long signature)
        {
            _signature = signature;
            RebuildCount++;
            _links.Clear();
            _seen.Clear();
            _predCounts.Clear();
            _succCounts.Clear();
            _fanOutIndex.Clear();
            foreach (var bucket in _outgoing.Values)
            {
                bucket.Clear();
                _bucketPool.Push(bucket);
            }
            _outgoing.Clear();
            _predRank.Clear();
            _succRank.Clear();
        }

        private void Ingest(GanttTask task)
        {
            var taskLinks = task.DependencyLinks;
            for (int i = 0; i < taskLinks.Count; i++)
            {
                var dep = taskLinks[i];
                var key = (dep.PredecessorId, dep.SuccessorId);
                // Duplicate endpoint pairs are dropped here, so a link listed on both of its tasks
                // is counted once and the first copy seen wins.
                if (!_seen.Add(key)) continue;

                // The index of the link in Links, recorded before Add so the bucket entries match
                // Links positions.
                int linkIndex = _links.Count;
                _links.Add(dep);

                _predCounts.TryGetValue(dep.PredecessorId, out int prCount);
                // A count of zero means the endpoint is new, so its rank is the number of distinct
                // predecessors seen before it. For example, links 5→7, 5→8, 3→7 give ranks 5:0 and
                // 3:1.
                if (prCount == 0) _predRank[dep.PredecessorId] = _predRank.Count;
                _predCounts[dep.PredecessorId] = prCount + 1;
                // Reads the count from before the increment, so the first link from a predecessor
                // gets fan-out 0, the second 1, and so on.
                _fanOutIndex[key] = prCount;

                _succCounts.TryGetValue(dep.SuccessorId, out int ssCount);
                // Same first-appearance rule as the predecessor rank. For 5→7, 5→8, 3→7 the ranks
                // are 7:0 and 8:1.
                if (ssCount == 0) _succRank[dep.SuccessorId] = _succRank.Count;
                _succCounts[dep.SuccessorId] = ssCount + 1;

                if (!_outgoing.TryGetValue(dep.PredecessorId, out var bucket))
                {
                    // Reuses a pooled list when one is available, so a rebuild allocates only for
                    // predecessors beyond the earlier bucket count.
                    bucket = _bucketPool.Count > 0 ? _bucketPool.Pop() : new List<int>();
                    _outgoing[dep.PredecessorId] = bucket;
                }
                bucket.Add(linkIndex);
            }
        }

        /// <summary>
        /// XOR-then-multiply step; the multiply wraps silently in the default unchecked context.
        /// </summary>
        private static long Mix(long hash, int value) => (hash ^ value) * FnvPrime;

        internal static long ComputeSignature(IList<GanttTask> tasks)
        {
            // The count is mixed in first, so moving links from one task to an adjacent one still
            // changes the hash.
            var hash = Mix(FnvOffsetBasis, tasks.Count);
            for (int i = 0; i < tasks.Count; i++)
                hash = MixTask(hash, tasks[i]);
            return Normalize(hash);
        }

        private static long ComputeSignature(IReadOnlyDictionary<int, List<GanttTask>> tasksByResource)
        {
            var hash = Mix(FnvOffsetBasis, tasksByResource.Count);
            foreach (var resourceTasks in tasksByResource.Values)
            {
                // Per-resource counts mark the group boundaries, so a task moving between
                // resources changes the signature.
                hash = Mix(hash, resourceTasks.Count);
                for (int i = 0; i < resourceTasks.Count; i++)
                    hash = MixTask(hash, resourceTasks[i]);
            }
            return Normalize(hash);
        }

        private static long MixTask(long hash, GanttTask task)
        {
            var taskLinks = task.DependencyLinks;
            // Link counts per task keep endpoint sequences from running together across task
            // boundaries.
            hash = Mix(hash, taskLinks.Count);
            for (int i = 0; i < taskLinks.Count; i++)
            {
                var dep = taskLinks[i];
                hash = Mix(hash, dep.PredecessorId);
                hash = Mix(hash, dep.SuccessorId);

                // Identity catches replacement even if endpoints coincide.
                hash = Mix(hash, System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(dep));
            }
            return hash;
        }

        // Zero is reserved for "never built", so a computed signature never equals it.
        private static long Normalize(long hash) => hash == NoSignature ? 1 : hash;
    }
}
