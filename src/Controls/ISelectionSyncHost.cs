using SyncGantt.Models;
using SyncGantt.Services;
using SyncGantt.Utils;
using System;
using System.Windows.Forms;

namespace SyncGantt.Controls;

/// <summary>
/// Cross-host contract for the selection bridge (<see cref="SelectionSyncCoordinator"/>):
/// the grid, shared selection service, task list, and handle-creation/dispatch primitives
/// it reads, exposed as an interface so the coordinator reaches the control only through it.
/// </summary>
internal interface ISelectionSyncHost
{
    GanttGridViewControl Grid { get; }
    TaskSelectionService SelectionService { get; }
    SortableBindingList<GanttTask> Tasks { get; }
    /// <summary>
    /// Check this before BeginInvoke; Windows Forms cannot marshal to a control without a handle.
    /// </summary>
    bool IsHandleCreated { get; }
    void BeginInvoke(Action action);
}
