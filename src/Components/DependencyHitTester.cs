using SkiaSharp;

namespace SyncGantt.Components;

/// <summary>
/// Pure geometry for the vector dependency-link hit map: building transformed segments,
/// offsetting by pan, hit-testing, and sampling Bezier segments. Split out of
/// DependencyLinkRenderer so the geometry math is testable and reusable apart from the
/// SKCanvas / SKPaint drawing and style state in the renderer.
/// <para>The hit map is keyed by (predecessorId, successorId) and holds one bounding rect per
/// transformed vector segment, already expanded by a tolerance. The pan offset is applied
/// separately via <see cref="OffsetAll"/> after <see cref="EnsureKey"/>/<see cref="AddSegment"/>
/// have captured the segments, so these pieces aren't collapsed into one build method.</para>
/// </summary>
internal sealed class DependencyHitTester
{
    private readonly Dictionary<(int PredecessorId, int SuccessorId), List<SKRect>> _hitSegments = new();

    /// <summary>The hit map (one bounding rect per vector segment, keyed by link). Exposed for
    /// assertions that compare hit geometry.</summary>
    internal Dictionary<(int PredecessorId, int SuccessorId), List<SKRect>> Segments => _hitSegments;

    /// <summary>Empties the hit map. Called at the start of a full render.</summary>
    public void Clear()
    {
        _hitSegments.Clear();
    }

    /// <summary>
    /// Ensures the hit map has a (possibly empty) segment list for the link, so a link
    /// without hit segments still registers a key.
    /// </summary>
    public void EnsureKey((int PredecessorId, int SuccessorId) key)
    {
        // The key is registered without segments, so Segments lists the link even when it has no
        // hit rects.
        if (!_hitSegments.ContainsKey(key))
        {
            _hitSegments[key] = new List<SKRect>();
        }
    }

    /// <summary>
    /// Shifts every recorded hit rectangle by a uniform (dx, dy). Applied after
    /// <see cref="EnsureKey"/>/<see cref="AddSegment"/> so the hit map shares the same final
    /// screen position as the drawn pixels, used in chart-page panning.
    /// </summary>
    public void OffsetAll(float dx, float dy)
    {
        // Offsets accumulate on each call, so callers must apply a pan delta only once per render.
        if (dx == 0f && dy == 0f) return;
        foreach (var list in _hitSegments.Values)
        {
            for (int i = 0; i < list.Count; i++)
            {
                var r = list[i];
                list[i] = new SKRect(r.Left + dx, r.Top + dy, r.Right + dx, r.Bottom + dy);
            }
        }
    }

    /// <summary>Whether the (final-position) point hits any recorded segment; outputs that link's ids.</summary>
    public bool TryHit(float x, float y, out int predId, out int succId)
    {
        // -1 on a miss. Dictionary order decides which link wins where hit rects overlap.
        predId = -1;
        succId = -1;
        foreach (var kvp in _hitSegments)
        {
            foreach (var rect in kvp.Value)
            {
                if (rect.Contains(x, y))
                {
                    predId = kvp.Key.PredecessorId;
                    succId = kvp.Key.SuccessorId;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Records one straight segment as a bounding rect in the hit map. The rect is the segment's
    /// axis-aligned box expanded by <paramref name="tolerance"/>; a near-vertical or near-horizontal
    /// segment is widened to at least <c>2 × tolerance</c> on its thin axis so it stays clickable.
    /// </summary>
    public void AddSegment((int PredecessorId, int SuccessorId) key, float x1, float y1, float x2, float y2, float tolerance)
    {
        float minX = Math.Min(x1, x2) - tolerance;
        float minY = Math.Min(y1, y2) - tolerance;
        float maxX = Math.Max(x1, x2) + tolerance;
        float maxY = Math.Max(y1, y2) + tolerance;
        // A horizontal segment with tolerance 3 would already be 6 tall; this clamp only matters
        // when the tolerance is zero or negative.
        if (maxX - minX < tolerance * 2) maxX = minX + tolerance * 2;
        if (maxY - minY < tolerance * 2) maxY = minY + tolerance * 2;

        EnsureKey(key);
        _hitSegments[key].Add(new SKRect(minX, minY, maxX, maxY));
    }

    /// <summary>
    /// Approximates a cubic Bezier (<paramref name="x0"/>,<paramref name="y0"/>) control
    /// points (<paramref name="cx1"/>,<paramref name="cy1"/>)/(<paramref name="cx2"/>,<paramref name="cy2"/>)
    /// → (<paramref name="x3"/>,<paramref name="y3"/>) by sampling 8 steps and recording each
    /// step as a <see cref="AddSegment"/>, widened by <paramref name="tolerance"/> so the curve is
    /// clickable.
    /// </summary>
    public void AddBezierSegments(
        (int PredecessorId, int SuccessorId) key,
        float tolerance,
        float x0, float y0, float cx1, float cy1, float cx2, float cy2, float x3, float y3)
    {
        float px = x0;
        float py = y0;
        // Eight chords sampled at t = 1/8 through 1, each starting where the previous one ended,
        // give a continuous chain from (x0,y0) to (x3,y3).
        for (int s = 1; s <= 8; s++)
        {
            float t = s / 8f;
            float mt = 1f - t;
            // Standard cubic Bernstein form: (1-t)³P0 + 3(1-t)²tP1 + 3(1-t)t²P2 + t³P3.
            float qx = mt * mt * mt * x0 + 3 * mt * mt * t * cx1 + 3 * mt * t * t * cx2 + t * t * t * x3;
            float qy = mt * mt * mt * y0 + 3 * mt * mt * t * cy1 + 3 * mt * t * t * cy2 + t * t * t * y3;
            AddSegment(key, px, py, qx, qy, tolerance);
            px = qx;
            py = qy;
        }
    }
}
