using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Utils;

/// <summary>
/// Built-in type scale: pixel size and weight of each <see cref="GanttTypographyRole"/>.
/// </summary>
internal static class GanttTypography
{
    /// <summary>Built-in size in pixels.</summary>
    public static float Size(GanttTypographyRole role) => role switch
    {
        GanttTypographyRole.Body => GanttConstants.TypeBodySize,
        GanttTypographyRole.Caption => GanttConstants.TypeCaptionSize,
        GanttTypographyRole.Header => GanttConstants.TypeHeaderSize,
        GanttTypographyRole.Small => GanttConstants.TypeSmallSize,
        _ => 12f,
    };

    /// <summary>Built-in weight.</summary>
    public static SKFontStyleWeight? Weight(GanttTypographyRole role) => role switch
    {
        GanttTypographyRole.Caption => SKFontStyleWeight.Medium,
        GanttTypographyRole.Header => SKFontStyleWeight.SemiBold,
        _ => SKFontStyleWeight.Normal,
    };

    /// <summary>
    /// Fills what the resolved style leaves unset (Size 0, Weight null) from the role.
    /// A <paramref name="weightOverride"/> replaces the weight; null keeps the style's own weight
    /// or, when unset, the role's.
    /// </summary>
    public static ResolvedFontStyle WithRole(in ResolvedFontStyle style, GanttTypographyRole role,
        SKFontStyleWeight? weightOverride = null)
    {
        return style with
        {
            Size = style.Size > 0f ? style.Size : Size(role),
            Weight = weightOverride ?? style.Weight ?? Weight(role),
        };
    }
}
