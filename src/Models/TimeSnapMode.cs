namespace SyncGantt.Models;

/// <summary>When a resize snaps the bar edge to the time step: while the modifier is held, or always.</summary>
public enum TimeSnapMode
{
    ModifierHeld,
    Always,
}
