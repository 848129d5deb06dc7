/*
 * Draws a dashed outline around each bar of the given split-set members. It configures its single
 * owned paint from the settings on every call, then clips to the viewport. Each hit rectangle is
 * widened through SplitSetBorderGeometry and handed to TaskSelectionBorderPainter, which traces
 * the bar's shape.
 */
using System;
using System.Collections.Generic;
using SyncGantt.Components.Skia;
using SyncGantt.Models;

namespace SyncGantt.Components
{
    /// <summary>
    /// 同一分割セットを含む対象行を一度だけ囲む補助表示描画。
    /// </summary>
    internal sealed class SplitSetBorderRenderer : IDisposable
    {
        /// <summary>
        /// One paint owned for this renderer's lifetime; colour, width and dash are rewritten on
        /// each Render.
        /// </summary>
        private readonly OwnedDashedPaint _paint = new OwnedDashedPaint(new SkiaSharp.SKPaint
        {
            Style = SkiaSharp.SKPaintStyle.Stroke,
            IsAntialias = true,
        });

        public void Render(
            SkiaSharp.SKCanvas canvas,
            System.Drawing.Rectangle viewport,
            System.Collections.Generic.IReadOnlyList<SyncGantt.Models.GanttTask> members,
            TaskBarHits taskBounds,
            SyncGantt.Models.SplitSetBorderSettings settings,
            SyncGantt.Models.TaskBarStyle fallbackStyle)
        {
            // When disabled or given no members, the method returns before touching the paint or
            // the clip.
            if (!settings.Enabled || members.Count == 0)
            {
                return;
            }

            _paint.Paint.Color = settings.Color;
            _paint.Paint.StrokeWidth = ResolveStrokeWidth(settings.StrokeWidth);
            // The dash pattern is rebuilt from the setting on each call, with phase 0.
            _paint.SetDash(SyncGantt.Models.BorderDashPattern.Resolve(settings.DashStyle), 0f);

            using (SyncGantt.Components.Skia.ClipScope _ = new SyncGantt.Components.Skia.ClipScope(canvas, viewport))
            {
                foreach (SyncGantt.Models.GanttTask task in members)
                {
                    foreach (TaskBarHit hit in taskBounds.RowsOf(task.Id))
                    {
                        // Only milestone bars also widen horizontally; other bars grow in height
                        // alone and keep their start and end x.
                        SkiaSharp.SKRect borderRect = SplitSetBorderGeometry.Expand(
                            hit.Rect,
                            settings.VerticalOverflow,
                            task.IsMilestoneEffective);
                        // fallbackStyle supplies the shape rules (corners, chamfer) used to trace
                        // the outline.
                        TaskSelectionBorderPainter.Draw(
                            canvas,
                            task,
                            borderRect,
                            _paint.Paint,
                            fallbackStyle);
                    }
                }
            }
        }

        /// <summary>
        /// NaN or infinite widths become 2, and anything below 0.1 is raised to 0.1, so a width of
        /// 0 still draws a thin line.
        /// </summary>
        private static float ResolveStrokeWidth(float width)
        {
            return float.IsNaN(width) || float.IsInfinity(width)
                ? 2f
                : Math.Max(0.1f, width);
        }

        public void Dispose()
        {
            _paint.Dispose();
        }
    }
}
