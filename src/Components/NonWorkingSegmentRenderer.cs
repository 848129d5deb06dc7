/*
 * Draws a Gantt task bar split around non-working time, using non-working periods that were
 * computed elsewhere. RenderTask turns the clamped task range into working date segments with
 * CalculateWorkingSegments, maps them to pixels, and then draws them in the display mode chosen by
 * SetStyle: lines across the gaps, an outline over the whole span, or a low-height base bar under
 * full-height segments. Progress is then laid across the segments, and prepare/teardown portions
 * are tinted inside each segment. While drawing, any leading and trailing segment gaps are clipped
 * out of the canvas. The three paints are owned by the instance and reused on every call, so
 * SetStyle should run before rendering and Dispose releases them once.
 */
#pragma warning disable IDE0057 // Range operator can be simplified - net48 has no support for range indexing
using System;
using System.Collections.Generic;
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Services;

namespace SyncGantt.Components;

/// <summary>
/// Renders non-working time segments for Gantt tasks.
/// 
/// This renderer handles the visual display of work-hour computation results.
/// It is configured via NonWorkingSegmentStyle and supports multiple display modes:
/// Line, Gap, Outline, and LowHeight.
/// 
/// Rendering assumptions:
/// - All rendering is done during OnRender paint phase
/// - No recalculation happens here - only visualization of cached results
/// - Dispose() must be called when the renderer is no longer needed to release SKPaint resources
/// </summary>
internal sealed class NonWorkingSegmentRenderer : IDisposable
{
    /// <summary>
    /// Dashed stroke used by Line mode, both for the gaps between segments and for fully
    /// non-working tasks; its width and dash pattern are set in SetStyle.
    /// </summary>
    private readonly OwnedDashedPaint _linePaint = new(new SKPaint
    {
        Style = SKPaintStyle.Stroke,
        IsAntialias = true,
        StrokeWidth = 1f
    });
    /// <summary>
    /// Stroke used by Outline mode, both for the overlay over working segments and for the outline
    /// of a fully non-working task.
    /// </summary>
    private readonly SKPaint _outlinePaint = new()
    {
        Style = SKPaintStyle.Stroke,
        IsAntialias = true,
        StrokeWidth = 1f
    };
    /// <summary>
    /// Fill used for the low-height base bar; its color is copied from the caller's bar paint on
    /// each draw.
    /// </summary>
    private readonly SKPaint _lowHeightPaint = new()
    {
        Style = SKPaintStyle.Fill,
        IsAntialias = true
    };
    
    /// <summary>
    /// Mode, color, alpha and height ratio are read from this field at draw time, so a SetStyle
    /// call takes effect on the next render.
    /// </summary>
    private NonWorkingSegmentStyle _style = NonWorkingSegmentStyle.Default;
    /// <summary>
    /// Applies to every task unless the task has its own BarStyleOverride.
    /// </summary>
    public TaskBarStyle TaskBarStyle { get; set; } = TaskBarStyle.Default;
    /// <summary>
    /// Passed to ProgressBarGeometry.Apply for every progress rectangle drawn by this renderer.
    /// </summary>
    public ProgressBarLayout ProgressBarLayout { get; set; } = new();
    /// <summary>
    /// Makes repeated Dispose calls no-ops.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Gets whether non-working segment display is enabled.
    /// </summary>
    public bool IsEnabled => _style.DisplayMode != NonWorkingDisplayMode.None;

    /// <summary>
    /// Sets the visual style for non-working segment rendering.
    /// </summary>
    public void SetStyle(NonWorkingSegmentStyle style)
    {
        // Stroke width and dash are copied into the paints below, so they reflect the style as of
        // this call, not later changes to the style.
        _style = style;
        
        _linePaint.Paint.StrokeWidth = style.StrokeWidth;
        // An empty span turns dashing off, so a non-dashed style draws a solid line.
        _linePaint.SetDash(style.IsDashed
            ? [style.DashLength, style.DashGap]
            : ReadOnlySpan<float>.Empty);
        
        // The outline takes only the width; it is never dashed.
        _outlinePaint.StrokeWidth = style.StrokeWidth;
    }

    /// <summary>
    /// Renders non-working segments for a task.
    /// Called during the paint phase to visualize cached non-working time computation results.
    /// </summary>
    public SKRect RenderTask(
        SKCanvas canvas,
        ITimelineScale scale,
        GanttTask task,
        DateTime clampedStart,
        DateTime clampedEnd,
        IReadOnlyList<(DateTime Start, DateTime End)> nonWorkingPeriods,
        float taskStartX,
        float taskEndX,
        float taskY,
        float taskH,
        int pixelsPerUnit,
        int scrollX,
        SKColor primaryColor,
        SKPaint barPaint,
        SKPaint progressPaint)
    {
        // A per-task bar style wins over the renderer-wide TaskBarStyle.
        var effectiveBarStyle = task.BarStyleOverride ?? TaskBarStyle;
        // A null boundary means no tinted prepare or teardown part is drawn on that side.
        float? prepareEndX = null;
        float? teardownStartX = null;
        // Explicit segment windows take priority; the duration fallback below runs only when the
        // task has none.
        if (task.EffectiveSegmentWindows is { } segWin)
        {
            if (segWin.Prepare is { } prep)
                prepareEndX = scale.DateToPixel(prep.End, 0, pixelsPerUnit, scrollX);
            if (segWin.Teardown is { } teard)
                teardownStartX = scale.DateToPixel(teard.Start, 0, pixelsPerUnit, scrollX);
        }
        else
        {
            // Fallback durations are measured from the task's own StartDate/EndDate, not the
            // clamped range. Example: start 08:00 with 2h prepare gives a prepare boundary at
            // 10:00.
            var prepDur = task.PrepareDuration ?? TimeSpan.Zero;
            var teardDur = task.TeardownDuration ?? TimeSpan.Zero;
            // Zero or negative durations leave the boundary null, so no tint is drawn.
            if (prepDur > TimeSpan.Zero)
                prepareEndX = scale.DateToPixel(task.StartDate + prepDur, 0, pixelsPerUnit, scrollX);
            if (teardDur > TimeSpan.Zero)
                teardownStartX = scale.DateToPixel(task.EndDate - teardDur, 0, pixelsPerUnit, scrollX);
        }

        // Calculate working segments by excluding non-working periods
        var workingSegments = CalculateWorkingSegments(clampedStart, clampedEnd, nonWorkingPeriods);
        
        // No working segment remains when the periods cover the whole clamped range, or when the
        // clamped range is empty.
        if (workingSegments.Count == 0)
        {
            // Task is entirely non-working - use full-task spacing for the non-working indicator
            RenderFullNonWorkingTask(canvas, task, taskStartX, taskEndX, taskY, taskH, primaryColor, barPaint, effectiveBarStyle);
            // In this case the reported bounds are the full task span passed in by the caller.
            return SKRect.Create(taskStartX, taskY, taskEndX - taskStartX, taskH);
        }

        // Convert segments to pixel coordinates
        var segmentPixels = new List<(float StartX, float EndX)>(workingSegments.Count);
        foreach (var segment in workingSegments)
        {
            // Segment edges are converted with the same zero offset as the prepare/teardown
            // boundaries, so both sets of values are comparable in DrawSegmentBar.
            var segStartX = scale.DateToPixel(segment.Start, 0, pixelsPerUnit, scrollX);
            var segEndX = scale.DateToPixel(segment.End, 0, pixelsPerUnit, scrollX);
            // Ensure minimum width of 2px so short working segments between gaps are still visible
            var segWidth = Math.Max(segEndX - segStartX, 2f);
            // The widened widths also feed RenderProgress, so progress is shared out over the
            // drawn widths, not the true durations.
            segmentPixels.Add((segStartX, segStartX + segWidth));
        }

        // Safe to index here because the empty case returned above.
        var firstStartX = segmentPixels[0].StartX;
        var lastEndX = segmentPixels[^1].EndX;

        // Clip out the leading and trailing segment gaps so they stay cleanly visible
        // even when the main bar uses rounded caps or shadows across the full task span.
        var clipSave = BeginSegmentGapClip(canvas, task, scale, taskY, taskH, pixelsPerUnit, scrollX);
        // The finally block restores the clip even on the early return from the LowHeight branch.
        try
        {
            // LowHeight draws one short bar across the whole first-to-last span, covering the
            // gaps, and then full-height segment bars over it.
            if (_style.DisplayMode == NonWorkingDisplayMode.LowHeight)
            {
                // Example: taskH 20 and HeightRatio 0.3 give a 6px bar aligned to the bottom, with
                // lowY = taskY + 14.
                var lowHeight = taskH * _style.HeightRatio;
                var lowY = taskY + taskH - lowHeight;
                var lowRect = SKRect.Create(firstStartX, lowY, lastEndX - firstStartX, lowHeight);
                // The base bar takes the bar's color, so only its height sets it apart.
                _lowHeightPaint.Color = barPaint.Color;
                DrawBar(canvas, lowRect, _lowHeightPaint, effectiveBarStyle);

                // Draw working segment bars on top of low-height marker
                foreach (var (startX, endX) in segmentPixels)
                {
                    var segRect = SKRect.Create(startX, taskY, endX - startX, taskH);
                    DrawSegmentBar(canvas, segRect, barPaint, effectiveBarStyle, prepareEndX, teardownStartX);
                }

                // Render progress for working segments
                if (task.Progress > 0)
                {
                    RenderLowHeightProgress(canvas, segmentPixels, taskY, taskH, lowY, lowHeight, task.Progress, progressPaint, effectiveBarStyle);
                }

                // Reported bounds span from the first segment start to the last segment end.
                return SKRect.Create(firstStartX, taskY, lastEndX - firstStartX, taskH);
            }

            // Draw segments with gaps (or bars) between non-working periods
            float? lastEnd = null;
            foreach (var (startX, endX) in segmentPixels)
            {
                // No gap is drawn when segments touch or overlap, for example after the 2px
                // minimum widening.
                if (lastEnd.HasValue && startX > lastEnd.Value)
                {
                    // RenderGap draws only in Line mode; other modes leave the gap empty here.
                    RenderGap(canvas, lastEnd.Value, startX, taskY, taskH, primaryColor);
                }

                var segRect = SKRect.Create(startX, taskY, endX - startX, taskH);
                DrawSegmentBar(canvas, segRect, barPaint, effectiveBarStyle, prepareEndX, teardownStartX);
                lastEnd = endX;
            }

            // Render progress for working segments
            if (task.Progress > 0)
            {
                // Progress is drawn after all segment bars so that it sits on top of them.
                RenderProgress(canvas, segmentPixels, taskY, taskH, task.Progress, progressPaint, effectiveBarStyle);
            }

            // Optional outline overlay across entire task span
            if (_style.DisplayMode == NonWorkingDisplayMode.Outline)
            {
                // The outline is drawn last so that it stays visible over the bars and the
                // progress.
                RenderOutline(canvas, firstStartX, lastEndX, taskY, taskH, primaryColor, effectiveBarStyle);
            }
        }
        finally
        {
            // -1 is the sentinel for "nothing was saved".
            if (clipSave >= 0)
            {
                // Drops both clip-out operations at once, returning the canvas to its state before
                // Save.
                canvas.RestoreToCount(clipSave);
            }
        }

        // These bounds can differ from taskStartX/taskEndX when the range starts or ends in
        // non-working time.
        return SKRect.Create(firstStartX, taskY, lastEndX - firstStartX, taskH);
    }

    /// <summary>
    /// Removes the task's leading and trailing gap windows from the clip, so bar caps or shadows
    /// drawn across the full span do not paint over them.
    /// </summary>
    private static int BeginSegmentGapClip(
        SKCanvas canvas,
        GanttTask task,
        ITimelineScale scale,
        float taskY,
        float taskH,
        int pixelsPerUnit,
        int scrollX)
    {
        // Subtracts one gap window, converted to pixels over the task's row height, from the
        // current clip.
        static void ClipOut(
            SKCanvas canvas,
            ITimelineScale scale,
            float taskY,
            float taskH,
            int pixelsPerUnit,
            int scrollX,
            TaskTimeWindow? gap)
        {
            // A missing window clips nothing.
            if (gap is not { } g)
            {
                return;
            }

            float left = scale.DateToPixel(g.Start, 0, pixelsPerUnit, scrollX);
            float right = scale.DateToPixel(g.End, 0, pixelsPerUnit, scrollX);
            // Windows with zero or reversed pixel width are skipped.
            if (right <= left)
            {
                return;
            }

            // Difference removes the rectangle from the clip; without antialiasing the cut has
            // hard pixel edges.
            canvas.ClipRect(
                new SKRect(left, taskY, right, taskY + taskH),
                SKClipOperation.Difference,
                antialias: false);
        }

        var segmentWindows = task.EffectiveSegmentWindows;
        // A canvas state is saved only when the windows report a gap, so callers restore only in
        // that case.
        if (segmentWindows is not { HasGap: true })
        {
            return -1;
        }

        // Both clip-outs sit inside this one save, so a single RestoreToCount undoes them
        // together.
        var saveCount = canvas.Save();
        ClipOut(canvas, scale, taskY, taskH, pixelsPerUnit, scrollX, segmentWindows.LeadingGap);
        ClipOut(canvas, scale, taskY, taskH, pixelsPerUnit, scrollX, segmentWindows.TrailingGap);
        return saveCount;
    }

    /// <summary>
    /// Splits one segment into up to three parts: prepare tone, main color, and teardown tone.
    /// </summary>
    private static void DrawSegmentBar(
        SKCanvas canvas,
        SKRect segRect,
        SKPaint barPaint,
        TaskBarStyle style,
        float? prepareEndX,
        float? teardownStartX)
    {
        // With neither boundary present, the segment is drawn as one plain bar.
        if (!prepareEndX.HasValue && !teardownStartX.HasValue)
        {
            DrawBar(canvas, segRect, barPaint, style);
            return;
        }

        var primaryColor = barPaint.Color;
        // Both the prepare and teardown parts use the same tone, derived from the bar color.
        var prepareColor = TaskBarPaintingPipeline.ResolvePrepareTeardownTone(primaryColor);
        // Example: segment 100..200 with prepareEndX 150 and teardownStartX 180 gives parts
        // 100–150, 150–180 and 180–200. A missing boundary collapses its part to zero width, and
        // teardStart is kept at or after prepEnd so the parts never overlap.
        float prepEnd = Math.Clamp(prepareEndX ?? segRect.Left, segRect.Left, segRect.Right);
        float teardStart = Math.Clamp(teardownStartX ?? segRect.Right, prepEnd, segRect.Right);

        // The caller's barPaint is recolored for each part, and the finally block puts its
        // original color back.
        try
        {
            DrawSegmentPart(canvas, segRect, segRect.Left, prepEnd, prepareColor, barPaint, style);
            DrawSegmentPart(canvas, segRect, prepEnd, teardStart, primaryColor, barPaint, style);
            DrawSegmentPart(canvas, segRect, teardStart, segRect.Right, prepareColor, barPaint, style);
        }
        finally
        {
            barPaint.Color = primaryColor;
        }
    }

    /// <summary>
    /// Draws one horizontal slice of a segment at full segment height in the given color.
    /// </summary>
    private static void DrawSegmentPart(
        SKCanvas canvas,
        SKRect segRect,
        float left,
        float right,
        SKColor color,
        SKPaint barPaint,
        TaskBarStyle style)
    {
        // Empty slices occur when a boundary lies outside the segment, and they are skipped.
        if (right - left <= 0f)
        {
            return;
        }

        barPaint.Color = color;
        DrawBar(canvas, new SKRect(left, segRect.Top, right, segRect.Bottom), barPaint, style);
    }

    /// <summary>
    /// Every bar shape goes through TaskBarShapeHelper, so the effective TaskBarStyle is applied in
    /// the same way everywhere.
    /// </summary>
    private static void DrawBar(SKCanvas canvas, SKRect rect, SKPaint paint, TaskBarStyle effectiveStyle)
    {
        TaskBarShapeHelper.DrawStyledRect(canvas, rect, paint, effectiveStyle);
    }

    /// <summary>
    /// Calculates working segments by excluding non-working periods from a visible date range.
    /// </summary>
    internal static List<(DateTime Start, DateTime End)> CalculateWorkingSegments(
        DateTime clampedStart,
        DateTime clampedEnd,
        IReadOnlyList<(DateTime Start, DateTime End)> nonWorkingPeriods)
    {
        // Example: range 08:00–18:00 with periods 12:00–13:00 and 17:00–20:00 yields 08–12 and
        // 13–17. With no periods the whole range is one segment, and an empty range yields none.
        var result = new List<(DateTime Start, DateTime End)>();
        var currentStart = clampedStart;

        // Periods are consumed in list order against a moving cursor, so the output is ordered and
        // non-overlapping when the periods are sorted by start.
        foreach (var period in nonWorkingPeriods)
        {
            var periodStart = period.Start;
            var periodEnd = period.End;

            // A period that starts beyond the range caps the segment at clampedEnd.
            var segmentEnd = periodStart < clampedEnd ? periodStart : clampedEnd;
            // A period starting at or before the cursor adds no segment.
            if (currentStart < segmentEnd)
            {
                result.Add((currentStart, segmentEnd));
            }

            // The cursor only moves forward, so a period nested inside an earlier one cannot pull
            // it back.
            currentStart = periodEnd > currentStart ? periodEnd : currentStart;
        }

        // Adds the working tail after the last period, if any remains.
        if (currentStart < clampedEnd)
        {
            result.Add((currentStart, clampedEnd));
        }

        return result;
    }

    /// <summary>
    /// Used when the visible range contains no working time; modes other than the three cases below
    /// draw nothing.
    /// </summary>
    private void RenderFullNonWorkingTask(
        SKCanvas canvas,
        GanttTask task,
        float taskStartX,
        float taskEndX,
        float taskY,
        float taskH,
        SKColor primaryColor,
        SKPaint barPaint,
        TaskBarStyle effectiveBarStyle)
    {
        // A style color, when set, replaces the task's primary color.
        var effectiveColor = GetEffectiveColor(primaryColor);

        switch (_style.DisplayMode)
        {
            case NonWorkingDisplayMode.Line:
                _linePaint.Paint.Color = effectiveColor.WithAlpha(_style.Alpha);
                // The line is centered vertically in the task row.
                var lineY = taskY + taskH / 2;
                canvas.DrawLine(taskStartX, lineY, taskEndX, lineY, _linePaint.Paint);
                break;

            case NonWorkingDisplayMode.Outline:
                _outlinePaint.Color = effectiveColor.WithAlpha(_style.Alpha);
                var outlineRect = SKRect.Create(taskStartX, taskY, taskEndX - taskStartX, taskH);
                DrawBar(canvas, outlineRect, _outlinePaint, effectiveBarStyle);
                break;

            case NonWorkingDisplayMode.LowHeight:
                var lowHeight = taskH * _style.HeightRatio;
                var lowY = taskY + taskH - lowHeight;
                var lowRect = SKRect.Create(taskStartX, lowY, taskEndX - taskStartX, lowHeight);
                _lowHeightPaint.Color = barPaint.Color;
                DrawBar(canvas, lowRect, _lowHeightPaint, effectiveBarStyle);
                break;
        }
    }

    /// <summary>
    /// Only Line mode marks gaps, as a centered line from one segment's end to the next one's
    /// start.
    /// </summary>
    private void RenderGap(SKCanvas canvas, float startX, float endX, float taskY, float taskH, SKColor primaryColor)
    {
        if (_style.DisplayMode != NonWorkingDisplayMode.Line)
        {
            return;
        }

        var effectiveColor = GetEffectiveColor(primaryColor);
        _linePaint.Paint.Color = effectiveColor.WithAlpha(_style.Alpha);

        var lineY = taskY + taskH / 2;
        canvas.DrawLine(startX, lineY, endX, lineY, _linePaint.Paint);
    }

    private void RenderOutline(
        SKCanvas canvas,
        float firstSegmentStartX,
        float lastSegmentEndX,
        float taskY,
        float taskH,
        SKColor primaryColor,
        TaskBarStyle effectiveBarStyle)
    {
        var effectiveColor = GetEffectiveColor(primaryColor);
        _outlinePaint.Color = effectiveColor.WithAlpha(_style.Alpha);

        var rect = SKRect.Create(firstSegmentStartX, taskY, lastSegmentEndX - firstSegmentStartX, taskH);
        DrawBar(canvas, rect, _outlinePaint, effectiveBarStyle);
    }

    /// <summary>
    /// Progress is shared out over working segment widths only, so gaps consume none of it.
    /// </summary>
    private void RenderProgress(
        SKCanvas canvas,
        List<(float StartX, float EndX)> segmentPixels,
        float taskY,
        float taskH,
        double progress,
        SKPaint progressPaint,
        TaskBarStyle effectiveBarStyle)
    {
        // Calculate total working width across all segments
        float totalWorkingWidth = 0;
        foreach (var (startX, endX) in segmentPixels)
        {
            totalWorkingWidth += endX - startX;
        }

        // Example: segments of 40px and 60px at progress 50 give 50px, which fills all of the
        // first segment and 10px of the second.
        var progressWidthPx = (float)(totalWorkingWidth * (progress / 100.0));
        var remainingProgress = progressWidthPx;

        foreach (var (startX, endX) in segmentPixels)
        {
            if (remainingProgress <= 0)
            {
                break;
            }

            var segWidth = endX - startX;
            // The fill never exceeds the current segment.
            var fillAmount = Math.Min(remainingProgress, segWidth);

            if (fillAmount > 0)
            {
                var logicalSegmentRect = SKRect.Create(startX, taskY, segWidth, taskH);
                // Apply places the fill relative to the whole segment using ProgressBarLayout, and
                // the whole segment is also passed as the logical rect for drawing.
                var fillRect = ProgressBarGeometry.Apply(SKRect.Create(startX, taskY, fillAmount, taskH), logicalSegmentRect, ProgressBarLayout);
                TaskBarShapeHelper.DrawProgressRect(canvas, fillRect, progressPaint, effectiveBarStyle, logicalSegmentRect);
            }

            // The full segment width is subtracted, so once progress is used up the loop breaks.
            remainingProgress -= segWidth;
        }
    }

    /// <summary>
    /// Measures progress over the whole span including gaps: gap parts are filled at low height,
    /// working parts at full height.
    /// </summary>
    private void RenderLowHeightProgress(
        SKCanvas canvas,
        List<(float StartX, float EndX)> segmentPixels,
        float taskY,
        float taskH,
        float lowY,
        float lowH,
        double progress,
        SKPaint progressPaint,
        TaskBarStyle effectiveBarStyle)
    {
        // Progress spans the whole task width, including the gaps between segments
        var progressWidthPx = (float)((segmentPixels[^1].EndX - segmentPixels[0].StartX) * (progress / 100.0));
        // Example: span 100..300 at progress 25 gives 50px, so progress ends at x = 150.
        var progressEndX = segmentPixels[0].StartX + progressWidthPx;

        // Cursor that moves through gaps and segments from left to right.
        var currentPos = segmentPixels[0].StartX;

        for (var i = 0; i < segmentPixels.Count; i++)
        {
            var (startX, endX) = segmentPixels[i];

            // Fill low-height background for the gap between segments
            if (currentPos < startX)
            {
                // A gap is filled only up to the progress end.
                var gapFillEnd = Math.Min(startX, progressEndX);
                if (gapFillEnd > currentPos)
                {
                    // The logical rect covers the whole gap at low height, so layout is computed
                    // against the full gap.
                    var logicalGapRect = SKRect.Create(currentPos, lowY, startX - currentPos, lowH);
                    var fillRect = ProgressBarGeometry.Apply(
                        SKRect.Create(currentPos, lowY, gapFillEnd - currentPos, lowH), logicalGapRect, ProgressBarLayout);
                    TaskBarShapeHelper.DrawProgressRect(canvas, fillRect, progressPaint, effectiveBarStyle, logicalGapRect);
                }

                // The cursor jumps to the segment start whether or not the gap was filled.
                currentPos = startX;
            }

            // Stops once the progress end has been reached.
            if (currentPos >= progressEndX)
            {
                break;
            }

            // Fill working segment portion up to progressEndX
            var fillEnd = Math.Min(endX, progressEndX);
            // A segment starting past the progress end is skipped because fillEnd does not exceed
            // the cursor.
            if (fillEnd > currentPos)
            {
                var logicalSegmentRect = SKRect.Create(startX, taskY, endX - startX, taskH);
                var segRect = ProgressBarGeometry.Apply(
                    SKRect.Create(currentPos, taskY, fillEnd - currentPos, taskH), logicalSegmentRect, ProgressBarLayout);
                TaskBarShapeHelper.DrawProgressRect(canvas, segRect, progressPaint, effectiveBarStyle, logicalSegmentRect);
            }

            // The cursor moves to the drawn segment end, which includes the 2px minimum widening.
            currentPos = endX;
            if (currentPos >= progressEndX)
            {
                break;
            }
        }
    }

    /// <summary>
    /// A default (unset) style color means the caller's primary color is used.
    /// </summary>
    private SKColor GetEffectiveColor(SKColor primaryColor)
    {
        return _style.Color != default ? _style.Color : primaryColor;
    }

    /// <summary>
    /// Releases SKPaint resources used for rendering non-working segments.
    /// </summary>
    public void Dispose()
    {
        // Repeated calls return without releasing the paints a second time.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        // All three paints are released here, so the renderer should not draw after Dispose.
        _linePaint.Dispose();
        _outlinePaint.Dispose();
        _lowHeightPaint.Dispose();
    }
}
