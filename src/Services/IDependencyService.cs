/*
 * Edits and the cycle check name a link by predecessor and successor id, take the task list and
 * answer with a bool. Schedule propagation asks a resolver for each task's calendar, and conflict
 * work takes either an evaluator or a delegate that words each violation.
 */
using SyncGantt.Models;
using SyncGantt.Models.Events;

namespace SyncGantt.Services;

/// <summary>
/// Creates, changes and removes task dependencies, propagates schedules to successors and marks
/// violated links.
/// </summary>
public interface IDependencyService
{
    event EventHandler<DependencyChangedEventArgs>? DependencyCreated;
    event EventHandler<DependencyChangedEventArgs>? DependencyDeleted;
    event EventHandler<DependencyChangedEventArgs>? DependencyTypeChanged;

    /// <summary>
    /// A new link has no lag and a Minimum lag constraint unless the caller gives them.
    /// </summary>
    bool AddDependency(int predecessorId, int successorId, DependencyType type,
        IList<GanttTask> allTasks, double lagHours = 0,
        DependencyLagConstraint lagConstraint = DependencyLagConstraint.Minimum);

    bool RemoveDependency(int predecessorId, int successorId, IList<GanttTask> allTasks);

    int RemoveLinksReferencing(IReadOnlyCollection<int> removedTaskIds, IEnumerable<GanttTask> survivingTasks);

    bool ChangeDependencyType(int predecessorId, int successorId, DependencyType newType,
        IList<GanttTask> allTasks);

    bool HasCycle(int predecessorId, int successorId, IList<GanttTask> allTasks);

    List<GanttTask> PropagateSchedule(
        GanttTask movedTask,
        IList<GanttTask> allTasks,
        Func<GanttTask, IWorkCalendarService> calendarResolver);

    void UpdateConflictStates(IList<GanttTask> allTasks, IDependencyViolationEvaluator evaluator);

    /// <summary>
    /// The delegate gets each link with two tasks and returns its text.
    /// </summary>
    DependencyConflictResult CollectConflicts(IList<GanttTask> allTasks,
        Func<TaskDependency, GanttTask, GanttTask, string> describeViolation);

    int ApplyViolationStates(IEnumerable<DependencyViolationState> states, IList<GanttTask> allTasks);
}
