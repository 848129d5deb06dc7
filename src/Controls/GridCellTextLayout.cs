/*
 * Shrinks a grid cell's bounds by its border widths and padding on all sides and by the font's GDI
 * text margin on the left and right, giving the rectangle text is drawn in; a non-positive width
 * or height gives Rectangle.Empty. BorderWidth counts the two double styles as 2, None as 0 and
 * every other style as 1.
 */
using SyncGantt.Components.Skia;

namespace SyncGantt.Controls;

/// <summary>
/// Computes the GDI-compatible text bounds of a grid cell for the shared
/// Skia text bridge.
/// </summary>
internal static class GridCellTextLayout
{
    internal static Rectangle TextBounds(
        Rectangle cellBounds,
        DataGridViewAdvancedBorderStyle borders,
        Padding padding,
        Font font)
    {
        int textMargin = SkiaTextBridge.GdiTextMargin(font);
        // Example: a 100×20 cell with single borders, padding 2 all round and a text margin of 3
        // moves left and right in by 6 and top and bottom in by 3, giving 88×14.
        Rectangle bounds = Rectangle.FromLTRB(
            cellBounds.Left + BorderWidth(borders.Left) + padding.Left + textMargin,
            cellBounds.Top + BorderWidth(borders.Top) + padding.Top,
            cellBounds.Right - BorderWidth(borders.Right) - padding.Right - textMargin,
            cellBounds.Bottom - BorderWidth(borders.Bottom) - padding.Bottom);

        return (bounds.Width <= 0 || bounds.Height <= 0) ? Rectangle.Empty : bounds;
    }

    internal static int BorderWidth(DataGridViewAdvancedCellBorderStyle style)
    {
        return style switch
        {
            DataGridViewAdvancedCellBorderStyle.None => 0,
            DataGridViewAdvancedCellBorderStyle.OutsetDouble => 2,
            DataGridViewAdvancedCellBorderStyle.InsetDouble => 2,
            _ => 1
        };
    }
}
