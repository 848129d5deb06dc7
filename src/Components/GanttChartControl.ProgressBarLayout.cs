/*
 * Resizes and positions a progress fill vertically inside its task bar while keeping the fill's
 * left edge and width.
 */
using System;
using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Components;

internal static class ProgressBarGeometry
{
    public static SKRect Apply(SKRect progressRect, SKRect barRect, ProgressBarLayout layout)
    {
        float barHeight = barRect.Height;
        if (layout is null || layout.IsFullHeight || barHeight <= 0)
        {
            // A missing layout, full-height mode or an empty bar makes the fill span the whole bar
            // height.
            return SKRect.Create(progressRect.Left, barRect.Top, progressRect.Width, barHeight);
        }

        float height = layout.HeightPx ?? barHeight * layout.HeightRatio;
        // HeightPx, when set, overrides the ratio. The result is kept between 1 and the bar
        // height, or at the bar height for bars under one pixel.
        height = Math.Clamp(height, Math.Min(1f, barHeight), barHeight);

        float top = layout.Alignment switch
        {
            ProgressBarAlignment.Top => barRect.Top,
            ProgressBarAlignment.Bottom => barRect.Bottom - height,
            _ => barRect.Top + (barHeight - height) / 2f,
        };

        // The offset is applied after alignment, and the clamp keeps the fill inside the bar.
        top = Math.Clamp(top + layout.VerticalOffset, barRect.Top, barRect.Bottom - height);
        return SKRect.Create(progressRect.Left, top, progressRect.Width, height);
    }
}
