using SyncGantt.Models;

namespace SyncGantt.Controls;

/// <summary>
/// Tracks the task id whose dependency edges should be emphasized while the canvas is in a selection-driven mode.
/// </summary>
internal sealed class DependencyHoverHighlightCoordinator
{
    private int? _hoveredTaskId;

    public bool Enabled { get; set; }

    public static bool IsSelectionDrivenMode(DependencyDisplayMode mode) =>
        mode is DependencyDisplayMode.SelectedOnly or DependencyDisplayMode.SelectedChain;

    /// <summary>
    /// Returns true when the hovered task id changed (caller should invalidate).
    /// </summary>
    public bool TryUpdate(int? taskId, DependencyDisplayMode mode)
    {
        // Outside a selection-driven mode, or when disabled, the id collapses to null, so
        // switching mode clears the highlight on the next call.
        var normalized = Enabled && IsSelectionDrivenMode(mode) ? taskId : null;
        // Reporting a change only on a real transition keeps repeated mouse moves over the same
        // task from forcing redraws.
        if (_hoveredTaskId == normalized)
            return false;

        _hoveredTaskId = normalized;
        return true;
    }

    public int? HoveredTaskId => _hoveredTaskId;
}
