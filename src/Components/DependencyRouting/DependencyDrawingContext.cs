using SyncGantt.Models;
using SkiaSharp;

namespace SyncGantt.Components.DependencyRouting;

/// <summary>
/// Passed to all routing strategies. Exposes drawing helpers and layout state
/// without exposing GanttChart internals.
/// </summary>
internal sealed class DependencyDrawingContext
{
    private readonly DependencyLinkStyle _style;
    private readonly Dictionary<int, SKRect> _currentTaskBounds;
    private readonly IReadOnlyDictionary<(int, int), int> _predDepIndex;
    private readonly IReadOnlyDictionary<int, int> _predDepCount;
    private readonly Dictionary<(int, int), List<SKRect>> _hitSegments;

    public int RowHeight { get; init; } = GanttConstants.RowHeight;

    public DependencyDrawingContext(
        DependencyLinkStyle style,
        Dictionary<int, SKRect> currentTaskBounds,
        IReadOnlyDictionary<(int, int), int> predDepIndex,
        IReadOnlyDictionary<int, int> predDepCount,
        Dictionary<(int, int), List<SKRect>> hitSegments,
        Func<TaskDependency, bool, (SKPaint paint, SKPaint arrowPaint, (int, int) hitKey, float tol)> prepareArrowDrawing,
        Action<SKCanvas, float, float, float, float, SKPaint, float, float> drawArrowHead)
    {
        _style = style;
        _currentTaskBounds = currentTaskBounds;
        _predDepIndex = predDepIndex;
        _predDepCount = predDepCount;
        _hitSegments = hitSegments;
        PrepareArrowDrawing = prepareArrowDrawing;
        DrawArrowHeadAction = drawArrowHead;
    }

    /// <summary>The underlying style (read-only).</summary>
    public DependencyLinkStyle Style => _style;

    /// <summary>Minimum clearance for routing around obstacles.</summary>
    public float MinClearance => RowHeight * GanttConstants.DependencyClearanceRatio;

    /// <summary>Delegate for preparing arrow drawing (selection, hit-test grouping, paint styling).</summary>
    public Func<TaskDependency, bool, (SKPaint paint, SKPaint arrowPaint, (int, int) hitKey, float tol)> PrepareArrowDrawing { get; }

    /// <summary>Delegate for drawing arrow heads.</summary>
    public Action<SKCanvas, float, float, float, float, SKPaint, float, float> DrawArrowHeadAction { get; }

    /// <summary>Draws an arrow head at the specified tip position and direction.</summary>
    public void DrawArrowHead(SKCanvas canvas, float tipX, float tipY, float dirX, float dirY, SKPaint arrowPaint)
    {
        // The last argument is always passed as 0 from here; only the arrow size is taken from the
        // style.
        DrawArrowHeadAction(canvas, tipX, tipY, dirX, dirY, arrowPaint, _style.ArrowSize, 0f);
    }

    /// <summary>Draws a line segment and records it for hit-testing.</summary>
    public void DrawSegment(SKCanvas canvas, SKPaint paint, (int, int) key, float tol, float x1, float y1, float x2, float y2)
    {
        canvas.DrawLine(x1, y1, x2, y2, paint);
        AddHitSegment(key, x1, y1, x2, y2, tol);
    }

    /// <summary>Computes endpoints for a FS/SS/FF/SF dependency.</summary>
    public (float startX, float startY, float endX, float endY) GetEndpoints(DependencyType type, SKRect predRect, SKRect succRect)
    {
        return type switch
        {
            DependencyType.FS => (predRect.Right + _style.TaskEdgePadding, predRect.MidY, succRect.Left - _style.TaskEdgePadding, succRect.MidY),
            DependencyType.SS => (predRect.Left - _style.TaskEdgePadding, predRect.MidY, succRect.Left - _style.TaskEdgePadding, succRect.MidY),
            DependencyType.FF => (predRect.Right + _style.TaskEdgePadding, predRect.MidY, succRect.Right + _style.TaskEdgePadding, succRect.MidY),
            DependencyType.SF => (predRect.Left - _style.TaskEdgePadding, predRect.MidY, succRect.Right + _style.TaskEdgePadding, succRect.MidY),
            _ => (predRect.Right + _style.TaskEdgePadding, predRect.MidY, succRect.Left - _style.TaskEdgePadding, succRect.MidY),
        };
    }

    /// <summary>Gets the arrow direction X component for a given dependency type.</summary>
    public static float GetArrowDirX(DependencyType type) => type is DependencyType.FF or DependencyType.SF ? -1f : 1f;

    /// <summary>Draws an orthogonal polyline path with rounded corners.</summary>
    public void DrawOrthogonalPath(SKCanvas canvas, SKPaint paint, (int, int) key, float tol, SKPoint[] waypoints)
    {
        // Needs at least two points; with exactly two, the arc loop is skipped and a single
        // straight line is drawn.
        if (waypoints.Length < 2)
            return;

        float radius = _style.CornerRadius;
        using var path = new SKPath();
        path.MoveTo(waypoints[0]);
        for (int i = 1; i < waypoints.Length - 1; i++)
            path.ArcTo(waypoints[i].X, waypoints[i].Y, waypoints[i + 1].X, waypoints[i + 1].Y, radius);
        path.LineTo(waypoints[waypoints.Length - 1]);
        canvas.DrawPath(path, paint);

        // Hit rects follow the straight waypoint legs, not the rounded arcs, so near corners the
        // hit area covers slightly more than the stroke.
        for (int i = 0; i < waypoints.Length - 1; i++)
            AddHitSegment(key, waypoints[i].X, waypoints[i].Y, waypoints[i + 1].X, waypoints[i + 1].Y, tol);
    }

    /// <summary>Computes the best Y coordinate for an orthogonal gap routing path between two tasks.</summary>
    public float CalculateGapY(SKRect predRect, SKRect succRect, float startY, float endY)
    {
        float minClearance = MinClearance;
        // Both bars on one row: route under the lower bar by MinClearance, since there is no gap
        // between rows to use.
        if (Math.Abs(startY - endY) < 1f)
            return Math.Max(predRect.Bottom, succRect.Bottom) + minClearance;

        // Otherwise take the midpoint of the vertical gap between the bars. If that lies within
        // MinClearance of the start row, move fully below (or above) both bars.
        float gapY = endY > startY ? (predRect.Bottom + succRect.Top) / 2f : (predRect.Top + succRect.Bottom) / 2f;
        if (Math.Abs(gapY - startY) < minClearance)
            gapY = endY > startY ? Math.Max(predRect.Bottom, succRect.Bottom) + minClearance : Math.Min(predRect.Top, succRect.Top) - minClearance;
        return gapY;
    }

    /// <summary>Returns true if another task extends across the Y-band right of the start marker.</summary>
    public bool HasAdjacentTaskOnRight(SKRect taskRect, int taskId)
    {
        if (_currentTaskBounds == null)
            return false;
        float minStub = _style.MinHorizontalStub;
        foreach (var (otherId, otherRect) in _currentTaskBounds)
        {
            if (otherId == taskId)
                continue;
            // A bar counts as beside this one only if its centre line falls inside this bar's
            // height, and its left edge lies between Right - TaskEdgePadding and Right +
            // MinHorizontalStub.
            bool overlapsYBand = otherRect.MidY > taskRect.Top && otherRect.MidY < taskRect.Bottom;
            bool isAdjacentRight = otherRect.Left >= taskRect.Right - _style.TaskEdgePadding
                                   && otherRect.Left <= taskRect.Right + minStub;
            if (overlapsYBand && isAdjacentRight)
                return true;
        }
        return false;
    }

    /// <summary>Computes horizontal offset for a dependency when multiple depart from the same predecessor.</summary>
    public float GetPredSpreadOffset(int predId, int succId)
    {
        if (!_predDepCount.TryGetValue(predId, out int total) || total <= 1)
            return 0;
        if (!_predDepIndex.TryGetValue((predId, succId), out int idx))
            return 0;
        const float spreadStep = 6f;
        // Offsets are spread evenly around zero. Example: total 3 gives idx 0, 1, 2 → -6, 0, +6
        // px.
        return (idx - (total - 1) / 2f) * spreadStep;
    }

    /// <summary>Adds a segment to the hit-test dictionary with tolerance padding.</summary>
    public void AddHitSegment((int, int) key, float x1, float y1, float x2, float y2, float tolerance)
    {
        float minX = Math.Min(x1, x2) - tolerance;
        float minY = Math.Min(y1, y2) - tolerance;
        float maxX = Math.Max(x1, x2) + tolerance;
        float maxY = Math.Max(y1, y2) + tolerance;
        // Ensures each hit rect is at least 2 × tolerance wide and tall. Axis-aligned legs already
        // get this from the padding above; the line is kept as a lower bound.
        if (maxX - minX < tolerance * 2) maxX = minX + tolerance * 2;
        if (maxY - minY < tolerance * 2) maxY = minY + tolerance * 2;

        // Each link key collects one rect per leg, so a single link can own many hit rects.
        if (!_hitSegments.ContainsKey(key))
            _hitSegments[key] = new List<SKRect>();
        _hitSegments[key].Add(new SKRect(minX, minY, maxX, maxY));
    }
}
