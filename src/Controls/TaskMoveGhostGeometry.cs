using SkiaSharp;

namespace SyncGantt.Controls;

/// <summary>
/// Geometry of the drag ghost that carries a task bar between the main chart and the unassigned
/// panel.
/// </summary>
internal static class TaskMoveGhostGeometry
{
    /// <summary>
    /// The grab point inside the bar: the offset of <paramref name="mouse"/> from the top-left
    /// corner of <paramref name="bar"/>, both in the same logical coordinates. The ghost and the
    /// drop keep the bar at this offset from the cursor.
    /// </summary>
    public static Point ComputeAnchor(Point mouse, SKRect bar)
        => new((int)Math.Round(mouse.X - bar.Left), (int)Math.Round(mouse.Y - bar.Top));
}
