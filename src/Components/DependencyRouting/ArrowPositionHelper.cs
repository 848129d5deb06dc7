/*
 * Computes where a dependency arrowhead sits and which way it points, for three connector shapes:
 * a straight segment, a cubic Bézier, and a polyline of already-sampled points. Each public method
 * returns a position plus an unnormalized direction vector, chosen by ArrowPosition. End puts the
 * tip on the last point, Middle at a midpoint, and Start at the first point pushed forward by
 * arrowSize through OffsetTip. For the polyline, degenerate headings fall back to scanning
 * neighbouring points or to (1, 0) instead of a zero vector.
 */
using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Components.DependencyRouting;

/// <summary>
/// Provides helper methods for calculating arrow position and direction on concrete path types.
/// </summary>
internal static class ArrowPositionHelper
{
    /// <summary>
    /// Gets the position and direction for a straight line based on arrow position.
    /// </summary>
    public static (float X, float Y, float DirX, float DirY) GetStraightArrowPosition(
        float startX, float startY, float endX, float endY, ArrowPosition position, float arrowSize = 0)
    {
        // Direction is the raw start-to-end vector, not normalized, so its length equals the
        // segment length.
        float dirX = endX - startX;
        float dirY = endY - startY;

        switch (position)
        {
            case ArrowPosition.Start:
                // Start moves the tip arrowSize units toward the end: for (0,0) to (10,0) with
                // arrowSize 4 the result is (4, 0) with direction (10, 0).
                return OffsetTip(startX, startY, dirX, dirY, arrowSize);
            case ArrowPosition.Middle:
                return ((startX + endX) / 2, (startY + endY) / 2, dirX, dirY);
            case ArrowPosition.End:
            // Any value other than Start or Middle, End included, places the tip on the end point.
            default:
                return (endX, endY, dirX, dirY);
        }
    }

    /// <summary>
    /// Evaluates the cubic bezier position at parameter t.
    /// </summary>
    public static (float X, float Y) EvaluateBezierPosition(
        float t,
        float x0, float y0,
        float cx1, float cy1,
        float cx2, float cy2,
        float x3, float y3)
    {
        // Bernstein form of the cubic: the weights u³, 3u²t, 3ut² and t³ sum to 1, so t=0 yields
        // the start and t=1 the end; at t=0.5 the weights are 1/8, 3/8, 3/8, 1/8.
        float u = 1 - t;
        float uu = u * u;
        float uuu = uu * u;
        float tt = t * t;
        float ttt = tt * t;

        return (
            uuu * x0 + 3 * uu * t * cx1 + 3 * u * tt * cx2 + ttt * x3,
            uuu * y0 + 3 * uu * t * cy1 + 3 * u * tt * cy2 + ttt * y3);
    }

    /// <summary>
    /// Evaluates position/tangent of a cubic bezier at parameter t.
    /// </summary>
    public static (float X, float Y, float DirX, float DirY) EvaluateBezier(
        float t,
        float x0, float y0,
        float cx1, float cy1,
        float cx2, float cy2,
        float x3, float y3)
    {
        var (x, y) = EvaluateBezierPosition(t, x0, y0, cx1, cy1, cx2, cy2, x3, y3);

        float u = 1 - t;
        // Derivative of the cubic with respect to t, left unnormalized; at t=0 it reduces to
        // 3·(cp1−start), so a first control point equal to the start gives a zero tangent.
        float dirX = 3 * u * u * (cx1 - x0) + 6 * u * t * (cx2 - cx1) + 3 * t * t * (x3 - cx2);
        float dirY = 3 * u * u * (cy1 - y0) + 6 * u * t * (cy2 - cy1) + 3 * t * t * (y3 - cy2);
        return (x, y, dirX, dirY);
    }

    /// <summary>
    /// Gets the position and direction for a bezier curve based on arrow position.
    /// </summary>
    public static (float X, float Y, float DirX, float DirY) GetBezierArrowPosition(
        float startX, float startY,
        float cp1X, float cp1Y,
        float cp2X, float cp2Y,
        float endX, float endY,
        ArrowPosition position, float arrowSize = 0)
    {
        if (position == ArrowPosition.Start)
        {
            var (startPosX, startPosY, tangentX, tangentY) = EvaluateBezier(
                0f, startX, startY, cp1X, cp1Y, cp2X, cp2Y, endX, endY);
            // The point is shifted along the tangent by arrowSize, but the raw tangent is returned
            // as the direction.
            return OffsetTip(startPosX, startPosY, tangentX, tangentY, arrowSize);
        }

        // Middle uses parameter t=0.5, which is not in general the arc-length midpoint. End skips
        // evaluation because the tangent at t=1 is 3·(end−cp2), so end−cp2 points the same way.
        return position == ArrowPosition.Middle
            ? EvaluateBezier(0.5f, startX, startY, cp1X, cp1Y, cp2X, cp2Y, endX, endY)
            : (endX, endY, endX - cp2X, endY - cp2Y);
    }

    /// <summary>
    /// Gets the arrow position and direction from already-sampled Skia path waypoints.
    /// </summary>
    public static (float X, float Y, float DirX, float DirY) GetArrowOnPath(
        SKPoint[] waypoints,
        ArrowPosition position,
        float arrowSize = 0)
    {
        // An empty array yields the origin and a single point yields its own position, both with
        // direction (1, 0) and with no arrowSize offset.
        if (waypoints.Length == 0) return (0, 0, 1, 0);
        if (waypoints.Length < 2) return (waypoints[0].X, waypoints[0].Y, 1, 0);

        if (position == ArrowPosition.End)
        {
            var end = waypoints[^1];
            var prev = waypoints[^2];
            float dx = end.X - prev.X;
            float dy = end.Y - prev.Y;
            // A last segment under 0.001 on both axes has no usable heading, so the search walks
            // back toward the start for the nearest segment that has one.
            if (Math.Abs(dx) < 0.001f && Math.Abs(dy) < 0.001f)
                (dx, dy) = FindNonZeroDirection(waypoints, waypoints.Length - 1, -1);
            return (end.X, end.Y, dx, dy);
        }

        if (position == ArrowPosition.Start)
        {
            var start = waypoints[0];
            var next = waypoints[1];
            float dx = next.X - start.X;
            float dy = next.Y - start.Y;
            if (Math.Abs(dx) < 0.001f && Math.Abs(dy) < 0.001f)
                (dx, dy) = FindNonZeroDirection(waypoints, 0, 1);
            return OffsetTip(start.X, start.Y, dx, dy, arrowSize);
        }

        // Middle is the arc-length midpoint: first sum every segment length, then walk the
        // segments until half that length is reached.
        float totalLength = 0;
        for (int i = 0; i < waypoints.Length - 1; i++)
        {
            float segmentDx = waypoints[i + 1].X - waypoints[i].X;
            float segmentDy = waypoints[i + 1].Y - waypoints[i].Y;
            totalLength += MathF.Sqrt(segmentDx * segmentDx + segmentDy * segmentDy);
        }

        // All points coincide within tolerance, so there is no segment to interpolate on.
        if (totalLength < 0.001f)
            return (waypoints[0].X, waypoints[0].Y, 1, 0);

        float targetLength = totalLength / 2;
        float accumulated = 0;
        for (int i = 0; i < waypoints.Length - 1; i++)
        {
            float dx = waypoints[i + 1].X - waypoints[i].X;
            float dy = waypoints[i + 1].Y - waypoints[i].Y;
            float segmentLength = MathF.Sqrt(dx * dx + dy * dy);
            // Zero-length segments are skipped so the division below never divides by zero.
            // Example: (0,0),(10,0),(10,10) has length 20 and target 10; the first segment reaches
            // exactly 10, giving t=1, point (10,0) and direction (10,0).
            if (accumulated + segmentLength < targetLength || segmentLength <= 0.001f)
            {
                accumulated += segmentLength;
                continue;
            }

            float t = (targetLength - accumulated) / segmentLength;
            return (
                waypoints[i].X + dx * t,
                waypoints[i].Y + dy * t,
                dx,
                dy);
        }

        // Reached only when rounding keeps the running sum below the target through the last
        // segment.
        var fallback = waypoints[^1];
        return (fallback.X, fallback.Y, 1, 0);
    }

    private static (float X, float Y, float DirX, float DirY) OffsetTip(
        float x, float y, float dirX, float dirY, float arrowSize)
    {
        // A non-positive size leaves the point unmoved; only the shift uses the unit vector, and
        // the incoming direction is returned as given.
        if (arrowSize <= 0) return (x, y, dirX, dirY);
        var (nx, ny) = Normalize(dirX, dirY);
        return (x + nx * arrowSize, y + ny * arrowSize, dirX, dirY);
    }

    private static (float X, float Y) Normalize(float dx, float dy)
    {
        float len = MathF.Sqrt(dx * dx + dy * dy);
        // Vectors of length 0.001 or less normalize to (1, 0) instead of dividing by a near-zero
        // length.
        return len > 0.001f ? (dx / len, dy / len) : (1, 0);
    }

    private static (float X, float Y) FindNonZeroDirection(SKPoint[] waypoints, int fromIndex, int step)
    {
        // Walks adjacent pairs from fromIndex in the step direction and stops before the neighbour
        // index leaves the array.
        for (int i = fromIndex; i + step >= 0 && i + step < waypoints.Length; i += step)
        {
            // Ordering the pair by index makes the vector point in path order for either step,
            // matching the segment it replaces; if every pair is degenerate, (1, 0) is returned.
            int firstIndex = Math.Min(i, i + step);
            int secondIndex = Math.Max(i, i + step);
            float dx = waypoints[secondIndex].X - waypoints[firstIndex].X;
            float dy = waypoints[secondIndex].Y - waypoints[firstIndex].Y;
            if (Math.Abs(dx) > 0.001f || Math.Abs(dy) > 0.001f)
                return (dx, dy);
        }

        return (1, 0);
    }
}
