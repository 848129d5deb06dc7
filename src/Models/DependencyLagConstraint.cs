namespace SyncGantt.Models;

/// <summary>Does a dependency's lag floor the successor start, or pin it to an exact gap.</summary>
public enum DependencyLagConstraint
{
    /// <summary>
    /// Minimum is value 0 and the default constraint.
    /// </summary>
    Minimum,
    Exact
}
