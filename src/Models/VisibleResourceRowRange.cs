namespace SyncGantt.Models;

/// <summary>
/// A view-window query result that identifies which resource rows intersect a
/// vertical scroll offset. Partial rows remain addressable through the clipped
/// first/last flags and explicit resource-id range.
/// </summary>
public readonly record struct VisibleResourceRowRange(
    int FirstResourceId,
    int LastResourceId,
    int FirstRowIndex,
    int LastRowIndex,
    bool IsFirstRowClipped,
    bool IsLastRowClipped
)
{
    /// <summary>Total row slots covered by the inclusive range.</summary>
    public int RowCount => LastRowIndex - FirstRowIndex + 1;
}
