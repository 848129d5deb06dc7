/*
 * Draws two selection layers over the chart viewport: a tinted band behind each row that holds a
 * selected task bar, and a thick border around each selected bar. RenderSelectionRowBackground
 * first gathers the distinct row bands into a reused set. It then removes from the clip every bar
 * shape that overlaps one of those bands, so the tint fills the row around bars but never covers
 * them. IntersectsHighlightedRow reads the same set, so the set must be filled before the
 * exclusion pass runs. RenderSelectionOverlay uses the multi-selection set when it has entries and
 * falls back to the single index otherwise.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Services;

namespace SyncGantt.Components
{
    /// <summary>
    /// 選択オーバーレイの描画。
    /// - 行範囲バンド（半透明タブ）
    /// - タスクバー枠線（太枠）
    ///
    /// すべて ClipScope で viewport にクリップする。
    /// レイアウト情報は引数で受け取る。
    /// </summary>
    internal sealed class SelectionOverlayRenderer : IDisposable
    {
        /// <summary>
        /// Its colour is reassigned on every background call, so nothing from an earlier call
        /// carries over.
        /// </summary>
        private readonly SKPaint _selectionRowPaint = new SKPaint { Style = SKPaintStyle.Fill };
        private readonly SKPaint _selectionBorderPaint = TaskSelectionBorderPainter.CreatePaint();
        /// <summary>
        /// Reused between calls. Because SelectionRowBand is a record struct with value equality,
        /// two bars that resolve to the same row add one band, so each row is filled once.
        /// </summary>
        private readonly HashSet<SelectionRowBand> _highlightedBandsCache = new HashSet<SelectionRowBand>();
        /// <summary>
        /// Shared by every rounded-bar exclusion; SetRect overwrites its shape each time.
        /// </summary>
        private readonly SKRoundRect _exclusionRoundRect = new SKRoundRect();

        /// <summary>選択行グリッド背景（バー形状は除外して塗る）。</summary>
        public void RenderSelectionRowBackground(
            SKCanvas canvas,
            Rectangle viewport,
            int rowHeight,
            ISet<int> selectedTaskIds,
            TaskBarHits taskBounds,
            SKColor selectedRowColor,
            IList<GanttTask> tasks,
            TaskBarStyle taskBarStyle,
            int scrollY = 0,
            IReadOnlyList<RowLayoutInfo>? rowLayouts = null)
        {
            // With nothing selected, the method returns before any clip is opened, leaving the
            // canvas untouched.
            if (selectedTaskIds == null || selectedTaskIds.Count == 0)
            {
                return;
            }

            using ClipScope _ = new ClipScope(canvas, viewport);

            // Solves for a colour that, drawn at alpha 120 over white, blends back to
            // selectedRowColor.
            _selectionRowPaint.Color = SelectionRowTint.SolveOverWhite(selectedRowColor, 120);

            // Clearing is required because IntersectsHighlightedRow would otherwise match bands
            // left over from the previous frame.
            _highlightedBandsCache.Clear();
            foreach (int taskId in selectedTaskIds)
            {
                // A task can have several hits, one per row it appears in; each row band is
                // derived from the vertical centre of its bar.
                foreach (TaskBarHit hit in taskBounds.RowsOf(taskId))
                {
                    _highlightedBandsCache.Add(SelectionRowBandMath.Resolve(
                        hit.Rect.MidY,
                        viewport.Y,
                        rowHeight,
                        scrollY,
                        rowLayouts));
                }
            }

            // Selected ids that have no hit rectangles end here, before any clip difference is
            // added.
            if (_highlightedBandsCache.Count == 0)
            {
                return;
            }

            // Runs after the bands are known and before any fill, because each exclusion narrows
            // the clip that the DrawRect calls below respect.
            ExcludeBarShapesFromClip(canvas, viewport, taskBounds, tasks, taskBarStyle);
            foreach (SelectionRowBand band in _highlightedBandsCache)
            {
                // Bands wholly above or below the viewport are skipped; a band that only touches
                // an edge is still drawn.
                if (band.Top + band.Height < viewport.Y || band.Top > viewport.Y + viewport.Height)
                {
                    continue;
                }

                // The band spans the full viewport width, so the tint covers every column of the
                // row.
                canvas.DrawRect(viewport.X, band.Top, viewport.Width, band.Height, _selectionRowPaint);
            }
        }

        /// <summary>
        /// Walks all tasks, not just the selected ones, so unselected bars sitting in a highlighted
        /// row are also kept free of tint.
        /// </summary>
        private void ExcludeBarShapesFromClip(
            SKCanvas canvas,
            Rectangle viewport,
            TaskBarHits taskBounds,
            IList<GanttTask> tasks,
            TaskBarStyle taskBarStyle)
        {
            for (int i = 0; i < tasks.Count; i++)
            {
                GanttTask task = tasks[i];
                foreach (TaskBarHit hit in taskBounds.RowsOf(task.Id))
                {
                    ExcludeBarShapeFromClip(canvas, viewport, task, hit.Rect, taskBarStyle);
                }
            }
        }

        /// <summary>バー形状を選択行背景から除外し、行色がバー本体へ重なるのを防ぐ。</summary>
        private void ExcludeBarShapeFromClip(
            SKCanvas canvas,
            Rectangle viewport,
            GanttTask task,
            SKRect barRect,
            TaskBarStyle taskBarStyle)
        {
            if (barRect.Width <= 0 || barRect.Height <= 0)
            {
                return;
            }

            // Only horizontal culling happens here; bars outside vertically are dropped by
            // IntersectsHighlightedRow.
            if (barRect.Right < viewport.X || barRect.Left > viewport.X + viewport.Width)
            {
                return;
            }

            if (!IntersectsHighlightedRow(barRect))
            {
                return;
            }

            // Milestones are always cut out as a diamond, whatever the corner style.
            if (task.IsMilestoneEffective)
            {
                SKPath diamond = TaskBarShapeHelper.CreateDiamondPath(barRect);
                canvas.ClipPath(diamond, SKClipOperation.Difference, antialias: true);

                return;
            }

            if (taskBarStyle.CornerStyle == CornerStyle.Chamfered)
            {
                SKPath chamfered = TaskBarShapeHelper.CreateChamferedPath(
                    barRect,
                    taskBarStyle.ChamferSize,
                    true);
                canvas.ClipPath(chamfered, SKClipOperation.Difference, antialias: true);

                return;
            }

            // The radius is derived from the bar height; zero or negative falls back to a plain
            // rectangle cut.
            float radius = taskBarStyle.GetEffectiveCornerRadius(barRect.Height);
            if (radius <= 0)
            {
                canvas.ClipRect(barRect, SKClipOperation.Difference, antialias: true);
                return;
            }

            _exclusionRoundRect.SetRect(barRect, radius, radius);
            canvas.ClipRoundRect(_exclusionRoundRect, SKClipOperation.Difference, antialias: true);
        }

        private bool IntersectsHighlightedRow(SKRect barRect)
        {
            foreach (SelectionRowBand band in _highlightedBandsCache)
            {
                // Overlap is strict: with band Top 40 and Height 20, a bar spanning 60 to 80 only
                // touches the band and does not count.
                if (barRect.Bottom > band.Top && barRect.Top < band.Top + band.Height)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>選択オーバーレイ描画（各描画経路で <c>ClipScope</c> を張る）。</summary>
        public void RenderSelectionOverlay(
            SKCanvas canvas,
            Rectangle viewport,
            int selectedTaskIndex,
            IList<GanttTask> tasks,
            ISet<int> selectedTaskIds,
            TaskBarHits taskBounds,
            TaskBarStyle taskBarStyle)
        {
            // A non-empty id set wins, and selectedTaskIndex is then ignored.
            if (selectedTaskIds != null && selectedTaskIds.Count > 0)
            {
                RenderMultiSelectionOverlay(canvas, viewport, tasks, selectedTaskIds, taskBounds, taskBarStyle);
                return;
            }

            // An index of -1 or one past the list draws nothing.
            if (selectedTaskIndex < 0 || selectedTaskIndex >= tasks.Count)
            {
                return;
            }

            GanttTask task = tasks[selectedTaskIndex];
            RenderSingleTaskSelectionBorder(canvas, viewport, task, taskBounds, taskBarStyle);
        }

        private void RenderMultiSelectionOverlay(
            SKCanvas canvas,
            Rectangle viewport,
            IList<GanttTask> tasks,
            ISet<int> selectedTaskIds,
            TaskBarHits taskBounds,
            TaskBarStyle taskBarStyle)
        {
            using ClipScope _ = new ClipScope(canvas, viewport);
            // Borders are drawn in task-list order; selected ids with no matching task are never
            // drawn.
            foreach (GanttTask task in tasks)
            {
                if (!selectedTaskIds.Contains(task.Id))
                {
                    continue;
                }

                DrawTaskSelectionBorder(canvas, viewport, task, taskBounds, taskBarStyle);
            }
        }

        private void RenderSingleTaskSelectionBorder(
            SKCanvas canvas,
            Rectangle viewport,
            GanttTask task,
            TaskBarHits taskBounds,
            TaskBarStyle taskBarStyle)
        {
            using ClipScope _ = new ClipScope(canvas, viewport);
            DrawTaskSelectionBorder(canvas, viewport, task, taskBounds, taskBarStyle);
        }

        private void DrawTaskSelectionBorder(
            SKCanvas canvas,
            Rectangle viewport,
            GanttTask task,
            TaskBarHits taskBounds,
            TaskBarStyle taskBarStyle)
        {
            foreach (TaskBarHit hit in taskBounds.RowsOf(task.Id))
            {
                SKRect barRect = hit.Rect;
                // Only bars wholly left or right of the viewport are skipped; vertical overflow is
                // cut by the clip.
                if (barRect.Right < viewport.X || barRect.Left > viewport.X + viewport.Width)
                {
                    continue;
                }

                TaskSelectionBorderPainter.Draw(canvas, task, barRect, _selectionBorderPaint, taskBarStyle);
            }
        }

        /// <summary>
        /// Releases the three native Skia objects; the band set holds only value types.
        /// </summary>
        public void Dispose()
        {
            _selectionRowPaint.Dispose();
            _selectionBorderPaint.Dispose();
            _exclusionRoundRect.Dispose();
        }
    }
}
