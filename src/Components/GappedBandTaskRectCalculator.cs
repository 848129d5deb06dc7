/*
 * Places a task bar inside the fixed-width band that stands in for a hidden time gap. It maps the
 * task's position within the gap's real duration onto the band's padded pixel width, and returns
 * null when no gap wholly contains the span or the band is off-screen.
 */
using SkiaSharp;
using SyncGantt.Models.Timeline;

namespace SyncGantt.Components;

/// <summary>시간축 묶기(수축) 밴드에 걸린 막대를 그림 좌표로 계산.</summary>
internal static class GappedBandTaskRectCalculator
{
    public static SKRect? TryCalculate(
        GappedCollapsedWorkingTimelineScale gapped,
        ITimelineScale scale,
        DateTime clampedStart,
        DateTime clampedEnd,
        int pixelsPerUnit,
        int scrollX,
        Rectangle viewport,
        float taskY,
        float taskBarHeight)
    {
        var gaps = gapped.GetHiddenGaps();
        if (gaps == null || gaps.Count == 0)
        {
            return null;
        }

        const float BandPaddingPx = 3f;

        for (var i = 0; i < gaps.Count; i++)
        {
            var gap = gaps[i];
            // Only a span lying wholly inside one gap is placed; partial overlaps fall through to
            // the next gap and finally to null.
            if (clampedStart < gap.Start || clampedEnd > gap.End)
            {
                continue;
            }

            var gapEnd = scale.DateToPixel(gap.End, 0f, pixelsPerUnit, scrollX);
            var gapWidth = Math.Max(0, gapped.FixedGapPixels);
            // The band ends at the gap end's pixel and extends FixedGapPixels to the left, so a
            // negative width is floored to zero first.
            var gapStart = gapEnd - gapWidth;
            if (gapEnd < viewport.X - 2f || gapStart > viewport.X + viewport.Width + 2f)
            {
                return null;
            }

            var gapSpan = gap.End - gap.Start;
            var gapSeconds = Math.Max(1.0, gapSpan.TotalSeconds);
            var startFrac = Math.Clamp((clampedStart - gap.Start).TotalSeconds / gapSeconds, 0.0, 1.0);
            var endFrac = Math.Clamp((clampedEnd - gap.Start).TotalSeconds / gapSeconds, 0.0, 1.0);

            var barX = gapStart + BandPaddingPx;
            var barWidth = Math.Max(0f, gapWidth - (BandPaddingPx * 2f));
            var positionedStart = barX + (float)(barWidth * startFrac);
            var positionedEnd = barX + (float)(barWidth * endFrac);
            // Example: FixedGapPixels 20 leaves a 14px inner width, so a span covering 5% of the
            // gap is only 0.7px wide; it is widened to 2px around its midpoint to stay visible.
            if (positionedEnd - positionedStart < 2f)
            {
                var mid = (positionedStart + positionedEnd) / 2f;
                positionedStart = mid - 1f;
                positionedEnd = mid + 1f;
            }

            return SKRect.Create(positionedStart, taskY, positionedEnd - positionedStart, taskBarHeight);
        }

        return null;
    }
}
