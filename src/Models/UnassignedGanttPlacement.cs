namespace SyncGantt.Models;

/// <summary>Where the unassigned-task panel is docked.</summary>
public enum UnassignedGanttPlacement
{
    Top,
    Right,
}
