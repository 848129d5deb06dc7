/*
 * Tears down the control's subscriptions and owned helpers, offers two separate zoom mechanisms,
 * fits a date range into view, and keeps chart filtering and grid selection in step. Timeline zoom
 * changes pixels per time unit through the renderer's zoom state inside RunZoomOperation. The zoom
 * factor is a drawing-only percentage held in _zoomFactorState, whose Changed event drives
 * ApplyZoomFactor to rescale mouse input, grid and auxiliary surfaces before raising
 * ZoomFactorChanged. Resource filter changes go through RecalculateFilteredTasks, which rebuilds
 * the task view's filter projection, releases selections that fell outside it, then refreshes
 * scroll bars and repaints, while task-tree mode rebuilds grid rows between the selection sync's
 * begin and end rebuild calls.
 */
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Models.Timeline;
using SyncGantt.Services;
using SyncGantt.Services.Lens;
using SyncGantt.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using System.Reactive.Linq;
using System.Windows.Forms;

namespace SyncGantt.Controls
{
    public partial class GanttChartControl : UserControl, IGanttCommandHost, IParkUnparkContext, IAuxGanttHostContext, IGanttMenuHost, IGanttRenderHost, ISelectionSyncHost
    {
        #region 初始化和生命周期管理

        /// <summary>
        /// Handlers are detached and owned objects disposed only on the managed path; base.Dispose
        /// runs in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the handlers this control registered, so the dependency service keeps no
                // references back to this control.
                _dependencyService.DependencyCreated -= OnDependencyServiceCreated;
                _dependencyService.DependencyDeleted -= OnDependencyServiceDeleted;
                _dependencyService.DependencyTypeChanged -= OnDependencyServiceTypeChanged;
                // Unsubscribing before disposing the state means ApplyZoomFactor cannot be
                // triggered while the control is being torn down.
                _zoomFactorState.Changed -= OnZoomFactorStateChanged;
                _zoomFactorState.Dispose();
                _mouseSubscription?.Dispose();
                _renderer.Dispose();
                // Setting the field to null after disposal makes a later Dispose call skip this
                // block.
                if (_zoomPreviewCoordinator != null)
                {
                    _zoomPreviewCoordinator.Settled -= OnZoomGestureSettled;
                    _zoomPreviewCoordinator.Dispose();
                    _zoomPreviewCoordinator = null;
                }
                if (_dragAutoScrollTimer != null)
                {
                    // The timer is stopped before its Tick handler is removed and it is disposed,
                    // so no auto-scroll tick fires during teardown.
                    _dragAutoScrollTimer.Stop();
                    _dragAutoScrollTimer.Tick -= OnDragAutoScrollTick;
                    _dragAutoScrollTimer.Dispose();
                }
                _renderPipeline?.Dispose();
                _serviceProvider?.Dispose();
                components?.Dispose();
                _contextMenuManager?.Dispose();
                _tooltipManager?.Dispose();
                _parkUnpark?.Dispose();
                _auxHost?.Dispose();
                _orderHost?.Dispose();
                _unassignedHost?.Dispose();
                if (_lensController != null)
                {
                    _lensController.StateChanged -= OnLensStateChanged;
                    _lensController.Dispose();
                    _lensController = null;
                }
                _lensRenderer?.Dispose();
                _lensRenderer = null;
                if (_moveCoordinator != null)
                {
                    // The move coordinator is registered as an application-wide message filter, so
                    // it must be removed from Application's filter list or messages would keep
                    // reaching a disposed object.
                    Application.RemoveMessageFilter(_moveCoordinator);
                    _moveCoordinator.Dispose();
                    _moveCoordinator = null;
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region 缩放功能

        public void SetZoom(ZoomLevel level)
        {
            // The zoom manager receives a freshly built context, and the chart is marked for a
            // zoom redraw inside the same operation.
            RunZoomOperation(() =>
            {
                _zoomManager.SetZoom(level, CreateZoomContext());
                InvalidateGanttForZoom();
            });
        }

        public int GetPixelsPerUnit()
        {
            return _renderer.CurrentPixelsPerUnit;
        }

        public void SetPixelsPerUnit(int pixelsPerUnit)
        {
            RunZoomOperation(() =>
            {
                _renderer.ZoomState.SetPixelsPerUnit(pixelsPerUnit);
                InvalidateGanttForZoom();
            });
        }

        public int ZoomInStep()
        {
            // The lambda assigns px from the zoom state's step result; if the action were never
            // run, 0 would be returned.
            var px = 0;
            RunZoomOperation(() =>
            {
                px = _renderer.ZoomState.ZoomInStep();
                InvalidateGanttForZoom();
            });

            return px;
        }

        public int ZoomOutStep()
        {
            var px = 0;
            RunZoomOperation(() =>
            {
                px = _renderer.ZoomState.ZoomOutStep();
                InvalidateGanttForZoom();
            });

            return px;
        }

        #endregion

        #region Zoom Factor — 手动缩放(纯绘制层)

        private float ScaleFactor
        {
            get
            {
                // The percentage state's scale is turned into a factor that yields a whole-pixel
                // row height.
                var total = _zoomFactorState.Scale;
                // At exactly 1 no rounding is needed, so the baseline returns early.
                if (total == 1f) return 1f;
                // 行高按倍率四舍五入(至少 1 像素)后再反算倍率:
                // 这样图表画布与表格同步用的是同一个倍率
                var scaledRowHeight = Math.Max(1, (int)Math.Round((double)(_renderer.RowHeight * total)));
                // The cast to float comes before the division; int divided by int would truncate
                // the factor.
                return (float)scaledRowHeight / _renderer.RowHeight;
            }
        }

        /// <summary>
        /// 画布逻辑尺寸 = 画布设备宽高按 ScaleFactor 折算后的长度。
        /// </summary>
        private int LogicalCanvasWidth
        {
            // Without a canvas the width is treated as 0.
            get => ZoomFactorScaleMath.ToLogicalLength(GanttCanvas?.Width ?? 0, ScaleFactor);
        }

        private int LogicalCanvasHeight
        {
            get => ZoomFactorScaleMath.ToLogicalLength(GanttCanvas?.Height ?? 0, ScaleFactor);
        }

        private int ToLogicalX(int deviceX) => ZoomFactorScaleMath.ToLogicalPosition(deviceX, ScaleFactor);
        private int ToLogicalY(int deviceY) => ZoomFactorScaleMath.ToLogicalPosition(deviceY, ScaleFactor);

        /// <summary>把设备空间鼠标坐标折算为逻辑空间(绘制层规则不变)。</summary>
        private MouseEventArgs ToLogicalMouse(MouseEventArgs e)
        {
            // At factor 1 the original arguments are returned unchanged; otherwise only X and Y
            // are converted, while button, clicks and delta are copied through.
            if (ScaleFactor == 1f) return e;
            return new MouseEventArgs(e.Button, e.Clicks,
                ToLogicalX(e.X), ToLogicalY(e.Y), e.Delta);
        }

        /// <summary>
        /// 当前缩放倍率(百分比)。
        /// </summary>
        public int ZoomFactor => _zoomFactorState.Percent;

        /// <summary>程序侧设置缩放百分比;percent=100 即为恢复基线。</summary>
        public void SetZoomFactor(int percent) => _zoomFactorState.Set(percent);

        /// <summary>按步长放大(每次 +10%),返回实际生效后的百分比。</summary>
        public int ZoomInFactor() => _zoomFactorState.ZoomIn(GanttConstants.ZoomFactorStep);

        /// <summary>按步长缩小(每次 -10%),返回实际生效后的百分比。</summary>
        public int ZoomOutFactor() => _zoomFactorState.ZoomOut(GanttConstants.ZoomFactorStep);

        /// <summary>恢复基线 100%。</summary>
        public void ResetZoomFactor() => _zoomFactorState.Reset();

        /// <summary>
        /// Registered on _zoomFactorState.Changed, so every percent change from Set, ZoomIn,
        /// ZoomOut or Reset ends up in ApplyZoomFactor.
        /// </summary>
        private void OnZoomFactorStateChanged(int percent) => ApplyZoomFactor(percent);

        /// <summary>
        /// 缩放倍率真正变化时激发。外部已有的缩放面板应订阅它刷新显示,
        /// 而不是自己记一份百分比状态。
        /// </summary>
        public event EventHandler<ZoomFactorChangedEventArgs>? ZoomFactorChanged;

        /// <summary>
        /// Pushes one ScaleFactor value to mouse hit-testing, the grid and the auxiliary views so
        /// they all match the chart's drawing.
        /// </summary>
        private void ApplyScaleFactorToSurfaces()
        {
            _mouseEventProcessor.Scale = ScaleFactor;
            TaskGridView.ApplyZoomFactor(ScaleFactor);
            SyncAllAuxiliaryScaleFactors();
        }

        private void ApplyZoomFactor(int percent)
        {
            ApplyScaleFactorToSurfaces();
            // With lane-based row heights, grid rows are resized from the cached row layouts; a
            // null or empty cache leaves them untouched.
            if (UsesLaneRowHeights)
            {
                var layoutsToSync = _rowLayoutsCache;
                if (layoutsToSync is { Count: > 0 }) TaskGridView.SyncRowHeightsWithLayouts(_rowLayoutsCache!);
            }

            // Both dirty flags force the base layer and row layouts to be rebuilt at the new scale
            // on the next paint.
            _baseLayerDirty = true;
            _rowLayoutsDirty = true;
            UpdateScrollBars();
            InvalidateGantt(/*forceFullRebuild*/ true);
            // A synchronous Update paints at once, but only with a created handle, on the UI
            // thread and outside a paint already in progress, which avoids re-entrant painting.
            if (IsHandleCreated && !InvokeRequired && !_isPainting)
            {
                GanttCanvas?.Update();
                TaskGridView?.Update();
            }

            // Raised last, after every surface has been rescaled and refreshed, so subscribers
            // read the final state.
            ZoomFactorChanged?.Invoke(this, new ZoomFactorChangedEventArgs(percent));
        }

        #endregion

        #region 跳转到关联任务

        /// <summary>
        /// 把时间窗扩到能容纳给定区间(只扩不收),选出能放下整段区间的比例尺,
        /// 并把区间起点滚动到视区左缘。margin 为区间两端的留白(为空或为负时按 TimeSpan.Zero)。
        /// </summary>
        /// <returns>true 表示整段都按选定比例尺放得下;否则为 false。</returns>
        public bool FitDateRangeIntoView(DateTime start, DateTime end, TimeSpan? margin = null)
        {
            // Without a scroll bar, a canvas or any canvas width, nothing is changed and false is
            // returned.
            if (RightHScrollBar == null || GanttCanvas == null || GanttCanvas.Width == 0)
                return false;

            // A reversed range is swapped so that start is never after end.
            if (end < start)
                (start, end) = (end, start);

            // 留白为空或为负时按 TimeSpan.Zero 处理,端点不越过 DateTime 的取值范围。
            TimeSpan m = margin is { } g && g > TimeSpan.Zero ? g : TimeSpan.Zero;
            // Clamps instead of subtracting past the range: with a one-day margin and start one
            // hour after DateTime.MinValue, start becomes DateTime.MinValue rather than throwing
            // on the subtraction.
            start = start.Ticks - DateTime.MinValue.Ticks < m.Ticks ? DateTime.MinValue : start - m;
            end = DateTime.MaxValue.Ticks - end.Ticks < m.Ticks ? DateTime.MaxValue : end + m;

            // 先只扩窗口、不收窄;容纳两端后再走统一的核心链。
            if (start < _renderer.ViewStart) _renderer.ViewStart = start;
            if (end > _renderer.ViewEnd) _renderer.ViewEnd = end;
            // Break blocks are rebuilt after the view window may have changed.
            RefreshCalendarBreakBlocksIfEnabled();

            // 同一时刻无宽度,只需滚动到该时刻。
            if (start == end)
            {
                // A zero-length range needs no zoom change, so it only scrolls and reports
                // success.
                ScrollToDate(start);
                return true;
            }

            SyncCollapsedCalendars();

            // One measurement scale per zoom level is created lazily and reused across every pixel
            // density ComputeFit tries. Each probe updates it to the current window, level and
            // density and returns the range width in units, floored at 0.
            var scaleCache = new Dictionary<ZoomLevel, ITimelineScale>();
            var result = TimelineFitMath.ComputeFit(
                GanttCanvas.Width,
                (level, effectivePixelsPerUnit) =>
                {
                    if (!scaleCache.TryGetValue(level, out var candidateScale))
                        scaleCache[level] = candidateScale = CreateMeasurementScale(level);

                    candidateScale.Update(_renderer.ViewStart, _renderer.ViewEnd, level, effectivePixelsPerUnit);
                    return Math.Max(0d, candidateScale.DateTimeToUnitPosition(end) -
                                        candidateScale.DateTimeToUnitPosition(start));
                },
                ToEffectivePixelsPerUnit);

            // 缩放、滚动与重绘在同一帧内完成。
            RunAsSingleFrame(() =>
            {
                // The zoom level is set inside the zoom manager's RunSuppressed block instead of
                // through SetZoom.
                _zoomManager.RunSuppressed(() =>
                {
                    _renderer.ZoomState.SetZoomLevel(result.Level, result.PixelsPerUnit);
                });

                // Scroll bars are refreshed for the new timeline width before the target offset is
                // computed and scrolled to.
                UpdateScrollBars();
                var startUnit = _renderer.DateTimeToUnits(start);
                // Floored at 1 so the scroll position is never computed with a zero pixel density.
                var effective = Math.Max(1, _renderer.EffectivePixelsPerUnit);
                var target = TimelineViewportMath.ScrollXForUnit(startUnit, effective);
                _scrollSyncManager.ScrollToPixel(target);
                InvalidateGantt(/*forceFullRebuild*/ true);
            });

            // Even when the range does not fit, the chosen zoom and scroll have already been
            // applied.
            return result.Fits;
        }

        #endregion

        #region SelectionService ↔ Grid 双向同步

        internal void OnTaskTreeRowsResetting()
        {
            // Opens the rebuild window that OnTaskTreeRowsChanged closes with EndGridRowsRebuild.
            _selectionSync.BeginGridRowsRebuild();
        }

        internal void OnTaskTreeRowsChanged()
        {
            UpdateScrollBars();
            InvalidateGantt(contentChanged: true);
            // Outside task-tree mode the method stops after the repaint, without releasing or
            // ending anything.
            if (!TaskGridView.IsTaskTreeMode)
                return;

            // Selection of any task that is neither shown in the tree nor rendered on the chart is
            // dropped.
            _selectionSync.ReleaseSelectionOutside(
                TaskGridView.GetTreeDisplayTasks(),
                GetRenderTasks());
            _selectionSync.EndGridRowsRebuild();
        }

        private void PostGridSelectionResync()
        {
            _selectionSync.PostGridSelectionResync();
        }

        /// <summary>
        /// These explicit members let the selection sync helper reach the grid, selection service,
        /// task list and UI thread without public access.
        /// </summary>
        GanttGridViewControl ISelectionSyncHost.Grid => TaskGridView;

        TaskSelectionService ISelectionSyncHost.SelectionService => _selectionService;

        SortableBindingList<GanttTask> ISelectionSyncHost.Tasks => _tasks;

        bool ISelectionSyncHost.IsHandleCreated => IsHandleCreated;

        /// <summary>
        /// base.BeginInvoke posts the action to the UI thread's message queue.
        /// </summary>
        void ISelectionSyncHost.BeginInvoke(Action action) => base.BeginInvoke(action);

        #endregion

        #region 资源过滤逻辑

        private void OnFiltersChanged(object? sender, EventArgs e)
        {
            // 过滤变更后,正在进行的休息时段编辑手势随之失效。
            _mouseEventProcessor.CancelBreakEditGesture();

            // In task-tree mode the filter is handled through the tree row refresh instead of the
            // resource projection.
            if (TaskGridView.IsTaskTreeMode)
            {
                OnTaskTreeRowsChanged();
                return;
            }

            RecalculateFilteredTasks(TaskGridView.GetActiveResourceIds());
            // Marked dirty after the projection changed, because the visible rows may differ now.
            _rowLayoutsDirty = true;

            UpdateScrollBars();
            InvalidateGantt(contentChanged: true);
        }

        internal List<GanttTask> GetRenderTasks()
        {
            return _taskView.GetRenderTasks();
        }

        internal List<GanttTask> GetCurrentDisplayTasks()
        {
            return _taskView.GetDisplayTasks();
        }

        internal List<Resource> GetCurrentDisplayResources()
        {
            var gridList = TaskGridView.CurrentResourceList;
            // When the grid has no resource list, the backing view is used; either way a new list
            // is returned.
            if (gridList == null)
                return _resourceBacking.View.ToList();

            return gridList.ToList();
        }

        /// <summary>
        /// 获取任务表格控件引用
        /// </summary>
        public GanttGridViewControl GetGanttGridView()
        {
            return TaskGridView;
        }

        public IEnumerable<Resource> GetResources()
        {
            // Returns a snapshot list, so callers iterating it are not affected by later resource
            // loads.
            return _resourceBacking.All.ToList();
        }

        public void LoadResourcesAndTasks(IEnumerable<Resource> resources, IEnumerable<GanttTask> tasks, bool enableResourceGrid = true)
        {
            _resourceBacking.Load(resources);
            // Resources are mapped to their calendars before the tasks load, as the snapshot and sample loads do.
            _mapService.AutoMapResources(_resourceBacking.All);
            // Tasks load only after resources are loaded and mapped.
            LoadTasks(tasks);
            if (enableResourceGrid) EnableResourceGridMode();
        }

        public void LoadResourceCapacities(IEnumerable<ResourceCapacityPoint> capacities)
        {
            _auxHost.LoadResourceCapacities(capacities);
        }

        /// <summary>
        /// 启用按资源分组的网格表(可选)。
        /// </summary>
        public void EnableResourceGridMode()
        {
            // The grid receives OnActiveResourceSetChanged as its callback, so later resource
            // filter changes reach RecalculateFilteredTasks.
            TaskGridView.SetupResourceGridView(_resourceBacking.View, _tasks, OnActiveResourceSetChanged);

            // 按网格当前的活跃资源重算过滤集合
            RecalculateFilteredTasks(TaskGridView.GetActiveResourceIds());

            ApplyLayoutUpdate();
            InvalidateGantt(/*forceFullRebuild*/ true);
        }

        public void EnableTaskTreeGridMode()
        {
            // Tree mode shows every task, so the resource filter projection is switched off and
            // row layouts are marked for rebuilding.
            _taskView.DisableFilter();
            _rowLayoutsDirty = true;
            ClearBreakSelection();

            // Suppress chart selection sync while the grid builds its tree rows; selection is synced explicitly afterwards.
            var suppressOldHandler = _suppressChartSelectionSync;
            _suppressChartSelectionSync = true;
            try
            {
                TaskGridView.SetupTaskTreeGridView(GetRenderTasks());
            }
            finally
            {
                _suppressChartSelectionSync = suppressOldHandler;
            }

            UpdateScrollBars();
            InvalidateGantt(contentChanged: true);
            // Selection is pushed to the grid once the tree rows exist.
            SyncGridSelection(_selectionService.SelectedTaskIds);
        }

        /// <summary>
        /// 活跃资源集合变化回调（资源过滤时触发）。
        /// </summary>
        private void OnActiveResourceSetChanged(List<int> activeResourceIds)
        {
            RecalculateFilteredTasks(activeResourceIds);
        }

        /// <summary>
        /// 资源列表行集合重建后，把当前选中的任务重新同步到网格。
        /// </summary>
        internal void OnResourceGridRowsRebuilt()
        {
            // Nothing is synced when no task is selected.
            if (_selectionService.HasSelection)
                SyncGridSelection(_selectionService.SelectedTaskIds);
        }

        /// <summary>
        /// 根据当前活跃资源ID集,重算过滤任务并刷新(只操作图表端内存投影,不改网格)。
        /// </summary>
        private void RecalculateFilteredTasks(List<int> activeResourceIds)
        {
            RecalculateFilterProjection(activeResourceIds);

            // Drops selection of tasks outside the filtered set; null is passed for the second set
            // the helper accepts.
            _selectionSync.ReleaseSelectionOutside(_taskView.FilterAwareTasks, null);

            // Break selections belonging to resources that are no longer active are cleared as
            // well.
            ReleaseBreakSelectionOutside(activeResourceIds);

            UpdateScrollBars();
            InvalidateGantt(contentChanged: true);
        }

        /// <summary>
        /// 若当前使用过滤缓存,在 _tasks 变化后按当前资源过滤重算。
        /// </summary>
        private void RefreshFilteredTasksIfActive()
        {
            // Does nothing while the task view is not using its filter cache.
            if (_taskView.UseFilteredTasks)
                RecalculateFilteredTasks(TaskGridView.GetActiveResourceIds());
        }

        private void RecalculateFilterProjectionIfActive()
        {
            // Unlike RefreshFilteredTasksIfActive, this only rebuilds the projection and leaves
            // selection, scroll bars and repaint alone.
            if (_taskView.UseFilteredTasks)
                RecalculateFilterProjection(TaskGridView.GetActiveResourceIds());
        }

        private void RecalculateFilterProjection(List<int> activeResourceIds)
        {
            _taskView.RecalculateFilter(
                activeResourceIds,
                TaskGridView.HasAnyResourceFilter);
        }

        public void ApplyExternalResourceSelection(List<int>? resourceIds)
        {
            // A null or empty list is passed to the grid as null.
            if (resourceIds == null || resourceIds.Count == 0)
            {
                TaskGridView.ApplyExternalResourceSelection(null);
                return;
            }

            TaskGridView.ApplyExternalResourceSelection(resourceIds);
        }

        #endregion
    }
}
