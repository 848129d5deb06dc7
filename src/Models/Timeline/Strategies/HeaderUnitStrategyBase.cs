/*
 * Supplies the default header behaviour for the timeline strategies: stepping between units is
 * delegated to the scale, group keys use TopFormat, the key serves as its own label, and that
 * label is the only candidate; subclasses must provide the bottom label.
 */
using System.Collections.Generic;
using System.Globalization;

namespace SyncGantt.Models.Timeline.Strategies;

public abstract class HeaderUnitStrategyBase : IHeaderUnitStrategy
{
    public abstract string GetBottomLabel(ZoomLevelInfo settings, DateTime unitStart);

    public virtual DateTime AlignToUnitStart(ITimelineScale scale, DateTime t) =>
        scale.GetUnitStart(t);

    public virtual DateTime GetNextUnit(ITimelineScale scale, DateTime unitStart) =>
        scale.GetUnitEndExclusive(unitStart);

    public virtual string GetTopGroupKey(ZoomLevelInfo settings, DateTime unitStart) =>
        unitStart.ToString(settings.TopFormat);

    public virtual string GetTopLabelFromGroupKey(ZoomLevelInfo settings, string groupKey) =>
        groupKey;

    public virtual IReadOnlyList<string> GetTopLabelCandidates(ZoomLevelInfo settings, string groupKey) =>
        new[] { GetTopLabelFromGroupKey(settings, groupKey) };

    protected static string FormatYearMonth(string groupKey)
    {
        // Only a key that exactly matches invariant "yyyy-MM" is reformatted, so "2024-03" becomes
        // "2024년 3월"; any other key is returned unchanged.
        if (DateTime.TryParseExact(groupKey, "yyyy-MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
            return parsed.ToString("yyyy년 M월");
        return groupKey;
    }
}
