/*
 * Outlines a task in a fixed blue stroke, drawing a diamond path for effective milestones and
 * otherwise the same styled rectangle as the task bar. Draw takes the paint as a parameter, such
 * as one from CreatePaint.
 */
using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Components;

internal static class TaskSelectionBorderPainter
{
    public static readonly SKColor Color = SKColor.Parse("#3B82F6");
    public const float StrokeWidth = 2f;

    /// <summary>
    /// Each call returns a new SKPaint, which the caller must dispose.
    /// </summary>
    public static SKPaint CreatePaint()
    {
        return new SKPaint
        {
            Color = Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = StrokeWidth,
            IsAntialias = true
        };
    }

    /// <summary>
    /// Draws the same outline shape as the task bar (rectangle or diamond) in <see cref="Color"/>.
    /// </summary>
    public static void Draw(SKCanvas canvas, GanttTask task, SKRect taskRect, SKPaint paint, TaskBarStyle fallbackStyle)
    {
        if (task.IsMilestoneEffective)
        {
            canvas.DrawPath(TaskBarShapeHelper.CreateDiamondPath(taskRect), paint);
            return;
        }

        // The task's own override takes precedence over the caller's fallback style.
        var style = task.BarStyleOverride ?? fallbackStyle;
        TaskBarShapeHelper.DrawStyledRect(canvas, taskRect, paint, style);
    }
}
