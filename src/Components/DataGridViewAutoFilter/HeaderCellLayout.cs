using System;
using System.Drawing;

namespace SyncGantt.Components.DataGridViewAutoFilter;

/// <summary>
/// The two interactive bands inside a header cell: the title row (caption text and the sort
/// glyph) stacked over the auto-filter row (text box and the filter button docked at its
/// trailing edge). Pure geometry: no painting, behavior, or control state is involved.
/// </summary>
internal readonly record struct HeaderCellLayout(
    Rectangle TitleBounds,
    Rectangle FilterBoxBounds,
    Rectangle ButtonBounds,
    bool ShowFilterBox);

/// <summary>
/// Solves a header cell's two-band geometry from its bounds alone, so the layout can be
/// tested without standing up a DataGridView. The title row sits over the auto-filter band;
/// when both do not fit, the title keeps its height first and the filter band takes what
/// is left. With the filter band hidden the title fills the cell and only the button shows.
/// The button sits at the right edge in LeftToRight and at the left edge in RightToLeft,
/// and below the minimum filter width the filter box drops instead of being squashed to an
/// unreadable sliver.
/// </summary>
internal static class HeaderCellLayoutMath
{
    /// <summary>Fixed pad between the cell top and the title row.</summary>
    internal const int TitleTopPad = 2;

    /// <summary>Row separation between the title row and the filter band.</summary>
    internal const int BandGap = 1;

    /// <summary>Shortest bottom pad, kept when the stacked bands already overflow.</summary>
    internal const int BottomPadMin = 2;

    /// <summary>Longest bottom pad, capping slack a tall column earns.</summary>
    internal const int BottomPadMax = 10;

    /// <summary>Vertical slack the title row adds around its font's line height.</summary>
    internal const int TitleHeightSlack = 2;

    /// <summary>Vertical slack the auto-filter band adds around the title font's line height.</summary>
    internal const int FilterHeightSlack = 5;

    /// <summary>Reference size the filter box never shrinks below.</summary>
    internal const int FilterBoxMinHeight = 14;

    /// <summary>
    /// Narrowest a filter box may be: roomy enough for a typical small filter operator and value.
    /// Below this the filter box drops and the caption stands alone.
    /// </summary>
    internal const int FilterBoxMinWidth = 30;

    /// <summary>Gap between the filter box and the button column.</summary>
    internal const int FilterBoxMargin = 2;

    /// <summary>Button inset from the strip's inner edge.</summary>
    internal const int ButtonSideOffset = 1;

    /// <summary>
    /// Worked example, font 15, cell 100x60: the title is 17 high and the filter band 20, so the
    /// stack of 38 fits in 56. The title starts 11 down, the button is 20 square at the right edge,
    /// and the filter box is 75 wide.
    /// </summary>
    internal static HeaderCellLayout Compute(
        Rectangle cellBounds, int titleFontHeight, bool rightToLeft, bool filterBandVisible = true)
    {
        // A negative width collapses to zero and the caption height is at least 1, so later sizes
        // never start from negative input.
        var strip = Math.Max(0, cellBounds.Width);
        var titleCaption = Math.Max(1, titleFontHeight);
        var titleHeight = titleCaption + TitleHeightSlack;
        var filterHeight = titleCaption + FilterHeightSlack;
        if (!filterBandVisible)
        {
            var titleOnlyBounds = new Rectangle(
                cellBounds.X,
                cellBounds.Y + TitleTopPad,
                strip,
                Math.Max(0, cellBounds.Height - TitleTopPad - BottomPadMin));
            // The glyph is capped by the filter height, the cell height minus both pads, and the
            // strip minus 3; below 1 the button is left out.
            var glyph = Math.Min(filterHeight, Math.Min(cellBounds.Height - TitleTopPad * 2, strip - 3));
            var buttonBounds = glyph < 1
                ? Rectangle.Empty
                : new Rectangle(
                    rightToLeft ? cellBounds.X + ButtonSideOffset : cellBounds.Right - glyph - ButtonSideOffset,
                    cellBounds.Y + ((cellBounds.Height - glyph) / 2),
                    glyph,
                    glyph);
            return new HeaderCellLayout(titleOnlyBounds, Rectangle.Empty, buttonBounds, false);
        }

        var stacked = titleHeight + BandGap + filterHeight;
        int titleTop;
        int titleHeightBand;
        int filterHeightBand;
        if (stacked <= cellBounds.Height - TitleTopPad - BottomPadMin)
        {
            titleHeightBand = titleHeight;
            filterHeightBand = filterHeight;
            // Centers over the full cell height, not the padded area; the pads only decide whether
            // the stack fits.
            titleTop = (cellBounds.Height - stacked) / 2; // Vertical center.
        }
        else
        {
            // Overflow example, font 15, height 36: the raw pad of -4 clamps to 2 and 31 px
            // remain, so the title keeps 17 and the filter band gets 14.
            var bottomPad = Math.Clamp(
                cellBounds.Height - TitleTopPad - BandGap - titleHeight - filterHeight,
                BottomPadMin,
                BottomPadMax);
            var requirement = Math.Max(0, cellBounds.Height - TitleTopPad - BandGap - bottomPad);
            titleTop = TitleTopPad;
            titleHeightBand = Math.Min(titleHeight, requirement);
            filterHeightBand = Math.Clamp(requirement - titleHeightBand, 0, filterHeight);
        }

        var titleBounds = new Rectangle(
            cellBounds.X, cellBounds.Y + titleTop, strip, titleHeightBand);
        var bandTop = titleBounds.Bottom + BandGap;
        // The button stays square at the filter band height; the strip minus 3 keeps it inside
        // narrow columns.
        var buttonSize = Math.Min(filterHeightBand, strip - 3);
        var buttonBounds2 = buttonSize < 1
            ? Rectangle.Empty
            : new Rectangle(
                rightToLeft ? cellBounds.X + ButtonSideOffset : cellBounds.Right - buttonSize - ButtonSideOffset,
                bandTop + ((filterHeightBand - buttonSize) / 2),
                buttonSize,
                buttonSize);

        // Drop the filter box before it can shrink below a sane reference size:
        // the button still claims its glyph extent and the title keeps the band.
        var filterCaptionMin = Math.Min(FilterBoxMinHeight, titleCaption);
        var filterBounds = Rectangle.Empty;
        // A filter band shorter than min(14, caption) or a missing button means no filter box.
        var showFilterBox = filterHeightBand >= filterCaptionMin && !buttonBounds2.IsEmpty;
        if (showFilterBox)
        {
            var filterLeft = rightToLeft ? buttonBounds2.Right + FilterBoxMargin : cellBounds.X + FilterBoxMargin;
            // The width leaves out the button, two side offsets and the margin; in RightToLeft it
            // is measured from the button's right edge.
            var filterWidth = rightToLeft ? cellBounds.Right - buttonBounds2.Right - ButtonSideOffset * 2 - FilterBoxMargin : buttonBounds2.Left - cellBounds.X - ButtonSideOffset * 2 - FilterBoxMargin;
            // The width must exceed 30 strictly; a box of exactly 30 is dropped too.
            showFilterBox = filterWidth > FilterBoxMinWidth;
            if (showFilterBox)
            {
                filterBounds = new Rectangle(filterLeft, bandTop, filterWidth, filterHeightBand);
            }
        }

        return new HeaderCellLayout(titleBounds, filterBounds, buttonBounds2, showFilterBox);
    }
}
