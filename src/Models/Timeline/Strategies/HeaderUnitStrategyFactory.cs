/*
 * Maps each zoom level to a new header strategy instance; Hour, Hour6 and Hour8 share
 * HourStrategy, and every level not listed falls back to GenericFormatStrategy.
 */
using System.Collections.Generic;
using System.Linq;

namespace SyncGantt.Models.Timeline.Strategies;

public static class HeaderUnitStrategyFactory
{
    public static IHeaderUnitStrategy For(ZoomLevel level) => level switch
    {
        ZoomLevel.Quarter => new QuarterStrategy(),
        ZoomLevel.Month   => new MonthStrategy(),
        ZoomLevel.Week    => new WeekStrategy(),
        ZoomLevel.Day     => new DayStrategy(),
        ZoomLevel.Hour    => new HourStrategy(),
        ZoomLevel.Hour6   => new HourStrategy(),
        ZoomLevel.Hour8   => new HourStrategy(),
        _                 => new GenericFormatStrategy()
    };

    /// <summary>
    /// Builds one entry per defined ZoomLevel, and each entry gets its own instance from For.
    /// </summary>
    public static Dictionary<ZoomLevel, IHeaderUnitStrategy> CreateAll() =>
        Enum.GetValues<ZoomLevel>().ToDictionary(level => level, For);
}
