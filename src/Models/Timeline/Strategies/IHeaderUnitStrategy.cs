namespace SyncGantt.Models.Timeline.Strategies;

/// <summary>
/// Per-zoom-level rules of the timeline header: unit stepping, bottom labels and top groups.
/// </summary>
public interface IHeaderUnitStrategy
{
    /// <summary>Snaps a date to the start of its unit.</summary>
    DateTime AlignToUnitStart(ITimelineScale scale, DateTime t);

    /// <summary>Start of the unit after the one that starts at <paramref name="unitStart"/>.</summary>
    DateTime GetNextUnit(ITimelineScale scale, DateTime unitStart);

    /// <summary>Label of a bottom-row cell.</summary>
    string GetBottomLabel(ZoomLevelInfo settings, DateTime unitStart);

    /// <summary>Key of the top-row group a unit belongs to.</summary>
    string GetTopGroupKey(ZoomLevelInfo settings, DateTime unitStart);

    /// <summary>Top-row labels for a group key, longest first.</summary>
    IReadOnlyList<string> GetTopLabelCandidates(ZoomLevelInfo settings, string groupKey);
}
