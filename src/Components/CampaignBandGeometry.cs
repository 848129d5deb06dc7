using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Components;

/// <summary>
/// Pure geometry of the campaign bands relative to the bar
/// </summary>
internal static class CampaignBandGeometry
{
    public const float HeightRatio = 0.14f;
    public const float MinHeight = 2f;
    public const float MaxHeight = 6f;
    public const float Gap = 2f;

    /// <summary>
    /// For example a bar of 20 gives 2.8, rounded to 3; the height is always kept between 2 and 6.
    /// </summary>
    public static float BandHeight(float barHeight) =>
        Math.Clamp(MathF.Round(barHeight * HeightRatio, MidpointRounding.AwayFromZero), MinHeight, MaxHeight);

    // Vertical space available for the band on the docked side of the bar, bounded by the free space in the lane.
    public static float Room(RowBarSlot slot, CampaignBandDock dock)
    {
        // The room is never more than the free space left in the lane once the bar is placed.
        float spare = Math.Max(0, slot.LaneHeight - slot.BarHeight);
        return dock == CampaignBandDock.Top
            ? Math.Max(0, Math.Min(slot.OffsetInRow, spare))
            : Math.Max(0, Math.Min(slot.LaneHeight - Math.Max(0, slot.OffsetInRow - Gap) - slot.BarHeight + Gap, spare));
    }

    // Band rectangle on the docked side of the bar, at most Gap away from it and limited by the available room.
    public static SKRect Resolve(SKRect bar, float room, CampaignBandDock dock)
    {
        float height = BandHeight(bar.Height);
        float reach = Math.Min(Gap + height, Math.Max(0, room));
        // The band sits up to Gap away from the bar; when room is short it is moved closer, and it
        // can overlap the bar.
        return SKRect.Create(bar.Left, dock == CampaignBandDock.Top ? bar.Top - reach : bar.Bottom + reach - height, bar.Width, height);
    }
}
