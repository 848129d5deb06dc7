/*
 * Marks hidden non-working time in the header, in a band and in the body. On the gapped scale each
 * hidden gap spans FixedGapPixels, ending at the gap end's pixel. Gap mode fills it with a
 * translucent seam color and marks it with seam lines or a clamp icon. Background mode paints it
 * with per-day colors from the calendar and palette. On the plain collapsed scale only a seam line
 * or icon at the gap end is drawn. Each method returns early unless non-working time is hidden and
 * seams are shown, and calls EnsureSeamPaint first so the paints match the current properties.
 */
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;

namespace SyncGantt.Components;

internal sealed class HiddenSeamRenderer : IDisposable
{
    private readonly OwnedDashedPaint _seamPaint = new OwnedDashedPaint(new SKPaint
    {
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 1f
    });
    private readonly SKPaint _seamLabelPaint = new()
    {
        IsAntialias = true,
        TextSize = GanttConstants.SeamLabelTextSize,
        Color = SKColors.Gray
    };
    private readonly SKPaint _gapFillPaint = new()
    {
        Style = SKPaintStyle.Fill
    };

    private bool _disposed;
    private readonly GanttIconRenderer _iconRenderer;

    public bool HiddenSeamDashed { get; set; }
    public SKColor HiddenSeamColor { get; set; } = SKColor.Parse("#D5D9E2");
    public float HiddenSeamStrokeWidth { get; set; } = 1f;
    public float HiddenSeamDashLength { get; set; } = 4f;
    public float HiddenSeamDashGap { get; set; } = 4f;

    public HiddenSeamMode Mode { get; set; } = HiddenSeamMode.Gap;
    public SyncGantt.Services.IWorkCalendarService? CalendarService { get; set; }
    public DayStyleSettings? DayStyles { get; set; }

    public HiddenSeamRenderer(GanttIconRenderer iconRenderer)
    {
        _iconRenderer = iconRenderer;
        EnsureSeamPaint();
    }

    // 헤더 영역에서 숨겨진 구간(HiddenGap)의 양쪽 경계에 세로선을 긋는다.
    public void RenderHeader(SKCanvas canvas,
        Rectangle viewport,
        ITimelineScale scale,
        int effectivePixelsPerUnit,
        int scrollX,
        bool hideNonWorking,
        bool showHiddenSeams,
        bool showNonWorkingHeaderBand,
        ZoomLevel currentLevel,
        SKPaint headerBorderPaint,
        SKColor headerGridColor)
    {
        if (!hideNonWorking || !showHiddenSeams) return;

        // When the non-working header band is shown, the header gets nothing from here.
        if (showNonWorkingHeaderBand) return;

        // Background 모드에서는 헤더 경계선을 긋지 않는다.
        if (Mode == HiddenSeamMode.Background) return;

        if (scale is not GappedCollapsedWorkingTimelineScale gappedScale) return;

        EnsureSeamPaint();

        var gaps = gappedScale.GetHiddenGaps();
        if (gaps.Count == 0) return;
        // Negative widths are floored to zero, so startX never lies right of endX.
        int fixedWidth = Math.Max(0, gappedScale.FixedGapPixels);

        float top = viewport.Y;
        float bottomOuterHalf = viewport.Y + 24f;
        float headerBottom = viewport.Y + GanttConstants.HeaderHeight;

        // On time-series levels the lower edge lines start 40px below the top instead of 24px.
        float minBoundaryY = TimeAxisTickMath.IsTimeSeries(currentLevel)
            ? viewport.Y + 40f
            : viewport.Y + 24f;

        // The caller's header border paint is changed in place: its color is replaced and its
        // stroke width raised to at least 1.
        var boundaryPaint = headerBorderPaint;
        boundaryPaint.Color = headerGridColor;
        boundaryPaint.StrokeWidth = Math.Max(1f, boundaryPaint.StrokeWidth);

        foreach (var gap in gaps)
        {
            float endX = scale.DateToPixel(gap.End, viewport.X, effectivePixelsPerUnit, scrollX);
            float startX = endX - fixedWidth;
            if (endX < viewport.X - 2f || startX > viewport.X + viewport.Width + 2f) continue;

            if (currentLevel == ZoomLevel.Day)
            {
                // At Day level, a month change inside the gap gets an upper-header line on the gap
                // edge nearer to it. E.g. in a four-day gap whose month changes after two days,
                // the first of the month equals the midpoint, so the line goes at startX.
                var nextMonth = new DateTime(gap.Start.Year, gap.Start.Month, 1)
                                .AddMonths(1);
                if (nextMonth > gap.Start && nextMonth < gap.End)
                {
                    var mid = gap.Start
                              + TimeSpan.FromTicks((gap.End - gap.Start).Ticks / 2);
                    float monthX = nextMonth <= mid ? startX : endX;
                    canvas.DrawLine(monthX, top, monthX, bottomOuterHalf, boundaryPaint);
                    canvas.DrawLine(endX, top, endX, bottomOuterHalf, boundaryPaint);
                }
            }
            else
            {
                // Other levels do the same for the next midnight, marking a day change inside the
                // gap.
                var nextDay = gap.Start.Date.AddDays(1);
                if (nextDay > gap.Start && nextDay < gap.End)
                {
                    var mid = gap.Start
                              + TimeSpan.FromTicks((gap.End - gap.Start).Ticks / 2);
                    float dayX = nextDay <= mid ? startX : endX;
                    canvas.DrawLine(dayX, top, dayX, bottomOuterHalf, boundaryPaint);
                    canvas.DrawLine(endX, top, endX, bottomOuterHalf, boundaryPaint);
                }
            }

            // Both gap edges are drawn in the lower header whether or not a month or day changes
            // inside the gap.
            canvas.DrawLine(startX, minBoundaryY, startX, headerBottom, boundaryPaint);
            canvas.DrawLine(endX, minBoundaryY, endX, headerBottom, boundaryPaint);
        }
    }

    public void RenderInBand(SKCanvas canvas,
        Rectangle bandRect,
        ITimelineScale scale,
        int effectivePixelsPerUnit,
        int scrollX,
        bool hideNonWorking,
        bool showHiddenSeams)
    {
        if (!hideNonWorking || !showHiddenSeams) return;
        EnsureSeamPaint();

        if (scale is GappedCollapsedWorkingTimelineScale gappedScale)
        {
            var gaps = gappedScale.GetHiddenGaps();
            if (gaps.Count == 0) return;
            int fixedWidth = Math.Max(0, gappedScale.FixedGapPixels);

            bool bgMode = Mode == HiddenSeamMode.Background;
            foreach (var gap in gaps)
            {
                float endX = scale.DateToPixel(gap.End, bandRect.X, effectivePixelsPerUnit, scrollX);
                float startX = endX - fixedWidth;
                // Gap visibility uses a 4px margin here and in the body, against 2px for single
                // seam lines.
                if (endX < bandRect.X - 4f || startX > bandRect.X + bandRect.Width + 4f) continue;

                if (bgMode)
                {
                    // Background 모드: 밴드 안의 구간을 본문과 같은 배경색으로 칠한다.
                    float clipL = Math.Max(bandRect.X, startX);
                    float clipR = Math.Min(bandRect.X + bandRect.Width, endX);
                    if (clipR > clipL)
                    {
                        RenderGapBackground(canvas, bandRect, gap, clipL, clipR);
                    }
                }
                else
                {
                    // In Gap mode the band gets one clamp icon at the gap's centre.
                    float centerX = (startX + endX) * 0.5f;
                    DrawClampIcon(canvas, centerX, bandRect.Y, bandRect.Height);
                }
            }
            return;
        }

        if (scale is CollapsedWorkingTimelineScale collapsedScale)
        {
            var gaps = collapsedScale.GetHiddenGaps();
            if (gaps.Count == 0) return;
            foreach (var gap in gaps)
            {
                float xPixel = scale.DateToPixel(gap.End, bandRect.X, effectivePixelsPerUnit, scrollX);
                if (xPixel < bandRect.X - 2f || xPixel > bandRect.X + bandRect.Width + 2f) continue;
                // The collapsed scale has no gap width, so the icon sits on the gap end's pixel.
                DrawClampIcon(canvas, xPixel, bandRect.Y, bandRect.Height);
            }
        }
    }

    public void RenderBody(SKCanvas canvas,
        Rectangle viewport,
        ITimelineScale scale,
        int effectivePixelsPerUnit,
        int scrollX,
        bool hideNonWorking,
        bool showHiddenSeams)
    {
        if (!hideNonWorking || !showHiddenSeams) return;

        if (scale is GappedCollapsedWorkingTimelineScale gappedScale)
        {
            EnsureSeamPaint();
            var gaps = gappedScale.GetHiddenGaps();
            if (gaps.Count == 0) return;

            int fixedWidth = Math.Max(0, gappedScale.FixedGapPixels);
            bool bgMode = Mode == HiddenSeamMode.Background;
            foreach (var gap in gaps)
            {
                float endX = scale.DateToPixel(gap.End, viewport.X, effectivePixelsPerUnit, scrollX);
                float startX = endX - fixedWidth;
                if (endX < viewport.X - 4f || startX > viewport.X + viewport.Width + 4f) continue;

                float clipL = Math.Max(viewport.X, startX);
                float clipR = Math.Min(viewport.X + viewport.Width, endX);
                // The fill is clipped to the viewport, so a partly visible gap fills only its
                // visible part.
                if (clipR > clipL)
                {
                    if (bgMode)
                    {
                        // Background 모드: 구간을 날짜별 배경색으로 칠한다.
                        RenderGapBackground(canvas, viewport, gap, clipL, clipR);
                    }
                    else
                    {
                        var gapRect = SKRect.Create(clipL, viewport.Y, clipR - clipL, viewport.Height);
                        canvas.DrawRect(gapRect, _gapFillPaint);
                    }
                }

                // The edge lines are drawn at the unclipped startX and endX, even when the fill
                // was clipped.
                if (!bgMode)
                {
                    // 경계선은 클립하지 않고 양쪽 끝에 긋는다.
                    canvas.DrawLine(startX, viewport.Y, startX, viewport.Y + viewport.Height, _seamPaint.Paint);
                    canvas.DrawLine(endX, viewport.Y, endX, viewport.Y + viewport.Height, _seamPaint.Paint);
                }
            }
            return;
        }

        if (scale is CollapsedWorkingTimelineScale collapsedScale)
        {
            EnsureSeamPaint();
            var gaps = collapsedScale.GetHiddenGaps();
            if (gaps.Count == 0) return;
            foreach (var gap in gaps)
            {
                float xPixel = scale.DateToPixel(gap.End, viewport.X, effectivePixelsPerUnit, scrollX);
                if (xPixel < viewport.X - 2f || xPixel > viewport.X + viewport.Width + 2f) continue;
                // On the collapsed scale each gap is marked by one seam line at its end pixel.
                canvas.DrawLine(xPixel, viewport.Y, xPixel, viewport.Y + viewport.Height, _seamPaint.Paint);
            }
        }
    }

    /// <summary>
    /// Rebuilds paint settings from the settable properties. Width is floored at 0.5, dash length
    /// and gap at 0.1, and the solid case clears the dash.
    /// </summary>
    internal void EnsureSeamPaint()
    {
        _seamPaint.Paint.Color = HiddenSeamColor;
        _seamPaint.Paint.StrokeWidth = Math.Max(0.5f, HiddenSeamStrokeWidth);
        if (HiddenSeamDashed)
        {
            _seamPaint.SetDash(
                stackalloc float[] { Math.Max(0.1f, HiddenSeamDashLength), Math.Max(0.1f, HiddenSeamDashGap) }, 0f);
        }
        else
        {
            _seamPaint.SetDash(default, 0f);
        }

        // This also restores the gap fill color that RenderGapBackground overwrites with per-day
        // colors.
        _gapFillPaint.Color = HiddenSeamColor.WithAlpha(GanttConstants.GapFillAlpha);
    }

    private void RenderGapBackground(
        SKCanvas canvas,
        Rectangle viewport,
        HiddenGap gap,
        float clipLeft,
        float clipRight)
    {
        var calendar = CalendarService;
        var palette = DayStyles;
        // Without a palette a fixed light color is the fallback.
        var fallbackColor = palette?.NonWorkingBodyBg ?? SKColor.Parse("#FAFAFB");

        if (calendar is null || palette is null)
        {
            // 달력이나 팔레트가 없으면 구간 전체를 NonWorking 색으로 칠한다.
            var rect = SKRect.Create(clipLeft, viewport.Y, clipRight - clipLeft, viewport.Height);
            _gapFillPaint.Color = fallbackColor;
            canvas.DrawRect(rect, _gapFillPaint);
            return;
        }

        // 달력이 있으면 날짜별로 나눠 각 날의 배경색으로 칠한다.
        float clipWidth = clipRight - clipLeft;
        // Each day gets pixels in proportion to its share of the gap's hours, spread over the
        // clipped width.
        var totalHours = (gap.End - gap.Start).TotalHours;
        if (totalHours <= 0.0)
        {
            var rect = SKRect.Create(clipLeft, viewport.Y, clipWidth, viewport.Height);
            _gapFillPaint.Color = fallbackColor;
            canvas.DrawRect(rect, _gapFillPaint);
            return;
        }

        // Example: a gap from 18:00 to 06:00 the next day over 60 clipped px gives each of the two
        // days 30px, 6 of 12 hours each.
        for (var d = gap.Start.Date; d < gap.End; d = d.AddDays(1))
        {
            var segStart = d < gap.Start ? gap.Start : d;
            var segEnd = d.AddDays(1) > gap.End ? gap.End : d.AddDays(1);

            double fromHours = (segStart - gap.Start).TotalHours / totalHours;
            double toHours = (segEnd - gap.Start).TotalHours / totalHours;
            float segLeft = clipLeft + (float)(fromHours * clipWidth);
            float segRight = clipLeft + (float)(toHours * clipWidth);
            // Zero-width slivers are skipped.
            if (segRight <= segLeft) continue;

            _gapFillPaint.Color = palette.ResolveBodyBg(calendar, d);
            var rect = SKRect.Create(segLeft, viewport.Y, segRight - segLeft, viewport.Height);
            canvas.DrawRect(rect, _gapFillPaint);
        }
    }

    private void DrawClampIcon(SKCanvas canvas, float centerX, float bandTop, float bandHeight)
    {
        // The icon's stroke is half the seam width, at least 1px.
        _iconRenderer.StrokeWidth = Math.Max(1f, HiddenSeamStrokeWidth / 2f);
        _iconRenderer.DrawClampIconInBand(canvas, centerX, bandTop, bandHeight);
    }

    public void Dispose()
    {
        // Repeat calls are ignored; the icon renderer passed in is not disposed here.
        if (_disposed) return;
        _disposed = true;

        _seamPaint.Dispose();
        _seamLabelPaint.Dispose();
        _gapFillPaint.Dispose();
    }
}
