using System;
using System.Collections.Generic;

namespace SyncGantt.Services
{
    /// <summary>
    /// Range of rows that are at least partly visible in the vertical body, with flags telling
    /// whether the first and last rows are cut off by the viewport edges.
    /// </summary>
    internal readonly record struct VisibleRowSpan(int First, int Last, bool FirstClipped, bool LastClipped);

    /// <summary>
    /// Pure geometry over row layouts and scroll offsets; holds no state, so results depend only on
    /// the arguments.
    /// </summary>
    internal static class ViewportVisibilityMath
    {
        public static int RowHeightAt(int rowIndex, int rowHeight, IReadOnlyList<RowLayoutInfo>? rowLayouts)
        {
            // Per-row heights win only when the index falls inside the layout list; any other
            // index falls back to the uniform height, floored at 1 so a zero or negative height
            // never collapses a row.
            if (rowLayouts is { Count: > 0 } && rowIndex >= 0 && rowIndex < rowLayouts.Count)
                return rowLayouts[rowIndex].RowHeight;

            return Math.Max(1, rowHeight);
        }

        /// <summary>
        /// Computes the visible row range for the vertical body, including the first/last rows,
        /// which may be only partially visible when scrolled. Row positions come from
        /// <see cref="VerticalScrollSnapMath"/>'s variable-row layout rather than a fixed multiple
        /// of <paramref name="rowHeight"/>.
        /// Returns <c>null</c> when every row is scrolled out of view.
        /// </summary>
        public static VisibleRowSpan? VisibleRows(int rowCount, int scrollY, int bodyHeight, int rowHeight,
            IReadOnlyList<RowLayoutInfo>? rowLayouts)
        {
            if (rowCount <= 0)
                return null;

            // Negative scroll offsets are treated as 0, so an overscrolled view still starts at
            // row 0.
            var clampedScrollY = Math.Max(0, scrollY);
            var bodyBottom = clampedScrollY + Math.Max(1, bodyHeight);
            // Clamped to the last row so an offset past the content still names a real row; the
            // check below then returns null when that row also ends above the viewport.
            var first = Math.Min(
                VerticalScrollSnapMath.RowIndexAt(clampedScrollY, rowHeight, rowLayouts),
                rowCount - 1);
            var firstTop = VerticalScrollSnapMath.RowTopAt(first, rowHeight, rowLayouts);
            // A row whose bottom equals the scroll offset is already fully above the view, which
            // is why this uses <= and not <.
            if (firstTop + RowHeightAt(first, rowHeight, rowLayouts) <= clampedScrollY)
                return null;

            var last = first;
            // Rows are added while their top is above the body bottom; with a body of height 100
            // at scroll 0 and rows of 30, rows 0 to 3 are kept and row 3 is clipped at 120 > 100.
            while (last + 1 < rowCount &&
                   VerticalScrollSnapMath.RowTopAt(last + 1, rowHeight, rowLayouts) < bodyBottom)
                last++;

            var lastBottom = VerticalScrollSnapMath.RowTopAt(last, rowHeight, rowLayouts) +
                             RowHeightAt(last, rowHeight, rowLayouts);
            return new VisibleRowSpan(First: first, Last: last,
                FirstClipped: firstTop < clampedScrollY,
                LastClipped: lastBottom > bodyBottom);
        }

        /// <summary>
        /// Whether a bar's vertical band [<paramref name="bandTop"/>,
        /// <paramref name="bandTop"/>+<paramref name="bandHeight"/>) is in view of a body whose
        /// content is scrolled by <paramref name="scrollY"/>. A band that fits in the viewport must
        /// lie fully inside it; a band taller than the viewport counts as visible while any part
        /// of it overlaps the viewport.
        /// </summary>
        /// <returns><c>true</c> when the band is in view of <c>[scrollY, scrollY+bodyHeight)</c>.</returns>
        public static bool IsBandInView(float bandTop, float bandHeight, int scrollY, int bodyHeight)
        {
            var viewTop = (float)scrollY;
            var viewBottom = viewTop + Math.Max(1, bodyHeight);
            var bandBottom = bandTop + bandHeight;

            // The viewport height is at least 1, so a zero-height band always takes the
            // fully-inside rule.
            if (bandHeight <= viewBottom - viewTop)
            {
                // Short band: must lie fully inside the viewport.
                return bandTop >= viewTop && bandBottom <= viewBottom;
            }

            // Tall band: visible while any of it intersects [viewTop, viewBottom).
            return bandTop < viewBottom && bandBottom > viewTop;
        }
    }
}
