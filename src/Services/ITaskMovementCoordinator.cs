using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Moves a task by a number of time units, as the keyboard move commands do.
/// </summary>
public interface ITaskMovementCoordinator
{
    /// <summary>
    /// Moves <paramref name="task"/> by <paramref name="amount"/> units (negative moves it back);
    /// true when its dates changed.
    /// </summary>
    bool MoveTask(GanttTask task, MoveUnit unit, int amount);
}
