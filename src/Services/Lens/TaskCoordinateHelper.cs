using SkiaSharp;
using SyncGantt.Models.Timeline;
using System;

namespace SyncGantt.Services.Lens;

/// <summary>
/// Task time <-> canvas X transformation / Lens popup local coordinate backmapping.
///
/// Responsibilities:
///  1. Compute left/right X for a task on the main canvas based on its Start/End time
///  2. Transform points in Lens popup back to main canvas coordinates
/// </summary>
public static class TaskCoordinateHelper
{
    /// <summary>
    /// Convert task Start/End to main canvas X range (for visibility / tightness determination).
    /// </summary>
    public static (float left, float right) ToCanvasX(
        ITimelineScale scale,
        DateTime start,
        DateTime end,
        float pixelsPerUnit,
        float scrollX)
    {
        float left = scale.DateToPixel(start, 0f, pixelsPerUnit, scrollX);
        float right = scale.DateToPixel(end, 0f, pixelsPerUnit, scrollX);
        return (left, right);
    }

    /// <summary>
    /// Transform a point in Lens popup back to main canvas coordinates (for reverse mapping during drag).
    /// Both axes are divided by the magnification relative to the popup center and offset from the group center.
    /// </summary>
    public static SKPoint LensLocalToCanvas(
        SKPoint pInLens,
        SKRect popupRect,
        float magnification,
        float groupCenterCanvasX,
        float groupCenterCanvasY)
    {
        // A zero, near-zero or negative magnification falls back to 1, so the division can never
        // blow up.
        float m = magnification > 0.0001f ? magnification : 1f;
        float popupCenterX = popupRect.Left + popupRect.Width / 2f;
        float popupCenterY = popupRect.Top + popupRect.Height / 2f;

        // The offset from the popup centre is scaled down by the magnification. For example, with
        // m=2, a point 40px right of the popup centre maps to 20px right of the group centre.
        float dxLocal = (pInLens.X - popupCenterX) / m;
        float dyLocal = (pInLens.Y - popupCenterY) / m;

        return new SKPoint(
            groupCenterCanvasX + dxLocal,
            groupCenterCanvasY + dyLocal);
    }
}
