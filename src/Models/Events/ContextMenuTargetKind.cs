namespace SyncGantt.Models.Events;

/// <summary>What a context menu was opened on.</summary>
public enum ContextMenuTargetKind
{
    Empty,
    Task,
    Dependency,
    UnassignedTask,
    ResourceRow,
}
