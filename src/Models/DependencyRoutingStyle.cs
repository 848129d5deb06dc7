namespace SyncGantt.Models;

/// <summary>How a dependency connection line is shaped between its two bars.</summary>
public enum DependencyRoutingStyle
{
    /// <summary>
    /// Orthogonal is value 0 and the default routing.
    /// </summary>
    Orthogonal,
    Bezier,
    Straight,
}
