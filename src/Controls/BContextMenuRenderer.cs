using SyncGantt.Models;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

// Custom renderer so the Hours-button dropdown matches ResourcePickerPopup's
// row hover (soft #F1F3F7 fill). Without this, Windows's default ToolStrip
// blue highlight appears on hover and clashes with the rest of the app.
internal sealed class BContextMenuRenderer : ToolStripProfessionalRenderer
{
    /// <summary>
    /// All flat colors come from BContextColorTable; this class only overrides the painting that
    /// the table cannot express.
    /// </summary>
    public BContextMenuRenderer() : base(new BContextColorTable()) { }

    // Set TextRenderingHint on the graphics before base class paints item text.
    // Setting it inside OnRenderItemBackground is too late (paint order).
    protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
    {
        e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        base.OnRenderItemText(e);
    }

    protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
    {
        // The separator's own Paint handler runs with coordinates relative to the item, so y is
        // half the item height rather than an offset from Bounds.Top.
        using var pen = new System.Drawing.Pen(System.Drawing.ColorTranslator.FromHtml("#EDEFF3"));
        var y = e.Item.Bounds.Height / 2;
        const int inset = GanttConstants.ContextMenuSeparatorInsetX;
        e.Graphics.DrawLine(pen, e.Item.Bounds.Left + inset, y,
                            e.Item.Bounds.Right - inset, y);
    }

    protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
    {
        // Only hovered or pressed items get a fill; other items keep the plain white dropdown
        // background from the color table.
        if (!e.Item.Selected && !(e.Item is ToolStripMenuItem mi && mi.Pressed)) return;

        const int inset = GanttConstants.ContextMenuItemInset;   // pill inset from popup edges
        // The pill is built from the origin, since item backgrounds are painted in item-local
        // coordinates; a 2px inset on each side shrinks a 24px-high item to 20px.
        var rect = new Rectangle(
            inset, inset,
            e.Item.Bounds.Width  - inset * 2,
            e.Item.Bounds.Height - inset * 2);

        using var brush = new System.Drawing.SolidBrush(
            System.Drawing.ColorTranslator.FromHtml("#F1F3F7"));
        using var path = RoundedRectHelper.CreatePath(rect, GanttConstants.ContextMenuItemRadius);
        // Anti-aliasing is switched on only for the rounded fill, then the previous mode is
        // restored so later painting on the shared Graphics is unchanged.
        var prev = e.Graphics.SmoothingMode;
        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        e.Graphics.FillPath(brush, path);
        e.Graphics.SmoothingMode = prev;
    }
}
