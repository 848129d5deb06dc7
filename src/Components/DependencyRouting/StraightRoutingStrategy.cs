/*
 * Draws a dependency as one straight segment between the context's edge endpoints. It records that
 * segment for hit-testing and places the arrow head along it.
 */
using SyncGantt.Models;
using SkiaSharp;

namespace SyncGantt.Components.DependencyRouting;

/// <summary>
/// Draws dependency arrows as simple straight lines between endpoints.
/// </summary>
internal sealed class StraightRoutingStrategy : IDependencyRoutingStrategy
{
    public void DrawArrow(SKCanvas canvas, SKRect predRect, SKRect succRect, TaskDependency dep,
        bool isSelected, DependencyDrawingContext context)
    {
        var (paint, arrowPaint, hitKey, tol) = context.PrepareArrowDrawing(dep, isSelected);
        var (startX, startY, endX, endY) = context.GetEndpoints(dep.Type, predRect, succRect);

        // Recorded as one rectangle padded by tol on each side, at least 2*tol tall even when the
        // line is horizontal.
        context.DrawSegment(canvas, paint, hitKey, tol, startX, startY, endX, endY);

        var (tipX, tipY, dirX, dirY) = ArrowPositionHelper.GetStraightArrowPosition(startX, startY, endX, endY, context.Style.ArrowPosition, context.Style.ArrowSize);
        context.DrawArrowHead(canvas, tipX, tipY, dirX, dirY, arrowPaint);
    }
}
