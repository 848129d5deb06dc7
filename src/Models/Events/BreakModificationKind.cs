namespace SyncGantt.Models.Events;

/// <summary>Kind of a break modification.</summary>
public enum BreakModificationKind
{
    Move,
    ResizeStart,
    ResizeEnd,
}
