namespace SyncGantt.Components;

/// <summary>A row of the time axis header.</summary>
internal enum TimeAxisTier
{
    /// <summary>
    /// Unit is value 0 and the default tier.
    /// </summary>
    Unit,
    Anchor,
    Group,
}
