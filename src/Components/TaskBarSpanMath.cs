using System;
using System.Drawing;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;

namespace SyncGantt.Components
{
    /// <summary>
    /// Pure span / visibility math for task bars.
    /// Kept free of SkiaSharp / Graphics / WinForms column state so it can be unit-tested
    /// against every timeline scale.
    /// </summary>
    internal static class TaskBarSpanMath
    {
        /// <summary>
        /// Clamp a task's span to the current painted range. Returns false when the
        /// effective range is empty (fully outside the view, or a milestone before it).
        /// </summary>
        public static bool TryClampToView(
            DateTime start, DateTime end, bool isMilestone,
            DateTime viewStart, DateTime viewEnd,
            out DateTime clampedStart, out DateTime clampedEnd)
        {
            clampedStart = start;
            clampedEnd = end;
            // The test is inclusive, so a task touching a view edge is kept.
            if (end < viewStart || start > viewEnd)
                return false; // 完全在可视范围之外，直接跳过

            // A milestone is a point at its start, so one before the view is dropped even if its
            // end lies inside.
            if (isMilestone && start < viewStart)
                return false;

            clampedStart = start < viewStart ? viewStart : start;
            clampedEnd = end > viewEnd ? viewEnd : end;
            return true;
        }

        /// <summary>
        /// Horizontal-visibility test for a task bar.
        /// A milestone is tested by its diamond around the start position.
        /// </summary>
        public static bool IsHorizontallyVisible(float startX, float endX, bool isMilestone, float viewLeft, float viewRight)
        {
            if (isMilestone)
            {
                // Half of the default 18px diamond from GetMilestoneRect; a different size there
                // must be changed here too.
                const float diamondCenterOffset = 9f; // 与 GetMilestoneRect 的 size=18 对齐
                return startX + diamondCenterOffset >= viewLeft && startX - diamondCenterOffset <= viewRight;
            }

            return endX >= viewLeft && startX <= viewRight;
        }

        /// <summary>
        /// Scale/viewport horizontal-visibility test so a task's visibility matches its drawn bar.
        /// </summary>
        public static bool IsHorizontallyInView(
            GanttTask task, ITimelineScale scale, DateTime viewStart, DateTime viewEnd,
            int pixelsPerUnit, int scrollX, Rectangle viewport)
        {
            bool isMilestone = task.IsMilestoneEffective;
            if (!TryClampToView(task.StartDate, task.EndDate, isMilestone, viewStart, viewEnd,
                out DateTime actStart, out DateTime actEnd))
                return false;

            // Gapped collapsed scales can place bars apart from DateToPixel, so their rect is
            // tested directly when one is available.
            if (scale is GappedCollapsedWorkingTimelineScale gappedCollapsedScale)
            {
                var actualGappedRectF = GappedBandTaskRectCalculator.TryCalculate(
                    gappedCollapsedScale, scale, actStart, actEnd,
                    pixelsPerUnit, scrollX, viewport, viewport.Y, 1f);
                // A null rect falls back to the plain projection below.
                if (actualGappedRectF != null)
                {
                    var rect = actualGappedRectF.Value;
                    return rect.Right >= viewport.X && rect.Left <= viewport.X + viewport.Width;
                }
            }

            // Use the unified TimelineScale projection, so visibility stays consistent with the bar.
            float startX = scale.DateToPixel(actStart, 0, pixelsPerUnit, scrollX);
            float endX = scale.DateToPixel(actEnd, 0, pixelsPerUnit, scrollX);

            return IsHorizontallyVisible(startX, endX, isMilestone, viewport.X, viewport.X + viewport.Width);
        }

        /// <summary>
        /// Vertical slot of a lane within a row.
        /// </summary>
        public static (float top, float height) LaneSlot(float rowTop, float rowHeight, int laneCount, int lane)
        {
            // A lane count below 1 is treated as 1 and the lane index is clamped, so a bad lane
            // never lands outside the row.
            int safeLaneCount = Math.Max(1, laneCount);
            int safeLane = Math.Clamp(lane, 0, safeLaneCount - 1);
            // Two pixels of padding at the top and bottom: a 30px row with 2 lanes gives 13px
            // lanes starting at rowTop + 2 and rowTop + 15.
            float laneHeight = (rowHeight - 4) / safeLaneCount;
            float top = rowTop + 2 + safeLane * laneHeight;
            return (top, laneHeight);
        }
    }
}
