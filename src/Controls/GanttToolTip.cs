/*
 * Owner-draws a WinForms tooltip. Popup sizes the window from the measured text plus padding, and
 * Draw fills the window, outlines it and renders the text through a Skia text bridge in one fixed
 * body-text style. Show stores the latest text in a field that Popup prefers over GetToolTip.
 */
using SyncGantt.Components.Skia;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

/// <summary>
/// Draws Gantt popups as text while keeping the owning Form on HWND/GDI.
/// </summary>
internal sealed class GanttToolTip : ToolTip
{
    private readonly SkiaTextBridge _bridge = new();
    private readonly ResolvedFontStyle _style = new(
        Family: null,
        Size: GanttTypography.Size(GanttTypographyRole.Body),
        Weight: GanttTypography.Weight(GanttTypographyRole.Body),
        Italic: false,
        Color: null,
        IsBuiltInDefault: true);
    /// <summary>
    /// Padding is added on both sides when measuring and removed again by TextBounds, so the text
    /// drawn by Render sits inside the measured box.
    /// </summary>
    private const int PaddingX = 8;
    private const int PaddingY = 6;
    private readonly Color _textColor = ColorTranslator.FromHtml("#1A1D23");
    private readonly Color _borderColor = ColorTranslator.FromHtml("#E7E9EF");
    /// <summary>
    /// Holds the last text passed to Show; OnPopup uses it ahead of GetToolTip.
    /// </summary>
    private string? _shownText;

    public GanttToolTip()
    {
        OwnerDraw = true;
        BackColor = Color.White;
        ForeColor = _textColor;
        Popup += OnPopup;
        Draw += OnDraw;
    }

    internal ResolvedFontStyle TextStyle => _style;

    /// <summary>
    /// Shows the text and keeps it for the popup's size: Mono's Show leaves GetToolTip empty.
    /// </summary>
    public new void Show(string text, IWin32Window window, int x, int y, int duration)
    {
        _shownText = text;
        base.Show(text, window, x, y, duration);
    }

    internal Size MeasureText(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            // Null or empty text gets a fixed 16×12 box.
            return new Size(16, 12);
        }

        SizeF measured = _bridge.MeasureText(text, _style, _style.Size);
        // Example: text measuring 100.2 by 15.1 gives 101 + 16 by 16 + 12, a 117×28 tooltip.
        return new Size((int)Math.Ceiling(measured.Width) + PaddingX * 2,
                        (int)Math.Ceiling(measured.Height) + PaddingY * 2);
    }

    internal static Rectangle TextBounds(Rectangle bounds)
    {
        return Rectangle.Inflate(bounds, -PaddingX, -PaddingY);
    }

    internal void Render(Graphics graphics, Rectangle bounds, string? text)
    {
        graphics.FillRectangle(Brushes.White, bounds);
        using var border = new Pen(_borderColor);
        // Width and height minus one keep the outline inside the bounds, because DrawRectangle
        // extends one pixel right and down.
        graphics.DrawRectangle(border, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        _bridge.DrawText(graphics, text, TextBounds(bounds), _style, _style.Size,
            _textColor, ContentAlignment.TopLeft, ellipsis: false);
    }

    private void OnPopup(object? sender, PopupEventArgs e)
    {
        // Falls back to the control's registered tooltip text when Show has not stored any.
        var text = _shownText ?? (e.AssociatedControl is { } control ? GetToolTip(control) : null);
        e.ToolTipSize = MeasureText(text);
    }

    private void OnDraw(object? sender, DrawToolTipEventArgs e)
    {
        // Draws the text the framework passes in, not the stored field.
        Render(e.Graphics, e.Bounds, e.ToolTipText);
    }

    protected override void Dispose(bool disposing)
    {
        // Handlers are unhooked and the bridge released only when disposing managed resources.
        if (disposing)
        {
            Popup -= OnPopup;
            Draw -= OnDraw;
            _bridge.Dispose();
        }
        base.Dispose(disposing);
    }
}
