namespace SyncGantt.Models.Events;

/// <summary>Kind of a task modification.</summary>
public enum TaskModificationKind
{
    Move,
    ResizeStart,
    ResizeEnd,
    Edit,
    Park,
    Unpark,
}
