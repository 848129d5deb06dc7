namespace SyncGantt.Models;

/// <summary>Visual state of a task bar, keyed in TaskBarStatePresets.</summary>
public enum TaskBarState
{
    Default,
    Hover,
    Selected,
    Dragging,
    Resizing,
    Completed,
    Delayed,
    Violation,
    Critical,
}
