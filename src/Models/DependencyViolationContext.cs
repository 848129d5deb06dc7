namespace SyncGantt.Models;

/// <summary>What a host's violation evaluator is given: the link and its two tasks.</summary>
public sealed record DependencyViolationContext(TaskDependency Link, GanttTask Predecessor, GanttTask Successor);
