namespace SyncGantt.Models;

/// <summary>Whether a moved task pushes its dependent successors along (DependencyService.PropagateSchedule).</summary>
public enum SchedulePropagationMode
{
    /// <summary>
    /// None is value 0, so propagation is off unless the host turns it on.
    /// </summary>
    None,
    Successors,
}
