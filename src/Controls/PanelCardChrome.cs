using System;
using System.Drawing;
using System.Windows.Forms;

namespace SyncGantt.Controls;

/// <summary>
/// Uniform 1px grid-style border for card surfaces hosted in a <see cref="Panel"/>. The panel owns the
/// border lines so they look identical across the surfaces that use it.
///
/// Hosted content is inset by <see cref="DeviceBorderWidth"/> so the border is never hidden or overlapped,
/// while a surface that fills the panel exactly still shows a full grey frame. Colors are hardcoded so
/// theming of the nested surfaces does not override the frame.
/// </summary>
internal static class PanelCardChrome
{
    /// <summary>Grid-style frame color.</summary>
    private static readonly Color BorderColor = ColorTranslator.FromHtml("#E0E0E0");

    /// <summary>
    /// Adopts <paramref name="panel"/> as a uniform bordered card: a white backplane with the border painted
    /// on top, and the hosted content inset by the device border width so the outline is never overlapped.
    /// </summary>
    public static void Attach(Panel panel)
    {
        panel.BackColor = ColorTranslator.FromHtml("#FFFFFF");
        // Removed before adding, so attaching the same panel twice never doubles the handlers.
        panel.Paint -= OnPaint;
        panel.Paint += OnPaint;
        panel.HandleCreated -= OnMetricsChanged;
        panel.HandleCreated += OnMetricsChanged;
        MonoWinForms.OnDpiChangedAfterParent(panel, OnMetricsChanged);
        // Padding sets the inset, so hosted content docked inside never covers the border.
        SyncMetrics(panel);
    }

    /// <summary>The border width in device pixels for <paramref name="control"/>'s monitor, at least 1.</summary>
    internal static int DeviceBorderWidth(Control control) => Math.Max(1, MonoWinForms.LogicalToDeviceUnits(control, 1));

    /// <summary>
    /// The four device-pixel bands of a <paramref name="width"/>-wide border around a control of
    /// <paramref name="size"/> (top, bottom, left, right), or nothing when the border could not all be
    /// drawn inside the surface: a degenerate width, or a surface smaller than the combined width of the
    /// two opposite sides.
    /// </summary>
    internal static Rectangle[] BorderBands(Size size, int width)
    {
        // Example: width 2 needs at least 4x4 pixels; anything smaller draws no frame.
        if (width <= 0 || size.Width < 2 * width || size.Height < 2 * width)
            return Array.Empty<Rectangle>();

        return
        [
            new Rectangle(0, 0, size.Width, width),
            new Rectangle(0, size.Height - width, size.Width, width),
            new Rectangle(0, width, width, size.Height - 2 * width),
            new Rectangle(size.Width - width, width, width, size.Height - 2 * width),
        ];
    }

    private static void SyncMetrics(Panel panel)
    {
        int width = DeviceBorderWidth(panel);
        // Padding is only written when it changes, so no layout pass runs when the width is the
        // same.
        if (panel.Padding.All != width)
            panel.Padding = new Padding(width);
        panel.Invalidate();
    }

    private static void OnMetricsChanged(object? sender, EventArgs e)
    {
        if (sender is Panel panel)
            SyncMetrics(panel);
    }

    private static void OnPaint(object? sender, PaintEventArgs e)
    {
        if (sender is not Panel panel)
            return;
        Rectangle[] bands = BorderBands(panel.Size, DeviceBorderWidth(panel));
        if (bands.Length == 0)
            return;

        using var brush = new SolidBrush(BorderColor);
        e.Graphics.FillRectangles(brush, bands);
    }
}
