/*
 * Draws a dependency as a right-angle polyline with rounded corners, choosing one shape per link
 * type. Each Draw method fetches paints and the hit key from the context, builds a waypoint array
 * and hands it to DrawOrthogonalPath. That call draws the rounded path and records one padded hit
 * rectangle per segment. The arrow head is then placed on the same waypoints. FS links get the
 * most cases, including fan-out spacing when several links leave one predecessor and a check for a
 * neighbouring bar. Their geometry lives in ComputeFSWaypoints, which needs no canvas.
 */
using SyncGantt.Models;
using SkiaSharp;

namespace SyncGantt.Components.DependencyRouting;

/// <summary>
/// Draws dependency arrows using right-angle polyline routing with rounded corners.
/// </summary>
internal sealed class OrthogonalRoutingStrategy : IDependencyRoutingStrategy
{
    public void DrawArrow(SKCanvas canvas, SKRect predRect, SKRect succRect, TaskDependency dep,
        bool isSelected, DependencyDrawingContext context)
    {
        // Any type other than SS, FF or SF is routed as FS.
        switch (dep.Type)
        {
            case DependencyType.SS:
                DrawOrthogonalSS(canvas, predRect, succRect, dep, isSelected, context);
                break;
            case DependencyType.FF:
                DrawOrthogonalFF(canvas, predRect, succRect, dep, isSelected, context);
                break;
            case DependencyType.SF:
                DrawOrthogonalSF(canvas, predRect, succRect, dep, isSelected, context);
                break;
            default: // FS
                DrawOrthogonalFS(canvas, predRect, succRect, dep, isSelected, context);
                break;
        }
    }

    private static void DrawOrthogonalFS(SKCanvas canvas, SKRect predRect, SKRect succRect,
        TaskDependency dep, bool isSelected, DependencyDrawingContext context)
    {
        var style = context.Style;
        var (paint, arrowPaint, hitKey, tol) = context.PrepareArrowDrawing(dep, isSelected);

        float startY = predRect.MidY;
        float endY = succRect.MidY;
        bool bothOnSameLine = Math.Abs(startY - endY) < 1f;
        float gap = succRect.Left - predRect.Right;

        // On the same row, a successor starting within the edge padding right of the predecessor
        // gets no line or arrow.
        if (bothOnSameLine && gap >= 0 && gap <= style.TaskEdgePadding)
            return;

        // GetPredSpreadOffset centres sibling links on the shared vertical. With 3 links from one
        // predecessor, indexes 0, 1 and 2 give -6, 0 and +6.
        float spreadOffset = context.GetPredSpreadOffset(dep.PredecessorId, dep.SuccessorId);
        bool hasAdjacentOnRight = context.HasAdjacentTaskOnRight(predRect, dep.PredecessorId);
        // On the same row this is below the lower bar plus clearance. Otherwise it is the midpoint
        // between the bars, pushed past both if it lands within clearance of startY.
        float gapY = context.CalculateGapY(predRect, succRect, startY, endY);
        var waypoints = ComputeFSWaypoints(predRect, succRect, style, spreadOffset, hasAdjacentOnRight, gapY, context.RowHeight);
        context.DrawOrthogonalPath(canvas, paint, hitKey, tol, waypoints);

        var (tipX, tipY, dirX, dirY) = ArrowPositionHelper.GetArrowOnPath(waypoints, context.Style.ArrowPosition, context.Style.ArrowSize);
        context.DrawArrowHead(canvas, tipX, tipY, dirX, dirY, arrowPaint);
    }

    /// <summary>Computes waypoints for an FS orthogonal dependency path. Pure logic, no canvas.</summary>
    internal static SKPoint[] ComputeFSWaypoints(SKRect predRect, SKRect succRect, DependencyLinkStyle style,
        float spreadOffset, bool hasAdjacentOnRight, float gapY, float? rowHeight = null)
    {
        float startX = predRect.Right + style.TaskEdgePadding;
        float startY = predRect.MidY;
        float endX = succRect.Left - style.TaskEdgePadding;
        float endY = succRect.MidY;
        bool bothOnSameLine = Math.Abs(startY - endY) < 1f;
        float gap = succRect.Left - predRect.Right;

        // Same row with room to the right: one straight segment.
        if (bothOnSameLine && startX < endX)
            return new[] { new SKPoint(startX, startY), new SKPoint(endX, endY) };

        // The successor starts left of the predecessor's right edge. The path leaves right by the
        // lead-in and runs just below or above the predecessor. It then returns left of the
        // successor and enters it rightward.
        if (gap < 0)
        {
            // Same formula as the context's MinClearance, falling back to the default row height
            // when none is passed.
            float minClearance = (rowHeight ?? GanttConstants.RowHeight) * GanttConstants.DependencyClearanceRatio;
            float targetGapY = endY >= startY ? predRect.Bottom + minClearance : predRect.Top - minClearance;
            float vertX = startX + style.ArrowLeadIn + spreadOffset;
            // The lead-in column is clamped to x = 2 so it cannot go past the left edge.
            float leadX = Math.Max(endX - style.ArrowLeadIn, 2f);
            return new[] {
                new SKPoint(startX, startY),
                new SKPoint(vertX, startY),
                new SKPoint(vertX, targetGapY),
                new SKPoint(leadX, targetGapY),
                new SKPoint(leadX, endY),
                new SKPoint(endX, endY)
            };
        }

        // There is room for two rounded corners, so a Z shape turns at the midpoint. With startX
        // 100, endX 200 and a CornerRadius of 4, 200 > 108, so midX is 150 plus the spread offset.
        if (endX > startX + style.CornerRadius * 2)
        {
            float midX = (startX + endX) / 2f + spreadOffset;
            return new[] {
                new SKPoint(startX, startY),
                new SKPoint(midX, startY),
                new SKPoint(midX, endY),
                new SKPoint(endX, endY)
            };
        }

        // The successor starts to the right but too close for a Z shape, including same-row gaps
        // just over the padding. When another bar begins right after the predecessor, the stub is
        // dropped so the vertical stays at startX.
        float vertXFs = hasAdjacentOnRight ? startX + spreadOffset : startX + style.MinHorizontalStub + spreadOffset;
        // This equals endX minus the lead-in, clamped to 2, so the last leg enters the successor
        // rightward.
        float leadXFs = Math.Max(succRect.Left - style.ArrowLeadIn - style.TaskEdgePadding, 2f);
        return new[] {
            new SKPoint(startX, startY),
            new SKPoint(vertXFs, startY),
            new SKPoint(vertXFs, gapY),
            new SKPoint(leadXFs, gapY),
            new SKPoint(leadXFs, endY),
            new SKPoint(endX, endY)
        };
    }

    private static void DrawOrthogonalSS(SKCanvas canvas, SKRect predRect, SKRect succRect,
        TaskDependency dep, bool isSelected, DependencyDrawingContext context)
    {
        var style = context.Style;
        var (paint, arrowPaint, hitKey, tol) = context.PrepareArrowDrawing(dep, isSelected);

        float startX = predRect.Left - style.TaskEdgePadding;
        float startY = predRect.MidY;
        float endX = succRect.Left - style.TaskEdgePadding;
        float endY = succRect.MidY;

        SKPoint[] waypoints;
        // Both left edges share a row. The path drops below both bars, moves to just left of the
        // successor, rises and enters rightward.
        if (Math.Abs(startY - endY) < 1f)
        {
            float gapY = Math.Max(predRect.Bottom, succRect.Bottom) + context.MinClearance;
            float vertX = Math.Max(startX - style.MinHorizontalStub, 2f);
            float leadX = Math.Max(endX - style.ArrowLeadIn, 2f);
            waypoints = new[] {
                new SKPoint(startX, startY),
                new SKPoint(vertX, startY),
                new SKPoint(vertX, gapY),
                new SKPoint(leadX, gapY),
                new SKPoint(leadX, endY),
                new SKPoint(endX, endY)
            };
        }
        else
        {
            // One vertical left of the leftmost start edge serves both bars, so both horizontal
            // legs meet their left edges from the left.
            float sharedVertX = Math.Max(Math.Min(startX, endX) - style.MinHorizontalStub, 2f);
            waypoints = new[] {
                new SKPoint(startX, startY),
                new SKPoint(sharedVertX, startY),
                new SKPoint(sharedVertX, endY),
                new SKPoint(endX, endY)
            };
        }

        context.DrawOrthogonalPath(canvas, paint, hitKey, tol, waypoints);

        var (tipX, tipY, dirX, dirY) = ArrowPositionHelper.GetArrowOnPath(waypoints, context.Style.ArrowPosition, context.Style.ArrowSize);
        context.DrawArrowHead(canvas, tipX, tipY, dirX, dirY, arrowPaint);
    }

    private static void DrawOrthogonalFF(SKCanvas canvas, SKRect predRect, SKRect succRect,
        TaskDependency dep, bool isSelected, DependencyDrawingContext context)
    {
        var style = context.Style;
        var (paint, arrowPaint, hitKey, tol) = context.PrepareArrowDrawing(dep, isSelected);

        float startX = predRect.Right + style.TaskEdgePadding;
        float startY = predRect.MidY;
        float endX = succRect.Right + style.TaskEdgePadding;
        float endY = succRect.MidY;

        SKPoint[] waypoints;
        // Same row: out right by the stub, below both bars, over to the right of the successor's
        // end, up, then left into its right edge.
        if (Math.Abs(startY - endY) < 1f)
        {
            float gapY = Math.Max(predRect.Bottom, succRect.Bottom) + context.MinClearance;
            float vertX = startX + style.MinHorizontalStub;
            float leadX = endX + style.ArrowLeadIn;
            waypoints = new[] {
                new SKPoint(startX, startY),
                new SKPoint(vertX, startY),
                new SKPoint(vertX, gapY),
                new SKPoint(leadX, gapY),
                new SKPoint(leadX, endY),
                new SKPoint(endX, endY)
            };
        }
        else
        {
            // One vertical right of the rightmost edge, so the arrow reaches the successor's right
            // edge moving left.
            float sharedVertX = Math.Max(startX, endX) + style.ArrowLeadIn;
            waypoints = new[] {
                new SKPoint(startX, startY),
                new SKPoint(sharedVertX, startY),
                new SKPoint(sharedVertX, endY),
                new SKPoint(endX, endY)
            };
        }

        context.DrawOrthogonalPath(canvas, paint, hitKey, tol, waypoints);

        var (tipX, tipY, dirX, dirY) = ArrowPositionHelper.GetArrowOnPath(waypoints, context.Style.ArrowPosition, context.Style.ArrowSize);
        context.DrawArrowHead(canvas, tipX, tipY, dirX, dirY, arrowPaint);
    }

    private static void DrawOrthogonalSF(SKCanvas canvas, SKRect predRect, SKRect succRect,
        TaskDependency dep, bool isSelected, DependencyDrawingContext context)
    {
        var style = context.Style;
        var (paint, arrowPaint, hitKey, tol) = context.PrepareArrowDrawing(dep, isSelected);

        float startX = predRect.Left - style.TaskEdgePadding;
        float startY = predRect.MidY;
        float endX = succRect.Right + style.TaskEdgePadding;
        float endY = succRect.MidY;

        SKPoint[] waypoints;
        if (Math.Abs(startY - endY) < 1f)
        {
            // In Skia y grows downward, so predRect.Bottom plus clearance is just below the
            // predecessor.
            float aboveY = predRect.Bottom + context.MinClearance;
            float leftX = Math.Max(startX - style.MinHorizontalStub, 2f);
            float toY = endY;
            float toX = endX + style.ArrowLeadIn;
            waypoints = new[] {
                new SKPoint(startX, startY),
                new SKPoint(leftX, startY),
                new SKPoint(leftX, aboveY),
                new SKPoint(toX, aboveY),
                new SKPoint(toX, toY),
                new SKPoint(endX, endY)
            };
        }
        else if (startX > endX + style.ArrowLeadIn)
        {
            // The start lies right of the successor's end by more than the lead-in. A short step
            // left, a vertical, then a leftward run reaches the successor's right edge.
            float toVertX = startX - style.TaskEdgePadding;
            float toTargetY = endY;
            waypoints = new[] {
                new SKPoint(startX, startY),
                new SKPoint(toVertX, startY),
                new SKPoint(toVertX, toTargetY),
                new SKPoint(endX, endY)
            };
        }
        else
        {
            // The successor ends near or past the start. The path goes left of both points,
            // crosses at the gap row to the right of endX, and comes back leftward into it.
            float vertX = Math.Min(startX, endX) - style.TaskEdgePadding;
            float toVertX = endX + style.ArrowLeadIn;
            float gapY = context.CalculateGapY(predRect, succRect, startY, endY);
            waypoints = new[] {
                new SKPoint(startX, startY),
                new SKPoint(vertX, startY),
                new SKPoint(vertX, gapY),
                new SKPoint(toVertX, gapY),
                new SKPoint(toVertX, endY),
                new SKPoint(endX, endY)
            };
        }

        // Same output steps as the other shapes: draw and record hits, then place the head on
        // these waypoints.
        context.DrawOrthogonalPath(canvas, paint, hitKey, tol, waypoints);

        var (tipX, tipY, dirX, dirY) = ArrowPositionHelper.GetArrowOnPath(waypoints, context.Style.ArrowPosition, context.Style.ArrowSize);
        context.DrawArrowHead(canvas, tipX, tipY, dirX, dirY, arrowPaint);
    }
}
