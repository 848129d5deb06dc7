/*
 * Collapsed working-time scale that keeps a fixed pixel spacer between working intervals. Before
 * each rebuild the spacer width is turned into units using the current pixels per unit, so it
 * stays the same on screen at every zoom.
 */
using SyncGantt.Services;

namespace SyncGantt.Models.Timeline;

public sealed class GappedCollapsedWorkingTimelineScale : CollapsedTimelineScaleBase
{
    private double _gapUnits;

    public int FixedGapPixels { get; }

    public GappedCollapsedWorkingTimelineScale(IWorkCalendarService calendar, int fixedGapPixels = 15)
        : base(calendar)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(fixedGapPixels);
        FixedGapPixels = fixedGapPixels;
    }

    public GappedCollapsedWorkingTimelineScale(
        IEnumerable<IWorkCalendarService> calendars,
        int fixedGapPixels = 15)
        : base(WithGapValidated(calendars, fixedGapPixels))
    {
        FixedGapPixels = fixedGapPixels;
    }

    /// <summary>
    /// Runs the negative check as the argument to the base constructor, so it happens before the
    /// base constructor runs; the calendars pass through unchanged.
    /// </summary>
    private static IEnumerable<IWorkCalendarService> WithGapValidated(
        IEnumerable<IWorkCalendarService> calendars,
        int fixedGapPixels)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(fixedGapPixels);
        return calendars;
    }

    /// <summary>
    /// Keeping at least one pixel per unit keeps the division in OnBeforeRebuild finite.
    /// </summary>
    private protected override int NormalizePixelsPerUnit(int pixelsPerUnit) => Math.Max(1, pixelsPerUnit);

    private protected override void OnBeforeRebuild()
    {
        // For example, 15 pixels at 30 pixels per unit gives 0.5 units for each gap.
        _gapUnits = FixedGapPixels > 0 ? (double)FixedGapPixels / PixelsPerUnit : 0;
    }

    private protected override double GapUnitsBetweenIntervals => _gapUnits;
}
