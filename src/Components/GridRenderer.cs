/*
 * Draws the body grid: vertical lines at timeline unit boundaries and horizontal row separators.
 * The three render methods all send vertical lines through DrawVerticalLines. It walks unit by
 * unit from the scrolled-in start to viewEnd and keeps lines by the requested set: every unit,
 * only non-midnight units, or only midnight date boundaries with a closing line at viewEnd. The
 * two paints are reused across calls, have their color reset on each call, and are released by
 * Dispose.
 */
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;

namespace SyncGantt.Components;

internal sealed class GridRenderer : IDisposable
{
    private readonly SKPaint _gridPaint = new()
    {
        Style = SKPaintStyle.Stroke,
        StrokeWidth = GanttConstants.GridLineStrokeWidth,
        IsAntialias = true
    };
    private readonly SKPaint _dateBoundaryPaint = new()
    {
        Style = SKPaintStyle.Fill
    };

    public void Render(SKCanvas canvas, System.Drawing.Rectangle viewport,
        ITimelineScale scale, DateTime viewStart, DateTime viewEnd,
        int scrollX, int scrollY, int pixelsPerUnit, int rowCount, int rowHeight,
        SKColor gridColor, bool excludeDateBoundaries = false)
    {
        _gridPaint.Color = gridColor;
        DrawVerticalLines(canvas, viewport, scale, viewEnd, scrollX, pixelsPerUnit, _gridPaint,
            excludeDateBoundaries ? VerticalLineSet.TimeGridOnly : VerticalLineSet.AllUnits);

        // Row height is floored at 1 so the division and modulo below cannot divide by zero.
        rowHeight = Math.Max(1, rowHeight);
        var firstRow = Math.Max(0, scrollY / rowHeight);
        var visibleHeight = viewport.Height;
        // Two extra rows cover partial rows at the top and bottom when scrolled mid-row; e.g.
        // height 100, rowHeight 24, scrollY 30 gives firstRow 1, rowOffset 6 and visibleRows 6.
        var visibleRows = visibleHeight / rowHeight + 2;
        var rowOffset = scrollY % rowHeight;

        for (var i = 0; i <= visibleRows; i++)
        {
            var globalRow = firstRow + i;
            // Lines run up to index rowCount inclusive, so the line under the last row is drawn
            // too.
            if (globalRow > rowCount) break;

            var y = viewport.Y + i * rowHeight - rowOffset;
            if (y > viewport.Y + viewport.Height) break;
            // When scrolled mid-row, the first line can sit above the viewport and is skipped
            // rather than clamped.
            if (y < viewport.Y) continue;

            canvas.DrawLine(viewport.X, y, viewport.X + viewport.Width, y, _gridPaint);
        }
    }

    public void RenderTimeGrid(SKCanvas canvas, System.Drawing.Rectangle viewport,
        ITimelineScale scale, DateTime viewEnd,
        int scrollX, int pixelsPerUnit, SKColor gridColor)
    {
        _gridPaint.Color = gridColor;
        DrawVerticalLines(canvas, viewport, scale, viewEnd, scrollX, pixelsPerUnit,
            _gridPaint, VerticalLineSet.TimeGridOnly);
    }

    public void RenderDateBoundaries(SKCanvas canvas, System.Drawing.Rectangle viewport,
        ITimelineScale scale, DateTime viewEnd,
        int scrollX, int pixelsPerUnit, SKColor boundaryColor, SKColor unitColor)
    {
        // Time-series levels color the midnight lines with boundaryColor; other levels use
        // unitColor.
        _dateBoundaryPaint.Color = TimeAxisTickMath.IsTimeSeries(scale.Level)
            ? boundaryColor
            : unitColor;
        DrawVerticalLines(canvas, viewport, scale, viewEnd, scrollX, pixelsPerUnit,
            _dateBoundaryPaint, VerticalLineSet.DateBoundariesOnly);
    }

    /// <summary>
    /// A unit start at exactly midnight counts as a date boundary.
    /// </summary>
    private static bool IsDateBoundary(DateTime unitStart)
        => unitStart.TimeOfDay == TimeSpan.Zero;

    // 닫는 경계선 픽셀이 viewEnd 픽셀과 이 오차 이내이면 닫는 선으로 본다.
    private const float ClosingBoundaryTolerancePx = 0.01f;

    // 닫는 선은 뷰포트 오른쪽 끝보다 1px 밖까지 허용한다.
    private const float TimelineEndOvershootPx = 1f;

    private static void DrawVerticalLines(SKCanvas canvas,
        System.Drawing.Rectangle viewport,
        ITimelineScale scale,
        DateTime viewEnd,
        int scrollX,
        int pixelsPerUnit,
        SKPaint paint,
        VerticalLineSet lines)
    {
        // Only the date-boundary set closes the timeline: its loop includes viewEnd itself and may
        // draw one line just past the right edge.
        var closeTimelineAtViewEnd = lines == VerticalLineSet.DateBoundariesOnly;
        var thresholds = TimelineUnitThresholds.For(pixelsPerUnit);
        var level = scale.Level;
        var isTimeSeries = TimeAxisTickMath.IsTimeSeries(level);
        // The scroll offset becomes a fractional unit position and is then snapped back to that
        // unit's start, so the first boundary, possibly left of the viewport, is included.
        var startUnit = (double)scrollX / Math.Max(1, pixelsPerUnit);
        var start = scale.UnitPositionToDateTime(startUnit);
        var unitStart = scale.GetUnitStart(start);
        var lastLinePixel = float.NegativeInfinity;
        // 타임라인 닫는 선: viewEnd 위치.
        var boundaryPixel = closeTimelineAtViewEnd
            ? scale.DateToPixel(viewEnd, viewport.X, pixelsPerUnit, scrollX)
            : float.NaN;

        while (closeTimelineAtViewEnd ? unitStart <= viewEnd : unitStart < viewEnd)
        {
            var linePixel = scale.DateToPixel(unitStart, viewport.X, pixelsPerUnit, scrollX);
            // The walk stops past the right edge, except for the closing line at viewEnd's pixel
            // when it lies within 1px beyond the viewport.
            if (linePixel > viewport.Right && !(closeTimelineAtViewEnd
                && linePixel >= boundaryPixel - ClosingBoundaryTolerancePx
                && linePixel <= viewport.Right + TimelineEndOvershootPx))
            {
                break;
            }

            var unitEnd = scale.GetUnitEndExclusive(unitStart);
            // A unit end that does not advance would loop forever, so the walk steps one tick
            // instead.
            if (unitEnd <= unitStart)
            {
                unitEnd = unitStart.AddTicks(1);
            }

            var unitSlotWidth = scale.DateToPixel(unitEnd, viewport.X, pixelsPerUnit, scrollX)
                                - linePixel;
            var isDateBoundary = IsDateBoundary(unitStart);
            // Date boundaries draw only midnight units strictly right of the left edge. The other
            // sets draw units inside the viewport and skip midnight in the time-only set. They
            // also keep only Group-tier ticks on time-series levels, and only units wide enough to
            // own a separator.
            var drawSeparatorLine = closeTimelineAtViewEnd
                ? isDateBoundary && linePixel > viewport.X
                : lines != VerticalLineSet.DateBoundariesOnly
                    && linePixel >= viewport.X
                    && (lines == VerticalLineSet.AllUnits || !isDateBoundary)
                    && (!isTimeSeries
                        || TimeAxisTickMath.TierFor(level, unitStart) == TimeAxisTier.Group)
                    && thresholds.CanOwnSeparator(unitSlotWidth);

            // 직전에 그린 선과 너무 가까운 경계는 생략한다.
            if (drawSeparatorLine && thresholds.ClearsLastLine(linePixel, lastLinePixel))
            {
                if (closeTimelineAtViewEnd)
                {
                    // The line at viewEnd is emphasized; earlier date lines are plain device-pixel
                    // lines kept inside the clip.
                    var emphasized = linePixel >= boundaryPixel - ClosingBoundaryTolerancePx;
                    DevicePixelLine.FillVertical(canvas, linePixel,
                        viewport.Y, viewport.Y + viewport.Height, paint,
                        emphasized, keepInsideClip: true);
                }
                else
                {
                    canvas.DrawLine(linePixel, viewport.Y, linePixel, viewport.Y + viewport.Height,
                        paint);
                }

                // Only drawn lines update lastLinePixel, so spacing is measured from the last line
                // actually drawn.
                lastLinePixel = linePixel;
            }

            // The next unit starts where this one ended, whatever length the scale reports.
            unitStart = unitEnd;
        }
    }

    private enum VerticalLineSet
    {
        AllUnits,
        TimeGridOnly,
        DateBoundariesOnly
    }

    public void Dispose()
    {
        _gridPaint.Dispose();
        _dateBoundaryPaint.Dispose();
    }
}
