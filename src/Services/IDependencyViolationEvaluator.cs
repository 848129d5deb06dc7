using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Decides whether one dependency link is violated by the current dates of its two tasks.
/// </summary>
public interface IDependencyViolationEvaluator
{
    bool IsViolated(TaskDependency link, GanttTask predecessor, GanttTask successor);
}
