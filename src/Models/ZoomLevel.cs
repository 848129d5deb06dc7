namespace SyncGantt.Models;

/// <summary>Time scale level of the timeline, ordered coarse to fine (later members are finer).</summary>
public enum ZoomLevel
{
    Quarter,
    Month,
    Week,
    Day,
    Hour8,
    Hour6,
    Hour,
    Minute,
    Second,
}
