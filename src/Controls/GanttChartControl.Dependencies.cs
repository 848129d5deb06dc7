/*
 * Forwards precedence-link edits (add, remove, change type) to the dependency service, always
 * passing the current display tasks. A conflict refresh and a content redraw follow only when the
 * service reports a change, so failed edits leave the view untouched. Removing a link also clears
 * the mouse processor's and the renderer's selection state when that exact link was selected, so
 * no stale highlight or badge stays on screen.
 */
using SyncGantt.Models;
using SyncGantt.Models.Events;

namespace SyncGantt.Controls;

/// <summary>
/// Public précédence commands delegated to the dependency service.
/// </summary>
public partial class GanttChartControl
{
    public bool AddPrecedence(int predecessorId, int successorId, DependencyType type = DependencyType.FS, double lagHours = 0, DependencyLagConstraint lagConstraint = DependencyLagConstraint.Minimum)
    {
        // The service's boolean result drives both the refresh and the return value; false means
        // nothing was added and nothing is redrawn.
        var added = _dependencyService.AddDependency(predecessorId, successorId, type, GetCurrentDisplayTasks(), lagHours, lagConstraint);
        if (added) RefreshAfterDependencyChange();
        return added;
    }

    public bool RemovePrecedence(int predecessorId, int successorId)
    {
        if (!_dependencyService.RemoveDependency(predecessorId, successorId, GetCurrentDisplayTasks()))
        {
            return false;
        }

        // The selected link is a (predecessor, successor) pair; both ends must match, so removing
        // 3→5 leaves a selected 3→6 untouched.
        if (_mouseEventProcessor.SelectedDependency is { } sel && sel.Item1 == predecessorId && sel.Item2 == successorId)
        {
            _mouseEventProcessor.SelectedDependency = null;
            _renderer.SetSelectedDependency(null);
            _renderer.ClearActiveBadge();
        }

        RefreshAfterDependencyChange();
        return true;
    }

    public bool ChangePrecedenceType(int predecessorId, int successorId, DependencyType newType)
    {
        var changed = _dependencyService.ChangeDependencyType(predecessorId, successorId, newType, GetCurrentDisplayTasks());
        if (changed) RefreshAfterDependencyChange();
        return changed;
    }

    /// <summary>
    /// Conflicts are recomputed before invalidation so the repaint draws the updated conflict
    /// state.
    /// </summary>
    private void RefreshAfterDependencyChange()
    {
        RefreshDependencyConflicts();
        InvalidateGantt(contentChanged: true);
    }
}
