namespace SyncGantt.Models;

/// <summary>A drag in progress, handed to the host's drag preview resolver.</summary>
public sealed class DragPreviewRequest
{
    public int TaskId { get; init; }
    public DateTime ProposedStart { get; init; }
    public DateTime ProposedEnd { get; init; }

    /// <summary>Resource row under the pointer, or null when there is none.</summary>
    public int? TargetResourceId { get; init; }
}
