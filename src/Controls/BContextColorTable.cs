/*
 * Supplies fixed colors to ProfessionalColorTable so menus drawn with it get a flat soft hover and
 * press fill, white backgrounds and margin, and light borders; BContextMenuRenderer hands its base
 * an instance.
 */
namespace SyncGantt.Controls;

internal sealed class BContextColorTable : ProfessionalColorTable
{
    private static readonly Color Hover  = ColorTranslator.FromHtml("#F1F3F7");
    private static readonly Color BorderC = ColorTranslator.FromHtml("#E7E9EF");
    private static readonly Color White  = Color.White;

    /// <summary>
    /// Fill, both gradient stops and border share Hover, so a selected item paints as one flat tone
    /// without an outline.
    /// </summary>
    public override Color MenuItemSelected              => Hover;
    public override Color MenuItemSelectedGradientBegin => Hover;
    public override Color MenuItemSelectedGradientEnd   => Hover;
    public override Color MenuItemBorder                => Hover;

    public override Color MenuBorder                    => BorderC;
    public override Color ToolStripDropDownBackground   => White;

    /// <summary>
    /// All three pressed stops equal Hover, so pressing looks the same as hovering.
    /// </summary>
    public override Color MenuItemPressedGradientBegin  => Hover;
    public override Color MenuItemPressedGradientEnd    => Hover;
    public override Color MenuItemPressedGradientMiddle => Hover;

    // Kill the icon strip so the item paints flush left at small padding.
    public override Color ImageMarginGradientBegin  => White;
    public override Color ImageMarginGradientMiddle => White;
    public override Color ImageMarginGradientEnd    => White;

    // Main panel border color.
    public override Color ToolStripBorder => BorderC;

    // Separator color (defaults to dark grayish — lighten).
    public override Color SeparatorDark  => Color.FromArgb(237, 239, 243);
    public override Color SeparatorLight => Color.FromArgb(237, 239, 243);
}
