using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Components;

/// <summary>
/// Colour of a campaign band by palette index.
/// </summary>
internal static class CampaignBandPalette
{
    private static readonly HexPalette Palette = new(GanttConstants.CampaignBandPaletteHex);

    /// <summary>
    /// Any index bounds or wrapping are whatever HexPalette.ColorAt applies.
    /// </summary>
    public static SKColor ColorAt(int index) => Palette.ColorAt(index);
}
