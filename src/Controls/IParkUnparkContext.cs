using System.Collections.Generic;
using System.Windows.Forms;
using SyncGantt.Models;
using SyncGantt.Services;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

/// <summary>
/// Cross-host contract for the unassigned-task helpers (<see cref="UnassignedGanttHost"/>,
/// <see cref="TaskDragHandler"/>): the state, services, and calendar
/// plumbing those need, exposed as an interface so they reach the control only through
/// these members.
/// </summary>
internal interface IParkUnparkContext : IAuxGanttHostContext
{
    /// <summary>
    /// The canvas control of the parent pane, reached only through this member.
    /// </summary>
    Control MainCanvas { get; }
    /// <summary>
    /// The same type as ISelectionSyncHost.Tasks, so one host property can serve both contracts.
    /// </summary>
    SortableBindingList<GanttTask> Tasks { get; }
    IReadOnlyList<Resource> AllResources { get; }
    IUnassignedTaskService UnassignedTaskService { get; }
    UnassignedTaskParking Parking { get; }
    UnassignedGanttHost UnassignedHost { get; }
    /// <summary>
    /// Also declared on IGanttMenuHost with the same type; one host property satisfies both.
    /// </summary>
    bool IsReadOnly { get; }
    bool UseBuiltInContextMenu { get; }
    void RaiseContextMenuRequested(Models.Events.ContextMenuRequestedEventArgs args);
    /// <summary>
    /// targetResourceId is nullable, so implementations must accept a drop with no resource id.
    /// </summary>
    bool IsUnparkDropAllowed(ParkedTask parked, int? targetResourceId);

    /// <summary>
    /// Row-placement geometry of the parent pane's drag commit: the current parent move
    /// mode, the snap-to-row toggle, the tree-mode flag, the row layouts backing the
    /// rows, and the displayed resources ordering those rows. The unpark pane's row
    /// routing reads the same inputs so both panes agree on a row.
    /// </summary>
    TaskMoveMode TaskMoveMode { get; }
    /// <summary>
    /// TaskMoveMode and IsTaskTreeMode match IGanttRenderHost's members, so a single host property
    /// serves both.
    /// </summary>
    bool SnapDragPreviewToRow { get; }
    bool IsTaskTreeMode { get; }
    /// <summary>
    /// Returns the row layouts the unpark pane's routing reads alongside
    /// GetCurrentDisplayResources.
    /// </summary>
    List<RowLayoutInfo> EnsureRowLayouts();
    List<Resource> GetCurrentDisplayResources();

    /// <summary>
    /// Resource-to-calendar mapping and the calendar service cache the unpark pane's drag
    /// preview resolves working time through.
    /// </summary>
    ResourceCalendarMapService MapService { get; }
    /// <summary>
    /// Working time for the unpark drag preview is resolved through this cache.
    /// </summary>
    ICalendarServiceCache CalendarCache { get; }

    /// <summary>
    /// Builds the commit context for the current parent-drag session at the supplied
    /// vertical mouse position.
    /// </summary>
    TaskDragCommitContext BuildDragCommitContext(int mouseY);

    /// <summary>
    /// Re-runs the active parent filter when an unpark or park mutated task rows
    /// after the filter last evaluated them.
    /// </summary>
    void RefreshFilteredTasksIfActive();

    /// <summary>Re-renders the gantt after an unpark or park.</summary>
    void InvalidateGantt(bool contentChanged);

    /// <summary>
    /// Publishes a task data change so the page refreshes its grid snapshot of the shared
    /// task list.
    /// </summary>
    void NotifyTaskDataChanged();

    /// <summary>Public TaskModifying/TaskModified lifecycle dispatch, shared with the drag and park/unpark paths.</summary>
    void RaiseTaskModifying(Models.Events.TaskModifyingEventArgs args);
    /// <summary>
    /// Counterpart of RaiseTaskModifying, dispatching through the same public lifecycle.
    /// </summary>
    void RaiseTaskModified(Models.Events.TaskModifiedEventArgs args);
}
