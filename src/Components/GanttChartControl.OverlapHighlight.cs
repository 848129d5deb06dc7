/*
 * Computes and draws a strip that marks a horizontal span on a task bar. StripRect clips the span
 * to the bar and widens it to at least one pixel. It sizes the height from a ratio with a
 * three-pixel floor and aligns the strip to the top, center or bottom. The renderer draws the
 * strip with one reused paint and returns false when there is nothing to draw.
 */
using System;
using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Components;

internal static class OverlapHighlightGeometry
{
    internal const float MinStripHeight = 3f;
    internal const float MinStripWidth = 1f;

    internal static SKRect? StripRect(SKRect barRect, float left, float right, float heightRatio, OverlapHighlightAlign align)
    {
        if (barRect.Width <= 0 || barRect.Height <= 0)
        {
            return null;
        }

        // The swap lets a span given right-to-left still work.
        if (right < left)
        {
            (left, right) = (right, left);
        }

        // A span that only touches a bar edge counts as outside the bar.
        if (right <= barRect.Left || left >= barRect.Right)
        {
            return null;
        }

        left = Math.Max(left, barRect.Left);
        right = Math.Min(right, barRect.Right);

        // Example: for a bar from 0 to 100 and a span from 99.6 to 100, right becomes 100.6, which
        // is past the edge, so the strip shifts to 99..100.
        if (right - left < MinStripWidth)
        {
            // A bar one pixel wide or narrower is covered in full.
            if (barRect.Width <= MinStripWidth)
            {
                left = barRect.Left;
                right = barRect.Right;
            }
            else
            {
                right = left + MinStripWidth;
                if (right > barRect.Right)
                {
                    right = barRect.Right;
                    left = right - MinStripWidth;
                }
            }
        }

        float h = StripHeight(barRect.Height, heightRatio);
        // Any value other than Top or Center, including an undefined one, aligns the strip to the
        // bottom.
        float top = align switch
        {
            OverlapHighlightAlign.Top => barRect.Top,
            OverlapHighlightAlign.Center => barRect.MidY - h / 2f,
            _ => barRect.Bottom - h,
        };

        return new SKRect(left, top, right, top + h);
    }

    internal static float StripHeight(float barHeight, float heightRatio)
    {
        float requested = barHeight * Math.Clamp(heightRatio, 0f, 1f);
        // Example: a 20px bar at ratio 0.25 gives 5px, and a 2px bar gives 2px because the
        // three-pixel floor never exceeds the bar height.
        return Math.Min(barHeight, Math.Max(MinStripHeight, requested));
    }
}

internal sealed class OverlapHighlightRenderer : IDisposable
{
    private readonly SKPaint _paint = new()
    {
        Style = SKPaintStyle.Fill,
        IsAntialias = false,
    };

    public bool Render(SKCanvas canvas, SKRect barRect, float left, float right, OverlapHighlightSettings settings)
    {
        ArgumentNullException.ThrowIfNull(canvas);
        ArgumentNullException.ThrowIfNull(settings);

        var strip = OverlapHighlightGeometry.StripRect(barRect, left, right, settings.HeightRatio, settings.Align);
        if (strip is not { } segment)
        {
            return false;
        }

        // The paint is shared, so its color is set on every call.
        _paint.Color = settings.Color;
        canvas.DrawRect(segment, _paint);
        return true;
    }

    public void Dispose()
    {
        _paint.Dispose();
    }
}
