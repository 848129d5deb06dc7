using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Controls;

/// <summary>
/// Cross-host contract for the main-control helpers (<see cref="IParkUnparkContext"/> and
/// the menu and interaction handlers): the selection, dependency, dialog, parking,
/// and read-only surface those still shared with the host, exposed as an interface so
/// each helper reaches the host only through these members. Narrower helpers depend on
/// narrower contracts (<see cref="IParkUnparkContext"/>, <see cref="IGanttMenuHost"/>,
/// <see cref="IGanttRenderHost"/>).
/// </summary>
internal interface IGanttCommandHost : IParkUnparkContext, IAuxGanttHostContext
{
    /// <summary>
    /// Services and the dialog surface command helpers use on top of the parking contract.
    /// </summary>
    ISchedulingService SchedulingService { get; }
    IDependencyService DependencyService { get; }
    IGanttDialogProvider DialogProvider { get; }
    bool UseBuiltInDeleteConfirmation { get; }
    Control DialogOwner { get; }
    int ClickedTaskId { get; }
    DateTime ClickedTime { get; }
    Resource ClickedResource { get; }
    /// <summary>
    /// Modal dialogs are parented through DialogOwner; this hook runs ahead of them, by its name.
    /// </summary>
    void CloseLensForModal();
    int ParkTasksWithNotification(IReadOnlyList<GanttTask> tasks);
    void MarkRowLayoutsDirty();
    void MarkResourceAllocationsDirty();
    void InvalidateCanvas();
    void ResetTaskBindings();
    void RemoveExpansionState(int taskId);
    void RefreshDependencyConflicts();
    /// <summary>
    /// Raise* members dispatch the host's public task lifecycle events for helpers.
    /// </summary>
    void RaiseTaskCreated(Models.Events.TaskCreatedEventArgs args);
    void RaiseTaskDeleting(Models.Events.TaskDeletingEventArgs args);
    void RaiseTaskDeleted(Models.Events.TaskDeletedEventArgs args);
}
