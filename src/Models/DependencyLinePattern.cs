namespace SyncGantt.Models;

/// <summary>Stroke cadence of a dependency connection line: continuous, dashed, or dotted (colour-blind differentiation).</summary>
public enum DependencyLinePattern
{
    /// <summary>
    /// Solid is value 0 and the default line pattern.
    /// </summary>
    Solid,
    Dashed,
    Dotted,
}
