using System.Diagnostics.CodeAnalysis;
using SkiaSharp;

namespace SyncGantt.Components;

/// <summary>
/// The task bars the Gantt chart is currently showing, addressable by Task ID.
///
/// <para>A task can have bars on several rows. The dictionary view offers one representative
/// rect per task, while <see cref="Bars"/>, <see cref="RowsOf"/> and <see cref="TryGetNearest"/>
/// reach every row the task is drawn on.</para>
/// </summary>
internal sealed class TaskBarHits : IReadOnlyDictionary<int, SKRect>
{
    /// <summary>
    /// Fits in the low half of the packed duplicate key through the uint cast in
    /// RemoveEarlierDuplicates.
    /// </summary>
    public const int TaskRowKey = int.MinValue;

    // The hits in the order they were drawn.
    private readonly List<TaskBarHit> _bars = [];

    // The representative structures below are lazily rebuilt on first access after any
    // mutation, because callers draw every bar before they hit-test any of them and
    // rebuilding after every Add would make a frame's drawing quadratic in the number
    // of bars rather than linear. _derivedStale is the dirty flag; Offset keeps the
    // structures coherent instead of marking them stale.

    // Index into _bars of the representative hit for each distinct task ID. Built in one
    // reverse pass over _bars without copying the list.
    private readonly Dictionary<int, int> _representativeIndex = [];

    // Rect and (where the task has one) collapse toggle rect of each task's representative hit.
    private readonly Dictionary<int, SKRect> _representativeRects = [];
    private readonly Dictionary<int, SKRect> _representativeToggles = [];

    // The task IDs that have a hit, each once, in draw order.
    private readonly List<int> _idsInHitOrder = [];

    // Task IDs with a hit on more than one row - the ones the tooltip must highlight every rect of.
    private readonly HashSet<int> _severalRowTaskIds = [];

    // Scratch space for RemoveEarlierDuplicates, reused across frames to keep the steady state
    // allocation-free. Empty between frames.
    private readonly List<TaskBarHit> _compactBuffer = [];

    private readonly HashSet<long> _seenBars = [];

    // Whether _bars can currently contain two hits for the same task on the same row. After
    // ShiftForBuffer the retained hits stay in _bars, so the next draw may append a second hit
    // for a bar that is already there. The duplicate check compares TaskId and RowKey.
    private bool _mayHaveDuplicates;

    // Whether the representative structures above no longer describe _bars (see EnsureDerived).
    private bool _derivedStale;

    public void Clear()
    {
        _bars.Clear();
        _representativeIndex.Clear();
        _representativeRects.Clear();
        _representativeToggles.Clear();
        _idsInHitOrder.Clear();
        _severalRowTaskIds.Clear();
        _derivedStale = false;
        _mayHaveDuplicates = false;
    }

    public void Add(int taskId, int rowKey, SKRect rect, SKRect toggleRect = default)
    {
        _bars.Add(new TaskBarHit(taskId, rowKey, rect, toggleRect));
        _derivedStale = true;
    }

    /// <param name="dy">The vertical distance the buffered bars move.</param>
    /// <param name="bodyTop">The top edge of the part of the chart that scrolls. A bar translated
    /// to end at or above this edge is dropped.</param>
    /// <param name="bufferHeight">The bottom edge of the buffer's content. A bar translated to
    /// start at or below this line is dropped.</param>
    public void ShiftForBuffer(float dy, int bodyTop, int bufferHeight)
    {
        // Translate every hit and keep only those still inside the scrolling body and the buffer.
        int kept = 0;
        for (int i = 0; i < _bars.Count; i++)
        {
            var shifted = _bars[i].Translate(0, dy);

            // Both edges are exclusive. A bar whose bottom lands exactly on bodyTop, or whose top
            // lands exactly on bufferHeight, is dropped.
            if (shifted.Rect.Bottom <= bodyTop
                || shifted.Rect.Top >= bufferHeight)
            {
                continue;
            }

            // Compacts in place, and kept never passes i, so the surviving hits keep their draw
            // order without a second list.
            _bars[kept++] = shifted;
        }

        // Trims the tail left behind by the in-place compaction. When kept equals Count this
        // removes nothing.
        _bars.RemoveRange(kept, _bars.Count - kept);

        _derivedStale = true;
        // Retained hits may be drawn again on the next frame, so the next rebuild must drop the
        // earlier copy of each bar.
        _mayHaveDuplicates = true;
    }

    /// <summary>Moves every hit by the given distance, keeping the representative rects in step.</summary>
    public void Offset(float dx, float dy)
    {
        if (dx == 0f && dy == 0f)
        {
            return;
        }

        for (var i = 0; i < _bars.Count; i++)
        {
            _bars[i] = _bars[i].Translate(dx, dy);
        }

        // A stale cache is rebuilt from the translated bars on next access anyway.
        if (_derivedStale)
        {
            return;
        }

        foreach (var taskId in _idsInHitOrder)
        {
            // Only the cached rects are refreshed. The indices stay valid because a translate
            // neither reorders nor removes any hit.
            SetRepresentative(taskId, _representativeIndex[taskId]);
        }
    }

    public IReadOnlyList<TaskBarHit> Bars
    {
        get
        {
            EnsureDerived();
            return _bars;
        }
    }

    public IReadOnlyList<int> IdsInHitOrder
    {
        get
        {
            EnsureDerived();
            return _idsInHitOrder;
        }
    }

    /// <summary>
    /// Hands out the mutable cache itself, so a caller's edits persist until the next rebuild
    /// overwrites them.
    /// </summary>
    public Dictionary<int, SKRect> RepresentativeRects
    {
        get
        {
            EnsureDerived();
            return _representativeRects;
        }
    }

    public IReadOnlyDictionary<int, SKRect> RepresentativeToggles
    {
        get
        {
            EnsureDerived();
            return _representativeToggles;
        }
    }

    public bool HasTaskInSeveralRows
    {
        get
        {
            EnsureDerived();
            return _severalRowTaskIds.Count > 0;
        }
    }

    public bool IsInSeveralRows(int taskId)
    {
        EnsureDerived();
        return _severalRowTaskIds.Contains(taskId);
    }

    public RowEnumerable RowsOf(int taskId)
    {
        EnsureDerived();
        return new RowEnumerable(this, taskId);
    }

    /// <summary>The task's bar nearest to the given point. For a task drawn on a single row this
    /// is its representative rect; for a task on several rows every one of its bars is measured.</summary>
    public bool TryGetNearest(int taskId, float x, float y, out SKRect rect)
    {
        EnsureDerived();

        if (!_severalRowTaskIds.Contains(taskId))
        {
            // An ordinary task's single bar: the representative, which is the display rect.
            return _representativeRects.TryGetValue(taskId, out rect);
        }

        // A bar the pointer is inside is at distance zero, which no other bar can beat.
        rect = default;

        bool found = false;
        // Starting at MaxValue means the first matching bar is always accepted. found is false
        // only when the task has no hit at all.
        var nearest = float.MaxValue;

        foreach (var hit in _bars)
        {
            if (hit.TaskId != taskId)
            {
                continue;
            }

            var distance = DistanceSquared(hit.Rect, x, y);

            // On an exact tie the later-drawn bar wins.
            if (distance > nearest)
            {
                continue;
            }

            nearest = distance;
            rect = hit.Rect;
            found = true;
        }

        return found;
    }

    public int Count
    {
        get
        {
            EnsureDerived();
            return _representativeRects.Count;
        }
    }

    public SKRect this[int key]
    {
        get
        {
            EnsureDerived();
            return _representativeRects[key];
        }
    }

    public IEnumerable<int> Keys => RepresentativeRects.Keys;

    public IEnumerable<SKRect> Values => RepresentativeRects.Values;

    public bool ContainsKey(int key)
    {
        EnsureDerived();
        return _representativeRects.ContainsKey(key);
    }

    public bool TryGetValue(int key, [MaybeNullWhen(false)] out SKRect value)
    {
        EnsureDerived();
        return _representativeRects.TryGetValue(key, out value);
    }

    public IEnumerator<KeyValuePair<int, SKRect>> GetEnumerator()
    {
        return RepresentativeRects.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Rebuilds the representative structures from _bars if any mutation has touched
    /// _bars since they were last built, so the cost is one rebuild per frame rather
    /// than one per access.
    /// </summary>
    private void EnsureDerived()
    {
        if (!_derivedStale)
        {
            return;
        }

        _derivedStale = false;

        // After a shift the same bar can be registered twice, which would inflate RowsOf and
        // HasTaskInSeveralRows without this check. The flag stays set until Clear, because a read
        // can come between the shift and the draw that appends the second copies.
        if (_mayHaveDuplicates)
        {
            RemoveEarlierDuplicates();
        }

        _representativeIndex.Clear();
        _representativeRects.Clear();
        _representativeToggles.Clear();
        _idsInHitOrder.Clear();
        _severalRowTaskIds.Clear();

        // Walked in reverse draw order, so the latest-drawn hit of a task is seen first.
        for (var i = _bars.Count - 1; i >= 0; i--)
        {
            var hit = _bars[i];

            // Any second hit for a task marks it as several-row, even on the same row, which is
            // why duplicates must be removed before this loop.
            if (_representativeIndex.TryGetValue(hit.TaskId, out _))
            {
                // Seen this task before, so it is drawn on several rows.
                _severalRowTaskIds.Add(hit.TaskId);

                // The lowest copy becomes the representative; on equal tops the later-drawn
                // copy stays.
                if (hit.Rect.Top > _bars[_representativeIndex[hit.TaskId]].Rect.Top)
                {
                    _representativeIndex[hit.TaskId] = i;
                }

                continue;
            }

            // First visit is the latest draw for this task. Appending to _idsInHitOrder only on
            // first sight keeps the list duplicate-free.
            _representativeIndex[hit.TaskId] = i;
            _idsInHitOrder.Add(hit.TaskId);
        }

        // _idsInHitOrder is currently in reverse draw (newest-first) order, so flip it in
        // place rather than walking _bars again to rebuild it in forward order.
        _idsInHitOrder.Reverse();

        foreach (var taskId in _idsInHitOrder)
        {
            SetRepresentative(taskId, _representativeIndex[taskId]);
        }
    }

    /// <summary>
    /// Keeps only the latest-drawn hit for each task and row, preserving draw order.
    /// </summary>
    private void RemoveEarlierDuplicates()
    {
        _compactBuffer.Clear();
        _seenBars.Clear();

        // Newest first, so the copy drawn last survives. The task goes in the high half and the
        // row in the low half, so packing them into one value is collision-free.
        for (var i = _bars.Count - 1; i >= 0; i--)
        {
            var hit = _bars[i];

            // TaskId shifted into the high 32 bits with RowKey cast to uint in the low 32, so a
            // negative RowKey such as TaskRowKey cannot sign-extend over the task half. For
            // example, task 5 on row -1 packs to 0x00000005_FFFFFFFF.
            if (!_seenBars.Add(((long)hit.TaskId << 32) | (uint)hit.RowKey))
            {
                continue;
            }

            _compactBuffer.Add(hit);
        }

        // When nothing was dropped, _bars is left as it is and the reversed copy in the buffer is
        // discarded.
        if (_compactBuffer.Count != _bars.Count)
        {
            // The buffer was filled newest-first, so it is flipped to restore draw order before
            // replacing _bars.
            _compactBuffer.Reverse();

            _bars.Clear();
            _bars.AddRange(_compactBuffer);
        }

        // Left empty between frames.
        _compactBuffer.Clear();
    }

    private void SetRepresentative(int taskId, int barIndex)
    {
        var hit = _bars[barIndex];
        _representativeRects[taskId] = hit.Rect;

        // A toggle is recorded only when the hit has one. A task whose representative lacks one is
        // absent from RepresentativeToggles rather than mapped to an empty rect.
        if (hit.HasToggle)
        {
            _representativeToggles[taskId] = hit.ToggleRect;
        }
    }

    /// <summary>Squared distance from a point to a rectangle - zero when the point lies inside it.</summary>
    private static float DistanceSquared(SKRect rect, float x, float y)
    {
        var dx = x < rect.Left ? rect.Left - x : (x > rect.Right ? x - rect.Right : 0f);
        var dy = y < rect.Top ? rect.Top - y : (y > rect.Bottom ? y - rect.Bottom : 0f);

        return dx * dx + dy * dy;
    }

    /// Enumerates just one task's bars without allocating.
    internal readonly struct RowEnumerable
    {
        private readonly TaskBarHits _owner;
        private readonly int _taskId;

        public RowEnumerable(TaskBarHits owner, int taskId)
        {
            _owner = owner;
            _taskId = taskId;
        }

        public RowEnumerator GetEnumerator()
        {
            return new RowEnumerator(_owner, _taskId);
        }
    }

    internal struct RowEnumerator
    {
        private readonly List<TaskBarHit> _bars;
        private readonly int _taskId;
        private readonly int _singleIndex;
        private readonly bool _scan;
        private int _position;

        // A task on a single row yields its representative hit (or nothing when it has no hit);
        // a task on several rows is found by scanning every hit.
        public RowEnumerator(TaskBarHits owner, int taskId)
        {
            _bars = owner._bars;
            _taskId = taskId;
            // The several-row set and index are read as they stand at construction. RowsOf calls
            // EnsureDerived first so that they are current.
            _scan = owner._severalRowTaskIds.Contains(taskId);
            _singleIndex = !_scan && owner._representativeIndex.TryGetValue(taskId, out var index)
                ? index
                : -1;
            _position = -1;
            Current = default;
        }

        public TaskBarHit Current { get; private set; }

        public bool MoveNext()
        {
            if (!_scan)
            {
                // In single mode one step yields the representative hit; a second call, or a task
                // with no hit (index -1), ends the enumeration.
                if (_position >= 0 || _singleIndex < 0)
                {
                    return false;
                }

                _position = _singleIndex;
                Current = _bars[_singleIndex];
                return true;
            }

            while (++_position < _bars.Count)
            {
                if (_bars[_position].TaskId == _taskId)
                {
                    Current = _bars[_position];
                    return true;
                }
            }

            return false;
        }
    }
}
