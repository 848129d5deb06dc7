using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Dependency violation evaluator that delegates the decision to a host callback.
/// </summary>
public sealed class DelegateDependencyViolationEvaluator : IDependencyViolationEvaluator
{
    private readonly Func<DependencyViolationContext, bool> _resolver;

    public DelegateDependencyViolationEvaluator(Func<DependencyViolationContext, bool> resolver)
    {
        // The callback is checked here so a null resolver fails at construction rather than on the
        // first dependency check.
        _resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
    }

    /// <inheritdoc />
    public bool IsViolated(TaskDependency link, GanttTask predecessor, GanttTask successor) =>
        _resolver(new DependencyViolationContext(link, predecessor, successor));
}
