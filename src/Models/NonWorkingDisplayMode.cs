namespace SyncGantt.Models;

/// <summary>How the non-working parts inside a task bar are drawn.</summary>
public enum NonWorkingDisplayMode
{
    /// <summary>
    /// None is value 0: no segments are drawn.
    /// </summary>
    None,
    Line,
    Gap,
    Outline,
    LowHeight,
}
