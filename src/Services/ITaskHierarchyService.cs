using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Orders tasks as a tree, keeps their hierarchy metadata and lists the rows left visible by
/// collapsed summaries.
/// </summary>
public interface ITaskHierarchyService
{
    void Flatten(IList<GanttTask> tasks);

    void RefreshHierarchyMetadata(IReadOnlyList<GanttTask> tasks);

    List<GanttTask> GetVisibleTasks(IReadOnlyList<GanttTask> allTasks, ISet<int> collapsedTaskIds);
}
