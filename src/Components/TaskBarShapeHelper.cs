using System;
using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Components
{
    /// <summary>
    /// Shared helper methods for drawing TaskBar with corner styles and progress clipping.
    /// </summary>
    internal static class TaskBarShapeHelper
    {
        [ThreadStatic]
        private static SKPath? _reusablePath;

        private static SKPath GetReusablePath()
        {
            // One path per thread, so concurrent renders on different threads never share it.
            _reusablePath ??= new SKPath();
            // The returned path is reused by the next call on this thread; callers must draw it
            // before creating another shape.
            _reusablePath.Reset();
            return _reusablePath;
        }
        /// <summary>
        /// Creates a path for a chamfered rectangle with one corner cut at 45 degrees.
        /// </summary>
        public static SKPath CreateChamferedPath(SKRect rect, float chamferSize, bool chamferBottomRight = true)
        {
            // The chamfer is capped at half the width and half the height, so the cut corners of a
            // small bar cannot cross.
            float actualChamfer = Math.Min(chamferSize, Math.Min(rect.Width / 2, rect.Height / 2));

            var path = GetReusablePath();

            // Start from top-left, go clockwise
            path.MoveTo(rect.Left + actualChamfer, rect.Top);
            path.LineTo(rect.Right, rect.Top);

            // Only the top-left corner is always cut; the bottom-right cut is optional so a
            // partial progress bar keeps a square right edge.
            if (chamferBottomRight)
            {
                // Chamfer at bottom-right
                path.LineTo(rect.Right, rect.Bottom - actualChamfer);
                path.LineTo(rect.Right - actualChamfer, rect.Bottom);
            }
            else
            {
                path.LineTo(rect.Right, rect.Bottom);
            }

            path.LineTo(rect.Left, rect.Bottom);
            path.LineTo(rect.Left, rect.Top + actualChamfer);
            path.Close();

            return path;
        }

        /// <summary>
        /// Gets the bounds for a milestone marker with a fixed size (default 18px).
        /// </summary>
        public static SKRect GetMilestoneRect(float anchorX, float barTop, float barHeight, float size = GanttConstants.MilestoneDiamondSize)
        {
            // Use fixed size or height-limited size, no dynamic scaling
            float diamondSize = Math.Min(size, barHeight);
            // The diamond is centred on anchorX and vertically inside the bar; with a 10px bar it
            // shrinks to 10px.
            return SKRect.Create(anchorX - diamondSize / 2, barTop + (barHeight - diamondSize) / 2, diamondSize, diamondSize);
        }

        /// <summary>
        /// Creates a path for a diamond (45 degree rotated square).
        /// </summary>
        public static SKPath CreateDiamondPath(SKRect rect)
        {
            var path = GetReusablePath();
            path.MoveTo(rect.MidX, rect.Top);      // Top
            path.LineTo(rect.Right, rect.MidY);    // Right
            path.LineTo(rect.MidX, rect.Bottom);   // Bottom
            path.LineTo(rect.Left, rect.MidY);     // Left
            path.Close();
            return path;
        }

        /// <summary>
        /// Draws a styled rectangle with appropriate corner style.
        /// </summary>
        public static void DrawStyledRect(SKCanvas canvas, SKRect rect, SKPaint paint, TaskBarStyle style)
        {
            if (style.CornerStyle == CornerStyle.Chamfered)
            {
                // The path comes from the shared per-thread buffer and is drawn at once, before
                // any other shape call can reset it.
                var path = CreateChamferedPath(rect, style.ChamferSize);
                canvas.DrawPath(path, paint);
            }
            else
            {
                float radius = style.GetEffectiveCornerRadius(rect.Height);
                canvas.DrawRoundRect(rect, radius, radius, paint);
            }
        }

        /// <summary>
        /// Draws a progress bar with appropriate corner style.
        /// </summary>
        public static void DrawProgressRect(SKCanvas canvas, SKRect rect, SKPaint paint, TaskBarStyle style, SKRect taskRect)
        {
            if (style.CornerStyle == CornerStyle.Chamfered)
            {
                // The bottom-right cut is applied only when progress reaches within 1px of the
                // task's right edge, matching the full bar's outline.
                bool isFullWidth = Math.Abs(rect.Right - taskRect.Right) < 1;
                var path = CreateChamferedPath(rect, style.ChamferSize, isFullWidth);
                canvas.DrawPath(path, paint);
            }
            else
            {
                float radius = style.GetEffectiveCornerRadius(rect.Height);
                canvas.DrawRoundRect(rect, radius, radius, paint);
            }
        }
    }
}
