namespace SyncGantt.Models;

/// <summary>Bottom-row unit of a zoom level (one per <see cref="ZoomLevel"/>).</summary>
public enum TimeUnit
{
    Quarter,
    Month,
    Week,
    Day,
    Hour8,
    Hour6,
    Hour,
    Minute15,
    Second15,
}
