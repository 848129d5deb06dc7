/*
 * Labels week columns with their week-of-year number and groups each week under its primary month
 * from TimelineZoomSettings.
 */
namespace SyncGantt.Models.Timeline.Strategies;

public class WeekStrategy : HeaderUnitStrategyBase
{
    public override string GetBottomLabel(ZoomLevelInfo settings, DateTime unitStart)
    {
        int week = TimelineZoomSettings.GetWeekOfYear(unitStart);
        return string.Format(settings.BottomFormat, week);
    }

    public override string GetTopGroupKey(ZoomLevelInfo settings, DateTime unitStart)
    {
        int primaryMonth = TimelineZoomSettings.GetWeekPrimaryMonth(unitStart);
        var anchor = unitStart;
        var weekEnd = unitStart.AddDays(7);
        // The year is taken from the first of the week's seven days that falls in the primary
        // month, so a week that crosses a year boundary is filed under that month's own year; if
        // no day matches, unitStart's year is used.
        for (var d = unitStart; d < weekEnd; d = d.AddDays(1))
        {
            if (d.Month == primaryMonth)
            {
                anchor = d;
                break;
            }
        }

        var headerDate = new DateTime(anchor.Year, primaryMonth, 1);
        return headerDate.ToString(settings.TopFormat);
    }

    public override string GetTopLabelFromGroupKey(ZoomLevelInfo settings, string groupKey) =>
        FormatYearMonth(groupKey);
}
