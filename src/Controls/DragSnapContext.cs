using SyncGantt.Models;

namespace SyncGantt.Controls;

/// <summary>
/// Row-day snap inputs, captured once at drag start.
/// </summary>
internal sealed class DragSnapContext
{
    /// <summary>Y threshold (px) before a date snap traversal fires.</summary>
    public required int ThresholdPixels { get; init; }

    /// <summary>Resource under a dragged absolute client Y (screen space).</summary>
    public required Func<int, Resource?> ResolveDropResource { get; init; }

    /// <summary>Candidate snap dates for a resource row (null = all rows).</summary>
    public required Func<int?, IReadOnlyList<DateTime>> GetCandidates { get; init; }
}
