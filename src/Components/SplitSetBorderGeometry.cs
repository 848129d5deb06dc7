/*
 * Grows a bar rectangle by a non-negative margin, always vertically and horizontally only on
 * request; a NaN, infinite or negative overflow counts as 0.
 */
using System;
using SkiaSharp;

namespace SyncGantt.Components
{
    internal static class SplitSetBorderGeometry
    {
        public static SKRect Expand(
            SKRect barRect,
            float overflow,
            bool expandHorizontally)
        {
            float margin = float.IsNaN(overflow) || float.IsInfinity(overflow)
                ? 0f
                : Math.Max(0f, overflow);
            SKRect expanded = barRect;
            // Inflate adds the margin on both sides, so a margin of 3 grows the height by 6.
            expanded.Inflate(
                expandHorizontally ? margin : 0f,
                margin);
            return expanded;
        }
    }
}
