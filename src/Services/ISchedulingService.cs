using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Recomputes a task's dates from its scheduling mode and keeps tasks of one row from overlapping.
/// </summary>
public interface ISchedulingService
{
    void Recalculate(GanttTask task, IWorkCalendarService calendarService);

    void ChainMove(GanttTask movedTask, IList<GanttTask> resourceTasks, Func<GanttTask, IWorkCalendarService> calendarResolver);

    bool HasConflict(GanttTask task, IList<GanttTask> resourceTasks);
}
