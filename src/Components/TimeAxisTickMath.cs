#nullable disable
using System;
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;

namespace SyncGantt.Components
{
    /// <summary>
    /// The collapsed time axis is a sampled list of real cell boundaries, not a value
    /// interpolated across the viewport. The timeline's own boundary table is the single
    /// source of truth, so one-minute boundaries, hidden-day boundaries, and concatenated
    /// vertical ranges stay exact.
    /// </summary>
    internal static class TimeAxisTickMath
    {
        /// <summary>
        /// Anchors fall at hours 6, 12 and 18; hour 0 is midnight and is classified as Group first.
        /// </summary>
        private const int HourAnchorIntervalHours = 6;

        // Boundary stamps are produced by a round trip (date time -> boundary -> date time),
        // so a pixel-aligned unit start hidden under a collapsed non-working range can come
        // back as a sub-millisecond difference rather than as Unit.Start exactly. Tolerate
        // the round trip rather than comparing the Value tick axis directly.
        private static readonly TimeSpan HiddenRoundTripTolerance = TimeSpan.FromSeconds(1);

        /// <summary>
        /// True while collapsed time cells exist and the visible axis is a sampled boundary
        /// stream. Other levels keep their uniform expanded-date axis.
        /// </summary>
        public static bool IsTimeSeries(ZoomLevel level)
            => level is ZoomLevel.Hour8 or ZoomLevel.Hour6
                or ZoomLevel.Hour or ZoomLevel.Minute or ZoomLevel.Second;

        /// <summary>
        /// Classifies a sampled unit-start tick: group boundaries (midnight at hour levels, the
        /// full hour at <see cref="ZoomLevel.Minute"/>, the full minute at
        /// <see cref="ZoomLevel.Second"/>) outrank all other structure. Six-hour anchors are hour
        /// starts whose hour is a multiple of six, zero minutes and zero seconds, and are applied
        /// only at <see cref="ZoomLevel.Hour"/>. <paramref name="unitStart"/> is the visible
        /// unit start, so a hidden midnight classifies by the projected time the label shows
        /// (<c>00:00</c>), never by its hidden instant.
        /// </summary>
        public static TimeAxisTier TierFor(ZoomLevel level, DateTime unitStart)
        {
            // Group is tested first, so midnight at Hour level is never reported as an Anchor.
            if (IsGroupBoundary(level, unitStart)) return TimeAxisTier.Group;
            // Example: 06:00:00 is an Anchor at Hour level, while 06:30 and 07:00 stay Unit; at
            // Hour6 and Hour8 no start is ever an Anchor.
            if (level == ZoomLevel.Hour
                && unitStart.Minute == 0 && unitStart.Second == 0
                && unitStart.Hour % HourAnchorIntervalHours == 0) return TimeAxisTier.Anchor;
            // Everything else, including non-midnight starts at Hour6 and Hour8 and non-group
            // ticks at Minute and Second, is Unit.
            return TimeAxisTier.Unit;
        }

        /// <summary>
        /// Hour levels group at midnight, Minute at each full hour and Second at each full minute;
        /// levels outside the time series never yield a group boundary.
        /// </summary>
        private static bool IsGroupBoundary(ZoomLevel level, DateTime unitStart)
            => level switch
            {
                ZoomLevel.Hour8 or ZoomLevel.Hour6 or ZoomLevel.Hour
                    => unitStart.TimeOfDay == TimeSpan.Zero,
                ZoomLevel.Minute => unitStart.Minute == 0 && unitStart.Second == 0,
                ZoomLevel.Second => unitStart.Second == 0,
                _ => false
            };

        /// <summary>Tick line length per tier, in device pixels.</summary>
        public static float LengthFor(TimeAxisTier tier)
            => tier == TimeAxisTier.Group ? GanttConstants.HeaderGroupTickLength : GanttConstants.HeaderTickLength;

        /// <summary>
        /// True when a unit's own start sits hidden under a collapsed non-working range. The
        /// slot bar draws nothing for such a unit, but it still contributes a label under the
        /// existing hidden-period-start rule (shown at visible midnight, derived hours at
        /// night) — so tick culling must not assume "no box means no label".
        /// </summary>
        public static bool IsUnitStartHidden(ITimelineScale scale, DateTime unitStart)
        {
            // A non-collapsing scale (expanded / identity) keeps every timestamp visible, so
            // only collapsed boundary tables can hide a unit start.
            if (scale is not CollapsedTimelineScaleBase)
                return false;

            // Projecting to a unit position and back returns the nearest visible time, so a hidden
            // start comes back moved.
            var visible = scale.UnitPositionToDateTime(scale.DateTimeToUnitPosition(unitStart));
            // Duration takes the absolute difference, so a start snapped either earlier or later
            // is detected; shifts of up to one second still count as visible.
            return (visible - unitStart).Duration() > HiddenRoundTripTolerance;
        }

        /// <summary>
        /// The time whose clock labels a unit start: the unit start itself while visible; for a
        /// hidden one, the visible time the slot bar snaps it to (hidden midnight shows at the
        /// next period start, Hour rare-slot hours at their projected position). Exact including
        /// sub-second components.
        /// </summary>
        public static DateTime LabelTimeFor(ITimelineScale scale, DateTime unitStart, bool unitStartHidden)
            => unitStartHidden
                ? scale.UnitPositionToDateTime(scale.DateTimeToUnitPosition(unitStart))
                : unitStart;

        /// <summary>
        /// The exact instant ("HH:mm" / "mm:ss") for fine boundaries at their native significant
        /// unit; null elsewhere, so ordinary ticks keep the single segment decision.
        /// </summary>
        public static string ExactLabelFor(ZoomLevel level, DateTime visibleTime) => level switch
        {
            ZoomLevel.Hour8 or ZoomLevel.Hour6 or ZoomLevel.Hour
                => visibleTime.Minute == 0 && visibleTime.Second == 0
                    ? null : visibleTime.ToString("HH:mm"),
            ZoomLevel.Minute => visibleTime.Second == 0
                ? null : visibleTime.ToString("mm:ss"),
            _ => null
        };

        /// <summary>
        /// Ordinary unit labels are quieter so the axis does not become noise when sub-hour
        /// markers are visible; group and anchor boundaries keep the full colour.
        /// </summary>
        public static SKColor LabelColor(TimeAxisTier tier, SKColor baseColor)
            => tier == TimeAxisTier.Unit ? baseColor.WithAlpha(140) : baseColor;
    }
}
