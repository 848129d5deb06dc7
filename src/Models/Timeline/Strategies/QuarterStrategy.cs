/*
 * Labels quarter columns by filling BottomFormat's placeholder with the quarter number (month 8
 * gives (8-1)/3+1 = 3) and groups the quarters by year.
 */
namespace SyncGantt.Models.Timeline.Strategies;

public class QuarterStrategy : HeaderUnitStrategyBase
{
    public override string GetBottomLabel(ZoomLevelInfo settings, DateTime unitStart)
    {
        int q = (unitStart.Month - 1) / 3 + 1;
        return string.Format(settings.BottomFormat, q);
    }

    public override string GetTopGroupKey(ZoomLevelInfo settings, DateTime unitStart) =>
        new DateTime(unitStart.Year, 1, 1).ToString(settings.TopFormat);
}
