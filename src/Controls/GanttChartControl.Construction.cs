/*
 * Builds and wires the Gantt control's collaborators in a fixed order. The constructor creates a
 * calendar change batch, then services taken from a dependency-injection container, then the input
 * processors, then the split-container hosts and scroll plumbing around InitializeComponent, and
 * then applies panel chrome. The processors and hosts mostly receive lambdas that read this
 * control's fields when they are called, so they see the current mode, settings and grid instead
 * of the values present at construction. Each setup method disposes the instance it replaces, or
 * detaches its handlers first, before creating a new one. Changing the task move mode rebuilds row
 * layouts and keeps the same top row in view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using NodaTime;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Services;
using System.Globalization;
using Timer = System.Windows.Forms.Timer;

namespace SyncGantt.Controls
{
    /// <summary>
    /// SkiaSharp로 구현된 Gantt Chart UserControl
    /// 프로젝트 스케줄 관리를 위한 간트 차트를 제공합니다.
    /// </summary>
    public partial class GanttChartControl : UserControl, IGanttCommandHost, IParkUnparkContext, IAuxGanttHostContext, IGanttMenuHost, IGanttRenderHost, ISelectionSyncHost
    {
        public event EventHandler<TaskCreatedEventArgs>? TaskCreated;
        public event EventHandler<TaskDeletingEventArgs>? TaskDeleting;
        public event EventHandler<TaskDeletedEventArgs>? TaskDeleted;
        /// <summary>
        /// These three events are re-raised from the dependency service's own events by the
        /// handlers further down, with this control as the sender instead of the service.
        /// </summary>
        public event EventHandler<DependencyChangedEventArgs>? DependencyCreated;
        public event EventHandler<DependencyChangedEventArgs>? DependencyDeleted;
        public event EventHandler<DependencyChangedEventArgs>? DependencyTypeChanged;
        public event EventHandler<DependencyClickedEventArgs>? DependencyClicked;
        /// <summary>
        /// Raised both through RaiseContextMenuRequested and through the mouse processor's
        /// OnContextMenuRequested callback.
        /// </summary>
        public event EventHandler<ContextMenuRequestedEventArgs>? ContextMenuRequested;

        /// <summary>
        /// C# lets only the declaring class invoke an event, so this internal wrapper lets other
        /// types in the assembly raise it.
        /// </summary>
        internal void RaiseContextMenuRequested(ContextMenuRequestedEventArgs e) =>
            ContextMenuRequested?.Invoke(this, e);

        public event EventHandler<ZoomChangedEventArgs>? ZoomChanged;
        public event EventHandler<ViewportChangedEventArgs>? ViewportChanged;
        public event EventHandler<AuxChartClickedEventArgs>? AuxChartClicked;
        public event EventHandler<AuxChartSeriesVisibilityChangedEventArgs>? AuxChartSeriesVisibilityChanged;
        public event EventHandler<AuxChartHeightChangedEventArgs>? AuxChartHeightChanged;
        public event EventHandler<TimeScaleClickedEventArgs>? TimeScaleClicked;
        public event EventHandler<GuideLineClickedEventArgs>? GuideLineClicked;
        public event EventHandler<CalendarChangedEventArgs>? CalendarChanged;
        public event EventHandler<GanttCanvasKeyPreviewEventArgs>? CanvasKeyPreview;
        public event KeyEventHandler? CanvasKeyDown;
        public event KeyEventHandler? CanvasKeyUp;

        /// <summary>Keys reserved by the host application.</summary>
        public ICollection<Keys> HostReservedKeys => _keyboardHandler.HostReservedKeys;

        private readonly BreakEditCoordinator _breakEdit = new();
        private readonly TaskExpansionState _expansionState = new();
        private readonly CalendarJsonService _calendarJson = new();
        private readonly ZoomManager _zoomManager = new();
        private readonly ZoomFactorState _zoomFactorState = new();
        private readonly GanttTooltipManager _tooltipManager = new();
        private readonly ResourceViewBacking _resourceBacking = new();
        private readonly TaskDragHandler _taskDragHandler = new();
        private readonly TaskResizeHandler _taskResizeHandler = new();
        /// <summary>
        /// These settings fields are not readonly, so they can be replaced. The mouse processor
        /// reads _mouseShortcuts through a lambda, so a replacement takes effect on the next mouse
        /// event without rewiring anything.
        /// </summary>
        private DragSnapSettings _dragSnapSettings = new();
        private MouseShortcutSettings _mouseShortcuts = MouseShortcutSettings.CreateDefault();
        private WheelShortcutSettings _wheelShortcuts = WheelShortcutSettings.CreateDefault();
        private LensPreviewSettings _lensSettings = LensPreviewSettings.Default;
        /// <summary>
        /// A value of -1 means no task is hovered for the lens. OnLensStateChanged resets it to -1
        /// whenever the lens leaves the Visible state.
        /// </summary>
        private int _lensHoveredTaskId = -1;
        /// <summary>
        /// Keyboard moves default to steps of one day.
        /// </summary>
        private MoveUnit _currentMoveUnit = MoveUnit.Day;
        private int _moveAmount = 1;
        /// <summary>
        /// Resizing needs both this flag and a non-read-only control; the mouse processor checks
        /// both in IsResizeAllowed each time it asks.
        /// </summary>
        private bool _allowTaskResize = true;
        /// <summary>
        /// Not readonly because SetupCoreServices assigns it from the service container.
        /// </summary>
        private IDependencyService _dependencyService;
        private readonly ViewportChangeDetector _viewportChangeDetector = new();
        private readonly LeftPanelWidthCoordinator _leftWidth = new();
        private readonly TaskPresetService _taskPresetService = new TaskPresetService(null);
        private readonly SplitterSyncGate _splitterGate = new();
        private readonly UnassignedTaskParking _parking = new();
        private DependencyDisplayMode _dependencyDisplayMode = DependencyDisplayMode.All;
        private readonly DependencyHoverHighlightCoordinator _dependencyHoverHighlight = new();
        private readonly DependencyChainIndex _dependencyChainIndex = new();

        /// <summary>
        /// A replaceable source for modifier keys. The mouse processor's GetModifierKeys calls it
        /// on every read, so assigning a different function changes later reads without rebuilding
        /// the processor.
        /// </summary>
        internal Func<Keys> ActiveModifiers { get; set; } = () => Control.ModifierKeys;

        /// <summary>
        /// Defaults to Cursor.Position, which is in screen coordinates; replacing the delegate
        /// replaces that source.
        /// </summary>
        internal Func<Point> CursorPositionProvider { get; set; } = () => Cursor.Position;

        private AuxGanttMessageSettings _auxGanttMessages = AuxGanttMessageSettings.Default;
        private GanttFontSettings _fontSettings = GanttFontSettings.Default;
        /// <summary>
        /// The default marker for dependency violations is an embedded SVG placed inside the bar's
        /// left edge, tinted with a hex color, with priority 100.
        /// </summary>
        private TaskIconInfo _dependencyViolationIcon = new()
        {
            SourceType = TaskStatusIconSourceType.Svg,
            Source = "embedded:SyncGantt.Icon.warning.svg",
            Placement = TaskStatusIconPlacement.InsideLeft,
            TintColorHex = "#FF4444",
            Priority = 100,
        };

        /// <summary>
        /// The mouse processor reads this through GetUseBuiltInContextMenu at event time, so
        /// toggling it after construction still applies.
        /// </summary>
        public bool UseBuiltInContextMenu { get; set; } = true;

        public bool UseBuiltInDeleteConfirmation { get; set; } = true;

        /// <summary>
        /// Starts at -1, a value no real canvas height can have, so it is distinguishable from any
        /// recorded height.
        /// </summary>
        private int _lastOuterCanvasHeight = -1;

        /// <summary>
        /// The order of steps matters. The input processors take _renderer and _dependencyService,
        /// so core services come first. SetupScrollAndUI uses _calendarCache and _mapService, and
        /// it calls InitializeComponent before building the hosts that need the split containers.
        /// </summary>
        public GanttChartControl(bool loadSampleData = false)
        {
            // The batch is given ApplyCalendarChanges as the callback it invokes.
            _calendarChanges = new CalendarChangeBatch(ApplyCalendarChanges);
            SetupCoreServices();
            SetupInputProcessors();
            SetupScrollAndUI();
            ApplyPanelChrome();

            // 기본 샘플 데이터 로드
            if (loadSampleData)
            {
                // The calendar is loaded before the sample tasks.
                LoadCalendarData();
                LoadSampleData();
            }
        }

        /// <summary>
        /// DI 서비스 등록 및 핵심 서비스 초기화 (렌더러, 그리드, 스케줄링 등)
        /// </summary>
        private void SetupCoreServices()
        {
            // A fresh collection is built on each call, and any earlier provider is disposed
            // before the new one replaces it; the null-conditional makes the first call work.
            var services = new ServiceCollection();
            services.AddGanttCoreServices();
            _serviceProvider?.Dispose();
            _serviceProvider = services.BuildServiceProvider();

            _calendarService = _serviceProvider.GetRequiredService<IWorkCalendarService>();
            _calendarCache = _serviceProvider.GetRequiredService<ICalendarServiceCache>();
            _schedulingService = _serviceProvider.GetRequiredService<ISchedulingService>();
            // The overlap resolver is built on the scheduling service and is later used by
            // SerializeRowsForNonOverlapModes.
            _rowOverlapResolver = new RowOverlapResolver(_schedulingService);
            _hierarchyService = _serviceProvider.GetRequiredService<ITaskHierarchyService>();
            _rollupService = _serviceProvider.GetRequiredService<ITaskRollupService>();
            _dependencyService = _serviceProvider.GetRequiredService<IDependencyService>();

            // The renderer is rebuilt from the current calendar and lane services, and the
            // violation display flag is copied into the new instance.
            _renderer?.Dispose();
            _renderer = new GanttChartRenderer(_calendarService, _serviceProvider.GetRequiredService<ILaneCalculationService>());
            _renderer.ShowDependencyViolations = _showDependencyViolations;

            // ??= keeps an existing coordinator instead of building a new one, so it stays bound
            // to the dependency service it was created with.
            _violationCoordinator ??= new DependencyViolationCoordinator(_dependencyService);
            _taskView = new TaskViewBacking(_hierarchyService, _expansionState);
            _renderPipeline?.Dispose();
            // The pipeline and the selection sync take this control as their host interface, so
            // they call back into it rather than holding copies of its state.
            _renderPipeline = new GanttRenderPipeline(this);
            _selectionSync = new SelectionSyncCoordinator(this);
            // Detach the previous instance first so Settled doesn't fire twice.
            if (_zoomPreviewCoordinator is { } oldZpc) oldZpc.Settled -= OnZoomGestureSettled;
            // The old zoom coordinator is disposed after its Settled handler is detached, and the
            // new one reuses the same debounce interval.
            _zoomPreviewCoordinator?.Dispose();
            _zoomPreviewCoordinator = new ZoomPreviewCoordinator(ZoomSettleDebounceMs);
            _zoomPreviewCoordinator.Settled += OnZoomGestureSettled;
            if (_dragAutoScrollTimer is { } oldDast) oldDast.Tick -= OnDragAutoScrollTick;
            _dragAutoScrollTimer?.Dispose();
            // The auto-scroll timer ticks every 30 ms, about 33 times a second. The mouse
            // processor's OnTaskDragStarted callback starts it.
            _dragAutoScrollTimer = new Timer { Interval = 30 };
            _dragAutoScrollTimer.Tick += OnDragAutoScrollTick;

            // The map service wraps the calendar service's current calendar; the movement
            // coordinator and both renderer resolvers in SetupScrollAndUI use it.
            _mapService = new ResourceCalendarMapService(_calendarService.Calendar);
            // These callbacks read _taskMoveMode and the display tasks at call time, so a later
            // mode switch is seen without rebuilding the coordinator.
            _movementCoordinator = new TaskMovementCoordinator(_schedulingService, _calendarCache, _mapService)
            {
                GetCurrentDisplayTasks = () => GetCurrentDisplayTasks(),
                GetTaskMoveMode = () => _taskMoveMode,
                OnRowLayoutsDirty = () => _rowLayoutsDirty = true,
            };
        }

        /// <summary>
        /// 마우스 및 키보드 입력 처리기 초기화 (드래그, 이동, 단축키 등)
        /// </summary>
        private void SetupInputProcessors()
        {
            // The apply callback receives a null id set to mean clear, and any other set is
            // applied to the grid with the given tint.
            _movableHighlight = new MovableResourceHighlightCoordinator(
                ResolveMovableResourceIdsByTaskId,
                TaskOrParkedExists,
                ResolveSelectedMovableResourceSets,
                (ids, tint) =>
                {
                    // The grid may not exist yet, so the callback does nothing until it does.
                    if (TaskGridView == null) return;
                    if (ids == null) TaskGridView.ClearMovableResourceHighlight();
                    else TaskGridView.ApplyMovableResourceHighlight(ids, tint);
                },
                () => InvalidateGantt());

            InitializeCampaignHighlight();

            // 선택 서비스 초기화 (태스크 목록 콜백 주입)
            _selectionService = new TaskSelectionService();
            // Two task lists are supplied: the plain display list, and the list the user actually
            // sees, which in tree mode comes from the grid's tree instead.
            _selectionService.SetTaskListProvider(() => GetCurrentDisplayTasks());
            _selectionService.SetDisplayTaskListProvider(() => TaskGridView.IsTaskTreeMode
                ? TaskGridView.GetTreeDisplayTasks()
                : GetCurrentDisplayTasks());
            _selectionService.SetTreeModeProvider(() => TaskGridView.IsTaskTreeMode);
            _selectionService.SetResourceListProvider(() => GetCurrentDisplayResources());
            // This subscription is made once per SetupInputProcessors run on a new selection
            // service, so a handler is never attached twice to the same service.
            _selectionService.SelectionChanged += OnSelectionServiceChanged;
            InitializeSplitSetHighlight();
            InitializeViewportVisibility();

            // 키보드 핸들러 초기화
            _keyboardHandler = new GanttKeyboardHandler();
            // Keyboard commands arrive through this event and are handled by
            // OnKeyboardCommandRequested.
            _keyboardHandler.CommandRequested += OnKeyboardCommandRequested;

            // 명령 서비스 초기화
            _commands = new GanttTaskCommandService(this);

            // 마우스 이벤트 프로세서 초기화
            _mouseEventProcessor = new MouseEventProcessor(
                _renderer,
                _taskDragHandler,
                _taskResizeHandler,
                _zoomManager,
                _tooltipManager,
                _selectionService,
                _dependencyService)
            {
                InvalidateGantt = InvalidateGantt,
                GetCurrentDisplayTasks = () => GetCurrentDisplayTasks(),
                FindTaskById = id => _tasks.FirstOrDefault(t => t.Id == id),
                EditTask = _commands.EditTask,
                RefreshDependencyConflicts = RefreshDependencyConflicts,
                DescribeDependencyViolation = (link, pred, succ)
                    => !_showDependencyViolations ? null
                       : _violationCoordinator.DescribeForTooltip(link, pred, succ),
                ResetTaskBindings = () => _tasks.ResetBindings(),
                CreateZoomContext = CreateZoomContext,
                GetContextMenuManager = () => _contextMenuManager,
                GetUseBuiltInContextMenu = () => UseBuiltInContextMenu,
                SetClickInfo = SetClickContext,
                // In tree mode no resource is resolved from the Y position.
                GetResourceForRowAtY = y => TaskGridView.IsTaskTreeMode ? null
                    : TaskDragHandler.ResolveResourceAtMouseY(
                        y, _renderer.EffectiveHeaderHeight, _renderer.ScrollY,
                        _taskMoveMode, EnsureRowLayouts(), GetOrderedResourcesForLayout(),
                        _renderer.RowHeight),
                CreateDragCommitContext = BuildDragCommitContext,
                BuildDragSnapContext = task => BuildDragSnapContext(task),
                GetCanvas = () => GanttCanvas,
                GetModifierKeys = () => ActiveModifiers(),
                GetMouseShortcuts = () => _mouseShortcuts,
                IsResizeAllowed = () => _allowTaskResize && !_isReadOnly,
                IsTooltipSuppressed = IsHoverTooltipSuppressedAt,
                IsEditingAllowed = () => !_isReadOnly,
                ToggleTaskExpansion = taskId => ToggleTaskExpansion(taskId),
                OnTaskDataChanged = OnTaskDataChanged,
                GetMovableResources = task => ResolveMovableResourceIds(task),
                ReportHoveredTask = SetDependencyHoverSeed,
                OnMovableHighlightStart = movableIds => BeginDragHighlight(movableIds),
                OnMovableHighlightEnd = () => EndDragHighlight(),
                OnTaskDragStarted = () => _dragAutoScrollTimer?.Start(),
                IsLinkModeActive = () => _interactionMode == InteractionMode.LinkCreation,
                OnTaskClicked = (args) =>
                {
                    // The campaign highlight is updated before external TaskClicked handlers run,
                    // so they see the refreshed highlight state.
                    _campaignHighlight.OnSelectionChanged();
                    TaskClicked?.Invoke(this, args);
                },
                OnTaskDoubleClicked = (args) => TaskDoubleClicked?.Invoke(this, args),
                OnTaskActivating = (args) => TaskActivating?.Invoke(this, args),
                OnTaskModifying = (args) => TaskModifying?.Invoke(this, args),
                OnTaskModified = (args) => TaskModified?.Invoke(this, args),
                OnDependencyClicked = (args) => DependencyClicked?.Invoke(this, args),
                OnContextMenuRequested = (args) => ContextMenuRequested?.Invoke(this, args),
                OnTimeScaleClicked = (args) => TimeScaleClicked?.Invoke(this, args),
                OnGuideLineClicked = (args) => GuideLineClicked?.Invoke(this, args),
                BreakEdit = _breakEdit,
                IsBreakEditApplicable = () => !TaskGridView.IsTaskTreeMode,
                ResolveBreakEditRowAtY = ResolveBreakEditRowAtY,
                CanBeginBreakCreate = CanBeginBreakCreate,
                OnBreakCreating = OnBreakCreateRequested,
                OnBreakModifyRequested = OnBreakModifyRequested,
                OnBreakDoubleClicked = (b, location) =>
                    BreakDoubleClicked?.Invoke(this,
                        new BreakDoubleClickedEventArgs { Resource = b.Resource, Break = b.Break, Location = location }),
                OnBreakSelectionChanged = RaiseBreakSelectionChanged,
            };
            // Called after _mouseEventProcessor is assigned.
            WireBreakEditClamp();
            // Detaching before attaching keeps exactly one subscription per handler if this method
            // runs again; removing a handler that is not attached does nothing.
            _dependencyService.DependencyCreated -= OnDependencyServiceCreated;
            _dependencyService.DependencyDeleted -= OnDependencyServiceDeleted;
            _dependencyService.DependencyTypeChanged -= OnDependencyServiceTypeChanged;
            _dependencyService.DependencyCreated += OnDependencyServiceCreated;
            _dependencyService.DependencyDeleted += OnDependencyServiceDeleted;
            _dependencyService.DependencyTypeChanged += OnDependencyServiceTypeChanged;

            // 키보드 명령 처리기 초기화
            _keyboardCommandProcessor = new KeyboardCommandProcessor(
                _selectionService,
                _selectionService,
                _dependencyService,
                _renderer)
            {
                MoveSelectedTaskByUnit = MoveSelectedTaskByUnit,
                EditTask = _commands.EditTask,
                DeleteTask = _commands.DeleteTask,
                GetCurrentDisplayTasks = () => GetCurrentDisplayTasks(),
                InvalidateGantt = InvalidateGantt,
                RefreshDependencyConflicts = RefreshDependencyConflicts,
                GetSelectedDependency = () => _mouseEventProcessor.SelectedDependency,
                SetSelectedDependency = value => _mouseEventProcessor.SelectedDependency = value,
                IsEditingAllowed = () => !_isReadOnly && !_breakEdit.IsEnabled,
            };

            // Re-binding: drop the old controller's handler before disposing it.
            if (_lensController != null)
            {
                // The old lens controller is detached before it is disposed, so it cannot call
                // OnLensStateChanged afterwards.
                _lensController.StateChanged -= OnLensStateChanged;
                _lensController.Dispose();
            }
            _lensController = new SyncGantt.Services.Lens.LensPreviewController(_lensSettings);
            _lensController.StateChanged += OnLensStateChanged;
            _lensRenderer?.Dispose();
            _lensRenderer = new LensPreviewRenderer();
        }

        /// <summary>
        /// Handles lens state changes. It always triggers a repaint, and any state other than
        /// Visible also clears the pending drag task and the hovered task id.
        /// </summary>
        private void OnLensStateChanged(object? sender, EventArgs e)
        {
            // A repaint only: a content change would close the lens that just changed state.
            InvalidateGantt(false);
            // Null when no controller exists, which also counts as not Visible and clears both
            // inputs.
            var state = _lensController?.State;
            // Leaving Visible clears both lens inputs.
            if (state != SyncGantt.Services.Lens.LensPreviewState.Visible)
            {
                _lensPendingDragTask = null;
                _lensHoveredTaskId = -1;
            }
        }

        public event EventHandler? LensSettingsChanged;

        private void SetupScrollAndUI()
        {
            // The resolvers are created from the map service built in SetupCoreServices, before
            // InitializeComponent runs.
            _renderer.CalendarResolver = _calendarCache.CreateResolver(_mapService);
            _renderer.ResourceCalendarResolver = _calendarCache.CreateResourceResolver(_mapService);

            InitializeComponent();

            // Hosts are created after InitializeComponent() so the split containers exist.
            _auxHost?.Dispose();
            // Clicks and series-visibility changes from the aux chart are re-raised as this
            // control's events with this control as sender.
            _auxHost = new AuxChartHost(
                this, OuterSplitContainer, AuxSplitContainer, _splitterGate,
                args => AuxChartClicked?.Invoke(this, args),
                args => AuxChartSeriesVisibilityChanged?.Invoke(this, args));

            _orderHost?.Dispose();
            _orderHost = new OrderGanttHost(this, OrderGanttSplitContainer, OrderGanttInnerSplit, _splitterGate);

            _unassignedHost?.Dispose();
            // Changes to parked-task selection update both the split-set highlight and the
            // movable-resource highlight.
            _unassignedHost = new UnassignedGanttHost(
                this, UnassignedSplitContainer, UnassignedInnerSplit, UnassignedRightSplitContainer,
                _parking, () => InitParkUnparkDragInfra(),
                args => UnassignedTaskSelectionChanged?.Invoke(this, args),
                () => { _splitSetHighlight.OnParkedSelectionChanged(); _movableHighlight.OnSelectionChanged(); });
            // The right splitter's moving and moved events are forwarded to the unassigned host,
            // which owns that split's layout.
            UnassignedRightSplitContainer.SplitterMoving += (_, _) => _unassignedHost.OnRightSplitterMoving();
            UnassignedRightSplitContainer.SplitterMoved  += (_, _) => _unassignedHost.OnRightSplitterMoved();

            // Shared left-width travel limit — drag start only (see LeftPanelWidthCoordinator).
            MainSplitContainer.SplitterMoving += (_, _) =>
            {
                // The coordinator is told that a user drag has started before the travel limit is
                // applied, so the limit is computed for this drag.
                _leftWidth.OnUserDragStart();
                ApplyDragTravelLimit();
            };

            _parkUnpark?.Dispose();
            _parkUnpark = new ParkUnparkInteraction(this);

            // The scroll manager gets providers instead of values for the grid, the row layouts,
            // the canvas height, the resource count and whether horizontal scrolling is needed, so
            // each sync uses current figures.
            _scrollSyncManager = new ScrollSyncManager(
                VerticalScrollBar,
                LeftHScrollBar,
                RightHScrollBar,
                _renderer,
                () => TaskGridView,
                contentChanged => InvalidateGantt(contentChanged),
                () => EnsureRowLayouts(),
                () => LogicalCanvasHeight,
                () => _resourceBacking.View.Count,
                () => _hScrollNeeded);

            // A frame is keyed by scroll X, effective pixels per unit, zoom level and canvas
            // width. Presenting is gated on the handle existing, the call being on the UI thread,
            // and no paint being in progress.
            _framePresenter = new ViewportFramePresenter(
                () => new ViewportFrameKey(_renderer.ScrollX, _renderer.EffectivePixelsPerUnit,
                    _renderer.ZoomState.CurrentLevel, LogicalCanvasWidth),
                () => IsHandleCreated && !InvokeRequired && !_isPainting,
                RequestCanvasRepaint,
                PresentCompositeFrame,
                null);

            // Runs after the hosts and scroll manager exist.
            InitializeGanttChart();

            // The previous menu manager is disposed before a new one bound to this control
            // replaces it.
            _contextMenuManager?.Dispose();
            _contextMenuManager = new GanttContextMenuManager(this);

            // The canvas takes focus so keyboard shortcuts reach it.
            GanttCanvas.TabStop = true;
            // Focusing on both Click and MouseDown gives the canvas keyboard focus as soon as the
            // button goes down.
            GanttCanvas.Click += (_, _) => GanttCanvas.Focus();
            GanttCanvas.MouseDown += (_, _) => GanttCanvas.Focus();
        }

        /// <summary>
        /// Exposes the current move mode read-only; SetTaskMoveModeInternal is the method that
        /// changes it.
        /// </summary>
        internal TaskMoveMode CurrentTaskMoveMode => _taskMoveMode;

        /// <summary>Task Preset store accessor.</summary>
        internal TaskPresetService TaskPresetService => _taskPresetService;

        /// <summary>Adds a task from the preset at the clicked position.</summary>
        internal void AddTaskWithPreset(TaskPreset preset) => _commands.AddTaskAtClickedPosition(preset);

        /// <summary>Opens the preset manager dialog.</summary>
        internal void OpenPresetManager() => DialogProvider?.ManagePresets(this, _taskPresetService);

        /// <summary>Adds a task at the clicked position.</summary>
        internal void AddTaskAt() => _commands.AddTaskAtClickedPosition(null);

        /// <summary>Edits the clicked task.</summary>
        internal void EditTaskById() => _commands.EditClickedTask();

        /// <summary>Deletes the clicked or selected tasks.</summary>
        internal void DeleteTaskById() => _commands.DeleteClickedOrSelectedTasks();

        /// <summary>Parks the clicked or selected tasks to Unassigned.</summary>
        internal void ParkClickedTaskToUnassigned() => _commands.ParkClickedOrSelectedTasks();

        // Re-raise dependency service events with this control as sender.
        private void OnDependencyServiceCreated(object? sender, DependencyChangedEventArgs args) =>
            DependencyCreated?.Invoke(this, args);
        private void OnDependencyServiceDeleted(object? sender, DependencyChangedEventArgs args) =>
            DependencyDeleted?.Invoke(this, args);
        private void OnDependencyServiceTypeChanged(object? sender, DependencyChangedEventArgs args) =>
            DependencyTypeChanged?.Invoke(this, args);

        /// <summary>
        /// Switches the move mode and rebuilds the rows. The top visible row index is captured
        /// first, because the rebuild can change row heights and counts. For example, if row 12 is
        /// at the top before the switch, the scroll manager is asked to resync to row 12 after the
        /// scroll bars are updated.
        /// </summary>
        internal void SetTaskMoveModeInternal(TaskMoveMode mode)
        {
            // Anchor the top visible row across the rebuild.
            int anchorRow = _scrollSyncManager.CurrentTopRowIndex();
            _taskMoveMode = mode;
            _rowLayoutsDirty = true;
            // The overlap top task only applies in Overlap mode, so it is cleared for every other
            // mode.
            if (mode != TaskMoveMode.Overlap) _overlapTopTaskId = null;
            // The context menu's checked mode is updated to match.
            _contextMenuManager.UpdateMoveModeChecks();
            // Runs before EnsureRowLayouts, so the layouts are built from tasks that may have been
            // moved to remove overlaps.
            SerializeRowsForNonOverlapModes(mode);
            EnsureRowLayouts();
            // Grid row heights and scroll bar ranges follow the new layouts, and both must be
            // current before the vertical position is restored.
            RequestGridRowHeightSync();
            UpdateScrollBars();
            _scrollSyncManager.ResyncVerticalToRow(anchorRow);
            // Marked as a content change because the rows themselves changed, not just the view.
            InvalidateGantt(contentChanged: true);
        }

        /// <summary>In non-overlap modes, resolves row overlaps of the tasks and
        /// persists the result. Overlap mode changes nothing.</summary>
        /// <returns>True if anything was serialized and persisted.</returns>
        private bool SerializeRowsForNonOverlapModes(TaskMoveMode mode)
        {
            // Only Manual and Auto modes forbid overlapping bars on a row; every other
            // mode returns false without touching the tasks.
            if (mode is not (TaskMoveMode.Manual or TaskMoveMode.Auto)) return false;
            // In read-only mode the tasks are left as they are, even in Manual or Auto mode.
            if (_isReadOnly) return false;
            // Each task's calendar is resolved as it is processed. The returned collection holds
            // the changes the resolver made; when it is empty, nothing is persisted.
            var spawned = _rowOverlapResolver.ResolveAll(_tasks, task => ResolveTaskCalendar(task));
            if (spawned.Count == 0) return false;
            // Changes go through OnTaskDataChanged so the usual data-changed handling runs.
            OnTaskDataChanged();
            // Violations are recomputed only when they are shown, because moved rows can change
            // which links are violated.
            if (_showDependencyViolations)
                _violationCoordinator.Refresh(_tasks);
            return true;
        }
    }
}
