using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NodaTime;
using SkiaSharp;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Services;
using SyncGantt.Services.Lens;

namespace SyncGantt.Controls
{
    /// <summary>
    /// Owns the render path for <see cref="GanttControl"/>: base-layer caching and
    /// scroll blits, resource lane maps and row layouts, and overlay paint for selection,
    /// drag/resize previews, dependency drags, split borders, and campaign highlights.
    /// </summary>
    internal sealed class GanttRenderPipeline : IDisposable
    {
        private readonly BaseLayerBuffer _baseLayer = new();
        private readonly IGanttRenderHost _host;

        private bool _isPainting;

        /// <summary>Body rect shift applied by the last scroll-blit, so a subsequent
        /// <see cref="GanttChartRenderer.AdjustTaskBoundsForScroll"/> moves only the delta
        /// (not the whole shift each paint).</summary>
        private float _lastBoundsOffsetX;
        private float _lastBoundsOffsetY;

        /// <summary>Pixels-per-day at which the base-layer buffer was last built;
        /// a change against the current density forces a rebuild.</summary>
        private double _bufferDensityPerDay;

        /// <summary>Resource-to-task map cache for lane layout.
        /// Rebuilt only when tasks or resources change.</summary>
        private Dictionary<int, List<GanttTask>>? _resourceTaskMapCache;

        /// <summary>True when <see cref="_resourceTaskMapCache"/> must be rebuilt.</summary>
        private bool _resourceTaskMapDirty = true;

        /// <summary>Whether the cached resource-task map has any task assigned to two or more rows.</summary>
        private bool _resourceTaskMapHasTaskInSeveralRows;

        /// <summary>Cached row-to-resource mapping.
        /// Rebuilt lazily when tasks, resources, or density change.</summary>
        private List<RowLayoutInfo>? _rowLayoutsCache;

        /// <summary>True when <see cref="_rowLayoutsCache"/> must be rebuilt.</summary>
        private bool _rowLayoutsDirty = true;

        /// <summary>One-shot request consumed by the next lane layout pass to respread every task.</summary>
        private bool _forgetLanePlacement;

        /// <summary>Resources flagged to always draw a per-resource lane region; null when no resource is flagged.</summary>
        private HashSet<int>? _alwaysLanedResourceIds;

        // Frozen per-gesture "preview follows the capacity calendar" length. Held here
        // (not on DragHandler) so DragHandler stays render/UI-free.
        private (int Id, DateTime Start, DateTime End)? _frozenWorkingDurationKey;
        private TimeSpan _frozenWorkingDuration;

        public GanttRenderPipeline(IGanttRenderHost host)
        {
            _host = host;
        }

        private GanttChartRenderer Renderer => _host.Renderer;

        /// <summary>True while <see cref="Paint"/> runs.</summary>
        public bool IsPainting => _isPainting;

        /// <summary>Number of base-layer bitmap rebuilds since the control was created.</summary>
        public int BaseLayerRebuildCount { get; private set; }

        /// <summary>Number of resource-task map builds since the control was created.</summary>
        public int ResourceTaskMapBuildCount { get; private set; }

        /// <summary>The base-layer bitmap must be rebuilt before the next paint.</summary>
        public bool BaseLayerDirty
        {
            get => _baseLayer.Dirty;
            set => _baseLayer.Dirty = value;
        }

        /// <summary>See <see cref="GanttControl.RowLayoutsDirty"/>.</summary>
        public bool RowLayoutsDirty
        {
            get => _rowLayoutsDirty;
            set => _rowLayoutsDirty = value;
        }

        /// <summary>See <see cref="GanttControl.ResourceTaskMapDirty"/>.</summary>
        public bool ResourceTaskMapDirty
        {
            get => _resourceTaskMapDirty;
            set => _resourceTaskMapDirty = value;
        }

        /// <summary>The last computed row layout, or null in single-lane modes. Read for
        /// the resource-grid <c>RowHeight</c> sync.</summary>
        public List<RowLayoutInfo>? RowLayoutsCache => _rowLayoutsCache;

        /// <summary>Forces the next lane layout pass to ignore cached lane placements and respread all tasks.</summary>
        public void ForgetLanePlacement() => _forgetLanePlacement = true;

        /// <summary>Whether at least one resource is flagged as always laned.</summary>
        public bool HasAlwaysLanedResources => _alwaysLanedResourceIds != null && _alwaysLanedResourceIds.Count > 0;

        /// <summary>Whether any lane draw path should run this frame (stack mode OR at least one always-laned resource).</summary>
        public bool UsesLaneLayouts => _host.TaskMoveMode == TaskMoveMode.Stack || HasAlwaysLanedResources;

        /// <summary>Copies the input set (never stores the caller's instance), sets the field to null when the input is null, and invalidates the row-layouts cache on a real change.</summary>
        public void SetAlwaysLanedResources(IEnumerable<int>? resourceIds)
        {
            HashSet<int>? newSet = resourceIds == null ? null : new HashSet<int>(resourceIds);
            if (newSet == null
                ? _alwaysLanedResourceIds == null
                : _alwaysLanedResourceIds != null && _alwaysLanedResourceIds.SetEquals(newSet))
            {
                return;
            }

            _alwaysLanedResourceIds = newSet;
            _rowLayoutsDirty = true;
        }

        public void Paint(SKCanvas canvas)
        {
            var profiler = FrameProfiler.Instance;
            profiler.BeginFrame();
            _isPainting = true;
            try
            {
                canvas.Clear(SKColors.White);

                _host.UpdateSelectionGuideDragState();

                // HiDPI output path: everything is authored in logical units and a single
                // canvas scale maps it into device pixels; the frame renders uncached.
                float scale = _host.ScaleFactor;
                // At any scale other than 1 the buffer is skipped and both layers are drawn
                // straight to the scaled canvas. The early return still ends the profiler frame
                // and sends the viewport notification, the same as the cached path below.
                if (scale != 1f)
                {
                    int logicalWidth = _host.LogicalCanvasWidth;
                    int logicalHeight = _host.LogicalCanvasHeight;
                    canvas.Save();
                    canvas.Scale(scale, scale);
                    profiler.BeginSection();
                    RenderBaseLayer(canvas, logicalWidth, logicalHeight);
                    // The base layer was drawn into the viewport rather than the buffer, so hit
                    // bounds are now in viewport space and the buffer no longer matches what was
                    // drawn.
                    MarkHitDataOffBuffer();
                    profiler.EndBaseLayer();
                    profiler.BeginSection();
                    RenderOverlays(canvas);
                    profiler.EndOverlay();
                    canvas.Restore();
                    profiler.EndFrame();
                    _host.NotifyViewportChangedIfNeeded();
                    return;
                }

                // During a zoom preview the buffer's density differs from the preview scale, so
                // blitting it would show the wrong scale.
                if (_host.IsZoomPreviewActive)
                {
                    RenderZoomGestureFrame(profiler, canvas);
                }
                else
                {
                    EnsureBaseLayerBuffer(profiler, _host.DeviceCanvasWidth, _host.DeviceCanvasHeight);
                    DrawCachedBaseLayer(canvas);
                }

                profiler.BeginSection();
                RenderOverlays(canvas);
                profiler.EndOverlay();

                profiler.EndFrame();

                // Release any pending format-driven re-render. Called after
                // profiler.EndFrame() so a re-paint triggered by the
                // notification shows up as a separate frame in the profiler
                // rather than being double-counted against this one.
                _host.NotifyViewportChangedIfNeeded();
            }
            finally
            {
                _isPainting = false;
            }
        }

        /// <summary>Blits the cached base-layer bitmap at its offset from the current scroll,
        /// shifts the hit bounds by only the delta since the last blit, then redraws the
        /// header band from the bitmap when the blit moved it off-screen.</summary>
        private void DrawCachedBaseLayer(SKCanvas canvas)
        {
            // The buffer was rendered with the renderer scrolled to its origin, so drawing it at
            // origin minus current scroll lines its content up with the viewport. With origin 400
            // and scroll 450, blitX is -50: the bitmap is shifted 50 px left.
            int blitX = _baseLayer.OriginX - Renderer.ScrollX;
            int blitY = _baseLayer.OriginY - Renderer.ScrollY;
            canvas.DrawBitmap(_baseLayer.Bitmap!, blitX, blitY);

            // Move task bounds by ONLY the delta since the last blit.
            float frameDeltaX = blitX - _lastBoundsOffsetX;
            float frameDeltaY = blitY - _lastBoundsOffsetY;
            Renderer.AdjustTaskBoundsForScroll(frameDeltaX, frameDeltaY);
            // Remembering the offset just applied is what lets the next frame compute a delta;
            // skipping this would move the bounds by the full offset on every paint.
            _lastBoundsOffsetX = blitX;
            _lastBoundsOffsetY = blitY;

            // Repaint header (full width) from the buffer's header band.
            int headerH = Renderer.EffectiveHeaderHeight;
            // A negative blitY means the blit pushed the buffer's top rows, including its header
            // band, above the viewport. The header band is copied back to the top so the header
            // stays fixed while the body scrolls.
            if (headerH > 0 && blitY < 0 && _baseLayer.Bitmap != null)
            {
                // The source X is -blitX so the header columns stay aligned with the scrolled
                // body; only the vertical position is pinned to zero.
                var src = SKRect.Create(-blitX, 0, _host.DeviceCanvasWidth, headerH);
                var dst = SKRect.Create(0, 0, _host.DeviceCanvasWidth, headerH);
                canvas.DrawBitmap(_baseLayer.Bitmap, src, dst);
            }
        }

        /// <summary>Zoom gesture frame: the cached buffer would not match the preview
        /// scale, so the base layer is rendered straight to the canvas and the buffer is
        /// marked for rebuild.</summary>
        private void RenderZoomGestureFrame(FrameProfiler profiler, SKCanvas canvas)
        {
            // Recorded as a cache miss because the base layer is redrawn in full this frame.
            profiler.RecordCacheMiss();
            profiler.BeginSection();
            RenderBaseLayer(canvas, _host.DeviceCanvasWidth, _host.DeviceCanvasHeight);
            profiler.EndBaseLayer();
            MarkHitDataOffBuffer();
        }

        /// <summary>Hit bounds were authored directly in viewport space.
        /// Marks the buffer dirty and resets the offset cache so the next
        /// <c>DrawCachedBaseLayer</c> doesn't double-translate them.</summary>
        private void MarkHitDataOffBuffer()
        {
            // The offsets go to zero along with marking the buffer dirty. If they kept their old
            // values, the next blit's delta would be measured against an offset these
            // viewport-space bounds never had, and they would be translated twice.
            _baseLayer.Dirty = true;
            _lastBoundsOffsetX = 0;
            _lastBoundsOffsetY = 0;
        }

        private List<GanttTask> BaseLayerRenderTasks =>
            _host.IsTaskTreeMode ? _host.TreeDisplayTasks : _host.RenderTasks;

        /// <summary>Whether the buffered body may be shifted instead of fully redrawn,
        /// given dependency links and tasks drawn in several rows.</summary>
        private bool IsBodyShiftSafe() =>
            BaseLayerShiftSafety.CanShiftBody(
                Renderer.ShowDependencyLinks,
                BaseLayerRenderTasks,
                !_host.IsTaskTreeMode && _resourceTaskMapHasTaskInSeveralRows);

        // ------------------------------------------------------------------
        // Base-layer buffer — header + rows + grid + tasks.
        // ------------------------------------------------------------------

        /// <summary>Brings the base-layer buffer up to date for the current scroll position
        /// and viewport, rebuilding it when the density has changed since it was built, and
        /// records the kind of update in the profiler.</summary>
        private void EnsureBaseLayerBuffer(FrameProfiler profiler, int viewportW, int viewportH)
        {
            // The buffer records the density it was built at. A preview scale other than identity
            // between that density and the current one means the cached pixels are at the wrong
            // zoom.
            if (!ZoomPreviewMath.IsIdentityScale(ZoomPreviewMath.PreviewScale(_bufferDensityPerDay, _host.CurrentDensityPerDay)))
            {
                _baseLayer.Dirty = true;   // density changed since the buffer was built
            }

            profiler.BeginSection();

            var ensureResult = _baseLayer.Ensure(
                Renderer.ScrollX, Renderer.ScrollY, viewportW, viewportH,
                Renderer.EffectiveHeaderHeight,
                new BaseLayerReach(_host.MaxScrollX, _host.MaxScrollY),
                RenderBaseLayerIntoBuffer,
                IsBodyShiftSafe
            );

            // Reuse means the buffer already covers the viewport, so the offsets are left alone and
            // the next blit still applies only a delta.
            if (ensureResult == BaseLayerUpdateKind.Reuse)
            {
                profiler.RecordCacheHit();
                return;
            }

            profiler.RecordCacheMiss();
            // An incremental vertical update is profiled separately from the other kinds, but only
            // a full rebuild adds to BaseLayerRebuildCount.
            if (ensureResult == BaseLayerUpdateKind.IncrementalVertical)
            {
                profiler.RecordBaseLayerIncremental();
            }
            else
            {
                profiler.RecordBaseLayerRebuilt();
            }
            if (ensureResult == BaseLayerUpdateKind.FullRebuild)
            {
                BaseLayerRebuildCount++;
            }
            profiler.EndBaseLayer();

            // The buffer density is stored only after a real update; this is the value the rebuild
            // check above compares against next time.
            _bufferDensityPerDay = _host.CurrentDensityPerDay;
            // A fresh/resized/extended buffer re-anchors body bounds to identity offset.
            _lastBoundsOffsetX = 0;
            _lastBoundsOffsetY = 0;
        }

        /// <summary>Buffer render callback. The renderer scroll state is swapped to the
        /// buffer origin in <paramref name="ctx"/> while the body pass runs, and the
        /// buffer dimensions are used as the viewport.</summary>
        private void RenderBaseLayerIntoBuffer(SKCanvas canvas, BaseLayerRenderContext ctx)
        {
            // The renderer reads ScrollX/Y live, so hit bounds and the body are authored
            // at the buffer's own scroll origin.
            int savedScrollX = Renderer.ScrollX;
            int savedScrollY = Renderer.ScrollY;
            // The scroll values are swapped because the body pass has no separate origin
            // parameter. They are restored in the finally block so a throwing render cannot leave
            // the renderer scrolled to the buffer origin.
            Renderer.ScrollX = ctx.OriginX;
            Renderer.ScrollY = ctx.OriginY;

            if (ctx.Bands is { } band)
            {
                // Partial rebuild — translate hit bounds back to buffer space, shift them
                // for the buffer shift, then restrict rendering to the given bands.
                RestoreHitDataToBufferSpace();
                // Hit bounds for rows that are kept are moved by the same amount as the kept
                // pixels; the height passed bounds that shift to the buffer.
                Renderer.ShiftHitDataForBufferShift(ctx.HitShiftDy, Renderer.EffectiveHeaderHeight, ctx.Height);
                Renderer.PartialRenderBands = band;
            }

            try
            {
                RenderBaseLayer(canvas, ctx.Width, ctx.Height, ctx.RenderHeader);
            }
            finally
            {
                // Bands are cleared so that later full renders, including overlay-era direct
                // renders, are not restricted to the last partial region.
                Renderer.PartialRenderBands = null;
                Renderer.ScrollX = savedScrollX;
                Renderer.ScrollY = savedScrollY;
            }
        }

        /// <summary>Translate every task's cached bounds from the current viewport frame
        /// back into buffer-build-time space by undoing the offset the previous scroll-
        /// blit applied.</summary>
        private void RestoreHitDataToBufferSpace()
        {
            // Applying the negative of the last blit's offset undoes it exactly; the offsets are
            // then zero to match the restored state.
            Renderer.AdjustTaskBoundsForScroll(-_lastBoundsOffsetX, -_lastBoundsOffsetY);
            _lastBoundsOffsetX = 0;
            _lastBoundsOffsetY = 0;
        }

        // ------------------------------------------------------------------
        // Overlay — fresh per frame.
        // ------------------------------------------------------------------

        private void RenderOverlays(SKCanvas canvas)
        {
            int headerH = Renderer.EffectiveHeaderHeight;
            var bodyViewport = new Rectangle(0, headerH,
                _host.LogicalCanvasWidth, _host.LogicalCanvasHeight - headerH);

            // Preview selection counts as active only when it is non-null and non-empty.
            bool isPreviewSelectionActive = Renderer.PreviewSelectedIds != null && Renderer.PreviewSelectedIds.Count > 0;

            // Painted over rows + guides so the translucent highlight reads on top.
            if ((_host.SelectionService.SelectedCount > 0 || isPreviewSelectionActive)
                && !_host.BreakEdit.IsEnabled)
            {
                var tasks = _host.DisplayTasks;
                Renderer.RenderSelectionRowBackground(canvas, bodyViewport, Renderer.RowHeight, tasks,
                    _rowLayoutsCache);
                Renderer.RenderSelectionOverlay(canvas, bodyViewport, _host.SelectionService.SelectedIndex, tasks);
            }

            if (_host.MouseProcessor.IsRubberBandActive)
                Renderer.RenderRubberBand(canvas, bodyViewport, _host.MouseProcessor.RubberBandRect);

            // The preview line is drawn only when a link can actually be made and a source task
            // exists; a negative id means no source.
            if (_host.MouseProcessor.IsDependencyDragging
                && _host.MouseProcessor.DependencyDragCanCreateLink
                && _host.MouseProcessor.DependencySourceTaskId >= 0)
            {
                Renderer.RenderDependencyPreviewLine(canvas, bodyViewport,
                    _host.MouseProcessor.DependencyDragStartX,
                    _host.MouseProcessor.DependencyDragStartY,
                    _host.MouseProcessor.DependencyDragCurrentX,
                    _host.MouseProcessor.DependencyDragCurrentY);
            }

            var movableResourceIds = _host.MovableHighlight.ActiveResourceIds;
            // The movable highlight is skipped in tree mode because it tints resource rows, which
            // that mode does not have.
            if (movableResourceIds != null && !_host.IsTaskTreeMode)
            {
                Renderer.RenderMovableResourceHighlight(canvas, bodyViewport, Renderer.RowHeight,
                    movableResourceIds, _host.OrderedResourcesForLayout, _rowLayoutsCache,
                    _host.MovableHighlight.TintNonMovableRows);
            }

            // Campaign context bands AFTER the movable tint so each band overwrites
            // its own tinted rows.
            var campaignBands = _host.CampaignHighlight.ActiveBands;
            if (campaignBands != null)
            {
                Renderer.RenderCampaignBands(canvas, bodyViewport, campaignBands,
                    _host.CampaignHighlight.ColorResolver, _host.CampaignHighlight.Settings.Dock);
            }

            var splitMembers = _host.SplitSetHighlight.ActiveMembers;
            if (splitMembers.Count > 0)
            {
                Renderer.RenderSplitSetBorders(canvas, bodyViewport, splitMembers,
                    _host.SplitSetHighlight.Settings);
            }

            // Break edit blocks and the create/resize preview; not drawn in tree mode.
            var breakEdit = _host.BreakEdit;
            if (breakEdit.IsEnabled && !_host.IsTaskTreeMode)
            {
                // The threshold check counts a resize as a continuing gesture only after the
                // pointer has passed it. Until then neither the gesture break nor the preview is
                // drawn for a resize, so a plain click does not flash a preview.
                bool resizeContinuesGesture = breakEdit.HasReachedThreshold(5, 0f);

                if (breakEdit.HasAnyBreaks)
                {
                    Renderer.RenderBreakEditBlocks(canvas, bodyViewport, _host.OrderedResourcesForLayout,
                        _rowLayoutsCache, breakEdit.GetBreaks, breakEdit.SelectedBreak,
                        resizeContinuesGesture ? breakEdit.GestureBreak : null,
                        breakEdit.Settings);
                }

                if (breakEdit.IsDragging && (breakEdit.Gesture == BreakGestureKind.Create || resizeContinuesGesture))
                {
                    // At least 1 px per unit is used so the date-to-pixel conversion never runs
                    // with a zero scale.
                    int viewportPx = Math.Max(1, Renderer.EffectivePixelsPerUnit);
                    ITimelineScale scale = Renderer.CurrentScale;
                    var tentativeRect = breakEdit.GetPreviewRect(
                        scale.DateToPixel(breakEdit.RangeStart, bodyViewport.X, viewportPx, Renderer.ScrollX),
                        scale.DateToPixel(breakEdit.RangeEnd, bodyViewport.X, viewportPx, Renderer.ScrollX),
                        bodyViewport.Y,
                        Renderer.ScrollY);

                    if (tentativeRect is { } rect)
                    {
                        Renderer.RenderBreakEditPreview(canvas, bodyViewport, rect, breakEdit.Settings,
                            breakEdit.RangeStart, breakEdit.RangeEnd);
                    }
                }
            }

            // The drag preview can be suppressed by the host even while a drag is in progress.
            if (_host.DragHandler.IsDragging && _host.DragHandler.DragTask != null && !_host.SuppressMainDragPreview)
            {
                var (previewStart, previewEnd) = _host.DragHandler.GetProposedDates(Renderer);
                var dragTask = _host.DragHandler.DragTask;
                // Per-task source calendar, falling back to the shared calendar service.
                var sourceCalendar = Renderer.CalendarResolver?.Invoke(dragTask) ?? _host.CalendarService;

                var (displayStart, displayEnd) = ComputeDragPreviewDates(dragTask, previewStart, previewEnd, sourceCalendar);
                // Guides use the SAME preview span the bar/ghost renders with.
                Renderer.RenderSelectionGuideLinesOverlay(canvas, bodyViewport, displayStart, displayEnd);

                // A snapped bar top from the host replaces the original top plus drag offset.
                float primaryTop = _host.SnappedDragBarTop
                    ?? _host.DragHandler.DragOriginalBarTop;
                int primaryOffsetY = _host.SnappedDragBarTop.HasValue
                    ? 0
                    : _host.DragHandler.CurrentDragOffsetY;

                Renderer.RenderDragOverlay(
                    canvas,
                    bodyViewport,
                    dragTask,
                    primaryOffsetY,
                    displayStart,
                    displayEnd,
                    primaryTop,
                    _host.DragHandler.DragOriginalBarHeight,
                    _host.DragHandler.DragOriginalBarWidth);

                // Companions move by the primary's change in display start and its actual change
                // in bar top. Because the delta uses the adjusted display start, companions follow
                // any calendar snapping applied to the primary. A primary that started at 08:00
                // and previews at 10:00 moves every companion by 2 hours.
                RenderCompanionDragOverlays(
                    canvas,
                    bodyViewport,
                    displayStart - _host.DragHandler.DragOriginalStart,
                    primaryTop + primaryOffsetY - _host.DragHandler.DragOriginalBarTop);
            }

            if (_host.ResizeHandler.IsResizing && _host.ResizeHandler.ResizeTask != null)
            {
                var resizeTask = _host.ResizeHandler.ResizeTask;
                var sourceCalendar = Renderer.CalendarResolver?.Invoke(resizeTask) ?? _host.CalendarService;

                var (previewStart, previewEnd) = _host.ResizeHandler.GetPreviewDates(Renderer, sourceCalendar);
                Renderer.RenderSelectionGuideLinesOverlay(canvas, bodyViewport, previewStart, previewEnd);
                Renderer.RenderResizeOverlay(canvas, bodyViewport, resizeTask,
                    _host.ResizeHandler.Edge, previewStart, previewEnd);
            }

            RenderLensOverlayIfVisible(canvas);
        }

        /// <summary>Draws each carried companion's ghost at its OWN row top, size and date
        /// span, translated by the same deltas the primary's ghost travels by, with the
        /// top computed by <c>MultiSelectDragPlan</c>.</summary>
        private void RenderCompanionDragOverlays(
            SKCanvas canvas, Rectangle bodyViewport, TimeSpan timeDelta, float verticalDeltaPx)
        {
            foreach (var companion in _host.DragHandler.Companions)
            {
                // A companion with no measured height has no bar to ghost.
                if (companion.BarHeight <= 0f) continue;
                var task = companion.Task;
                var sourceCalendar = Renderer.CalendarResolver?.Invoke(task) ?? _host.CalendarService;
                var rawStart = companion.OriginalStart + timeDelta;
                var rawEnd = companion.OriginalEnd + timeDelta;

                // A shared-anchor companion previews against the row it will actually land
                // on, so the ghost matches the commit.
                var markingResource = companion.SharesAnchorResource ? _host.DragDropTargetResource : null;

                var companionPreview = TryResolveHostPreview(task.Id, rawStart, rawEnd, markingResource?.Id);
                // Companions without a host preview use their own calendar as both source and
                // target, because they do not change resource.
                var (previewStart, previewEnd) = companionPreview
                    ?? ComputePreviewDates(task, rawStart, companion.OriginalStart, companion.OriginalEnd,
                        sourceCalendar, sourceCalendar);

                Renderer.RenderDragOverlay(
                    canvas,
                    bodyViewport,
                    task,
                    0,
                    previewStart,
                    previewEnd,
                    MultiSelectDragPlan.ComputeCompanionPreviewTop(companion, verticalDeltaPx),
                    companion.BarHeight,
                    companion.BarWidth);
            }
        }

        /// <summary>Resolves the preview span for the primary dragged task. Prefers the
        /// host's resolver (which sees the row the task is landing on), falling back to a
        /// calendar-based span when no host callback is wired, the callback yields nothing,
        /// or the returned span is malformed.</summary>
        private (DateTime start, DateTime end) ComputeDragPreviewDates(
            GanttTask dragTask,
            DateTime rawStart,
            DateTime rawEnd,
            IWorkCalendarService sourceCalendar)
        {
            // The drop target resource may be null; the host request then carries no target id,
            // and the fallback uses the source calendar.
            var markingResource = _host.DragDropTargetResource;

            var hostPreview = TryResolveHostPreview(dragTask.Id, rawStart, rawEnd, markingResource?.Id);
            if (hostPreview.HasValue)
            {
                return hostPreview.Value;
            }

            // Resolver failed — use the target resource's calendar when it has one.
            var targetCalendar = sourceCalendar;
            if (markingResource != null)
            {
                // If the target resource has no calendar of its own, the fallback keeps the source
                // calendar.
                var rc = Renderer.ResourceCalendarResolver?.Invoke(markingResource);
                if (rc != null) targetCalendar = rc;
            }

            return ComputePreviewDates(
                dragTask,
                rawStart,
                _host.DragHandler.DragOriginalStart,
                _host.DragHandler.DragOriginalEnd,
                sourceCalendar,
                targetCalendar);
        }

        /// <summary>Resolves a task's preview dates from the host resolver, or null when none is wired,
        /// the callback yields nothing, or the span is malformed.</summary>
        private (DateTime Start, DateTime End)? TryResolveHostPreview(
            int taskId,
            DateTime proposedStart,
            DateTime proposedEnd,
            int? targetResourceId)
        {
            if (_host.DragPreviewResolver == null) return null;

            var hostResult = _host.DragPreviewResolver(new DragPreviewRequest
            {
                TaskId = taskId,
                ProposedStart = proposedStart,
                ProposedEnd = proposedEnd,
                TargetResourceId = targetResourceId
            });
            // A result that ends before it starts is treated as no answer, so the calendar
            // fallback is used instead of drawing an inverted bar.
            if (!hostResult.HasValue || hostResult.Value.End < hostResult.Value.Start) return null;

            return (hostResult.Value.Start, hostResult.Value.End);
        }

        /// <summary>Calendar-aware preview span. Calendar-following Manual tasks re-span
        /// on the target calendar from the working length frozen at gesture start;
        /// everything else goes through <see cref="TaskScheduleCalculator.ComputePreview"/>.</summary>
        private (DateTime start, DateTime end) ComputePreviewDates(
            GanttTask task,
            DateTime rawStart,
            DateTime originalStart,
            DateTime originalEnd,
            IWorkCalendarService? sourceCalendar,
            IWorkCalendarService? targetCalendar)
        {
            // Calendar-following is applied only to Manual tasks. A frozen length of zero or less
            // also falls through to the general preview.
            if (_host.DragPreviewFollowsCalendar && task.Mode == SchedulingMode.Manual)
            {
                var frozenDuration = ResolveFrozenWorkingDuration(
                    task.Id, originalStart, originalEnd, sourceCalendar);
                if (frozenDuration > TimeSpan.Zero)
                {
                    return TaskScheduleCalculator.ComputeCalendarFollowingPreview(
                        rawStart, frozenDuration, targetCalendar);
                }
            }

            return TaskScheduleCalculator.ComputePreview(
                task.Mode, rawStart, originalStart, originalEnd,
                task.EffortHours, task.WorkingDuration, targetCalendar);
        }

        /// <summary>Working length frozen for the current gesture, keyed on the task and
        /// its original span so the calendar walk runs once per gesture rather than on
        /// every preview.</summary>
        private TimeSpan ResolveFrozenWorkingDuration(
            int taskId,
            DateTime originalStart,
            DateTime originalEnd,
            IWorkCalendarService? calendar)
        {
            var key = (taskId, originalStart, originalEnd);
            // The cache key is the task id plus the original span, so a new gesture on the same
            // task with unchanged dates reuses the frozen length. Any different key recomputes it.
            if (_frozenWorkingDurationKey is null || _frozenWorkingDurationKey.Value != key)
            {
                // The calendar is dereferenced without a null check here, so callers must supply a
                // non-null source calendar when calendar-following is on.
                _frozenWorkingDuration = calendar!.GetWorkingDuration(originalStart, originalEnd);
                _frozenWorkingDurationKey = key;
            }

            return _frozenWorkingDuration;
        }

        private void RenderLensOverlayIfVisible(SKCanvas canvas)
        {
            if (_host.LensController?.State == LensPreviewState.Visible
                && _host.LensRenderer != null)
            {
                var ids = _host.LensController.VisibleTaskIds;
                if (ids.Count > 0)
                {
                    // Lens tasks are taken from the filter-aware list in that list's order, so ids
                    // that are filtered out are dropped even when the lens reports them.
                    var filtered = _host.FilterAwareTasks;
                    var lensIds = new HashSet<int>(ids);
                    var lensTasks = new List<GanttTask>(ids.Count);
                    foreach (var task in filtered)
                    {
                        if (lensIds.Contains(task.Id))
                        {
                            lensTasks.Add(task);
                        }
                    }

                    _host.LensRenderer.Render(
                        canvas, _host.LensController, lensTasks,
                        Renderer.CurrentScale, Renderer.EffectivePixelsPerUnit,
                        Renderer.ScrollX, _host.LensSettings.Magnification);
                }
            }
        }

        // ------------------------------------------------------------------
        // Body pass: header, then either the tree body or resource lanes.
        // ------------------------------------------------------------------

        private void RenderBaseLayer(SKCanvas canvas, int width, int height, bool renderHeader = true)
        {
            int headerH = Renderer.EffectiveHeaderHeight;
            var headerViewport = new Rectangle(0, 0, width, headerH);
            var bodyViewport = new Rectangle(0, headerH, width, height - headerH);

            // Collapsed calendars are applied before the header and body are drawn, so both render
            // with the same timeline.
            _host.ApplyCollapsedCalendarsIfNeeded();

            if (renderHeader)
            {
                Renderer.RenderTimelineHeader(canvas, headerViewport);
            }

            if (_host.IsTaskTreeMode)
            {
                // Tree mode has no resource rows, so any cached row layout is stale;
                // drop it and let the host resync the row height.
                if (_rowLayoutsCache != null)
                {
                    _rowLayoutsCache = null;
                    _host.RequestGridRowHeightSync();
                }

                Renderer.CollapsedTaskIds = _host.CollapsedTaskIds;
                Renderer.RenderGanttBody(canvas, bodyViewport, _host.TreeDisplayTasks);
                return;
            }

            var orderedResources = _host.OrderedResourcesForLayout;
            var tasksToRender = _host.RenderTasks;

            Renderer.CollapsedTaskIds = _host.CollapsedTaskIds;

            // The map is built before the layouts because building it can mark the row layouts
            // dirty when the composition changes.
            var resourceToTasks = EnsureResourceTaskMap(orderedResources);
            var rowLayouts = EnsureRowLayouts();

            // Lanes may need taller rows than the grid currently has; ask the host to
            // sync RowHeight before painting.
            if (rowLayouts is { Count: > 0 })
            {
                _host.RequestGridRowHeightSync();
            }
            else if (_rowLayoutsCache != null)
            {
                // No lane layouts needed now. Drop the cache so later renders can't reuse
                // stale per-row layouts, then let the host resync RowHeight.
                _rowLayoutsCache = null;
                _host.RequestGridRowHeightSync();
            }

            // With no resources, the plain task list is drawn instead of lanes.
            if (orderedResources.Count > 0)
            {
                Renderer.RenderResourceLanes(
                    canvas,
                    bodyViewport,
                    orderedResources,
                    resourceToTasks,
                    rowLayouts,
                    _host.TaskMoveMode == TaskMoveMode.Overlap,
                    _host.OverlapTopTaskId);
            }
            else
            {
                Renderer.RenderGanttBody(canvas, bodyViewport, tasksToRender);
            }
        }

        internal Dictionary<int, List<GanttTask>> ResourceTaskMapFor(List<Resource> orderedResources) =>
            EnsureResourceTaskMap(orderedResources);

        /// <summary>Resource-to-task map for lane layout.
        /// Rebuilt when <see cref="_resourceTaskMapDirty"/> is true. Uses the
        /// AssignedResourceIdSet of each task; a changed composition dirties the row layouts.</summary>
        private Dictionary<int, List<GanttTask>> EnsureResourceTaskMap(List<Resource> orderedResources)
        {
            if (_resourceTaskMapDirty || _resourceTaskMapCache == null)
            {
                ResourceTaskMapBuildCount++;

                // The previous map is kept so its composition can be compared with the new one;
                // row layouts are rebuilt only on a real difference.
                var previousMap = _resourceTaskMapCache;

                _resourceTaskMapCache = new Dictionary<int, List<GanttTask>>();
                foreach (var res in orderedResources)
                {
                    // Every ordered resource gets a list, even an empty one. Ids of resources not
                    // in the layout are then skipped when tasks are added, because no list exists
                    // for them.
                    _resourceTaskMapCache[res.Id] = new List<GanttTask>();
                }
                var taskInSeveralRows = false;
                foreach (var task in _host.RenderTasks)
                {
                    // Invalidate the per-resource id set so any later
                    // ResourceIds writes are picked up at this layout-build point.
                    task.InvalidateResourceCache();
                    int rowsForTask = 0;
                    foreach (int resId in task.AssignedResourceIdSet)
                    {
                        if (_resourceTaskMapCache.TryGetValue(resId, out var list))
                        {
                            list.Add(task);
                            rowsForTask++;
                        }
                    }
                    // A task counts as being in several rows only when two or more of its
                    // resources are actually in the layout.
                    taskInSeveralRows |= rowsForTask > 1;
                }

                _resourceTaskMapHasTaskInSeveralRows = taskInSeveralRows;

                _resourceTaskMapDirty = false;

                if (!ResourceTaskMapComposition.AreSame(previousMap, _resourceTaskMapCache))
                {
                    _rowLayoutsDirty = true;
                }
            }

            return _resourceTaskMapCache;
        }

        /// <summary>Row-to-resource mapping, or null when no lane layout is used.
        /// Rebuilt lazily when <see cref="_rowLayoutsDirty"/> is true or nothing is cached.</summary>
        public List<RowLayoutInfo>? EnsureRowLayouts()
        {
            // In single-lane modes this always returns null and leaves any existing cache
            // untouched; RenderBaseLayer clears that cache itself.
            if (!UsesLaneLayouts) return null;

            if (_rowLayoutsDirty || _rowLayoutsCache == null)
            {
                var resources = _host.OrderedResourcesForLayout;
                var resourceToTasks = EnsureResourceTaskMap(resources);

                // Stack mode passes no always-laned set. The previous layout is passed
                // back unless ForgetLanePlacement was requested.
                bool stackMode = _host.TaskMoveMode == TaskMoveMode.Stack;
                // Passing back the previous layout lets tasks keep their lanes across rebuilds;
                // the forget request is a one-shot that is cleared after this single pass.
                var prev = _forgetLanePlacement ? null : _rowLayoutsCache;
                _rowLayoutsCache = Renderer.CalculateRowLayouts(
                    resources,
                    resourceToTasks,
                    stackMode ? null : _alwaysLanedResourceIds,
                    prev);
                _forgetLanePlacement = false;
                _rowLayoutsDirty = false;

                // Row heights depend on the laid-out lanes.
                _host.RequestGridRowHeightSync();
            }

            return _rowLayoutsCache;
        }

        public void Dispose() => _baseLayer.Dispose();
    }
}
