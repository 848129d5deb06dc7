/*
 * Carries out task commands for a Gantt control through a host interface: adding a task at the
 * clicked slot or from code, updating, editing through a dialog, deleting and parking. Each change
 * follows the same path: alter the host's task list, resolve the task's work calendar through the
 * map service and calendar cache, recalculate its schedule, refresh the views, then raise an
 * event. CommitRefresh holds the refresh steps shared by AddTask, UpdateTask and RemoveTask. UI
 * deletions go through DeleteTask, which offers a cancellable deleting event and an optional
 * confirmation before RemoveTask does the work. The read-only flag is checked by the UI-driven
 * commands, not by AddTask, UpdateTask or RemoveTask.
 */
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Services;

namespace SyncGantt.Controls;

internal sealed class GanttTaskCommandService
{
    /// <summary>
    /// Supplies all state this service reads or changes; the service keeps none of its own.
    /// </summary>
    private readonly IGanttCommandHost _host;

    public GanttTaskCommandService(IGanttCommandHost host)
    {
        _host = host;
    }

    public void AddTaskAtClickedPosition(TaskPreset preset)
    {
        if (_host.IsReadOnly)
        {
            return;
        }

        // Both active and parked tasks are passed, so the new id collides with neither.
        var newId = TaskIdAllocator.AllocateNextFreeId(_host.Tasks, _host.Parking.Parked);
        var clicked = _host.ClickedTime;
        // Truncates the clicked time to the whole hour: a click at 14:37:20 gives 14:00 on the
        // same day.
        var startDate = clicked.Date.AddHours(clicked.Hour);

        // A null clicked resource passes a null resource id.
        GanttTask newTask = GanttTask.Create(newId, startDate, _host.ClickedResource?.Id);
        // A null preset leaves the task as Create built it.
        preset?.ApplyTo(newTask);

        _host.Tasks.Add(newTask);
        // The new allocation is linked to its resource first, so the task takes that resource's calendar.
        _host.MarkResourceAllocationsDirty();
        _host.EnsureResourceAllocationsLinked();

        WorkCalendar map = _host.MapService.GetCalendarForTask(newTask);
        IWorkCalendarService calendar = _host.CalendarCache.GetOrCreate(map);
        // The task is scheduled against its calendar before the refresh steps below read it.
        _host.SchedulingService.Recalculate(newTask, calendar);
        _host.NotifyTaskDataChanged();
        _host.RefreshFilteredTasksIfActive();
        _host.MarkRowLayoutsDirty();
        _host.InvalidateCanvas();
        // Raised last, so handlers see the task already listed, scheduled and drawn.
        _host.RaiseTaskCreated(new TaskCreatedEventArgs { Task = newTask });
    }

    public bool AddTask(GanttTask task)
    {
        if (task == null)
        {
            return false;
        }

        // A positive id is kept only if no active or parked task already uses it; otherwise the
        // add fails with nothing changed. A zero or negative id is replaced, so Id 0 becomes the
        // next free id.
        if (task.Id > 0)
        {
            if (_host.Tasks.Any(t => t.Id == task.Id) ||
                _host.Parking.Parked.Any(p => p.Task.Id == task.Id))
            {
                return false;
            }
        }
        else
        {
            task.Id = TaskIdAllocator.AllocateNextFreeId(_host.Tasks, _host.Parking.Parked);
        }

        _host.Tasks.Add(task);
        // The new allocation is linked to its resource first, so the task takes that resource's calendar.
        _host.MarkResourceAllocationsDirty();
        _host.EnsureResourceAllocationsLinked();

        WorkCalendar map = _host.MapService.GetCalendarForTask(task);
        IWorkCalendarService calendar = _host.CalendarCache.GetOrCreate(map);
        _host.SchedulingService.Recalculate(task, calendar);

        // Links are normalized across the whole list only when the new task brings links of its
        // own.
        if (task.DependencyLinks.Count > 0)
        {
            DependencyLinkNormalizer.Normalize(_host.Tasks);
        }

        _host.MarkResourceAllocationsDirty();
        // Dependency conflicts are not recomputed here, unlike update and remove.
        CommitRefresh(includeDependencyConflicts: false);
        _host.RaiseTaskCreated(new TaskCreatedEventArgs { Task = task });
        return true;
    }

    public bool UpdateTask(GanttTask task)
    {
        if (task == null)
        {
            return false;
        }

        // Matched by id; the passed object only supplies values and is never inserted into the
        // list.
        var existing = _host.Tasks.FirstOrDefault(t => t.Id == task.Id);
        if (existing == null)
        {
            return false;
        }

        // Old dates and a copied list of resource ids are taken before UpdateFrom, so the event
        // can report before and after; ToList makes a separate list that later changes to the task
        // do not alter.
        var oldStart = existing.StartDate;
        var oldEnd = existing.EndDate;
        var oldResourceIds = existing.AssignedResourceIds.ToList();

        existing.UpdateFrom(task);

        WorkCalendar map = _host.MapService.GetCalendarForTask(existing);
        IWorkCalendarService calendar = _host.CalendarCache.GetOrCreate(map);
        _host.SchedulingService.Recalculate(existing, calendar);

        _host.MarkResourceAllocationsDirty();
        CommitRefresh(includeDependencyConflicts: true);

        _host.RaiseTaskModified(new TaskModifiedEventArgs
        {
            TaskId = existing.Id,
            Task = existing,
            Kind = TaskModificationKind.Edit,
            OldStart = oldStart,
            OldEnd = oldEnd,
            NewStart = existing.StartDate,
            NewEnd = existing.EndDate,
            OldResourceIds = oldResourceIds,
            NewResourceIds = existing.AssignedResourceIds.ToList()
        });
        return true;
    }

    public bool RemoveTask(int taskId)
    {
        var task = _host.Tasks.FirstOrDefault(t => t.Id == taskId);
        if (task == null)
        {
            return false;
        }

        // Children move up to the removed task's own parent: with task 5 under parent 2 and child
        // 7 under 5, child 7's ParentId becomes 2. ToList fixes the set before ParentId changes.
        foreach (var child in _host.Tasks.Where(t => t.ParentId == taskId).ToList())
        {
            child.ParentId = task.ParentId;
        }

        // Iterates a copied list, so the collection can change while each resource is unassigned.
        foreach (var res in task.AssignedResourceIds.ToList())
        {
            task.UnassignResource(res);
        }

        _host.Tasks.Remove(task);
        _host.RemoveExpansionState(taskId);
        // Links pointing at the removed id are dropped from the remaining tasks.
        _host.DependencyService.RemoveLinksReferencing(new[] { taskId }, _host.Tasks);

        CommitRefresh(includeDependencyConflicts: true);

        // The event carries the removed task object, so handlers can still read its data.
        _host.RaiseTaskDeleted(new TaskDeletedEventArgs { TaskId = taskId, Task = task });
        return true;
    }

    /// <summary>
    /// Refresh sequence shared by AddTask, UpdateTask and RemoveTask; the flag decides whether
    /// dependency conflicts are recomputed.
    /// </summary>
    private void CommitRefresh(bool includeDependencyConflicts)
    {
        _host.NotifyTaskDataChanged();
        _host.RefreshFilteredTasksIfActive();
        _host.MarkRowLayoutsDirty();
        if (includeDependencyConflicts)
        {
            _host.RefreshDependencyConflicts();
        }
        _host.ResetTaskBindings();
        _host.InvalidateGantt(contentChanged: true);
    }

    public void EditClickedTask()
    {
        // Does nothing when no task has the clicked id.
        var task = _host.Tasks.FirstOrDefault(t => t.Id == _host.ClickedTaskId);
        if (task != null)
        {
            EditTask(task);
        }
    }

    public void EditTask(GanttTask task)
    {
        if (task == null)
        {
            return;
        }

        if (_host.IsReadOnly)
        {
            return;
        }

        if (_host.DialogProvider == null)
        {
            return;
        }

        _host.CloseLensForModal();

        // The dialog edits a clone and a copied resource list, so a cancelled dialog leaves the
        // real task untouched; values are copied back only on acceptance.
        GanttTask copy = task.Clone();
        List<Resource> resourcesCopy = _host.AllResources.ToList();

        if (!_host.DialogProvider.EditTask(_host.DialogOwner, copy, resourcesCopy))
        {
            return;
        }

        var oldStart = task.StartDate;
        var oldEnd = task.EndDate;
        var oldResourceIds = task.AssignedResourceIds.ToList();

        task.UpdateFrom(copy);

        WorkCalendar map = _host.MapService.GetCalendarForTask(task);
        IWorkCalendarService calendar = _host.CalendarCache.GetOrCreate(map);
        _host.SchedulingService.Recalculate(task, calendar);

        _host.MarkResourceAllocationsDirty();
        _host.NotifyTaskDataChanged();
        _host.RefreshFilteredTasksIfActive();
        _host.MarkRowLayoutsDirty();
        _host.RefreshDependencyConflicts();
        _host.ResetTaskBindings();
        _host.InvalidateCanvas();
        _host.RaiseTaskModified(new TaskModifiedEventArgs
        {
            TaskId = task.Id,
            Task = task,
            Kind = TaskModificationKind.Edit,
            OldStart = oldStart,
            OldEnd = oldEnd,
            NewStart = task.StartDate,
            NewEnd = task.EndDate,
            OldResourceIds = oldResourceIds,
            NewResourceIds = task.AssignedResourceIds.ToList()
        });
    }

    public void DeleteClickedOrSelectedTasks()
    {
        // With more than one task selected, each is deleted on its own, each with its own deleting
        // event and confirmation, and the selection is cleared only if at least one deletion
        // succeeded. With zero or one selected, the clicked task is used instead.
        if (_host.SelectionService.SelectedCount > 1)
        {
            var selected = _host.Tasks.Where(t => _host.SelectionService.IsSelected(t.Id)).ToList();
            var changed = false;
            foreach (var t in selected)
            {
                changed |= DeleteTask(t);
            }
            if (changed) _host.SelectionService.ClearSelection();
        }
        else
        {
            var task = _host.Tasks.FirstOrDefault(t => t.Id == _host.ClickedTaskId);
            if (task != null)
            {
                DeleteTask(task);
            }
        }
    }

    public bool DeleteTask(GanttTask task)
    {
        if (task == null)
        {
            return false;
        }

        if (_host.IsReadOnly)
        {
            return false;
        }

        // Handlers can set Cancel to stop the deletion before any confirmation prompt appears.
        var deleting = new TaskDeletingEventArgs { TaskId = task.Id, Task = task };
        _host.RaiseTaskDeleting(deleting);
        if (deleting.Cancel)
        {
            return false;
        }

        if (_host.UseBuiltInDeleteConfirmation)
        {
            // Shows the task name and asks yes or no; any answer other than Yes aborts.
            if (MessageBox.Show($"작업 삭제 '{task.Name}'?", "삭제 확인", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return false;
            }
        }

        // Returns RemoveTask's result, which is false when no task with that id is in the list.
        return RemoveTask(task.Id);
    }

    public void ParkClickedOrSelectedTasks()
    {
        if (_host.IsReadOnly)
        {
            return;
        }

        List<GanttTask> toPark;
        // Same choice as deletion: the selection when more than one task is selected, otherwise
        // the clicked task.
        if (_host.SelectionService.SelectedCount > 1)
        {
            toPark = _host.Tasks.Where(t => _host.SelectionService.IsSelected(t.Id)).ToList();
        }
        else
        {
            var t = _host.Tasks.FirstOrDefault(x => x.Id == _host.ClickedTaskId);
            if (t == null) return;
            toPark = new List<GanttTask> { t };
        }

        // Parking and its notification are left to the host.
        _host.ParkTasksWithNotification(toPark);
    }
}
