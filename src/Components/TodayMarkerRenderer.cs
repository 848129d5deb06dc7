/*
 * Draws a marker for the current local time on a timeline canvas: a dashed vertical line with an
 * optional triangle below the header, or a dot centred over today's column. Both methods draw
 * nothing when the marker is off, when now lies outside the view range, or when the computed
 * position falls outside the viewport. The paints and path are built once, reused on every draw
 * and released in Dispose.
 */
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using System;
using System.Drawing;

namespace SyncGantt.Components;

internal sealed class TodayMarkerRenderer : IDisposable
{
    private readonly OwnedDashedPaint _linePaint;
    private readonly SKPaint _fillPaint;
    private readonly SKPath _trianglePath = new SKPath();

    public bool ShowTodayLine { get; set; } = true;

    public TodayMarkerRenderer()
    {
        SKColor color = SKColor.Parse("#E5484D");
        var paint = new SKPaint { Style = SKPaintStyle.Stroke, Color = color, StrokeWidth = 1f, IsAntialias = true };
        // The stroke paint is handed to the dashed wrapper, and Dispose releases it through that
        // wrapper rather than directly.
        _linePaint = new OwnedDashedPaint(paint, stackalloc float[] { GanttConstants.TodayLineDashLength, GanttConstants.TodayLineDashGap });
        _fillPaint = new SKPaint { Style = SKPaintStyle.Fill, Color = color, IsAntialias = true };
    }

    public void RenderLine(SKCanvas canvas, Rectangle viewport, ITimelineScale scale, int effectivePixelsPerUnit, int scrollX, DateTime viewStart, DateTime viewEnd, bool withTriangle)
    {
        if (!ShowTodayLine)
            return;
        var now = DateTime.Now;
        if (now < viewStart || now > viewEnd)
            return;

        // The pixel position accounts for the scroll offset, so it can land outside the viewport
        // even when now is inside the view range.
        float x = scale.DateToPixel(now, viewport.X, effectivePixelsPerUnit, scrollX);
        if (x < viewport.X || x > viewport.X + viewport.Width)
            return;

        canvas.DrawLine(x, viewport.Y, x, viewport.Y + viewport.Height, _linePaint.Paint);

        if (withTriangle)
        {
            // The triangle points down, with its base on the header's bottom edge; for size 5 at x
            // = 100 the corners are (95, base), (105, base) and (100, base + 5).
            float baselineY = viewport.Y + GanttConstants.HeaderHeight;
            float triangleSize = GanttConstants.TodayLineTriangleSize;
            // Reset clears the previous call's triangle, so the reused path never holds more than
            // one.
            _trianglePath.Reset();
            _trianglePath.MoveTo(x - triangleSize, baselineY);
            _trianglePath.LineTo(x + triangleSize, baselineY);
            _trianglePath.LineTo(x, baselineY + triangleSize);
            _trianglePath.Close();
            canvas.DrawPath(_trianglePath, _fillPaint);
        }
    }

    public void RenderCircle(SKCanvas canvas, Rectangle viewport, ITimelineScale scale, int effectivePixelsPerUnit, int scrollX, DateTime viewStart, DateTime viewEnd)
    {
        if (!ShowTodayLine)
            return;
        var now = DateTime.Now;
        if (now < viewStart || now > viewEnd)
            return;

        var todayStart = now.Date;
        var todayEnd = todayStart.AddDays(1);
        float x1 = scale.DateToPixel(todayStart, viewport.X, effectivePixelsPerUnit, scrollX);
        float x2 = scale.DateToPixel(todayEnd, viewport.X, effectivePixelsPerUnit, scrollX);
        float centerX = (x1 + x2) / 2f;
        // The radius margin keeps a dot that only partly overlaps the viewport edge.
        if (centerX < viewport.X - GanttConstants.TodayDotRadius || centerX > viewport.X + viewport.Width + GanttConstants.TodayDotRadius)
            return;

        // The dot keeps 1 px clear on each side of the column; a 20 px column allows a radius up
        // to 9.
        float radius = Math.Min(GanttConstants.TodayDotRadius, (x2 - x1) / 2f - 1f);
        // A column narrower than 6 px, the least width a header label is given
        // (TimelineUnitThresholds.MinLabelWidth), has no room for the dot.
        if (radius < 2f)
            return;

        float centerY = viewport.Y + GanttConstants.HeaderHeight - 6f;
        canvas.DrawCircle(centerX, centerY, radius, _fillPaint);
    }

    public void Dispose()
    {
        _linePaint.Dispose();
        _fillPaint.Dispose();
        _trianglePath.Dispose();
    }
}
