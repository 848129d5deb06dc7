/*
 * Labels day columns by their day number, groups them by TopFormat, and shows each group as a
 * Korean year-month label when its key parses as yyyy-MM.
 */
namespace SyncGantt.Models.Timeline.Strategies;

/// <summary>값: 일(day) / 상위: 연월 — 일 앞에 단위명 없음.</summary>
public class DayStrategy : HeaderUnitStrategyBase
{
    public override string GetBottomLabel(ZoomLevelInfo settings, DateTime unitStart) =>
        unitStart.Day.ToString();

    public override string GetTopGroupKey(ZoomLevelInfo settings, DateTime unitStart) =>
        unitStart.ToString(settings.TopFormat);

    public override string GetTopLabelFromGroupKey(ZoomLevelInfo settings, string groupKey) =>
        FormatYearMonth(groupKey);
}
