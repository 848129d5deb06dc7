using System;
using Math = System.Math;

namespace SyncGantt.Models.Timeline
{
    /// <summary>
    /// Conversion between a zoom level's integer pixels-per-unit and a
    /// density in <b>pixels per day</b>.
    /// </summary>
    internal static class ZoomDensityMath
    {
        /// <summary>How many calendar days one unit of <paramref name="level"/> spans.</summary>
        public static double UnitDays(ZoomLevel level)
        {
            // Indexing the settings dictionary throws for a level that has no entry.
            return TimelineZoomSettings.ZoomSettings[level].Duration.TotalDays;
        }
        /// <summary>Density in pixels per calendar day.</summary>
        public static double DensityPerDay(ZoomLevel level, int pixelsPerUnit)
        {
            return pixelsPerUnit / UnitDays(level);
        }
        /// <summary>
        /// Converts a density in pixels per calendar day back to the whole-pixel
        /// width of one level unit.
        /// Round-half-away-from-zero, then clamped to the level's pixel range.
        /// </summary>
        public static int PixelsForDensity(ZoomLevel level, double densityPerDay)
        {
            ZoomLevelInfo info = TimelineZoomSettings.ZoomSettings[level];
            // For example, 3.5 px/day with a 7-day unit gives 24.5, which rounds to 25. Banker's
            // rounding would give 24 instead.
            double exact = Math.Round(
                densityPerDay * UnitDays(level),
                MidpointRounding.AwayFromZero);
            // The negated comparison also sends NaN to MinPixels, because every comparison with
            // NaN is false.
            if (!(exact > info.MinPixels))
            {
                return info.MinPixels;
            }
            // Infinity and very large values stop here, so the int cast below only sees values
            // inside the level's range.
            if (exact >= info.MaxPixels)
            {
                return info.MaxPixels;
            }
            return (int)exact;
        }
    }
}
