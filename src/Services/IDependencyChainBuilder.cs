using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Builds the dependency chain through the selected task.
/// </summary>
public interface IDependencyChainBuilder
{
    OrderGanttChain Build(int? selectedTaskId, IReadOnlyList<GanttTask> allTasks);
}
