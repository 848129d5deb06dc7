/*
 * Splits a task bar rectangle horizontally into prepare, main and teardown pieces. Compute chooses
 * one of three paths: explicit time windows mapped through RectFor, a caller-supplied
 * date-to-pixel projection, or plain duration ratios across the rectangle's width. Any piece that
 * ends up with no width is returned as SKRect.Empty. Degenerate input returns the whole rectangle
 * as main. Every piece keeps the task rectangle's top and bottom.
 */
using System;
using SkiaSharp;

namespace SyncGantt.Components
{
    /// <summary>Pure geometry result for the task Prepare/Main/Teardown split. UI callers add their own offsets.</summary>
    internal readonly record struct TaskBarSegments(
        SKRect PrepareRect,
        SKRect MainRect,
        SKRect TeardownRect)
    {
        /// <summary>
        /// SKRect.Empty has zero width, so these flags report whether Compute produced that piece
        /// at all.
        /// </summary>
        public bool HasPrepare => PrepareRect.Width > 0f;
        public bool HasTeardown => TeardownRect.Width > 0f;
        public bool HasMain => MainRect.Width > 0f;
    }

    /// <summary>
    /// Explicit projection callback used only when the three task windows are discontiguous
    /// (for example a DIY working timeline with weekend/holiday gaps). It maps lifecycle instants
    /// through the caller's timeline scale, whereas contiguous windows use local ratios.
    /// </summary>
    internal readonly record struct TaskBarTimeProjection(
        DateTime StartDate,
        DateTime EndDate,
        Func<DateTime, float> DateToX);

    internal static class TaskBarSegmentGeometry
    {
        /// <summary>
        /// Splits a task rectangle using ratios of the complete lifecycle. This keeps the calculation
        /// independent of DIY,Weekly, drag mode, and rest-day gaps because prepare/main/teardown are
        /// domain durations, not day counts. Missing or oversized windows degrade gracefully.
        /// </summary>
        public static TaskBarSegments Compute(
            SKRect taskRect,
            TimeSpan totalDuration,
            TimeSpan? prepare,
            TimeSpan? teardown,
            TaskBarTimeProjection? projection = null,
            Models.TaskSegmentWindows? windows = null)
        {
            // This check runs before the windows branch, so a non-positive width returns the whole
            // rectangle as main even when windows are supplied.
            if (taskRect.Width <= 0f)
                return new TaskBarSegments(SKRect.Empty, taskRect, SKRect.Empty);

            // When windows are given, totalDuration, prepare and teardown are ignored entirely.
            if (windows != null)
                return ComputeByWindows(taskRect, windows, projection);

            if (totalDuration <= TimeSpan.Zero)
                return new TaskBarSegments(SKRect.Empty, taskRect, SKRect.Empty);

            // Null or negative durations count as zero ticks.
            double prepareTicks = Math.Max(0L, (prepare ?? TimeSpan.Zero).Ticks);
            double teardownTicks = Math.Max(0L, (teardown ?? TimeSpan.Zero).Ticks);
            if (prepareTicks == 0d && teardownTicks == 0d)
                return new TaskBarSegments(SKRect.Empty, taskRect, SKRect.Empty);

            // The projection path is reached only when there are no windows and at least one
            // duration is positive.
            if (projection.HasValue)
                return ComputeByProjection(taskRect, prepare, teardown, projection.Value);

            double totalTicks = totalDuration.Ticks;
            // Preserve the main remainder if the two segments exceed the task; scale rather than throw.
            if (prepareTicks + teardownTicks > totalTicks)
            {
                // Example: total 10h, prepare 8h and teardown 4h give a factor of 10/12. That
                // scales them to about 6.67h and 3.33h, so main gets zero width.
                double factor = totalTicks / (prepareTicks + teardownTicks);
                prepareTicks *= factor;
                teardownTicks *= factor;
            }

            // Example: width 100, total 10h, prepare 2h and teardown 1h give widths 20 and 10.
            // Main is then 70 wide, starting at Left+20, and teardown starts at Left+90.
            float prepareWidth = (float)(taskRect.Width * (prepareTicks / totalTicks));
            float teardownWidth = (float)(taskRect.Width * (teardownTicks / totalTicks));
            // Max keeps float rounding from producing a negative main width after scaling.
            float mainWidth = Math.Max(0f, taskRect.Width - prepareWidth - teardownWidth);

            var prepareRect = prepareWidth > 0f
                ? new SKRect(taskRect.Left, taskRect.Top, taskRect.Left + prepareWidth, taskRect.Bottom)
                : SKRect.Empty;
            // The pieces are laid end to end from the left edge, so each left edge is the previous
            // piece's right edge.
            float mainLeft = taskRect.Left + prepareWidth;
            var mainRect = mainWidth > 0f
                ? new SKRect(mainLeft, taskRect.Top, mainLeft + mainWidth, taskRect.Bottom)
                : SKRect.Empty;
            float teardownLeft = mainLeft + mainWidth;
            var teardownRect = teardownWidth > 0f
                ? new SKRect(teardownLeft, taskRect.Top, teardownLeft + teardownWidth, taskRect.Bottom)
                : SKRect.Empty;

            return new TaskBarSegments(prepareRect, mainRect, teardownRect);
        }

        private static TaskBarSegments ComputeByWindows(
            SKRect taskRect,
            Models.TaskSegmentWindows windows,
            TaskBarTimeProjection? projection)
        {
            // The envelope and the three windows are all read from the normalized copy.
            var normalized = windows.Normalize();
            float left = taskRect.Left, width = taskRect.Width;
            Func<DateTime, float> toX;
            if (projection != null)
            {
                toX = projection.Value.DateToX;
            }
            else
            {
                var start = normalized.EnvelopeStart;
                var envelopeTicks = (double)(normalized.EnvelopeEnd - start).Ticks;
                // A zero or reversed envelope cannot be mapped linearly, so the whole rectangle is
                // treated as main.
                if (envelopeTicks <= 0d) return new TaskBarSegments(SKRect.Empty, taskRect, SKRect.Empty);
                // The mapping is linear: EnvelopeStart maps to left and EnvelopeEnd maps to left
                // plus width.
                toX = date => left + (float)(width * ((date - start).Ticks / envelopeTicks));
            }
            return new TaskBarSegments(
                RectFor(normalized.Prepare, taskRect, toX),
                RectFor(normalized.Main, taskRect, toX),
                RectFor(normalized.Teardown, taskRect, toX));
        }

        private static SKRect RectFor(Models.TaskTimeWindow? window, SKRect taskRect, Func<DateTime, float> toX)
        {
            // A null or empty window yields no rectangle.
            if (window is not { IsEmpty: false } timeWindow) return SKRect.Empty;
            // Clamping keeps a window that projects outside the bar inside the task rectangle.
            float start = Math.Clamp(toX(timeWindow.Start), taskRect.Left, taskRect.Right);
            float end = Math.Clamp(toX(timeWindow.End), taskRect.Left, taskRect.Right);
            // A window that collapses to zero or reversed width after clamping is dropped.
            return end > start ? new SKRect(start, taskRect.Top, end, taskRect.Bottom) : SKRect.Empty;
        }

        private static TaskBarSegments ComputeByProjection(
            SKRect taskRect,
            TimeSpan? prepare,
            TimeSpan? teardown,
            TaskBarTimeProjection projection)
        {
            float left = taskRect.Left;
            float right = taskRect.Right;

            TimeSpan prepareDuration = prepare ?? TimeSpan.Zero;
            TimeSpan teardownDuration = teardown ?? TimeSpan.Zero;

            // The prepare boundary is StartDate plus the prepare duration, projected and clamped.
            // With no prepare it sits at the left edge.
            float prepareEndX = prepareDuration > TimeSpan.Zero
                ? Math.Clamp(projection.DateToX(projection.StartDate + prepareDuration), left, right)
                : left;
            // The teardown boundary is EndDate minus the teardown duration, projected and clamped.
            // With no teardown it sits at the right edge.
            float teardownStartX = teardownDuration > TimeSpan.Zero
                ? Math.Clamp(projection.DateToX(projection.EndDate - teardownDuration), left, right)
                : right;

            // A user can drag lifecycle boundaries past one another. Visually keep Main empty
            // rather than drawing overlapping or reversed rectangles.
            if (prepareEndX > teardownStartX)
                prepareEndX = teardownStartX = Math.Clamp((prepareEndX + teardownStartX) * 0.5f, left, right);

            // Each rectangle is created only when its two edges give it positive width; otherwise
            // it is Empty.
            var prepareRect = prepareEndX > left
                ? new SKRect(left, taskRect.Top, prepareEndX, taskRect.Bottom)
                : SKRect.Empty;
            var mainRect = teardownStartX > prepareEndX
                ? new SKRect(prepareEndX, taskRect.Top, teardownStartX, taskRect.Bottom)
                : SKRect.Empty;
            var teardownRect = right > teardownStartX
                ? new SKRect(teardownStartX, taskRect.Top, right, taskRect.Bottom)
                : SKRect.Empty;

            return new TaskBarSegments(prepareRect, mainRect, teardownRect);
        }
    }
}
