using System;

namespace SyncGantt.Models.Timeline;

/// <summary>
/// Pure math for timeline viewport scroll positions.
///
/// Scroll X and canvas width are pixel distances. DateTimeToUnitPosition() is
/// measured in timeline units, so pixelsPerUnit is the only bridge between the
/// two coordinate spaces. Example: ppu=10, unit=0.5, scrollX=5 aligns the
/// anchor at the left edge; with Right alignment, canvasWidth=200 means
/// scrollX=-195, leaving 195px of blank space on the left.
/// </summary>
public static class TimelineViewportMath
{
    /// <summary>
    /// Returns the visible timeline-unit range for the current horizontal scroll,
    /// canvas width, and pixels-per-unit.
    /// </summary>
    public static (double StartUnit, double EndUnit) VisibleUnitRange(
        int scrollX,
        int canvasWidth,
        int pixelsPerUnit)
    {
        // ppu is at least 1, so the divisions never divide by zero. A negative width counts as 0
        // and gives an empty range. Example: scrollX 100, width 400, ppu 50 gives units 2 to 10.
        var ppu = Math.Max(1, pixelsPerUnit);
        var width = Math.Max(0, canvasWidth);
        var startUnit = scrollX / (double)ppu;
        var endUnit = (scrollX + width) / (double)ppu;
        return (startUnit, endUnit);
    }

    /// <summary>
    /// Returns the horizontal scroll that puts the exact fractional unit at
    /// screen x=0 using top-left alignment. Higher ppu means more pixels per
    /// unit, so the same unit moves later in canvas space and needs larger scrollX.
    /// </summary>
    public static int ScrollXForUnit(double unit, int pixelsPerUnit)
    {
        var ppu = Math.Max(1, pixelsPerUnit);
        // Half pixels round away from zero: 2.5 gives 3 and -2.5 gives -3.
        return (int)Math.Round(unit * ppu, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Returns scrollX where unit is aligned to a left, center, or right vertical
    /// line in a timeline canvas. gapAsNoOfTimeUnits adds breathing room measured
    /// in timeline units.
    /// </summary>
    public static int ScrollXForAlignedUnit(
        double unit,
        int pixelsPerUnit,
        int canvasWidth,
        TimelineScrollAlignment alignment,
        int gapAsNoOfTimeUnits = 0)
    {
        var ppu = Math.Max(1, pixelsPerUnit);
        var width = Math.Max(0, canvasWidth);
        var alignmentX = alignment switch
        {
            TimelineScrollAlignment.Left => 0d,
            TimelineScrollAlignment.Right => width,
            _ => width / 2d
        };

        var gapPixels = gapAsNoOfTimeUnits * (double)ppu;
        // The gap pushes the anchor inward from the edge it is aligned to. With unit 3, ppu 20,
        // width 200 and gap 1, Left gives 40 (anchor at x=20) and Right gives -120 (anchor at
        // x=180). Center uses the Left sign, so the anchor lands right of the middle.
        var gapOffset = alignment == TimelineScrollAlignment.Right
            ? gapPixels
            : -gapPixels;

        return (int)Math.Round(unit * ppu - alignmentX + gapOffset, MidpointRounding.AwayFromZero);
    }
}
