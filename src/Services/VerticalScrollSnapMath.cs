/*
 * Maps vertical scroll positions to row boundaries. It uses per-row layouts when they are given
 * and a uniform row height otherwise, with that height clamped to at least 1 so it is never zero
 * in a division. SnapToRowTop chains RowIndexAt and RowTopAt. MaxScrollY returns a row top at or
 * past the scrollable range, so scrolling can still snap onto rows at the bottom.
 */
namespace SyncGantt.Services;

internal static class VerticalScrollSnapMath
{
    public static int RowIndexAt(int contentY, int rowHeight, IReadOnlyList<RowLayoutInfo>? rowLayouts)
    {
        if (contentY <= 0)
            return 0;

        // With a uniform height, y 45 and height 20 gives row 2.
        if (rowLayouts is not { Count: > 0 })
            return contentY / SafeRowHeight(rowHeight);

        // The scan expects layouts ordered by RowTop; it returns the first row whose bottom lies
        // below contentY, and falls back to the last row past the end.
        for (var i = 0; i < rowLayouts.Count; i++)
        {
            var layout = rowLayouts[i];
            if (contentY < layout.RowTop + layout.RowHeight)
                return i;
        }

        return rowLayouts.Count - 1;
    }

    public static int RowTopAt(int rowIndex, int rowHeight, IReadOnlyList<RowLayoutInfo>? rowLayouts)
    {
        if (rowIndex <= 0)
            return 0;

        // An index beyond the layouts falls back to uniform spacing.
        if (rowLayouts is { Count: > 0 } && rowIndex < rowLayouts.Count)
            return rowLayouts[rowIndex].RowTop;

        return rowIndex * SafeRowHeight(rowHeight);
    }

    public static int SnapToRowTop(int scrollY, int rowHeight, IReadOnlyList<RowLayoutInfo>? rowLayouts)
    {
        int rowIndex = RowIndexAt(scrollY, rowHeight, rowLayouts);
        return RowTopAt(rowIndex, rowHeight, rowLayouts);
    }

    public static int MaxScrollY(
        int totalContentHeight,
        int bodyHeight,
        int rowHeight,
        IReadOnlyList<RowLayoutInfo>? rowLayouts)
    {
        // The body height counts as at least 1, so a zero-height body still leaves a range.
        int range = totalContentHeight - Math.Max(1, bodyHeight);
        if (range <= 0)
            return 0;

        if (rowLayouts is not { Count: > 0 })
        {
            int safeRowHeight = SafeRowHeight(rowHeight);
            // Rounds the range up to a whole row and caps the result at the last row's top. For
            // example, total 1000, body 390 and row 20 give a range of 610, which rounds to 620,
            // while the cap is 980, so 620 is returned.
            int snapMaxY = (range + safeRowHeight - 1) / safeRowHeight * safeRowHeight;
            int fallbackMax = Math.Max(0, totalContentHeight - safeRowHeight);
            return Math.Min(snapMaxY, fallbackMax);
        }

        // Returns the first row top that is at or past the range; for example, tops 0, 30, 60, 90
        // with a range of 50 give 60.
        for (var i = 0; i < rowLayouts.Count; i++)
        {
            if (rowLayouts[i].RowTop >= range)
                return rowLayouts[i].RowTop;
        }

        return rowLayouts[rowLayouts.Count - 1].RowTop;
    }

    private static int SafeRowHeight(int rowHeight)
    {
        return Math.Max(1, rowHeight);
    }
}
