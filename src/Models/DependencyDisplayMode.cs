namespace SyncGantt.Models;

/// <summary>Whether dependency connections render at all, and for which tasks when they do.</summary>
public enum DependencyDisplayMode
{
    /// <summary>
    /// Hidden is value 0, so a zero-initialized mode shows no dependencies.
    /// </summary>
    Hidden,
    All,
    SelectedOnly,

    /// <summary>
    /// All of SelectedOnly, plus the tasks transitively connected to a selection.
    /// </summary>
    SelectedChain
}
