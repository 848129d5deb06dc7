/*
 * Draws short-lived interaction layers over an already painted Gantt surface: a translucent
 * preview of a dragged or resized task bar, row tints for resources that can or cannot take a
 * drop, a dashed current-time line with an optional marker triangle, and a selection rectangle.
 * The constructor builds the persistent paints once, every frame reuses them, and Dispose releases
 * them together, so one instance must outlive many paint passes. Drag and resize previews both
 * turn dates into x by calling the caller's unit function, multiplying by pixels-per-unit and, for
 * drag, subtracting horizontal scroll. Both then pass the rectangle to a shared helper that clips
 * to the viewport before drawing.
 */
using SkiaSharp;
using SyncGantt.Controls;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Services;
using SyncGantt.Components.Skia;

namespace SyncGantt.Components;

/// <summary>
/// 일회성/모달성 인터랙션 오버레이 렌더러. 일반 Gantt orchestrator(GanttChartControl.OnPaint)
/// 는 mouse move 마다 Invalidate() 로 전 surface(그리드/헤더/라벨/차트/배치)를 다시 그리므로,
/// 그 위에 "드래그 중 유령 바 / 리사이즈 미리보기 / 호버 행 / 오늘선 / 러버밴드" 같은 인터랙션
/// 상태를 얹으면 정적 배경까지 매 프레임 재렌더된다. 이 클래스는 GanttChartControl.OnPaint에서
/// 얹던 인터랙션 블록을 추상화해 GanttCanvasRenderer/UserResourceLabelRenderer와 나란한
/// 자체 IDisposable 캐시 지점(_overlayRenderer)으로 옮긴다.
/// </summary>
internal sealed class InteractionOverlayRenderer : IDisposable
{
    /// <summary>
    /// The dash pattern of 4 on and 3 off lives in the OwnedDashedPaint wrapper, so Dispose goes
    /// through the wrapper and not the inner SKPaint.
    /// </summary>
    private readonly OwnedDashedPaint _todayLinePaint;
    private readonly SKPaint _todayFillPaint;
    private readonly SKPaint _movableRowPaint;
    private readonly SKPaint _nonMovableRowPaint;
    private readonly SKPaint _rubberBandFillPaint;
    /// <summary>
    /// Its color is overwritten on every RenderRubberBand call, so the constructor leaves it unset.
    /// </summary>
    private readonly OwnedDashedPaint _rubberBandStrokePaint;

    public InteractionOverlayRenderer()
    {
        // Tint strength comes from the alphas in GanttConstants, not from the parsed colors.
        _movableRowPaint = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColor.Parse("#DBEAFE").WithAlpha(GanttConstants.MovableResourceAlpha) };
        _nonMovableRowPaint = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColor.Parse("#FEE2E2").WithAlpha(GanttConstants.NonMovableResourceAlpha) };
        // Color is left unset here because RenderRubberBand assigns a translucent accent color
        // before each draw.
        _rubberBandFillPaint = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = false };
        // One color feeds both the dashed line and the filled triangle so the two always match.
        var todayColor = SKColor.Parse("#E5484D");
        _todayLinePaint = new OwnedDashedPaint(
            new SKPaint { Style = SKPaintStyle.Stroke, Color = todayColor, StrokeWidth = 1f, IsAntialias = true },
            [4f, 3f]);
        _todayFillPaint = new SKPaint { Style = SKPaintStyle.Fill, Color = todayColor, IsAntialias = true };
        _rubberBandStrokePaint = new OwnedDashedPaint(
            new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 1f, IsAntialias = false },
            [4f, 3f]);
    }

    /// <summary>isDragging 분기 — GanttChartControl.OnPaint의 원본 오버레이 계산을 그대로 옮긴다(숫자/순서 불변).</summary>
    public void RenderDragOverlay(
        SKCanvas canvas,
        Rectangle viewport,
        GanttTask task,
        int dragOffsetY,
        DateTime newStart,
        DateTime newEnd,
        float originalBarTop,
        float originalBarHeight,
        float originalBarWidth,
        Func<DateTime, double> dateTimeToUnits,
        int effectivePixelsPerUnit,
        int scrollX,
        SKColor primaryColor,
        SKColor accentColor,
        TaskBarStyle taskBarStyle)
    {
        // A non-positive height draws nothing, so a degenerate rectangle never reaches the drawing
        // helper.
        if (originalBarHeight <= 0) return;
        // minWidth 2 keeps a normal task visible when its new end lands on or before its new
        // start. The milestone flag is used twice: once to centre the x position and once to draw
        // a diamond instead of a bar.
        var previewRect = ComputeDragOverlayRect(
            viewport, dateTimeToUnits(newStart), dateTimeToUnits(newEnd), effectivePixelsPerUnit,
            scrollX, originalBarTop, originalBarHeight, originalBarWidth, dragOffsetY,
            task.IsMilestoneEffective, minWidth: 2f);
        DrawOverlayRect(canvas, viewport, previewRect, primaryColor, accentColor, taskBarStyle, task.IsMilestoneEffective);
    }

    /// <summary>Drag 오버레이 사각형 순수 계산(ganttLayout.BoundsByTaskId 비의존).</summary>
    internal static SKRect ComputeDragOverlayRect(
        Rectangle viewport,
        double startU,
        double endU,
        int effectivePixelsPerUnit,
        int scrollX,
        float originalBarTop,
        float originalBarHeight,
        float originalBarWidth,
        int dragOffsetY,
        bool isMilestone,
        float minWidth)
    {
        // 일반 태스크는 `Math.Max(minWidth, endX - startX)` 로 폭을 클램프하고, 마일스톤은
        // 고정폭 originalBarWidth 의 중심선 정렬.
        float startX = viewport.X + (float)(startU * effectivePixelsPerUnit) - scrollX;
        // Despite its name, this holds the preview width for both branches. Example: startU 10,
        // ppu 20, viewport.X 100, scrollX 50 gives startX 250; a milestone 12 wide then starts at
        // 244.
        float milestoneWidth;
        if (isMilestone)
        {
            milestoneWidth = originalBarWidth;
            startX = startX - originalBarWidth / 2f;
        }
        else
        {
            // Example: endU 10.05 with the same numbers gives endX 251, so a width of 1 is raised
            // to minWidth.
            var endX = viewport.X + (float)(endU * effectivePixelsPerUnit) - scrollX;
            milestoneWidth = Math.Max(minWidth, endX - startX);
        }
        // Vertically only the pointer offset is added and the height is kept; horizontally the
        // rectangle comes entirely from the new dates.
        var previewTop = originalBarTop + dragOffsetY;
        return SKRect.Create(startX, previewTop, milestoneWidth, originalBarHeight);
    }

    /// <summary>
    /// Draws one preview for each row tile the hit map holds for the task; with no tiles nothing is
    /// drawn.
    /// </summary>
    public void RenderResizeOverlay(
        SKCanvas canvas,
        Rectangle viewport,
        GanttTask task,
        ResizeEdge edge,
        DateTime newStart,
        DateTime newEnd,
        TaskBarHits taskBounds,
        Func<DateTime, double> dateTimeToUnits,
        int effectivePixelsPerUnit,
        SKColor primaryColor,
        SKColor accentColor,
        TaskBarStyle taskBarStyle)
    {
        // 한 태스크가 여러 배치 행으로 나뉘면 각 타일을 동시에 리사이즈 — 타일마다 동일 edge/날짜로 적용.
        foreach (var hit in taskBounds.RowsOf(task.Id))
        {
            // Each tile keeps its own top and height; only one horizontal edge moves, by the same
            // pixel delta on every tile.
            var previewRect = ResizedRect(hit.Rect, task, edge, newStart, newEnd, dateTimeToUnits, effectivePixelsPerUnit);
            // The milestone flag is not passed, so resize previews are always drawn in bar style.
            DrawOverlayRect(canvas, viewport, previewRect, primaryColor, accentColor, taskBarStyle);
        }
    }

    /// <summary>
    /// Works from the unit difference between the new and current date, applied to a rectangle
    /// already in screen space, so it needs no scroll or viewport origin.
    /// </summary>
    private static SKRect ResizedRect(
        SKRect originalRect,
        GanttTask task,
        ResizeEdge edge,
        DateTime newStart,
        DateTime newEnd,
        Func<DateTime, double> dateTimeToUnits,
        int effectivePixelsPerUnit)
    {
        // 좌/우 edge 만 계산하고 top 는 원본을 유지한다.
        float previewLeft;
        float previewRight;

        // Any edge value other than Left is handled as a right-edge resize.
        if (edge == ResizeEdge.Left)
        {
            double previewStartU = dateTimeToUnits(newStart);
            double originalStartU = dateTimeToUnits(task.StartDate);
            // Example: newStart two units before StartDate at ppu 30 moves the left edge 60 px to
            // the left.
            previewLeft = originalRect.Left + (float)((previewStartU - originalStartU) * effectivePixelsPerUnit);
            previewRight = originalRect.Right;
        }
        else
        {
            double previewEndU = dateTimeToUnits(newEnd);
            double originalEndU = dateTimeToUnits(task.EndDate);
            previewLeft = originalRect.Left;
            previewRight = originalRect.Right + (float)((previewEndU - originalEndU) * effectivePixelsPerUnit);
        }

        // If the left edge is dragged past the right edge, the width becomes 2 anchored at the new
        // left. Example: left 300, right 280 gives a 2 px sliver at 300.
        var previewWidth = Math.Max(2f, previewRight - previewLeft);
        return SKRect.Create(previewLeft, originalRect.Top, previewWidth, originalRect.Height);
    }

    /// <summary>
    /// Uses per-row layouts when they are supplied (variable row heights); otherwise it assumes
    /// uniform rows in the order of the resource list.
    /// </summary>
    public void RenderMovableResourceHighlight(
        SKCanvas canvas,
        Rectangle viewport,
        int rowHeight,
        ISet<int> movableResourceIds,
        IList<Resource> resources,
        List<RowLayoutInfo>? rowLayouts,
        int scrollY,
        bool tintNonMovable)
    {
        // The clip is released when the method exits, so it also covers the early return in the
        // layout branch.
        using var clip = new ClipScope(canvas, viewport);
        if (rowLayouts != null)
        {
            foreach (var layout in rowLayouts)
            {
                var rowTop = viewport.Y + layout.RowTop - scrollY;
                var rowHeightEffective = layout.RowHeight;
                // Skips rows that lie wholly above or below the viewport; rows that only touch an
                // edge are still drawn.
                if (rowTop + rowHeightEffective < viewport.Y || rowTop > viewport.Y + viewport.Height) continue;
                var isMovable = movableResourceIds.Contains(layout.ResourceId);
                // When tintNonMovable is false, only movable rows get a tint.
                if (!isMovable && !tintNonMovable) continue;
                var paint = isMovable ? _movableRowPaint : _nonMovableRowPaint;
                canvas.DrawRect(viewport.X, rowTop, viewport.Width, rowHeightEffective, paint);
            }
            // Returns here so the uniform-row path does not paint over the layout rows a second
            // time.
            return;
        }

        // Clamping to 1 prevents division by zero when rowHeight is zero or negative.
        var safeRowHeight = Math.Max(1, rowHeight);
        // Example: scrollY 250 and row height 40 give first row 6 and offsetY 10, so that row
        // starts 10 px above the viewport.
        var firstVisibleRow = Math.Max(0, scrollY / safeRowHeight);
        var offsetY = scrollY % safeRowHeight;
        // The extra 2 rows cover partial rows at both edges; a viewport 300 tall yields 9
        // iterations.
        var visibleRowCount = viewport.Height / safeRowHeight + 2;
        for (var i = 0; i < visibleRowCount && firstVisibleRow + i < resources.Count; i++)
        {
            var resourceIndex = firstVisibleRow + i;
            var y = viewport.Y + i * safeRowHeight - offsetY;
            if (y + safeRowHeight < viewport.Y || y > viewport.Y + viewport.Height) continue;
            // Resources are looked up by position, so the list order must match the on-screen row
            // order.
            var isMovable = movableResourceIds.Contains(resources[resourceIndex].Id);
            if (!isMovable && !tintNonMovable) continue;
            var paint = isMovable ? _movableRowPaint : _nonMovableRowPaint;
            canvas.DrawRect(viewport.X, y, viewport.Width, safeRowHeight, paint);
        }
    }

    public void RenderTodayLine(
        SKCanvas canvas,
        Rectangle viewport,
        bool withTriangle,
        bool showTodayLine,
        DateTime viewStart,
        DateTime viewEnd,
        Func<DateTime, double> dateTimeToUnitPosition,
        int effectivePixelsPerUnit,
        int scrollX)
    {
        if (!showTodayLine) return;
        // Reads local time, and DateTime comparisons ignore Kind, so viewStart and viewEnd must
        // also be local values to place the line correctly.
        var today = DateTime.Now;
        if (today < viewStart || today > viewEnd) return;
        var x = viewport.X + (float)(dateTimeToUnitPosition(today) * effectivePixelsPerUnit) - scrollX;
        // A line scrolled outside the viewport returns early, which is why no clip scope is needed
        // here.
        if (x < viewport.X || x > viewport.X + viewport.Width) return;
        canvas.DrawLine(x, viewport.Y, x, viewport.Y + viewport.Height, _todayLinePaint.Paint);
        if (!withTriangle) return;
        // Both the triangle's fixed offset from the viewport top and its size are set in this
        // method rather than taken from shared constants.
        var triangleY = viewport.Y + 48f;
        const float TriangleHeight = 5f;
        using var trianglePath = new SKPath();
        // Builds a downward-pointing triangle 10 px wide and 5 px tall with its tip on the line.
        trianglePath.MoveTo(x - TriangleHeight, triangleY);
        trianglePath.LineTo(x + TriangleHeight, triangleY);
        trianglePath.LineTo(x, triangleY + TriangleHeight);
        trianglePath.Close();
        canvas.DrawPath(trianglePath, _todayFillPaint);
    }

    public void RenderRubberBand(SKCanvas canvas, Rectangle viewport, SKRect rect, SKColor accentColor)
    {
        // Empty or inverted rectangles draw nothing, so the caller must normalise the rectangle so
        // that width and height are positive.
        if (rect.Width <= 0 || rect.Height <= 0) return;
        using var clip = new ClipScope(canvas, viewport);
        // Alpha 38 of 255 makes the fill about 15% opaque; the shared paint is recoloured on each
        // call.
        _rubberBandFillPaint.Color = accentColor.WithAlpha((byte)38);
        canvas.DrawRect(rect, _rubberBandFillPaint);
        // The stroke is drawn after the fill so the dashed border sits on top.
        _rubberBandStrokePaint.Paint.Color = accentColor;
        canvas.DrawRect(rect, _rubberBandStrokePaint.Paint);
    }

    /// <summary>
    /// The fill and stroke paints are created and disposed on each call, separately from the cached
    /// paints; the fill uses alpha 160 of the primary color.
    /// </summary>
    private static void DrawOverlayRect(
        SKCanvas canvas,
        Rectangle viewport,
        SKRect rect,
        SKColor primaryColor,
        SKColor accentColor,
        TaskBarStyle taskBarStyle,
        bool isMilestone = false)
    {
        using var clip = new ClipScope(canvas, viewport);
        using var fill = new SKPaint { Color = primaryColor.WithAlpha(160), Style = SKPaintStyle.Fill, IsAntialias = true };
        using var stroke = new SKPaint { Color = accentColor, Style = SKPaintStyle.Stroke, StrokeWidth = 2, IsAntialias = true };
        // The diamond is centred on the rectangle's MidX and sized from its top and height, so the
        // width chosen for a milestone only affects the centre.
        if (isMilestone)
        {
            // 마일스톤(다이아몬드) 드래그 미리보기 — 사각 오버레이는 다이아 모양과 맞지 않아
            // centerX 중심 다이아몬드로 표시.
            var diamond = TaskBarShapeHelper.GetMilestoneRect(rect.MidX, rect.Top, rect.Height, GanttConstants.MilestoneDiamondSize);
            var path = TaskBarShapeHelper.CreateDiamondPath(diamond);
            canvas.DrawPath(path, fill);
            canvas.DrawPath(path, stroke);
            return;
        }
        // Fill first, then outline, both using the same bar style so the outline follows the
        // filled shape.
        TaskBarShapeHelper.DrawStyledRect(canvas, rect, fill, taskBarStyle);
        TaskBarShapeHelper.DrawStyledRect(canvas, rect, stroke, taskBarStyle);
    }

    /// <summary>
    /// Releases the six cached paints; the per-call paints in DrawOverlayRect are disposed where
    /// they are created.
    /// </summary>
    public void Dispose()
    {
        _todayLinePaint.Dispose();
        _todayFillPaint.Dispose();
        _movableRowPaint.Dispose();
        _nonMovableRowPaint.Dispose();
        _rubberBandFillPaint.Dispose();
        _rubberBandStrokePaint.Dispose();
    }
}
