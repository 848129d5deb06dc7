namespace SyncGantt.Controls;

/// <summary>
/// Pure mapping between a <see cref="DataGridView"/>'s visible row ordinal
/// (contiguous 0..VisibleCount-1) and its absolute row index (Rows[...]).
/// Only rows whose Visible is false make the two diverge; when no row is
/// hidden the mapping is the identity (no enumeration).
/// </summary>
internal static class GridVisibleRowIndex
{
    private const DataGridViewElementStates VisibleState = DataGridViewElementStates.Visible;

    /// <summary>Number of visible rows.</summary>
    internal static int VisibleCount(DataGridViewRowCollection rows)
    {
        return rows.GetRowCount(VisibleState);
    }

    /// <summary>True when no row is hidden and the mapping is the identity.</summary>
    private static bool NoHiddenRows(DataGridViewRowCollection rows)
    {
        return GridVisibleRowIndex.VisibleCount(rows) == rows.Count;
    }

    /// <summary>
    /// Absolute Rows[...] index of the <paramref name="visibleOrdinal"/>-th
    /// visible row (0-based), or -1 when absent or negative.
    /// </summary>
    internal static int AbsoluteIndexOf(DataGridViewRowCollection rows, int visibleOrdinal)
    {
        if (visibleOrdinal < 0)
        {
            return -1;
        }

        if (NoHiddenRows(rows))
        {
            // Identity path: any ordinal at or past the row count is absent.
            return visibleOrdinal >= rows.Count ? -1 : visibleOrdinal;
        }

        int rowIndex = rows.GetFirstRow(VisibleState);
        // Walks visible rows only; GetNextRow returning -1 ends the walk, so an ordinal past the
        // end yields -1.
        for (int visibleOrdinalWalked = 0;
             visibleOrdinalWalked < visibleOrdinal && rowIndex >= 0;
             visibleOrdinalWalked++)
        {
            rowIndex = rows.GetNextRow(rowIndex, VisibleState);
        }

        return rowIndex;
    }

    /// <summary>
    /// Inverse mapping: visible ordinal of the row at
    /// <paramref name="absoluteIndex"/>, or -1 when that row is not visible (or
    /// the index is negative / past the collection end).
    /// </summary>
    internal static int VisibleOrdinalOf(DataGridViewRowCollection rows, int absoluteIndex)
    {
        if (absoluteIndex < 0 || absoluteIndex >= rows.Count)
        {
            return -1;
        }

        if (NoHiddenRows(rows))
        {
            return absoluteIndex;
        }

        int visibleOrdinalWalked = 0;
        int rowIndex = rows.GetFirstRow(VisibleState);
        while (rowIndex >= 0 && rowIndex != absoluteIndex)
        {
            rowIndex = rows.GetNextRow(rowIndex, VisibleState);
            visibleOrdinalWalked++;
        }

        // A hidden target is never reached and the walk ends at -1.
        return rowIndex < 0 ? -1 : visibleOrdinalWalked;
    }
}
