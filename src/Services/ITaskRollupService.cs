using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Rolls summary tasks up from their children.
/// </summary>
public interface ITaskRollupService
{
    void RollupAll(IReadOnlyList<GanttTask> tasks);
}
