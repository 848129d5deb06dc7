/*
 * Base for auxiliary hosts that sit in Panel1 of a split container, with a header label and a
 * requested band height in logical pixels. SetVisible initializes, aligns the inner splitter,
 * applies the height and syncs data. SetHeight clamps to MinHeight; ApplyHeight scales the value
 * and clamps it to the split before moving the splitter. Header fonts are stored so labels created
 * later also get them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

internal abstract class HeaderedAuxGanttHostBase : AuxGanttPanelHostBase
{
    protected readonly SplitContainer PanelSplit;
    protected readonly SplitContainer InnerSplit;
    protected SkiaTextLabel? HeaderLabel;
    private readonly int _minHeight;
    /// <summary>
    /// Logical height; it is converted to device pixels only in ApplyHeight.
    /// </summary>
    private int _height;
    private ResolvedFontStyle? _headerRegularStyle;
    private ResolvedFontStyle? _headerBoldStyle;

    protected HeaderedAuxGanttHostBase(
        IAuxGanttHostContext context,
        SplitContainer panelSplit,
        SplitContainer innerSplit,
        int defaultHeight,
        int minHeight)
        : base(context)
    {
        PanelSplit = panelSplit;
        InnerSplit = innerSplit;
        _height = defaultHeight;
        _minHeight = minHeight;
    }

    public override bool IsVisible => !PanelSplit.Panel1Collapsed;

    public int Height => _height;

    protected virtual int MinHeight => _minHeight;

    public virtual void SetVisible(bool visible)
    {
        EnsureInitialized();
        PanelSplit.Panel1Collapsed = !visible;
        if (visible)
        {
            SyncInnerSplitter();
            ApplyHeight();
            SyncData();
        }
    }

    public void SetHeight(int height)
    {
        // Example: with MinHeight 40, SetHeight(20) stores 40.
        _height = Math.Max(MinHeight, height);
        if (IsVisible) ApplyHeight();
    }

    protected void ApplyHeight()
    {
        if (PanelSplit.Panel1Collapsed) return;

        // The scaled minimum is set first so the clamp below uses it; a rejected minimum is
        // ignored.
        int minimum = ScaleLength(MinHeight);
        try { PanelSplit.Panel1MinSize = minimum; }
        catch (InvalidOperationException) { }

        int? desired = SplitLayoutMath.ClampPanel1Distance(
            ScaleLength(_height),
            PanelSplit.Height,
            PanelSplit.Panel1MinSize,
            PanelSplit.Panel2MinSize,
            PanelSplit.SplitterWidth);
        // No value from the clamp means the height does not fit, so the splitter stays put.
        if (!desired.HasValue) return;
        try { PanelSplit.SplitterDistance = desired.Value; }
        catch { }
    }

    protected SkiaTextLabel CreateHeaderLabel(string text, string accessibleName, string? accessibleDescription = null)
    {
        var label = new SkiaTextLabel
        {
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.MiddleLeft,
            Padding = new Padding(8, 0, 4, 0),
            Text = text,
            AccessibleName = accessibleName,
            AccessibleDescription = accessibleDescription,
            ScaleFactor = ZoomScale
        };
        // Fonts are applied only after ApplyHeaderFonts has supplied both styles.
        if (_headerRegularStyle is { } regular && _headerBoldStyle is { } bold)
            label.ApplyFonts(regular, bold);
        return label;
    }

    public void ApplyHeaderFonts(in ResolvedFontStyle regular, in ResolvedFontStyle bold)
    {
        _headerRegularStyle = regular;
        _headerBoldStyle = bold;
        HeaderLabel?.ApplyFonts(regular, bold);
    }

    protected override void OnScaleChanged(float previousScale, float scale)
    {
        // Updates the header scale, then reapplies the height at the new zoom.
        if (HeaderLabel != null) HeaderLabel.ScaleFactor = scale;
        ApplyPanelSize();
    }

    protected virtual void ApplyPanelSize()
    {
        if (IsVisible) ApplyHeight();
    }

    public void InvalidateChartSurface() => Chart?.InvalidateChart(false);

    public abstract void SyncInnerSplitter();
    public abstract void UpdateHeaderLabel();

    public override void Dispose()
    {
        base.Dispose();
        HeaderLabel?.Dispose();
        HeaderLabel = null;
    }
}
