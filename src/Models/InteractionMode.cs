namespace SyncGantt.Models;

/// <summary>Current mouse interaction mode of the chart. Pointer is the plain selection mode that turning off any other mode falls back to.</summary>
public enum InteractionMode
{
    Pointer,
    Panning,
    LinkCreation,
    BreakEdit,
}
