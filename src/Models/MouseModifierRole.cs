namespace SyncGantt.Models;

/// <summary>Selection role of a modifier key on click.</summary>
public enum MouseModifierRole
{
    ToggleSelection,
    ExtendSelection,
    SubtractSelection,
}
