namespace SyncGantt.Controls;

/// <summary>
/// Screen area a drag ghost may draw in: <see cref="Bounds"/>, the visible bounds of the chart,
/// without <see cref="Header"/>, the timeline header band of the main canvas when known.
/// <see cref="None"/> has empty bounds, so no ghost is drawn.
/// </summary>
internal readonly record struct GhostClipArea(Rectangle Bounds, Rectangle? Header)
{
    public static GhostClipArea None => default;

    /// <summary>
    /// The part of <paramref name="ghost"/> (in screen coordinates) that may be drawn, as a region
    /// relative to the ghost's top-left corner, or null when none of it may be drawn.
    /// </summary>
    public Region? ClipRegion(Rectangle ghost)
    {
        Rectangle visible = Rectangle.Intersect(ghost, Bounds);
        if (visible.IsEmpty)
        {
            return null;
        }

        visible.Offset(-ghost.X, -ghost.Y);
        var region = new Region(visible);
        if (Header is { } header)
        {
            header.Offset(-ghost.X, -ghost.Y);
            region.Exclude(header);
        }

        return region;
    }
}
