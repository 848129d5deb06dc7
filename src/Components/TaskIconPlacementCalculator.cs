/*
 * Computes the square bounds of a status icon relative to a task bar rectangle, chosen by a
 * placement value. Inside placements are inset from the bar's edges by an inner padding, outside
 * placements sit beyond the edges by an outside margin, and centred axes use the bar's midpoint.
 * The calculator keeps no state, so each call depends only on its arguments.
 */
namespace SyncGantt.Components
{
    using System;
    using SkiaSharp;
    using SyncGantt.Models;

    /// <summary>
    /// Calculates icon bounds for task status placements.
    /// </summary>
    internal static class TaskIconPlacementCalculator
    {
        public static SKRect Calculate(
            SKRect taskRect,
            TaskStatusIconPlacement placement,
            float iconSize,
            int outsideMarginPx,
            float innerPaddingPx = 2f)
        {
            // Clamping keeps a zero or negative size yielding a 1x1 icon, and keeps a negative
            // margin or padding from pushing the icon back across the bar edge.
            var safeSize = Math.Max(1f, iconSize);
            var safeOutsideMargin = Math.Max(0, outsideMarginPx);
            var safeInnerPadding = Math.Max(0f, innerPaddingPx);

            var centerX = taskRect.MidX;
            var centerY = taskRect.MidY;

            // Any placement no case matches leaves the icon's top-left corner at the bar's
            // top-left corner.
            var left = taskRect.Left;
            var top = taskRect.Top;

            switch (placement)
            {
                // 任务条内部左侧垂直居中
                case TaskStatusIconPlacement.InsideLeft:
                    left = taskRect.Left + safeInnerPadding;
                    // Vertical centring subtracts half the icon size from the midpoint: a bar with
                    // Top 10 and Bottom 30 has centerY 20, so a 12px icon gets top 14 and spans 14
                    // to 26.
                    top = centerY - (safeSize / 2f);
                    break;

                // 任务条内部居中
                case TaskStatusIconPlacement.InsideCenter:
                    left = centerX - (safeSize / 2f);
                    top = centerY - (safeSize / 2f);
                    break;

                // 任务条内部右侧垂直居中
                case TaskStatusIconPlacement.InsideRight:
                    // The size is subtracted so the icon's right edge, not its left, ends up
                    // padding inside the bar's right edge: Right 200, padding 2, size 12 gives
                    // left 186 and right 198.
                    left = taskRect.Right - safeInnerPadding - safeSize;
                    top = centerY - (safeSize / 2f);
                    break;

                // 任务条外部上方居中
                case TaskStatusIconPlacement.OutsideTop:
                    left = centerX - (safeSize / 2f);
                    // The size is subtracted here too, so the icon's bottom edge ends the margin
                    // above the bar's top.
                    top = taskRect.Top - safeOutsideMargin - safeSize;
                    break;

                // 任务条外部下方居中
                case TaskStatusIconPlacement.OutsideBottom:
                    left = centerX - (safeSize / 2f);
                    // Below or right of the bar, the icon's near edge starts at the margin, so no
                    // size subtraction is needed.
                    top = taskRect.Bottom + safeOutsideMargin;
                    break;

                // 任务条外部左侧垂直居中
                case TaskStatusIconPlacement.OutsideLeft:
                    left = taskRect.Left - safeOutsideMargin - safeSize;
                    top = centerY - (safeSize / 2f);
                    break;

                // 任务条外部右侧垂直居中
                case TaskStatusIconPlacement.OutsideRight:
                    left = taskRect.Right + safeOutsideMargin;
                    top = centerY - (safeSize / 2f);
                    break;

                // 任务条内部左上角
                case TaskStatusIconPlacement.InsideLeftTop:
                    left = taskRect.Left + safeInnerPadding;
                    top = taskRect.Top + safeInnerPadding;
                    break;

                // 任务条内部左下角
                case TaskStatusIconPlacement.InsideLeftBottom:
                    left = taskRect.Left + safeInnerPadding;
                    top = taskRect.Bottom - safeInnerPadding - safeSize;
                    break;

                // 任务条内部中间上方
                case TaskStatusIconPlacement.InsideCenterTop:
                    left = centerX - (safeSize / 2f);
                    top = taskRect.Top + safeInnerPadding;
                    break;

                // 任务条内部中间下方
                case TaskStatusIconPlacement.InsideCenterBottom:
                    left = centerX - (safeSize / 2f);
                    top = taskRect.Bottom - safeInnerPadding - safeSize;
                    break;

                // 任务条内部右上角
                case TaskStatusIconPlacement.InsideRightTop:
                    left = taskRect.Right - safeInnerPadding - safeSize;
                    top = taskRect.Top + safeInnerPadding;
                    break;

                // 任务条内部右下角
                case TaskStatusIconPlacement.InsideRightBottom:
                    left = taskRect.Right - safeInnerPadding - safeSize;
                    top = taskRect.Bottom - safeInnerPadding - safeSize;
                    break;
            }

            // SKRect.Create takes a position plus width and height, so the result is always a
            // square of the clamped size.
            return SKRect.Create(left, top, safeSize, safeSize);
        }
    }
}
