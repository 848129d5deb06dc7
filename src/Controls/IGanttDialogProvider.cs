using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Services;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SyncGantt.Controls;

/// <summary>
/// Public so hosts can supply their own dialogs; every call receives the owning window.
/// </summary>
public interface IGanttDialogProvider
{
    /// <summary>Shows the task edit dialog for the supplied editable clone.</summary>
    bool EditTask(IWin32Window owner, GanttTask taskClone, IReadOnlyList<Resource> resources);

    /// <summary>Shows the dedicated task preset manager for the supplied host-owned service.</summary>
    void ManagePresets(IWin32Window owner, TaskPresetService presetService);

    /// <summary>Shows the task-bar style editor and returns its result.</summary>
    TaskBarStyleEditResult EditTaskBarStyle(IWin32Window owner, TaskBarStyleEditContext context);

    /// <summary>Shows the global dependency-link style dialog and returns the (possibly edited) style.</summary>
    DependencyLinkStyle EditDependencyLinkStyle(IWin32Window owner, DependencyLinkStyle current);

    /// <summary>Shows the cell colour rule manager for the supplied rule set.</summary>
    bool EditColorRules(IWin32Window owner, Services.CellColoringSystem.ColorRuleManager manager);
}
