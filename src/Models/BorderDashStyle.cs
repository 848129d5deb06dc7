namespace SyncGantt.Models;

/// <summary>How an outline stroke is broken: continuous, or with a dash / dot / dash-dot cadence.</summary>
public enum BorderDashStyle
{
    /// <summary>
    /// Solid is value 0 and the default stroke.
    /// </summary>
    Solid,
    Dashed,
    Dotted,
    DashDot,
}
