namespace SyncGantt.Controls;

/// <summary>
/// Vertical footprint (top and height) of the drop ghost for a dragged bar.
/// </summary>
internal readonly record struct GhostBarSlot(float Top, float Height);
