/*
 * Draws a dependency as one cubic Bezier curve between the edge endpoints from the context, then
 * records hit-test boxes along it and places the arrow head on the curve. Each control point sits
 * level with its endpoint and is pushed horizontally away from the edge the link attaches to, so
 * links between rows form an S shape.
 */
using SyncGantt.Models;
using SkiaSharp;

namespace SyncGantt.Components.DependencyRouting;

/// <summary>
/// Draws dependency arrows using cubic Bezier curves with S-curve control points.
/// </summary>
internal sealed class BezierRoutingStrategy : IDependencyRoutingStrategy, IDisposable
{
    /// <summary>
    /// One path reused by every DrawArrow call; it is reset before each curve, and Dispose releases
    /// it.
    /// </summary>
    private readonly SKPath _reusablePath = new();

    public void Dispose()
    {
        _reusablePath.Dispose();
    }

    public void DrawArrow(SKCanvas canvas, SKRect predRect, SKRect succRect, TaskDependency dep,
        bool isSelected, DependencyDrawingContext context)
    {
        var (paint, arrowPaint, hitKey, tol) = context.PrepareArrowDrawing(dep, isSelected);
        var (startX, startY, endX, endY) = context.GetEndpoints(dep.Type, predRect, succRect);

        float deltaX = Math.Abs(endX - startX);
        float deltaY = Math.Abs(endY - startY);
        // The horizontal pull is the largest of 40% of the horizontal span, 30% of the vertical
        // span and 30. A 100 by 50 span gives max(40, 15, 30) = 40. A 10 by 20 span gives the
        // floor of 30, which keeps a visible bend.
        float curveOffsetX = Math.Max(Math.Max(deltaX * 0.4f, deltaY * 0.3f), 30f);
        float arrowDirSign = dep.Type is DependencyType.SS or DependencyType.SF ? -1f : 1f;
        // GetArrowDirX is -1 for FF and SF, so the second control point lies right of an end on a
        // right edge and left of an end on a left edge.
        float successorApproach = -DependencyDrawingContext.GetArrowDirX(dep.Type);
        float controlX1 = startX + curveOffsetX * arrowDirSign;
        float controlY1 = startY;
        float controlX2 = endX + curveOffsetX * successorApproach;
        float controlY2 = endY;

        _reusablePath.Reset();
        _reusablePath.MoveTo(startX, startY);
        _reusablePath.CubicTo(controlX1, controlY1, controlX2, controlY2, endX, endY);
        canvas.DrawPath(_reusablePath, paint);

        AddBezierHitSegments(context, hitKey, tol, startX, startY, controlX1, controlY1,
            controlX2, controlY2, endX, endY);

        var (tipX, tipY, dirX, dirY) = ArrowPositionHelper.GetBezierArrowPosition(
            startX, startY, controlX1, controlY1, controlX2, controlY2, endX, endY,
            context.Style.ArrowPosition, context.Style.ArrowSize);
        context.DrawArrowHead(canvas, tipX, tipY, dirX, dirY, arrowPaint);
    }

    private static void AddBezierHitSegments(DependencyDrawingContext context, (int, int) key, float tol,
        float x0, float y0, float cx1, float cy1, float cx2, float cy2, float x3, float y3)
    {
        float prevX = x0, prevY = y0;
        // Approximates the curve by eight chords at t = 1/8 through 1. Each chord becomes one
        // tolerance-padded rectangle under the same key.
        for (int i = 1; i <= 8; i++)
        {
            float t = i / 8f;
            var (currX, currY) = ArrowPositionHelper.EvaluateBezierPosition(t, x0, y0, cx1, cy1, cx2, cy2, x3, y3);
            context.AddHitSegment(key, prevX, prevY, currX, currY, tol);
            prevX = currX;
            prevY = currY;
        }
    }
}
