namespace SyncGantt.Controls;

/// <summary>
/// Pure trigger conditions for showing the drag-time Movable resource highlight. Kept free of geometry
/// and state so it is verifiable without a live grid or chart.
/// </summary>
public static class MovableResourceHighlightPolicy
{
    /// <summary>
    /// True once a task has Movable resources and the drag has first moved past the click/drag threshold,
    /// and the highlight has not already been shown for this drag. Pressing with no movement leaves the
    /// click (selection) path untouched; the first movement raises the highlight exactly once.
    /// </summary>
    public static bool ShouldStartHighlight(bool alreadyShown, bool hasMovableResources, bool dragThresholdReached)
        => !alreadyShown && hasMovableResources && dragThresholdReached;
}
