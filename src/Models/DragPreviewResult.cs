namespace SyncGantt.Models;

/// <summary>The span the host's drag preview resolver shows instead of the proposed one.</summary>
public readonly record struct DragPreviewResult(DateTime Start, DateTime End);
