namespace SyncGantt.Models;

/// <summary>How a scheme colors a task bar: the whole body in the primary tint, or only an accent stripe.</summary>
public enum BarFillMode
{
    /// <summary>
    /// Full is value 0, so an unset mode tints the whole body.
    /// </summary>
    Full,
    AccentStripe,
}
