using System;
using System.Collections.Generic;
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Services;

namespace SyncGantt.Components;

/// <summary>
/// Builds horizontal non-working strips for the sub-level timeline view.
/// Each strip is a pixel segment with a background color from DayStyleSettings.
/// </summary>
internal static class NonWorkingStripBuilder
{
    internal readonly record struct Strip(float Left, float Width, SKColor Color);

    /// <summary>
    /// Clears <paramref name="output"/> and fills it with non-working strips for the given date range.
    /// </summary>
    public static void Build(
        List<Strip> output,
        DateTime viewStart,
        DateTime viewEnd,
        int scrollX,
        double pixelsPerUnit,
        ITimelineScale scale,
        ZoomLevel level,
        DayStyleSettings dayStyles,
        IWorkCalendarService calendarService)
    {
        output.Clear();

        // Second level does not render non-working time (!Showing2ndLevelNonWorking):
        // skip sub-day non-working segments but keep whole non-work days.
        var suppressSubDayNonWorking = level is ZoomLevel.Quarter or ZoomLevel.Month or ZoomLevel.Week;

        var cur = viewStart.Date;
        while (cur <= viewEnd.Date)
        {
            var nextDay = cur.AddDays(1);
            var dayLeft = scale.DateToPixel(cur, 0, pixelsPerUnit, scrollX);
            var dayRight = scale.DateToPixel(nextDay, 0, pixelsPerUnit, scrollX);
            var dayWidth = dayRight - dayLeft;
            // Days that collapse to zero or negative width at the current scale produce no strip.
            if (dayWidth <= 0)
            {
                cur = nextDay;
                continue;
            }

            // A calendar exception fully overrides weekend/holiday/weekday
            // resolution. Working / Special exceptions leave the day fully workable.
            var override_ = calendarService.GetDateType(cur);
            // An override takes precedence over the segment and weekend checks below and yields
            // exactly one full-day strip.
            if (override_.HasValue)
            {
                output.Add(new Strip(dayLeft, dayWidth, dayStyles.GetBodyBg(override_.Value)));
                cur = nextDay;
                continue;
            }

            var segments = calendarService.GetResolvedSegments(cur);
            var isFullNonWorkingDay = WorkingDayClassifier.IsAllDayNonWorking(calendarService, cur);

            if (isFullNonWorkingDay)
            {
                var dowBg = DayStyleSettings.IsWeekend(cur) ? dayStyles.WeekendBodyBg : dayStyles.NonWorkingBodyBg;
                output.Add(new Strip(dayLeft, dayWidth, dowBg));
                cur = nextDay;
                continue;
            }

            if (suppressSubDayNonWorking)
            {
                cur = nextDay;
                continue;
            }

            // Partial-day working hours: gaps between segments are non-working.
            var gapStart = cur;
            // The segments are sorted so that the gap scan can advance gapStart from left to
            // right. An overlapping segment only extends gapStart and never moves it back.
            var sortedSegments = System.Linq.Enumerable.OrderBy(segments, static s => s.Start);
            foreach (var seg in sortedSegments)
            {
                if (seg.Start > gapStart)
                {
                    var gapLeftPx = scale.DateToPixel(gapStart, 0, pixelsPerUnit, scrollX);
                    var gapRightPx = scale.DateToPixel(seg.Start, 0, pixelsPerUnit, scrollX);
                    if (gapRightPx - gapLeftPx > 0)
                    {
                        output.Add(new Strip(gapLeftPx, gapRightPx - gapLeftPx, dayStyles.NonWorkingBodyBg));
                    }
                }

                if (seg.End > gapStart)
                {
                    gapStart = seg.End;
                }
            }

            // The tail gap up to midnight is dropped when it is negligible, so a day that ends at
            // or just before midnight gets no sliver strip.
            if (gapStart < nextDay && !Services.WorkSegmentStitching.IsNegligibleGap(gapStart, nextDay))
            {
                var gapLeftPx = scale.DateToPixel(gapStart, 0, pixelsPerUnit, scrollX);
                var gapRightPx = scale.DateToPixel(nextDay, 0, pixelsPerUnit, scrollX);
                if (gapRightPx - gapLeftPx > 0)
                {
                    output.Add(new Strip(gapLeftPx, gapRightPx - gapLeftPx, dayStyles.NonWorkingBodyBg));
                }
            }

            cur = nextDay;
        }
    }
}
