using SyncGantt.Models;
using SyncGantt.Utils;

namespace SyncGantt.Services;

/// <summary>
/// Moves a task by whole time units on its own calendar and settles its row the way a drag
/// commit does for the current <see cref="TaskMoveMode"/>.
/// </summary>
public sealed class TaskMovementCoordinator : ITaskMovementCoordinator
{
    private readonly ISchedulingService _schedulingService;
    private readonly Func<GanttTask, IWorkCalendarService> _resolveCalendar;

    public TaskMovementCoordinator(
        ISchedulingService schedulingService,
        ICalendarServiceCache calendarCache,
        ResourceCalendarMapService mapService)
    {
        _schedulingService = schedulingService;
        _resolveCalendar = calendarCache.CreateResolver(mapService);
    }

    /// <summary>The tasks now shown; the moved task's row peers are taken from them.</summary>
    public required Func<List<GanttTask>> GetCurrentDisplayTasks { get; init; }

    public required Func<TaskMoveMode> GetTaskMoveMode { get; init; }

    /// <summary>Called when a move can change row heights (Stack mode).</summary>
    public required Action OnRowLayoutsDirty { get; init; }

    /// <summary>
    /// The start moves through working time (forward to the next working time, back through
    /// working time) and the task keeps its span; then the task is rescheduled on its calendar.
    /// Manual move mode refuses a move onto another task of the row, Auto pushes the row's later
    /// tasks along, Stack relays out the rows.
    /// </summary>
    public bool MoveTask(GanttTask task, MoveUnit unit, int amount)
    {
        var offset = TimeSpanUtil.FromMoveUnit(unit, amount);
        if (task == null || offset == TimeSpan.Zero) return false;

        var calendar = _resolveCalendar(task);
        var originalStart = task.StartDate;
        var originalEnd = task.EndDate;
        var newStart = offset > TimeSpan.Zero
            ? calendar.MoveToNextWorking(originalStart, offset)
            : calendar.MoveToPreviousWorking(originalStart, offset);
        // Start first: the StartDate setter pulls an earlier end up to it, and the end set next is
        // never before the new start.
        task.StartDate = newStart;
        task.EndDate = newStart + (originalEnd - originalStart);

        var resourceIds = task.AssignedResourceIds;
        var rowTasks = GetCurrentDisplayTasks()
            .Where(t => t.Id != task.Id && t.AssignedResourceIds.Any(resourceIds.Contains))
            .ToList();

        var mode = GetTaskMoveMode();
        if (mode == TaskMoveMode.Manual && _schedulingService.HasConflict(task, rowTasks))
        {
            task.StartDate = originalStart;
            task.EndDate = originalEnd;
        }
        _schedulingService.Recalculate(task, calendar);

        if (mode == TaskMoveMode.Auto)
        {
            // Each of the task's rows is chained on its own, as a drag commit does.
            foreach (var resourceId in resourceIds)
                _schedulingService.ChainMove(
                    task, rowTasks.Where(t => t.AssignedResourceIds.Contains(resourceId)).ToList(), _resolveCalendar);
        }
        else if (mode == TaskMoveMode.Stack)
        {
            OnRowLayoutsDirty();
        }

        return task.StartDate != originalStart || task.EndDate != originalEnd;
    }
}
