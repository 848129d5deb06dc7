/*
 * Loads the startup sample data, keeps the bottom horizontal scroll bar in step with the
 * renderer's logical timeline width, and builds the zoom callbacks. It also implements the
 * explicit interface members through which the auxiliary calendar panel, park/unpark logic,
 * command controller, menu builder, renderer and accessibility object reach the control's private
 * state. Scroll range work runs in the order UpdateScrollBars, then the scroll sync manager, then
 * UpdateRightHScrollBar, then SyncAuxRightGutter. That keeps the renderer's ScrollX, the scroll
 * bar value and the aux panel gutter consistent. Most adapter members forward to fields or methods
 * without adding logic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Models.Timeline;
using SyncGantt.Services;
using SyncGantt.Services.Lens;
using SyncGantt.Utils;
using SkiaSharp;

namespace SyncGantt.Controls;

public partial class GanttChartControl : UserControl, IGanttCommandHost, IParkUnparkContext, IAuxGanttHostContext, IGanttMenuHost, IGanttRenderHost, ISelectionSyncHost
{
    /// <summary>
    /// Tries a single showcase JSON first, using the copy beside the executable if present,
    /// otherwise the one three folders above the base directory. If neither exists, it loads
    /// separate resource and task files, or generated sample data when those are absent too. Any
    /// exception is caught and discarded, so loading simply stops at whatever state was reached.
    /// </summary>
    private void LoadSampleData()
    {
        try
        {
            var baseDir = AppContext.BaseDirectory;
            var fallback = Path.Combine(baseDir, "SampleData", "default-showcase.json");
            var project = Path.GetFullPath(Path.Combine(baseDir, "..", "..", "..", "SampleData", "default-showcase.json"));
            // When the output-folder copy is missing, the project path is chosen even if it does
            // not exist either; the File.Exists check below then sends control to the
            // integrated-data branch.
            var loadPath = File.Exists(fallback) ? fallback : project;

            if (File.Exists(loadPath))
            {
                var tasksService = new TasksJsonService();
                var (loadedTasks, wrapper) = tasksService.LoadFromFileWithSettings(loadPath);
                // The settings wrapper is applied before the tasks are loaded; a file without a
                // wrapper skips this step.
                if (wrapper != null)
                    ApplyTestDataWrapper(wrapper);
                LoadTasks(loadedTasks);
                if (_tasks.Count > 0)
                {
                    // The view is padded two days before the earliest start and one month after
                    // the latest end, for example tasks from Mar 10 to Apr 5 give a view from Mar
                    // 8 to May 5.
                    var minDate = _tasks.Min(t => t.StartDate).AddDays(-2);
                    var maxDate = _tasks.Max(t => t.EndDate).AddMonths(1);
                    _renderer.ViewStart = minDate;
                    _renderer.ViewEnd = maxDate;
                    RefreshCalendarBreakBlocksIfEnabled();
                    // The grid mode comes from the wrapper's TaskTreeGrid flag; a missing wrapper
                    // or a false or null flag selects resource grid mode.
                    if (wrapper?.TaskTreeGrid == true) EnableTaskTreeGridMode(); else EnableResourceGridMode();
                }
                // Returns even when the showcase file yielded no tasks, so the integrated fallback
                // is only reached when the showcase file is absent.
                return;
            }

            var integratedService = new IntegratedDataService();
            
            var resourcePath = Path.Combine(baseDir, "SampleData", "resources.json");
            var tasksWithResourcesPath = Path.Combine(baseDir, "SampleData", "tasks-with-resources.json");
            
            var fallbackResourcePath = Path.GetFullPath(Path.Combine(baseDir, "..", "..", "..", "SampleData", "resources.json"));
            var fallbackTasksWithResourcesPath = Path.GetFullPath(Path.Combine(baseDir, "..", "..", "..", "SampleData", "tasks-with-resources.json"));
            
            var actualResourcePath = File.Exists(resourcePath) ? resourcePath : fallbackResourcePath;
            var actualTasksWithResourcesPath = File.Exists(tasksWithResourcesPath) ? tasksWithResourcesPath : fallbackTasksWithResourcesPath;
            
            List<Resource> resources;
            List<GanttTask> tasks;
            
            // Both files must exist to load from disk; if either is missing, the service's
            // built-in sample set is used instead.
            if (File.Exists(actualResourcePath) && File.Exists(actualTasksWithResourcesPath))
            {
                (resources, tasks) = integratedService.LoadIntegratedData(actualResourcePath, actualTasksWithResourcesPath);
            }
            else
            {
                (resources, tasks) = integratedService.CreateSampleIntegratedData();
            }
            
            // With no tasks, resources are neither mapped nor loaded and the grid mode is left
            // unchanged.
            if (tasks.Count == 0) return;
            
            // Resources are mapped to calendars and loaded into the backing store before the tasks
            // are loaded.
            _mapService!.AutoMapResources(resources);
            _resourceBacking.Load(resources);
            LoadTasks(tasks);
            
            if (_tasks.Count > 0)
            {
                var minDate = _tasks.Min(t => t.StartDate);
                var maxDate = _tasks.Max(t => t.EndDate);
                // Both ends are cut to midnight, and the end moves to the following midnight so
                // the last day is fully covered. For example, 09:30 Mar 10 becomes Mar 10 00:00,
                // and 14:00 Apr 5 becomes Apr 6 00:00, giving a view end of May 6 after the extra
                // month.
                minDate = new DateTime(minDate.Year, minDate.Month, minDate.Day, 0, 0, 0);
                maxDate = new DateTime(maxDate.Year, maxDate.Month, maxDate.Day, 0, 0, 0).AddDays(1);
                _renderer.ViewStart = minDate;
                _renderer.ViewEnd = maxDate.AddMonths(1);
                RefreshCalendarBreakBlocksIfEnabled();
                // Unlike the showcase branch, this path refreshes the scroll bars, rewinds the
                // scroll position and repaints explicitly.
                UpdateScrollBars();
                ResetToStart();
                GanttCanvas.Invalidate();
            }
            
            // Runs whenever tasks were produced, even if LoadTasks left the task list empty.
            EnableResourceGridMode();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// 모든 작업을 작업별 캘린더로 재계산한 뒤 OnTaskDataChanged 호출
    /// </summary>
    private void RecalculateAllTasks()
    {
        // 작업별 캘린더로 전체 재계산
        foreach (var task in _tasks)
        {
            // Each task is recalculated with the calendar service for its own calendar, taken from
            // the shared cache. The data-changed notification fires once after the whole loop
            // rather than once per task.
            var effectiveCalendar = _mapService!.GetCalendarForTask(task);
            var effectiveService = _calendarCache!.GetOrCreate(effectiveCalendar);
            _schedulingService!.Recalculate(task, effectiveService);
        }
        OnTaskDataChanged();
    }

    /// <summary>리소스별 캘린더(중앙 캐시)와 작업별 캘린더 서비스를 모두 해석한다.</summary>
    private IEnumerable<IWorkCalendarService> ResolveAllCalendarServices()
        => CollapsedCalendarSetResolver.Resolve(_resourceBacking.All, _tasks, _mapService, _calendarCache);

    // ==================== 캔버스 너비 / 스크롤바 ====================

    /// <summary>캔버스/스크롤바를 갱신해야 할 때 호출.</summary>
    private void UpdateScrollBars()
    {
        // Nothing is measured before the window handle exists or while the canvas is missing.
        if (GanttCanvas == null || !IsHandleCreated)
            return;
        // The height passed on is never below 1, even for an empty chart.
        var minH = Math.Max(1, LogicalCanvasHeight);
        // UpdateRightHScrollBar is handed over as a callback, so the horizontal bar is refreshed
        // as part of the manager's update.
        _scrollSyncManager!.UpdateScrollBars(minH, UpdateRightHScrollBar);
        // Runs after the scroll bars are updated so the aux panel copies the gutter width that
        // results from them.
        SyncAuxRightGutter();
    }

    /// <summary>보조 캘린더 위성 패널의 우측 거터 폭을 메인 캔버스(VerticalScrollBarGutterWidth)와 일치.</summary>
    private void SyncAuxRightGutter()
    {
        // Without an aux panel or its chart control there is nothing to align.
        AuxChartControl? aux = _auxHost?.ChartControl;
        if (aux is null) return;
        aux.RightGutterWidth = VerticalScrollBarGutterWidth;
    }

    /// <summary>하단 수평 스크롤바 표시 여부/범위/값을 논리 좌표계로 갱신</summary>
    private void UpdateRightHScrollBar()
    {
        // Before the scroll bar is created there is nothing to update.
        if (RightHScrollBar == null) return;
        // The collapsed-calendar set is refreshed before the scale measures positions for the
        // content width.
        SyncCollapsedCalendars();
        // 스크롤 범위 계산용 뷰포트 폭은 논리 픽셀 기준으로 맞춘다.
        var logicalViewportWidth = ScaleFactor == 1f
            ? Math.Max(1, MainSplitContainer.Panel2.ClientSize.Width)
            : Math.Max(1, (int)Math.Ceiling(MainSplitContainer.Panel2.ClientSize.Width / ScaleFactor));

        // ViewStart/ViewEnd 변경 후 maxScroll 계산 전에 단위당 픽셀을 확정
        _renderer.SyncScale();
        // Read only after SyncScale so it reflects the current view range.
        var effPx = _renderer.EffectivePixelsPerUnit;

        // 보여지는 우측 끝은 ViewEnd가 속한 유닛의 끝(exclusive)으로 계산한다.
        var span = _renderer.CurrentScale;
        // Content width spans from ViewStart to the end of the unit containing ViewEnd, multiplied
        // by the effective pixels per unit, rounded up and floored at 1. For example, 30 units at
        // 40 px give 1200, which exceeds a 1000 px viewport, so the bar is shown.
        var endExclusive = span.GetUnitEndExclusive(_renderer.ViewEnd);
        var visLeftPos = span.DateTimeToUnitPosition(_renderer.ViewStart);
        var visRightPos = span.DateTimeToUnitPosition(endExclusive);
        var totalContentUnits = Math.Max(0.0, visRightPos - visLeftPos);
        var contentWidth = Math.Max(1, (int)Math.Ceiling(totalContentUnits * Math.Max(1, effPx)));
        _hScrollNeeded = contentWidth > logicalViewportWidth;
        RightHScrollBar.Minimum = 0;
        // With LargeChange equal to the viewport, the largest reachable value is Maximum -
        // LargeChange + 1, which is 1200 - 1000 + 1 = 201 in the example above.
        RightHScrollBar.Maximum = Math.Max(0, contentWidth);
        RightHScrollBar.LargeChange = Math.Max(1, logicalViewportWidth);
        // One small step moves by one timeline unit's width, never less than one pixel.
        RightHScrollBar.SmallChange = Math.Max(1, effPx);
        RightHScrollBar.Visible = _hScrollNeeded;
        // The task grid reserves a bottom gutter equal to the scroll bar height only while the bar
        // is shown.
        TaskGridView.BottomGutterHeight = _hScrollNeeded ? RightHScrollBar.Height : 0;
        // HScrollBar.Maximum이 중간에 바뀌면 Value가 자동 클램핑되므로, 클램핑된 값 기준으로 _renderer.ScrollX를 동기화
        var clampedScrollX = !_hScrollNeeded
            ? RightHScrollBar.Minimum
            : Math.Clamp(_renderer.ScrollX,
                RightHScrollBar.Minimum, Math.Max(RightHScrollBar.Minimum, RightHScrollBar.Maximum - RightHScrollBar.LargeChange + 1));
        // The value is written only when it differs, so no change notification is raised for an
        // unchanged position.
        if (RightHScrollBar.Value != clampedScrollX)
        {
            RightHScrollBar.Value = clampedScrollX;
        }
        // The renderer is updated and the chart invalidated only when clamping actually moved the
        // scroll position.
        if (_renderer.ScrollX != clampedScrollX) { _renderer.ScrollX = clampedScrollX; InvalidateGantt(false); }
    }

    /// <summary>
    /// Delegates to the renderer so measurement scales and per-level pixel sizes have a single
    /// source.
    /// </summary>
    private ITimelineScale CreateMeasurementScale(ZoomLevel level) => _renderer.CreateMeasurementScale(level);

    private int ToEffectivePixelsPerUnit(ZoomLevel level, int basePixelsPerUnit) => _renderer.ToEffectivePixelsPerUnit(level, basePixelsPerUnit);

    /// <summary>전체 날짜 범위 변경 또는 초기화 시 스크롤을 처음으로 되돌림</summary>
    private void ResetToStart()
    {
        // Rewinding is owned by the scroll sync manager; this wrapper lets the zoom context
        // reference it as a delegate.
        _scrollSyncManager!.ResetToStart();
    }

    /// <summary>줌 조작용 컨텍스트 생성 (렌더러/캔버스 폭을 스냅샷하고, 스크롤바 표시 여부는 UpdateScrollBars 뒤에도 맞도록 읽을 때마다 조회)</summary>
    private ZoomContext CreateZoomContext() => new ZoomContext
    {
        Renderer = _renderer,
        CanvasWidth = LogicalCanvasWidth,
        UpdateScrollBars = UpdateScrollBars,
        ResetToStart = ResetToStart,
        IsHScrollBarVisible = () => _hScrollNeeded,
        AdjustHScrollBarValue = newScrollX =>
        {
            // Only the upper bound is applied here; the request is ignored while the bar is
            // hidden.
            if (RightHScrollBar != null && _hScrollNeeded)
            {
                // RightHScrollBar.Value 설정이 ValueChanged를 통해 _renderer.ScrollX를 자동 갱신
                var maxValue = Math.Max(0, RightHScrollBar.Maximum - RightHScrollBar.LargeChange + 1);
                // Relies on the scroll bar's value-changed handling to carry the new position into
                // the renderer.
                RightHScrollBar.Value = Math.Min(newScrollX, maxValue);
            }
        },
        ClampAndSetHScroll = targetScrollX =>
        {
            if (RightHScrollBar == null) return;
            // Clamps to both ends; the upper bound is floored at Minimum so a bar shorter than its
            // viewport gives a zero range.
            var max = Math.Max(RightHScrollBar.Minimum, RightHScrollBar.Maximum - RightHScrollBar.LargeChange + 1);
            targetScrollX = Math.Clamp(targetScrollX, RightHScrollBar.Minimum, max);
            if (targetScrollX != RightHScrollBar.Value)
            {
                RightHScrollBar.Value = targetScrollX;
                // Unlike AdjustHScrollBarValue, this sets the renderer directly as well, but only
                // when the value actually changes.
                _renderer.ScrollX = targetScrollX;
            }
        },
        ClampAndSetHScrollWithLargeChange = targetScroll =>
        {
            if (RightHScrollBar == null) return;
            // Even when Maximum is below LargeChange, the outer Math.Max still gives Minimum, so
            // the result matches the other clamp.
            var maxScrollX = RightHScrollBar.Maximum - RightHScrollBar.LargeChange + 1;
            targetScroll = Math.Max(RightHScrollBar.Minimum, Math.Min(maxScrollX, targetScroll));
            if (RightHScrollBar.Value != targetScroll)
            {
                RightHScrollBar.Value = targetScroll;
            }
            // The renderer's ScrollX is assigned even when the bar value was already equal.
            _renderer.ScrollX = targetScroll;
        },
        SetHScrollBarToMinimum = () =>
        {
            // Moves the bar to its start; the renderer is not updated directly here.
            if (RightHScrollBar != null)
                RightHScrollBar.Value = RightHScrollBar.Minimum;
        }
    };
    private void TaskGridViewOnCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
    {
    }
    /// <summary>
    /// When the canvas has focus, Tab and Shift+Tab go to the keyboard handler first. If it marks
    /// the key handled, focus stays put; otherwise normal tab navigation runs.
    /// </summary>
    protected override bool ProcessTabKey(bool forward)
    {
        if (GanttCanvas.Focused)
        {
            var keyArgs = new KeyEventArgs(forward ? Keys.Tab : Keys.Tab | Keys.Shift);
            _keyboardHandler!.HandleKeyDown(keyArgs);
            if (keyArgs.Handled) return true;
        }

        return base.ProcessTabKey(forward);
    }

    #region 접근성

    /// <summary>
    /// The accessible object receives getters instead of values, so it always reads the current
    /// renderer, tasks and selection. Its reference point is the logical canvas centre between the
    /// header and the bottom; for example, width 800, header 40 and height 600 give (400, 320).
    /// </summary>
    protected override AccessibleObject CreateAccessibilityInstance()
    {
        return new GanttCanvasAccessibleObject(
            this,
            () => _renderer,
            () => _tasks,
            () => _renderer.SelectedTaskIds,
            () => new SKPoint(LogicalCanvasWidth / 2f, (_renderer.EffectiveHeaderHeight + LogicalCanvasHeight) / 2f));
    }

    #endregion

    #region IAuxGanttHostContext — 보조 캘린더 위성 패널이 본체 상태를 조회/사용하기 위한 어댑터

    /// <summary>
    /// These members forward to the main control's calendar, renderer, resource view, selection and
    /// settings without copying them.
    /// </summary>
    IWorkCalendarService IAuxGanttHostContext.CalendarService => _calendarService!;
    Func<Resource, IWorkCalendarService?>? IAuxGanttHostContext.ResourceCalendarResolver => _renderer.ResourceCalendarResolver;
    GanttChartRenderer IAuxGanttHostContext.Renderer => _renderer;
    float IAuxGanttHostContext.ScaleFactor => ScaleFactor;
    IReadOnlyList<Resource> IAuxGanttHostContext.ResourceView => _resourceBacking.View;
    IEnumerable<GanttTask> IAuxGanttHostContext.AllTasks => _tasks;
    List<GanttTask> IAuxGanttHostContext.GetCurrentDisplayTasks() => GetCurrentDisplayTasks();
    TaskSelectionService IAuxGanttHostContext.SelectionService => _selectionService!;
    AuxGanttMessageSettings IAuxGanttHostContext.Messages => _auxGanttMessages;
    GanttFontSettings IAuxGanttHostContext.FontSettings => _fontSettings;
    SplitContainer IAuxGanttHostContext.MainSplitContainer => MainSplitContainer;
    void IAuxGanttHostContext.EnsureResourceAllocationsLinked() => _resourceBacking.EnsureAllocationsLinked(_tasks);
    void IAuxGanttHostContext.ForwardUnhandledWheel(MouseEventArgs e) => OnGanttCanvasMouseWheel(this, e);
    /// <summary>
    /// A wheel gesture belongs to the host whenever the active modifiers resolve to any action
    /// other than plain vertical scrolling.
    /// </summary>
    bool IAuxGanttHostContext.IsHostOwnedWheelGesture() => _wheelShortcuts.Resolve(ActiveModifiers()) != WheelAction.VerticalScroll;
    /// <summary>
    /// Layout is deferred with BeginInvoke until the current message finishes, and is skipped when
    /// no handle exists because BeginInvoke requires one. Splitter minimum sizes are normalized
    /// before panels are laid out, and scroll bars are recomputed last.
    /// </summary>
    void IAuxGanttHostContext.RefreshMainLayoutAfterAuxChange()
    {
        if (!IsHandleCreated) return;
        BeginInvoke(new Action(() =>
        {
            NormalizeSplitterMinSizes();
            EnsureMainPanelsLaidOut();
            UpdateScrollBars();
        }));
    }

    #endregion

    #region 미배치 파킹 / 언파킹 (IParkUnparkContext 멤버)

    /// <summary>
    /// Park/unpark logic reaches tasks, resources, parking state and drag-commit helpers through
    /// these forwards.
    /// </summary>
    Control IParkUnparkContext.MainCanvas => GanttCanvas;
    SortableBindingList<GanttTask> IParkUnparkContext.Tasks => _tasks;
    IReadOnlyList<Resource> IParkUnparkContext.AllResources => _resourceBacking.All;
    IUnassignedTaskService IParkUnparkContext.UnassignedTaskService => UnassignedTaskService;
    UnassignedTaskParking IParkUnparkContext.Parking => _parking;
    UnassignedGanttHost? IParkUnparkContext.UnassignedHost => _unassignedHost;
    bool IParkUnparkContext.IsReadOnly => IsReadOnly;
    bool IParkUnparkContext.UseBuiltInContextMenu => UseBuiltInContextMenu;
    void IParkUnparkContext.RaiseContextMenuRequested(ContextMenuRequestedEventArgs args) => RaiseContextMenuRequested(args);
    /// <summary>
    /// The drop is decided by the movable-resource policy, using the parked task's allowed resource
    /// ids and the target id, which may be null.
    /// </summary>
    bool IParkUnparkContext.IsUnparkDropAllowed(ParkedTask parked, int? targetResourceId)
        => MovableResourceDropPolicy.IsDropAllowed(ResolveMovableResourceIds(parked), targetResourceId);

    TaskMoveMode IParkUnparkContext.TaskMoveMode => _taskMoveMode;
    bool IParkUnparkContext.SnapDragPreviewToRow => _dragSnapSettings.SnapToRow;
    bool IParkUnparkContext.IsTaskTreeMode => TaskGridView.IsTaskTreeMode;
    List<RowLayoutInfo> IParkUnparkContext.EnsureRowLayouts() => EnsureRowLayouts();
    List<Resource> IParkUnparkContext.GetCurrentDisplayResources() => GetCurrentDisplayResources();
    ResourceCalendarMapService IParkUnparkContext.MapService => _mapService!;
    ICalendarServiceCache IParkUnparkContext.CalendarCache => _calendarCache!;
    TaskDragCommitContext IParkUnparkContext.BuildDragCommitContext(int mouseY) => BuildDragCommitContext(mouseY);
    void IParkUnparkContext.RefreshFilteredTasksIfActive() => RefreshFilteredTasksIfActive();
    void IParkUnparkContext.InvalidateGantt(bool contentChanged) => InvalidateGantt(contentChanged);
    void IParkUnparkContext.NotifyTaskDataChanged() => OnTaskDataChanged();
    /// <summary>
    /// Events are raised with the control as sender; with no subscribers nothing happens.
    /// </summary>
    void IParkUnparkContext.RaiseTaskModifying(TaskModifyingEventArgs args) => TaskModifying?.Invoke(this, args);
    void IParkUnparkContext.RaiseTaskModified(TaskModifiedEventArgs args) => TaskModified?.Invoke(this, args);

    #endregion

    #region 커맨드 컨트롤러 지원 (IGanttCommandHost 멤버)

    /// <summary>
    /// The command controller reaches the services, the clicked task, time and resource, and the
    /// event raisers through these members.
    /// </summary>
    ISchedulingService IGanttCommandHost.SchedulingService => _schedulingService!;
    IDependencyService IGanttCommandHost.DependencyService => _dependencyService;
    IGanttDialogProvider IGanttCommandHost.DialogProvider => DialogProvider;
    bool IGanttCommandHost.UseBuiltInDeleteConfirmation => UseBuiltInDeleteConfirmation;
    Control IGanttCommandHost.DialogOwner => this;
    int IGanttCommandHost.ClickedTaskId => _clickedTaskId;
    DateTime IGanttCommandHost.ClickedTime => _clickedTime;
    Resource? IGanttCommandHost.ClickedResource => _clickedResource;
    /// <summary>
    /// An open lens preview is closed with the ModalOpened reason; without a lens controller this
    /// does nothing.
    /// </summary>
    void IGanttCommandHost.CloseLensForModal() => _lensController?.Close(LensCloseReason.ModalOpened);
    /// <summary>
    /// Only sets the dirty flag; no layout is rebuilt here.
    /// </summary>
    void IGanttCommandHost.MarkRowLayoutsDirty() { _rowLayoutsDirty = true; }
    void IGanttCommandHost.MarkResourceAllocationsDirty() => _resourceBacking.MarkAllocationsDirty();
    void IGanttCommandHost.InvalidateCanvas() => GanttCanvas.Invalidate();
    void IGanttCommandHost.ResetTaskBindings() => _tasks.ResetBindings();
    void IGanttCommandHost.RemoveExpansionState(int taskId) => _expansionState.Remove(taskId);
    void IGanttCommandHost.RefreshDependencyConflicts() => RefreshDependencyConflicts();

    void IGanttCommandHost.RaiseTaskCreated(TaskCreatedEventArgs args) => TaskCreated?.Invoke(this, args);
    void IGanttCommandHost.RaiseTaskDeleting(TaskDeletingEventArgs args) => TaskDeleting?.Invoke(this, args);
    void IGanttCommandHost.RaiseTaskDeleted(TaskDeletedEventArgs args) => TaskDeleted?.Invoke(this, args);

    #endregion

    #region 메뉴 생성 지원 (IGanttMenuHost 멤버)

    /// <summary>
    /// Menu actions forward to the control's own handlers; move mode and dependency type changes go
    /// through the internal setters.
    /// </summary>
    TaskMoveMode IGanttMenuHost.CurrentTaskMoveMode => _taskMoveMode;
    TaskPresetService IGanttMenuHost.TaskPresetService => _taskPresetService;
    void IGanttMenuHost.AddTaskAt() => AddTaskAt();
    void IGanttMenuHost.AddTaskWithPreset(TaskPreset preset) => AddTaskWithPreset(preset);
    void IGanttMenuHost.EditTaskById() => EditTaskById();
    void IGanttMenuHost.DeleteTaskById() => DeleteTaskById();
    void IGanttMenuHost.ParkClickedTaskToUnassigned() => ParkClickedTaskToUnassigned();
    void IGanttMenuHost.SetTaskMoveMode(TaskMoveMode mode) => SetTaskMoveModeInternal(mode);
    void IGanttMenuHost.OpenTaskBarStyleDialog() => OpenTaskBarStyleDialog();
    void IGanttMenuHost.OpenDependencyLinkStyleDialog() => OpenDependencyLinkStyleDialog();
    void IGanttMenuHost.OpenPresetManager() => OpenPresetManager();
    void IGanttMenuHost.ChangeDependencyType(DependencyType newType) => ChangeDependencyTypeInternal(newType);
    void IGanttMenuHost.DeleteSelectedDependency() => DeleteSelectedDependency();

    #endregion

    #region 캔버스 그리기 지원 (IGanttRenderHost 멤버)

    /// <summary>
    /// Gives the render path read access to sizes, scroll limits, tasks and interaction handlers.
    /// </summary>
    GanttChartRenderer IGanttRenderHost.Renderer => _renderer;
    float IGanttRenderHost.ScaleFactor => ScaleFactor;
    int IGanttRenderHost.LogicalCanvasWidth => LogicalCanvasWidth;
    int IGanttRenderHost.LogicalCanvasHeight => LogicalCanvasHeight;
    int IGanttRenderHost.DeviceCanvasWidth => GanttCanvas.Width;
    int IGanttRenderHost.DeviceCanvasHeight => GanttCanvas.Height;
    /// <summary>
    /// Uses the same Maximum - LargeChange + 1 upper bound as the scroll clamps, or 0 when there is
    /// no horizontal bar.
    /// </summary>
    int IGanttRenderHost.MaxScrollX
        => RightHScrollBar != null ? Math.Max(0, RightHScrollBar.Maximum - RightHScrollBar.LargeChange + 1) : 0;
    int IGanttRenderHost.MaxScrollY => _scrollSyncManager!.MaxScrollY;
    /// <summary>
    /// Density per day comes from the current zoom level and the effective pixels per unit.
    /// </summary>
    double IGanttRenderHost.CurrentDensityPerDay
        => ZoomDensityMath.DensityPerDay(_renderer.ZoomState.CurrentLevel, _renderer.EffectivePixelsPerUnit);
    /// <summary>
    /// True only when a zoom preview coordinator exists and reports an active preview.
    /// </summary>
    bool IGanttRenderHost.IsZoomPreviewActive => _zoomPreviewCoordinator?.IsPreviewActive == true;
    void IGanttRenderHost.ApplyCollapsedCalendarsIfNeeded() => SyncCollapsedCalendars();

    /// <summary>
    /// When a collapse-only override service is set, the renderer's collapsed calendars are left as
    /// they are.
    /// </summary>
    private void SyncCollapsedCalendars()
    {
        // 접힘 전용 오버라이드 서비스가 없으면 접힘 날짜를 리소스/작업 캘린더 집합으로 계산한다.
        if (_collapsedOverrideService is not null) return;
        _renderer.SetCollapsedCalendars(ResolveAllCalendarServices());
    }
    bool IGanttRenderHost.IsTaskTreeMode => TaskGridView.IsTaskTreeMode;
    List<GanttTask> IGanttRenderHost.TreeDisplayTasks => TaskGridView.GetTreeDisplayTasks();
    ISet<int> IGanttRenderHost.CollapsedTaskIds => _expansionState.CollapsedTaskIds;
    List<GanttTask> IGanttRenderHost.RenderTasks => GetRenderTasks();
    List<Resource> IGanttRenderHost.OrderedResourcesForLayout => GetOrderedResourcesForLayout();
    TaskMoveMode IGanttRenderHost.TaskMoveMode => _taskMoveMode;
    int? IGanttRenderHost.OverlapTopTaskId => _overlapTopTaskId;
    void IGanttRenderHost.RequestGridRowHeightSync() => RequestGridRowHeightSync();
    TaskSelectionService IGanttRenderHost.SelectionService => _selectionService!;
    MouseEventProcessor? IGanttRenderHost.MouseProcessor => _mouseEventProcessor;
    TaskDragHandler IGanttRenderHost.DragHandler => _taskDragHandler;
    TaskResizeHandler IGanttRenderHost.ResizeHandler => _taskResizeHandler;
    LensPreviewController? IGanttRenderHost.LensController => _lensController;
    LensPreviewRenderer? IGanttRenderHost.LensRenderer => _lensRenderer;
    LensPreviewSettings IGanttRenderHost.LensSettings => _lensSettings;
    IReadOnlyList<GanttTask> IGanttRenderHost.FilterAwareTasks => _taskView.FilterAwareTasks;
    List<GanttTask> IGanttRenderHost.DisplayTasks => GetCurrentDisplayTasks();
    float? IGanttRenderHost.SnappedDragBarTop => ResolveSnappedDragBarTop();

    /// <summary>
    /// Returns null outside a drag. During a drag, the drop row is found at the starting mouse Y
    /// plus the current vertical offset.
    /// </summary>
    Resource? IGanttRenderHost.DragDropTargetResource
    {
        get
        {
            if (!_taskDragHandler.IsDragging)
                return null;
            var dropY = _taskDragHandler.DragStartMouseY + _taskDragHandler.CurrentDragOffsetY;
            return ResolveDropTargetResourceAtY(dropY);
        }
    }

    bool IGanttRenderHost.DragPreviewFollowsCalendar => DragPreviewFollowsCalendar;
    Func<DragPreviewRequest, DragPreviewResult?>? IGanttRenderHost.DragPreviewResolver => DragPreviewResolver;
    /// <summary>
    /// The main drag preview is hidden only while a drag is in progress and the move coordinator's
    /// ghost is visible.
    /// </summary>
    bool IGanttRenderHost.SuppressMainDragPreview => _taskDragHandler.IsDragging && _moveCoordinator?.IsGhostVisible == true;

    MovableResourceHighlightCoordinator IGanttRenderHost.MovableHighlight => _movableHighlight!;
    CampaignHighlightCoordinator IGanttRenderHost.CampaignHighlight => _campaignHighlight!;
    IWorkCalendarService IGanttRenderHost.CalendarService => _calendarService!;

    /// <summary>
    /// Forwards guide and viewport notifications so the render pass can trigger them after drawing.
    /// </summary>
    void IGanttRenderHost.UpdateSelectionGuideDragState() => UpdateSelectionGuideDragState();
    void IGanttRenderHost.NotifyViewportChangedIfNeeded() => NotifyViewportChangedIfNeeded();

    #endregion
}
