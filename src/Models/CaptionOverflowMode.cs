namespace SyncGantt.Models;

/// <summary>How a task bar caption label is cut when it overflows the available width.</summary>
public enum CaptionOverflowMode
{
    /// <summary>
    /// Ellipsis is value 0 and the default overflow cut.
    /// </summary>
    Ellipsis,
    Clip,
}
