/*
 * Forwards settings for the resource grid, the order chart and the unassigned panel to their host
 * objects, and supplies the hooks that cross-panel task dragging calls back into: visible screen
 * bounds, ghost size and paint, drop-time park and unpark, edge auto-scroll, and snap contexts.
 * Mouse movement is routed either to the lens preview popup or to the general mouse processor.
 * Grid row heights follow the render pipeline's row layouts, and that sync is deferred through
 * BeginInvoke while a paint is in progress. Calendar JSON files are read from a SampleData folder
 * and registered.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using NodaTime;
using SyncGantt.Models;
using SyncGantt.Utils;
using SyncGantt.Services;
using SyncGantt.Components;

namespace SyncGantt.Controls
{
    public partial class GanttChartControl : UserControl, IGanttCommandHost, IParkUnparkContext, IAuxGanttHostContext, IGanttMenuHost, IGanttRenderHost, ISelectionSyncHost
    {
        /// <summary>
        /// Pushes the column set into the task grid, then re-runs layout before repainting so the
        /// chart reflects the new grid width.
        /// </summary>
        public void SetResourceGridColumns(IReadOnlyList<ResourceGridColumn> columns)
        {
            TaskGridView.SetResourceGridColumns(columns);
            ApplyLayoutUpdate();
            InvalidateGantt(false);
        }

        /// <summary>
        /// Row layouts are rebuilt right after the pipeline's set changes, so the grid row-height
        /// sync and scroll bar extents that follow read the new layouts rather than stale ones.
        /// </summary>
        public void SetAlwaysLanedResources(IEnumerable<int> resourceIds)
        {
            _renderPipeline.SetAlwaysLanedResources(resourceIds);
            EnsureRowLayouts();
            RequestGridRowHeightSync();
            UpdateScrollBars();
            InvalidateGantt(true);
        }

        public void SetOrderGanttRenderer(SyncGantt.Components.IAuxChartRenderer renderer)
        {
            _orderHost.SetRenderer(renderer);
        }

        public IList<SyncGantt.Models.GuideLine> GetOrderGanttGuideLines() => _orderHost.GuideLines;

        public void SetOrderGanttGuideLines(IEnumerable<SyncGantt.Models.GuideLine> lines) => _orderHost.SetGuideLines(lines);

        public void RefreshOrderGanttGuideLines() => _orderHost.RefreshGuideLines();

        public void SetOrderGanttGuideLinesVisible(bool show) => _orderHost.SetGuideLinesVisible(show);

        /// <summary>
        /// Scrolls to where the selected task's chain begins. The chain comes from the strip
        /// renderer when the order chart uses a DependencyPathStripRenderer, otherwise it is built
        /// from the display tasks. An empty chain only brings the selected task into view. Only
        /// Predecessors[0] is compared: if the selected task starts on day 10 and that predecessor
        /// on day 3, the view scrolls to day 3; if the predecessor starts on day 12, it scrolls to
        /// day 10.
        /// </summary>
        public void FocusOrderGanttChain()
        {
            var selected = _selectionService.SelectedTask;
            if (selected == null)
            {
                return;
            }

            var rendererAsStrip = _orderHost.ActiveRenderer as DependencyPathStripRenderer;
            var chain = rendererAsStrip?.CurrentChain ?? new DependencyChainBuilder().Build(selected.Id, GetCurrentDisplayTasks());

            if (chain.IsEmpty || chain.SelectedTask == null)
            {
                EnsureTaskVisible(selected);
                return;
            }

            var focusDate = chain.Predecessors.Count > 0 && chain.Predecessors[0].StartDate < selected.StartDate
                ? chain.Predecessors[0].StartDate
                : selected.StartDate;
            ScrollToDate(focusDate);
        }

        public bool IsUnassignedGanttVisible => _unassignedHost.IsVisible;

        public int? UnassignedSelectedTaskId => _unassignedHost.SelectedTaskId;

        public void SetUnassignedGanttVisible(bool visible) => _unassignedHost.SetVisible(visible);

        public int UnassignedGanttHeight => _unassignedHost.Height;

        public void SetUnassignedGanttHeight(int height) => _unassignedHost.SetHeight(height);

        public void SetUnassignedGanttRenderer(SyncGantt.Components.IAuxChartRenderer renderer)
        {
            _unassignedHost.SetRenderer(renderer);
        }

        public bool UnassignedGanttSingleRowMode => _unassignedHost.SingleRowMode;

        public void SetUnassignedGanttSingleRowMode(bool enabled) => _unassignedHost.SetSingleRowMode(enabled);

        public UnassignedGanttPlacement UnassignedGanttPlacement => _unassignedHost.Placement;

        public void SetUnassignedGanttPlacement(UnassignedGanttPlacement placement) => _unassignedHost.SetPlacement(placement);

        public int UnassignedGanttWidth => _unassignedHost.PanelWidth;

        public void SetUnassignedGanttWidth(int width) => _unassignedHost.SetWidth(width);

        internal ContextMenuStrip UnassignedBuiltInContextMenu => _parkUnpark.BuiltInContextMenu;

        /// <summary>
        /// Returns early once set up, and also returns without setting the flag while the
        /// unassigned chart control is absent, so a later call can still finish the setup. Any
        /// earlier coordinator is disposed before a new one is created and registered as an
        /// application-wide message filter.
        /// </summary>
        private void InitParkUnparkDragInfra()
        {
            if (_dragInfraInitialized)
            {
                return;
            }

            if (_unassignedChartControl == null)
            {
                return;
            }

            _parkUnpark.InitContextMenu();
            _moveCoordinator?.Dispose();
            _moveCoordinator = new TaskMoveCoordinator(this);
            Application.AddMessageFilter(_moveCoordinator);
            _dragInfraInitialized = true;
        }

        /// <summary>
        /// Tests against the canvas's visible screen rectangle, so parts clipped by parent controls
        /// do not count as inside.
        /// </summary>
        internal bool IsCursorInsideMainCanvas(Point screenPt)
        {
            var visible = ControlVisibleBounds.TryGetVisibleScreenBounds(GanttCanvas);
            return visible.HasValue && visible.Value.Contains(screenPt);
        }

        /// <summary>
        /// Screen-pixel region where the drag ghost may be drawn: the control's visible bounds
        /// plus, separately, the canvas header strip. The logical header height is scaled to device
        /// pixels, e.g. 40 at scale 1.5 gives 60, so the strip runs from the canvas top to 60
        /// pixels below it, clipped to the bounds. The header part is null when the canvas has no
        /// handle yet (PointToScreen needs one), when the header height is zero, or when the strip
        /// lies outside the visible bounds.
        /// </summary>
        internal GhostClipArea GhostClipScreenArea
        {
            get
            {
                var visible = ControlVisibleBounds.TryGetVisibleScreenBounds(this);
                if (!visible.HasValue)
                {
                    return GhostClipArea.None;
                }

                var bounds = visible.Value;
                if (!GanttCanvas.IsHandleCreated)
                {
                    return new GhostClipArea(bounds, null);
                }

                int headerHeight = ZoomFactorScaleMath.ToDeviceLength(_renderer.EffectiveHeaderHeight, ScaleFactor);
                if (headerHeight <= 0)
                {
                    return new GhostClipArea(bounds, null);
                }

                int canvasTop = GanttCanvas.PointToScreen(Point.Empty).Y;
                var header = Rectangle.Intersect(bounds, Rectangle.FromLTRB(bounds.Left, canvasTop, bounds.Right, canvasTop + headerHeight));
                return new GhostClipArea(bounds, header.IsEmpty ? (Rectangle?)null : header);
            }
        }

        internal bool IsCursorInsideUnassignedCanvas(Point screenPt) => _parkUnpark.IsCursorInsideUnassignedCanvas(screenPt);

        /// <summary>
        /// Timer tick: the timer stops itself once no drag is active. Scrolling waits until the
        /// drag offset's straight-line length reaches MinDragDistance; offsets of 3 and 4 give 5.
        /// The current cursor position is read because a tick carries no mouse data.
        /// </summary>
        private void OnDragAutoScrollTick(object sender, EventArgs e)
        {
            if (!_taskDragHandler.IsDragging)
            {
                _dragAutoScrollTimer?.Stop();
                return;
            }

            int dx = _taskDragHandler.CurrentDragOffset;
            int dy = _taskDragHandler.CurrentDragOffsetY;
            if (Math.Sqrt((double)dx * dx + (double)dy * dy) < GanttConstants.MinDragDistance)
            {
                return;
            }

            AutoScrollMainDuringDrag(Cursor.Position);
        }

        /// <summary>
        /// Scrolls only while the cursor is inside the visible canvas viewport in client
        /// coordinates. Each axis gets a delta from how deep the cursor sits in the edge band. The
        /// vertical band's top is raised to the header height, so the header area counts as the top
        /// edge of the rows. A repaint follows only if the scroll manager reports that either axis
        /// actually moved.
        /// </summary>
        internal void AutoScrollMainDuringDrag(Point screenPt)
        {
            var viewport = TryGetMainCanvasViewport();
            if (!viewport.HasValue)
            {
                return;
            }

            var area = viewport.Value;
            var client = GanttCanvas.PointToClient(screenPt);
            if (!area.Contains(client))
            {
                return;
            }

            bool scrolled = false;
            int deltaX = DragAutoScroll.ComputeAutoScrollDelta(client.X, area.Left, area.Right, DragAutoScrollEdgeBand, DragAutoScrollMaxStep);
            if (deltaX != 0 && _scrollSyncManager.AutoScrollHorizontalBy(deltaX))
            {
                scrolled = true;
            }

            int headerHeight = _renderer.EffectiveHeaderHeight;
            int deltaY = DragAutoScroll.ComputeVerticalAutoScrollDelta(client.Y, Math.Max(area.Top, headerHeight), area.Bottom, DragAutoScrollEdgeBand, DragAutoScrollMaxStep);
            if (deltaY != 0 && _scrollSyncManager.AutoScrollVerticalBy(deltaY))
            {
                scrolled = true;
            }

            if (scrolled)
            {
                InvalidateGantt(false);
            }
        }

        /// <summary>
        /// Null when the canvas is hidden or fully clipped; otherwise the visible part converted to
        /// canvas client coordinates.
        /// </summary>
        private Rectangle? TryGetMainCanvasViewport()
        {
            var visible = ControlVisibleBounds.TryGetVisibleScreenBounds(GanttCanvas);
            if (!visible.HasValue || visible.Value.IsEmpty)
            {
                return null;
            }

            return GanttCanvas.RectangleToClient(visible.Value);
        }

        /// <summary>
        /// Ghost paint is the renderer's current bar fill, progress fill and bar style.
        /// </summary>
        internal (SKColor, SKColor, SyncGantt.Models.TaskBarStyle) ResolveDragGhostPaint(int taskId, bool fromMain)
        {
            return (_renderer.TaskBarFillColor, _renderer.TaskProgressFillColor, _renderer.TaskBarStyle);
        }

        /// <summary>
        /// Width is taken from the first source that applies: a fixed 18 for milestones, the bar
        /// width captured when the main-chart drag started, the rendered main-chart bounds, and
        /// finally the task's dates projected through the sync state of the aux host (main) or the
        /// unassigned host (parked). Example: a start at unit 2 and an end at unit 5, at 30 pixels
        /// per unit, give 60 and 150, a width of 90. A missing task, a missing scale or a projected
        /// width of zero or less falls back to 180.
        /// </summary>
        internal int ResolveDragGhostWidth(int taskId, bool fromMain)
        {
            if (ResolveDragGhostIsMilestone(taskId, fromMain))
            {
                return 18;
            }

            if (fromMain && _taskDragHandler.IsDragging && _taskDragHandler.DragOriginalBarWidth > 0f)
            {
                return (int)Math.Round(_taskDragHandler.DragOriginalBarWidth);
            }

            if (fromMain && _renderer.TryGetTaskBounds(taskId, out SKRect bounds))
            {
                return (int)Math.Round(bounds.Width);
            }

            var syncState = fromMain ? _auxHost.CurrentSyncState : _unassignedHost.CurrentSyncState;
            var task = fromMain ? _tasks.FirstOrDefault(t => t.Id == taskId) : _parking.Find(taskId)?.Task;
            if (task == null || syncState.Scale == null)
            {
                return 180;
            }

            double pixelsPerUnit = AuxChartProjection.GetPixelsPerUnit(syncState);
            double startX = syncState.Scale.DateTimeToUnitPosition(task.StartDate) * pixelsPerUnit;
            int width = (int)Math.Round(syncState.Scale.DateTimeToUnitPosition(task.EndDate) * pixelsPerUnit - startX);
            if (width <= 0)
            {
                return 180;
            }

            return width;
        }

        /// <summary>
        /// Looks the id up in the main task list or the parking store; an unknown id counts as not
        /// a milestone.
        /// </summary>
        internal bool ResolveDragGhostIsMilestone(int taskId, bool fromMain)
        {
            var task = fromMain ? _tasks.FirstOrDefault(t => t.Id == taskId) : _parking.Find(taskId)?.Task;
            if (task == null)
            {
                return false;
            }

            return task.IsMilestoneEffective;
        }

        internal (int, Point)? TryHitUnassignedTaskWithAnchor(Point screenPt) => _parkUnpark.TryHitUnassignedTaskWithAnchor(screenPt);

        /// <summary>
        /// Records the time, task and resource of the last click; no checks are made here.
        /// </summary>
        internal void SetClickContext(DateTime time, int taskId, Resource resource)
        {
            _clickedTime = time;
            _clickedTaskId = taskId;
            _clickedResource = resource;
        }

        public void ParkTaskToUnassigned(int taskId) => _parkUnpark.Park(taskId);

        /// <summary>
        /// Explicit interface member, reachable only through IGanttCommandHost; returns ParkMany's
        /// result as is.
        /// </summary>
        int IGanttCommandHost.ParkTasksWithNotification(IReadOnlyList<GanttTask> tasks) => _parkUnpark.ParkMany(tasks);

        internal void ParkTaskToUnassignedAtDropPosition(int taskId, Point cursorScreen, Point anchor)
        {
            _parkUnpark.ParkAtDropPosition(taskId, cursorScreen, anchor);
        }

        public void UnparkTaskFromUnassigned(int taskId) => _parkUnpark.Unpark(taskId);

        /// <summary>
        /// Bundles services and callbacks for committing a drag. Display tasks and resources are
        /// passed as lambdas, so they are read at commit time, while row layouts are built now by
        /// EnsureRowLayouts. In task-tree mode the resource list is empty, so no resource row can
        /// be the drop target. The callbacks let the committer mark layouts dirty, record the task
        /// drawn on top of an overlap, and re-run conflict detection.
        /// </summary>
        private TaskDragCommitContext BuildDragCommitContext(int mouseY)
        {
            return new TaskDragCommitContext
            {
                Renderer = _renderer,
                SchedulingService = _schedulingService,
                CalendarCache = _calendarCache,
                MapService = _mapService,
                DependencyService = _dependencyService,
                TaskMoveMode = _taskMoveMode,
                SchedulePropagationMode = _schedulePropagationMode,
                RowLayoutsCache = EnsureRowLayouts(),
                MouseY = mouseY,
                GetCurrentDisplayTasks = () => GetCurrentDisplayTasks(),
                GetCurrentDisplayResources = () => TaskGridView.IsTaskTreeMode ? new List<Resource>() : GetCurrentDisplayResources(),
                OnRowLayoutsDirty = () => { _rowLayoutsDirty = true; },
                OnOverlapTopTask = id => { _overlapTopTaskId = id; },
                OnRefreshDependencyConflicts = () => { RefreshDependencyConflicts(); },
            };
        }

        /// <summary>
        /// Null means no predecessor snapping: the setting is off or the threshold is zero or less.
        /// The session is given the dragged task, the current display tasks and the task's duration
        /// from EndDate minus StartDate.
        /// </summary>
        private DragSnapContext BuildDragSnapContext(GanttTask dragTask)
        {
            if (!_dragSnapSettings.SnapToPredecessor || _dragSnapSettings.SnapThresholdPixels <= 0)
            {
                return null;
            }

            var session = new PredecessorSnapSession(dragTask, GetCurrentDisplayTasks(), dragTask.EndDate - dragTask.StartDate);
            return new DragSnapContext
            {
                ThresholdPixels = _dragSnapSettings.SnapThresholdPixels,
                ResolveDropResource = ResolveDropTargetResourceAtY,
                GetCandidates = session.GetCandidates,
            };
        }

        /// <summary>
        /// Applies only during an active drag with snap-to-row on. The current mouse Y is the drag
        /// start Y plus the vertical offset. The original bar top, height and scroll position are
        /// passed so the math can account for scrolling since the drag began.
        /// </summary>
        private float? ResolveSnappedDragBarTop()
        {
            if (!_dragSnapSettings.SnapToRow || !_taskDragHandler.IsDragging || _taskDragHandler.DragTask == null)
            {
                return null;
            }

            return DragRowSnapMath.ComputeSnappedBarTop(
                _taskDragHandler.DragStartMouseY + _taskDragHandler.CurrentDragOffsetY,
                _renderer.EffectiveHeaderHeight,
                _renderer.ScrollY,
                _renderer.RowHeight,
                _taskMoveMode,
                EnsureRowLayouts(),
                ResolveDropTargetResources(),
                _taskDragHandler.DragTask,
                _taskDragHandler.DragOriginalBarTop,
                _taskDragHandler.DragOriginalScrollY,
                _taskDragHandler.DragOriginalBarHeight);
        }

        /// <summary>
        /// Task-tree mode has no resource rows, so a new empty list is returned there.
        /// </summary>
        private List<Resource> ResolveDropTargetResources()
        {
            return TaskGridView.IsTaskTreeMode ? new List<Resource>() : GetCurrentDisplayResources();
        }

        /// <summary>
        /// Maps a canvas mouse Y to a resource row using the current header height, scroll
        /// position, row height, move mode and row layouts.
        /// </summary>
        private Resource ResolveDropTargetResourceAtY(int mouseY)
        {
            return TaskDragHandler.ResolveResourceAtMouseY(
                mouseY,
                _renderer.EffectiveHeaderHeight,
                _renderer.ScrollY,
                _taskMoveMode,
                EnsureRowLayouts(),
                ResolveDropTargetResources(),
                _renderer.RowHeight);
        }

        internal void UnparkTaskFromUnassignedAtDropPosition(int taskId, Point cursorScreen, Point anchor)
        {
            _parkUnpark.UnparkAtDropPosition(taskId, cursorScreen, anchor);
        }

        internal (int, int)? ResolveUnparkGhostSnapSlot(Point cursorScreen, bool isMilestone)
            => _parkUnpark.ResolveUnparkGhostSnapSlot(cursorScreen, isMilestone);

        internal float GhostScaleFactor => ScaleFactor;

        /// <summary>
        /// Height is taken from the first source that applies: the bar height captured at drag
        /// start, the rendered main-chart bounds, a fixed 18 for milestones, then the default bar
        /// height. Unlike the width, the milestone check comes after the measured values, so a
        /// milestone on the main chart keeps its drawn height.
        /// </summary>
        internal int ResolveDragGhostHeight(int taskId, bool fromMain)
        {
            if (fromMain && _taskDragHandler.IsDragging && _taskDragHandler.DragOriginalBarHeight > 0f)
            {
                return (int)MathF.Round(_taskDragHandler.DragOriginalBarHeight);
            }

            if (fromMain && _renderer.TryGetTaskBounds(taskId, out SKRect bounds) && bounds.Height > 0f)
            {
                return (int)MathF.Round(bounds.Height);
            }

            if (ResolveDragGhostIsMilestone(taskId, fromMain))
            {
                return 18;
            }

            return GanttConstants.TaskBarHeight;
        }

        private void ClearDragHighlight()
        {
            EndDragHighlight();
        }

        /// <summary>
        /// A parked task that cannot be found gets no highlight; otherwise the resources it may
        /// move to are highlighted.
        /// </summary>
        internal void BeginUnparkHighlight(int taskId)
        {
            var parked = UnassignedParking.Find(taskId);
            if (parked == null)
            {
                return;
            }

            BeginDragHighlight(ResolveMovableResourceIds(parked));
        }

        internal void EndUnparkHighlight()
        {
            EndDragHighlight();
        }

        /// <summary>
        /// Re-runs violation detection over the displayed tasks and raises
        /// DependencyConflictsChanged with the result; the drag commit context also calls this
        /// through its callback.
        /// </summary>
        private void RefreshDependencyConflicts()
        {
            var tasks = GetCurrentDisplayTasks();
            var result = _violationCoordinator.Detect(tasks);
            DependencyConflictsChanged?.Invoke(this, new DependencyConflictEventArgs { Result = result });
        }

        private void OnGanttCanvasPaint(object sender, SKPaintSurfaceEventArgs e)
        {
            _renderPipeline.Paint(e.Surface.Canvas);
        }

        /// <summary>
        /// Raises ViewportChanged only when the detector sees a change in scroll position, pixels
        /// per unit or logical canvas width, so repaints that move nothing raise no event.
        /// </summary>
        private void NotifyViewportChangedIfNeeded()
        {
            if (_viewportChangeDetector.HasChanged(_renderer.ScrollX, _renderer.ScrollY, _renderer.EffectivePixelsPerUnit, LogicalCanvasWidth))
            {
                var range = GetVisibleDateRange();
                ViewportChanged?.Invoke(this, new SyncGantt.Models.Events.ViewportChangedEventArgs
                {
                    ScrollX = _renderer.ScrollX,
                    ScrollY = _renderer.ScrollY,
                    VisibleStart = range.Start,
                    VisibleEnd = range.End,
                });
            }
        }

        /// <summary>
        /// Uses the grid's ordered resources. Only when that list is empty and no resource filter
        /// is active does it fall back to every resource in the backing view, so a filter that
        /// matches nothing stays empty.
        /// </summary>
        private List<Resource> GetOrderedResourcesForLayout()
        {
            var resources = TaskGridView.GetOrderedResources();
            if (resources.Count == 0 && !TaskGridView.HasAnyResourceFilter)
            {
                resources.AddRange(_resourceBacking.View);
            }

            return resources;
        }

        private List<RowLayoutInfo> EnsureRowLayouts() => _renderPipeline.EnsureRowLayouts();

        private bool UsesLaneRowHeights => _renderPipeline.UsesLaneLayouts;

        /// <summary>
        /// In lane mode the grid takes each row height from the cached layouts. Without lanes, or
        /// with an empty cache, heights are reset. The cache field is read directly, so this never
        /// rebuilds layouts.
        /// </summary>
        private void SyncGridRowHeightsToLayoutCache()
        {
            if (UsesLaneRowHeights)
            {
                var layouts = _rowLayoutsCache;
                if (layouts != null && layouts.Count > 0)
                {
                    TaskGridView.SyncRowHeightsWithLayouts(_rowLayoutsCache);
                    return;
                }
            }

            TaskGridView.ResetRowHeights();
        }

        /// <summary>
        /// Outside painting the sync runs at once. During a paint it is posted with BeginInvoke so
        /// grid rows do not change mid-paint. The flag folds repeated requests into one queued
        /// call. Posting is skipped without a window handle, since BeginInvoke needs one, and
        /// IsDisposed is checked because the control may be gone by the time the call runs.
        /// </summary>
        private void RequestGridRowHeightSync()
        {
            if (!_isPainting)
            {
                SyncGridRowHeightsToLayoutCache();
                return;
            }

            if (_gridRowHeightSyncQueued || !IsHandleCreated)
            {
                return;
            }

            _gridRowHeightSyncQueued = true;
            BeginInvoke(new Action(() =>
            {
                _gridRowHeightSyncQueued = false;
                if (!IsDisposed)
                {
                    SyncGridRowHeightsToLayoutCache();
                }
            }));
        }

        /// <summary>
        /// Ignored while panning. A pending lens drag starts once either axis alone moves
        /// MinDragDistance, unlike the straight-line test used by auto-scroll. When the pointer is
        /// over the visible lens popup, cursor and tooltip are handled here and the general mouse
        /// processor is skipped; otherwise the hover id is cleared and the processor runs. Both
        /// paths end by updating the lens preview.
        /// </summary>
        private void HandleMouseMove(MouseEventArgs e)
        {
            if (_interactionMode == InteractionMode.Panning) return;

            var logical = ToLogicalMouse(e);

            if (_lensPendingDragTask != null)
            {
                int dx = Math.Abs(e.X - _lensPendingDragMouseDown.X);
                int dy = Math.Abs(e.Y - _lensPendingDragMouseDown.Y);
                if (dx >= GanttConstants.MinDragDistance || dy >= GanttConstants.MinDragDistance)
                {
                    StartLensDrag(_lensPendingDragTask);
                }
            }

            if (_lensController != null
                && _lensController.State == SyncGantt.Services.Lens.LensPreviewState.Visible
                && _lensController.HitTestPopup(new SKPoint(logical.X, logical.Y)))
            {
                Cursor cursor = Cursors.Default;
                int newLensHoveredId = -1;
                if (_lensRenderer != null && _lensRenderer.TryHitTaskInPopup(new SKPoint(logical.X, logical.Y), out int hoveredId))
                {
                    cursor = Cursors.Hand;
                    newLensHoveredId = hoveredId;
                }
                // Set only when it differs, so moving the mouse does not reassign the cursor on
                // every move.
                if (GanttCanvas.Cursor != cursor)
                    GanttCanvas.Cursor = cursor;
                _lensHoveredTaskId = newLensHoveredId;
                UpdateLensHoverTooltip(newLensHoveredId, e.X, e.Y);

                UpdateLensPreview(logical);
                return;
            }

            // Clearing the hover id after leaving the popup lets UpdateLensPreview hide the
            // tooltip while the lens is still active.
            if (_lensHoveredTaskId != -1)
            {
                _lensHoveredTaskId = -1;
            }

            _mouseEventProcessor.ProcessMouseMove(logical);

            UpdateLensPreview(logical);
        }

        /// <summary>
        /// A negative id hides the tooltip. The task is found by a linear search of the
        /// filter-aware tasks; if it is not found or tooltips are disabled, the current tooltip is
        /// left as it is. Coordinates are the device pixels of the mouse event.
        /// </summary>
        private void UpdateLensHoverTooltip(int hoveredTaskId, int deviceX, int deviceY)
        {
            if (hoveredTaskId < 0)
            {
                _tooltipManager.HideTaskTooltip(GanttCanvas);
                return;
            }

            GanttTask task = null;
            foreach (var candidate in _taskView.FilterAwareTasks)
            {
                if (candidate.Id == hoveredTaskId)
                {
                    task = candidate;
                    break;
                }
            }

            if (task == null)
            {
                return;
            }

            var request = _renderer.TaskTooltipRequest;
            if (!request.Enabled)
            {
                return;
            }

            _tooltipManager.HandleTaskTooltip(GanttCanvas, deviceX, deviceY, task, hoveredTaskId, in request);
        }

        /// <summary>
        /// No lens controller means no suppression. Otherwise tooltips are suppressed whenever the
        /// lens is not idle, or when the lens is enabled and the point would trigger it on a task
        /// bar.
        /// </summary>
        private bool IsHoverTooltipSuppressedAt(int x, int y)
        {
            if (_lensController == null) return false;
            if (_lensController.State != SyncGantt.Services.Lens.LensPreviewState.Idle) return true;
            if (!_lensSettings.Enabled) return false;
            return SyncGantt.Services.Lens.LensHitDetector.Detect(x, y, _renderer.TaskBars, _lensSettings).IsTriggered;
        }

        /// <summary>
        /// Closes an open lens with SettingsChanged when the lens is disabled, and with ViewChanged
        /// during a drag, a resize or break editing. Otherwise hit detection runs over the task
        /// bars at the logical position, and the controller gets the result with the logical canvas
        /// size. Moves over the visible popup are also forwarded to it, and while the lens is
        /// active with no popup task hovered, the tooltip is hidden.
        /// </summary>
        private void UpdateLensPreview(MouseEventArgs e)
        {
            if (_lensController == null)
            {
                return;
            }

            if (!_lensSettings.Enabled)
            {
                if (_lensController.State != SyncGantt.Services.Lens.LensPreviewState.Idle)
                {
                    _lensController.Close(SyncGantt.Services.Lens.LensCloseReason.SettingsChanged);
                }
                return;
            }

            if (_taskDragHandler.IsDragging || _taskResizeHandler.IsResizing)
            {
                if (_lensController.State != SyncGantt.Services.Lens.LensPreviewState.Idle)
                {
                    _lensController.Close(SyncGantt.Services.Lens.LensCloseReason.ViewChanged);
                }
                return;
            }

            if (_breakEdit.IsEnabled)
            {
                if (_lensController.State != SyncGantt.Services.Lens.LensPreviewState.Idle)
                {
                    _lensController.Close(SyncGantt.Services.Lens.LensCloseReason.ViewChanged);
                }
                return;
            }

            SKPoint mousePos = new SKPoint(e.X, e.Y);
            SyncGantt.Services.Lens.LensHitDetector.Result result =
                SyncGantt.Services.Lens.LensHitDetector.Detect(mousePos.X, mousePos.Y, _renderer.TaskBars, _lensSettings);
            SKSize canvasSize = new SKSize(LogicalCanvasWidth, LogicalCanvasHeight);
            _lensController.OnMouseMove(mousePos, result, canvasSize);

            if (_lensController.State == SyncGantt.Services.Lens.LensPreviewState.Visible
                && _lensController.HitTestPopup(mousePos))
            {
                _lensController.OnLensInternalMouseMove(mousePos);
            }

            if (_lensController.State != SyncGantt.Services.Lens.LensPreviewState.Idle && _lensHoveredTaskId < 0)
            {
                _tooltipManager.Hide(GanttCanvas);
            }
        }

        /// <summary>
        /// Looks for SampleData beside the application base directory, then three levels above it.
        /// Each cal-*.json file is loaded and registered on its own, so a file that fails to load
        /// is skipped and the others still load. A missing folder, no matching files, or a failure
        /// while reading the directory leaves no calendars registered from here.
        /// </summary>
        private void LoadCalendarData()
        {
            try
            {
                var baseDir = System.AppContext.BaseDirectory;
                var sdPath = System.IO.Path.Combine(baseDir, "SampleData");
                var fallbackPath = System.IO.Path.GetFullPath(
                    System.IO.Path.Combine(baseDir, "..", "..", "..", "SampleData")
                );
                var testDataPath = System.IO.Directory.Exists(sdPath) ? sdPath : fallbackPath;

                if (!System.IO.Directory.Exists(testDataPath))
                {
                    return;
                }

                var calFiles = System.IO.Directory.GetFiles(testDataPath, "cal-*.json");
                if (calFiles.Length == 0)
                {
                    return;
                }

                foreach (var file in calFiles)
                {
                    try
                    {
                        var calendar = _calendarJson.LoadFromFile(file);
                        RegisterCalendar(calendar);
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
        }
    }
}
