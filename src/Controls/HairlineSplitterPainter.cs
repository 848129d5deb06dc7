/*
 * Paints a thin band centred inside a SplitContainer's splitter and repaints it whenever the
 * splitter moves or the container resizes. Attach first detaches its static handlers, so repeated
 * calls keep one subscription each, then either sets only a background color when hairline is off
 * or wires painting and invalidation. ResolveBand returns null when a panel is collapsed or any
 * size is non-positive.
 */
namespace SyncGantt.Controls;

/// <summary>
/// Paints hairline boundaries around <see cref="SplitContainer"/> splitter panels.
/// </summary>
internal static class HairlineSplitterPainter
{
    /// <summary>
    /// Attaches hairline splitter painting to the container.
    /// </summary>
    public static void Attach(SplitContainer container, bool hairline = true)
    {
        container.Paint -= OnPaint;
        container.SplitterMoved -= OnLayoutChanged;
        container.SizeChanged -= OnLayoutChanged;

        if (!hairline)
        {
            container.BackColor = ColorTranslator.FromHtml("#F8F9FB");
            return;
        }

        container.BackColor = ColorTranslator.FromHtml("#FFFFFF");
        container.Paint += OnPaint;
        container.SplitterMoved -= OnLayoutChanged;
        container.SplitterMoved += OnLayoutChanged;
        container.SizeChanged -= OnLayoutChanged;
        container.SizeChanged += OnLayoutChanged;
    }

    internal static Rectangle? ResolveBand(Rectangle splitter, Orientation orientation, bool collapsed, int width)
    {
        if (collapsed || splitter.Width <= 0 || splitter.Height <= 0 || width <= 0)
        {
            return null;
        }

        if (orientation == Orientation.Vertical)
        {
            // Example: a vertical splitter 5 pixels wide at Left 200 with width 1 gives a
            // one-pixel band at X 202, that is 200 + (5 − 1) / 2, over the full height.
            int bandWidth = Math.Min(width, splitter.Width);
            return new Rectangle(splitter.Left + (splitter.Width - bandWidth) / 2, splitter.Top, bandWidth, splitter.Height);
        }

        int bandHeight = Math.Min(width, splitter.Height);
        return new Rectangle(splitter.Left, splitter.Top + (splitter.Height - bandHeight) / 2, splitter.Width, bandHeight);
    }

    internal static int DeviceLineWidth(Control control)
    {
        // The converted width is clamped to at least 1, so the band never vanishes.
        return Math.Max(1, MonoWinForms.LogicalToDeviceUnits(control, 1));
    }

    private static void OnLayoutChanged(object? sender, EventArgs e)
    {
        if (sender is Control control)
        {
            control.Invalidate();
        }
    }

    private static void OnPaint(object? sender, PaintEventArgs e)
    {
        if (sender is not SplitContainer container)
        {
            return;
        }

        // Either collapsed panel suppresses the line.
        bool collapsed = container.Panel1Collapsed || container.Panel2Collapsed;
        Rectangle? band = ResolveBand(container.SplitterRectangle, container.Orientation, collapsed, DeviceLineWidth(container));
        if (band is not { } bounds)
        {
            return;
        }

        using var brush = new SolidBrush(ColorTranslator.FromHtml("#E0E0E0"));
        e.Graphics.FillRectangle(brush, bounds);
    }
}
