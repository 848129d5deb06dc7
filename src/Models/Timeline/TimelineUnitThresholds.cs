using System;
using Math = System.Math;

namespace SyncGantt.Models.Timeline
{
    /// <summary>
    /// Pixel thresholds that decide when a single timeline unit is too small to
    /// render on its own.
    /// </summary>
    /// <remarks>
    /// The values scale with the pixels per unit of the zoom level.
    /// </remarks>
    internal readonly record struct TimelineUnitThresholds(
        float MinUnitWidth,
        float MinLabelWidth,
        float MinLineGap
    )
    {
        /// <summary>
        /// A unit at or below this width is negligible.
        /// </summary>
        public float MinUnitWidth { get; init; } = MinUnitWidth;

        /// <summary>
        /// A unit narrower than this cannot carry a separator label of its own.
        /// </summary>
        public float MinLabelWidth { get; init; } = MinLabelWidth;

        /// <summary>
        /// Minimum spacing between a mark and the last committed line.
        /// </summary>
        public float MinLineGap { get; init; } = MinLineGap;

        /// <summary>
        /// Derives the thresholds from the zoom level.
        /// </summary>
        /// <param name="pixelsPerUnit">Pixels per unit of the current zoom level.</param>
        /// <remarks>
        /// <see cref="MinUnitWidth"/> - 2% of the unit width, floored at 0.5px:
        /// <list type="bullet">
        ///   <item><description>100px/unit → 2px cutoff</description></item>
        ///   <item><description> 10px/unit → ~0.2px → 0.5px cutoff</description></item>
        ///   <item><description>  1px/unit → ~0.02px → 0.5px cutoff</description></item>
        /// </list>
        ///
        /// <see cref="MinLabelWidth"/> - half the unit width, clamped to [6px, 48px].
        ///
        /// <see cref="MinLineGap"/> - a fixed 0.5px.
        /// </remarks>
        public static TimelineUnitThresholds For(int pixelsPerUnit)
        {
            // Zero or negative zoom values are lifted to 1, so they give the same thresholds as
            // 1px/unit: a 0.5px unit cutoff and a 6px label width.
            var ppu = Math.Max(1, pixelsPerUnit);
            // The label width is half the unit width. For example, 40px/unit gives 20px, 8px/unit
            // gives 4px and is raised to 6px, and 200px/unit gives 100px and is capped at 48px.
            // Below 12px/unit the 6px floor exceeds half the unit width. The line gap does not
            // depend on zoom.
            return new(
                MinUnitWidth: Math.Max(0.5f, ppu * 0.02f),
                MinLabelWidth: Math.Clamp(ppu * 0.5f, 6f, 48f),
                MinLineGap: 0.5f
            );
        }

        /// <summary>True if the unit is too narrow to carry a line of its own.</summary>
        public bool IsNegligible(float unitWidth) => unitWidth <= MinUnitWidth;

        /// <summary>True if the unit is wide enough to carry a separator label of its own.</summary>
        public bool CanOwnSeparator(float unitWidth) => unitWidth >= MinLabelWidth;

        /// <summary>True if a mark at <paramref name="x"/> lies far enough from the last committed one at <paramref name="lastLineX"/>.</summary>
        public bool ClearsLastLine(float x, float lastLineX) => x - lastLineX >= MinLineGap;
    }
}
