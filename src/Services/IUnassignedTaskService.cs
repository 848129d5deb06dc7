using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Parks tasks in the unassigned panel and restores them onto resource rows.
/// </summary>
public interface IUnassignedTaskService
{
    ParkedTask Park(GanttTask task, IList<GanttTask> mainTasks, DateTime? overrideStart = null, DateTime? overrideEnd = null);

    RestoreResult Unpark(int taskId, IList<GanttTask> mainTasks, IList<Resource> mainResources);

    void Hydrate(IEnumerable<ParkedTask> snapshot);
}
