/*
 * Turns raw WinForms mouse events on the Gantt canvas into gestures and routes each gesture to one
 * handler: header zoom, expand toggles, dependency badges and arrows, task bar move and resize,
 * dependency-link drag, rubber-band selection, resource-break editing and context menus. A gesture
 * begins on mouse down, is updated on mouse move and is committed or cancelled on mouse up. Its
 * state lives in the drag, resize, zoom, rubber-band and break-edit helpers and in this class's
 * own dependency-drag fields, so the order of checks in each Process method decides which gesture
 * owns an event. Break editing is always checked first. Results go out through injected callbacks:
 * the selection service, cancellable OnTaskModifying previews before a commit, OnTaskModified
 * afterwards, and InvalidateGantt for repaints.
 */
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Services;
using SyncGantt.Models.Timeline;
using SkiaSharp;

namespace SyncGantt.Controls;

/// <summary>
/// Processes mouse events and routes them to the appropriate handler.
/// </summary>
internal sealed class MouseEventProcessor
{
    // Dependencies
    private readonly GanttChartRenderer _renderer;
    /// <summary>
    /// The drag and resize handlers keep the gesture in progress; their IsDragging and IsResizing
    /// flags choose the branch that ProcessMouseMove and ProcessMouseUp take.
    /// </summary>
    private readonly TaskDragHandler _taskDragHandler;
    private readonly TaskResizeHandler _taskResizeHandler;
    /// <summary>
    /// Owns the header zoom drag: it is started by a left press in the header, moved by header
    /// hover, committed on mouse up and cancelled when the pointer hovers into the body.
    /// </summary>
    private readonly ZoomManager _zoomManager;
    private readonly GanttTooltipManager _tooltipManager;
    /// <summary>
    /// SelectedTaskIds is read here to decide multi-select dragging, the rubber-band base snapshot
    /// and which tasks a context-menu request carries.
    /// </summary>
    private readonly ITaskSelectionService _selectionService;
    /// <summary>
    /// Called only from HandleDependencyDragUp, when a link drag is dropped on a different task
    /// while editing is allowed.
    /// </summary>
    private readonly IDependencyService _dependencyService;
    
    // Dependency drag state
    public bool IsDependencyDragging { get; private set; }

    /// <summary>
    /// These start and current coordinates are set on a link-drag press and updated on every move
    /// while IsDependencyDragging holds. This class never reads them back; they are exposed for the
    /// owner. ResetDependencyDragState leaves their last values in place.
    /// </summary>
    public float DependencyDragStartX { get; private set; }
    public float DependencyDragStartY { get; private set; }
    public float DependencyDragCurrentX { get; private set; }
    public float DependencyDragCurrentY { get; private set; }

    /// <summary>
    /// Holds the (predecessor id, successor id) pair of the selected arrow, or null for none. Code
    /// here that changes it also passes the new value to the renderer through
    /// SetSelectedDependency, so both stay in step.
    /// </summary>
    public (int, int)? SelectedDependency { get; set; }

    /// <summary>
    /// Multiplier from logical mouse coordinates to device pixels. It is used only for tooltip
    /// anchors and context-menu screen points; a value of exactly 1 skips the multiplication.
    /// </summary>
    public float Scale { get; set; } = 1.0f;
    /// <summary>
    /// Press point of the extend or link gesture. On release the straight-line distance from this
    /// point decides click versus drag: a press at (100,40) and a release at (103,44) give
    /// sqrt(9+16) = 5, which is not below the threshold, so it counts as a drag.
    /// </summary>
    private float _shiftClickStartX;
    private float _shiftClickStartY;
    private const float ShiftClickDistanceThreshold = 5f;

    /// <summary>의존성 드래그의 원본 작업 id. 드래그 중이 아니면 -1.</summary>
    public int DependencySourceTaskId { get; private set; } = -1;

    /// <summary>드래그가 의존성 링크 생성 후보인지.</summary>
    public bool DependencyDragCanCreateLink { get; private set; }

    // 마지막으로 호버한 의존성 마커(task id, 선행 측 여부)
    private (int, bool)? _lastHoverBadge;

    // 드래그 중 가용 리소스 하이라이트 표시 여부
    private bool _movableHighlightShown;

    // ── 러버밴드 선택 상태 ─────────────────────────────────────────

    private readonly RubberBandSelectionHandler _rubberBand = new();

    /// <summary>러버밴드 선택이 진행 중인지 여부.</summary>
    public bool IsRubberBandActive => _rubberBand.IsActive;

    /// <summary>진행 중인 러버밴드 사각형(뷰 픽셀). 비활성이면 empty.</summary>
    public SKRect RubberBandRect => _rubberBand.SelectionRect;

    /// <summary>
    /// 마우스 구성 컨테이너. 미설정 시 기본값.
    /// </summary>
    public Func<MouseShortcutSettings> GetMouseShortcuts { get; init; } = () => DefaultMouseShortcuts;

    /// <summary>
    /// 위/아래 화살표 호버 안정화기(스파이크 방지) — 마지막으로 안정된 호버 task id를 유지합니다.
    /// </summary>
    private readonly TaskHoverStabilizer _hoverStabilizer = new();

    // Pre-computed default (avoids allocating a new container on every ?? fallback).
    private static readonly MouseShortcutSettings DefaultMouseShortcuts = MouseShortcutSettings.CreateDefault();

    // Callbacks
    public required Action<bool> InvalidateGantt { get; init; }
    /// <summary>
    /// The required callbacks must be set in the object initializer. GetCurrentDisplayTasks is
    /// called anew at every use, so badge tooltips, arrow lookups, link creation and companion
    /// building each see the current task list.
    /// </summary>
    public required Func<List<GanttTask>> GetCurrentDisplayTasks { get; init; }
    /// <summary>
    /// Returns null for an unknown id; every caller here skips its work on null.
    /// </summary>
    public required Func<int, GanttTask?> FindTaskById { get; init; }
    public required Action<GanttTask> EditTask { get; init; }
    public required Action RefreshDependencyConflicts { get; init; }
    /// <summary>
    /// Optional. When it is missing, the violation tooltip falls back to a fixed text built from
    /// the dependency type; when it returns null, no tooltip is shown.
    /// </summary>
    public Func<TaskDependency, GanttTask?, GanttTask?, string>? DescribeDependencyViolation { get; init; }
    public required Action ResetTaskBindings { get; init; }
    /// <summary>
    /// When this returns true, a plain left press on a non-summary bar with links shown starts a
    /// link drag without the extend modifier.
    /// </summary>
    public Func<bool>? IsLinkModeActive { get; init; }
    public required Func<ZoomContext> CreateZoomContext { get; init; }
    public required Func<GanttContextMenuManager> GetContextMenuManager { get; init; }
    /// <summary>
    /// Read only after OnContextMenuRequested has run; the built-in menu opens only when the
    /// listener did not set Cancel and this returns true.
    /// </summary>
    public required Func<bool> GetUseBuiltInContextMenu { get; init; }
    /// <summary>
    /// Receives the clicked time, the task id (-1 for empty space) and the row resource on a body
    /// right click, before the context-menu event is raised.
    /// </summary>
    public required Action<DateTime, int, SyncGantt.Models.Resource?> SetClickInfo { get; init; }
    public required Func<int, Models.Resource?> GetResourceForRowAtY { get; init; }
    /// <summary>
    /// Built from the mouse-up Y position; one context is shared by the modify preview, the anchor
    /// commit and every companion commit of the same release.
    /// </summary>
    public required Func<int, TaskDragCommitContext> CreateDragCommitContext { get; init; }

    /// <summary>
    /// 근무면·캘린더 준수 드롭 스냅 입력. 미설정 시 스냅 비활성(<c>null</c> 반환).
    /// </summary>
    public Func<GanttTask, DragSnapContext?>? BuildDragSnapContext { get; init; }
    /// <summary>
    /// Each Process method dereferences the returned control without a null check, so it must
    /// return the canvas whenever events are routed here.
    /// </summary>
    public required Func<Control?> GetCanvas { get; init; }
    /// <summary>
    /// Read at event time, not taken from MouseEventArgs. Drag and resize store the press-time
    /// modifiers and use those stored values at commit.
    /// </summary>
    public required Func<Keys> GetModifierKeys { get; init; }
    /// <summary>
    /// Settable after construction, unlike the other callbacks. On a task double-click, setting
    /// Cancel in the arguments stops both the summary expand and the select-and-edit step.
    /// </summary>
    public Action<TaskActivatingEventArgs>? OnTaskActivating { get; set; }
    /// <summary>
    /// Checked on body hover, to pick the resize cursor, and on a bar press, before a resize can
    /// start.
    /// </summary>
    public required Func<bool> IsResizeAllowed { get; init; }
    /// <summary>
    /// Given the pointer coordinates. When it returns true, the badge, task, dependency-violation
    /// and guide-line tooltips are skipped; cursor updates and hover reporting still run.
    /// </summary>
    public Func<int, int, bool>? IsTooltipSuppressed { get; init; }

    /// <summary>
    /// 외부 편집 허용 여부(기본 true). 래퍼의 <c>IsEditingAllowed</c> 게이트(읽기 전용 등) 주입.
    /// 끄면 의존성 링크 생성·작업 이동/리사이즈·휴식 편집 등 편집 권한이 필요한 경로를 차단한다.
    /// </summary>
    public Func<bool>? IsEditingAllowed { get; init; }
    /// <summary>
    /// Called on an expand-toggle hit, in normal and break-edit modes, and on a summary
    /// double-click that was not cancelled.
    /// </summary>
    public required Action<int> ToggleTaskExpansion { get; init; }
    /// <summary>
    /// Raised after a successful resize or move commit, just before ResetTaskBindings.
    /// </summary>
    public Action? OnTaskDataChanged { get; init; }
    /// <summary>
    /// Its result for the anchor is passed to TryStartDrag and drives the highlight;
    /// BuildDragCompanions also queries it once per companion.
    /// </summary>
    public Func<GanttTask, ISet<int>>? GetMovableResources { get; init; }
    /// <summary>
    /// Invoked with null while the pointer is over the header or break editing owns the body, and
    /// with the task under the pointer during body hover.
    /// </summary>
    public Action<int?> ReportHoveredTask { get; init; }
    /// <summary>
    /// Started from ProcessMouseMove once the drag passes its threshold; MarkMovableHighlightShown
    /// lets the owner record a start made elsewhere.
    /// </summary>
    public Action<ISet<int>>? OnMovableHighlightStart { get; init; }
    public Action? OnMovableHighlightEnd { get; init; }
    /// <summary>
    /// Raised right after TryStartDrag on the press, before any movement, whether or not the drag
    /// later moves the task.
    /// </summary>
    public Action? OnTaskDragStarted { get; init; }

    // Task and timeline events
    public Action<TaskClickedEventArgs>? OnTaskClicked { get; init; }
    /// <summary>
    /// Raised for any left double-click on a bar whose task resolves, before OnTaskActivating gets
    /// a chance to cancel the follow-up action.
    /// </summary>
    public Action<TaskClickedEventArgs>? OnTaskDoubleClicked { get; init; }
    /// <summary>
    /// A cancellable preview raised only when a drag has passed its threshold or a resize offset is
    /// at least 5 px; any Cancel aborts the whole gesture.
    /// </summary>
    public Action<TaskModifyingEventArgs>? OnTaskModifying { get; init; }
    /// <summary>
    /// Raised after a commit only when the start, end or assigned resource list differs from the
    /// captured originals.
    /// </summary>
    public Action<TaskModifiedEventArgs>? OnTaskModified { get; init; }
    /// <summary>
    /// Raised for left and right clicks on an arrow, after the selection has changed.
    /// </summary>
    public Action<DependencyClickedEventArgs>? OnDependencyClicked { get; init; }
    public Action<ContextMenuRequestedEventArgs>? OnContextMenuRequested { get; init; }
    /// <summary>
    /// A right press in the header raises it at once; a left press raises it only at mouse up, when
    /// the zoom drag did not travel far enough to count as a drag.
    /// </summary>
    public Action<TimeScaleClickedEventArgs>? OnTimeScaleClicked { get; init; }
    /// <summary>
    /// Raised on a left press in empty body space and on any left press that break editing takes,
    /// when a guide line lies within 4 px.
    /// </summary>
    public Action<GuideLineClickedEventArgs>? OnGuideLineClicked { get; init; }

    // Resource break editing
    public BreakEditCoordinator? BreakEdit { get; init; }
    /// <summary>
    /// A null delegate counts as applicable; see ActiveBreakEdit for the other gates.
    /// </summary>
    public Func<bool>? IsBreakEditApplicable { get; init; }
    /// <summary>
    /// A null result means no editable row under the pointer; a press there clears the break
    /// selection and is still consumed.
    /// </summary>
    public Func<int, BreakEditRowTarget?>? ResolveBreakEditRowAtY { get; init; }
    /// <summary>
    /// Only an explicit false blocks creating a break; a missing delegate allows it.
    /// </summary>
    public Func<SyncGantt.Models.Resource, DateTime, bool>? CanBeginBreakCreate { get; init; }
    /// <summary>
    /// Raised with the committed start and end when a create gesture passes TryCommit.
    /// </summary>
    public Action<BreakCreatingEventArgs>? OnBreakCreating { get; init; }
    /// <summary>
    /// Receives the raw commit for move and both resize kinds; this class applies nothing itself.
    /// </summary>
    public Action<BreakGestureCommit>? OnBreakModifyRequested { get; init; }
    /// <summary>
    /// Raised with the hit break and the client location on a left double-click over a break in
    /// break-edit mode.
    /// </summary>
    public Action<ResourceBreakRef, Point>? OnBreakDoubleClicked { get; init; }
    /// <summary>
    /// Raised only when coordinator.Select reports that the selection changed.
    /// </summary>
    public Action<ResourceBreakRef?>? OnBreakSelectionChanged { get; init; }

    public MouseEventProcessor(
        GanttChartRenderer renderer,
        TaskDragHandler taskDragHandler,
        TaskResizeHandler taskResizeHandler,
        ZoomManager zoomManager,
        GanttTooltipManager tooltipManager,
        ITaskSelectionService selectionService,
        IDependencyService dependencyService)
    {
        _renderer = renderer;
        _taskDragHandler = taskDragHandler;
        _taskResizeHandler = taskResizeHandler;
        _zoomManager = zoomManager;
        _tooltipManager = tooltipManager;
        _selectionService = selectionService;
        _dependencyService = dependencyService;
    }

    /// <summary>
    /// Marks the movable-resource highlight as shown for the current drag.
    /// </summary>
    internal void MarkMovableHighlightShown()
    {
        // Lets an owner that showed the highlight itself stop ProcessMouseMove from starting it
        // again; the commit paths will then still raise OnMovableHighlightEnd.
        _movableHighlightShown = true;
    }
    
    /// <summary>
    /// Processes mouse down events.
    /// </summary>
    public void ProcessMouseDown(MouseEventArgs e)
    {
        // Fetched once per event and passed to every sub-handler, so cursor changes all target the
        // same control.
        var canvas = GetCanvas();

        // Break editing takes precedence. When it is active, every left press in the body is
        // consumed here, so task bars, badges, arrows and rubber band are unreachable in that
        // mode.
        if (TryHandleBreakEditMouseDown(e, canvas!))
        {
            return;
        }

        // A press whose Y equals the header height exactly matches neither the header test nor the
        // body test below, so it has no effect for either button.
        if (e.Button == MouseButtons.Left)
        {
            // Header click (zoom)
            if (e.Y < _renderer.EffectiveHeaderHeight)
            {
                // The zoom starts at the press X; ProcessMouseUp commits it or treats it as a
                // header click.
                _zoomManager.TryStartHeaderZoom(e.X);
                canvas!.Cursor = Cursors.SizeWE;
                InvalidateGantt(false);
                return;
            }

            // Body click
            if (e.Y > _renderer.EffectiveHeaderHeight)
            {
                // Hit expand toggle first (renderer's reported bounds)
                if (_renderer.TryHitExpandToggle(e.X, e.Y, out int toggleTaskId))
                {
                    // The toggle is tested before the bar hit, so a toggle drawn over a bar
                    // expands or collapses instead of starting a drag.
                    ToggleTaskExpansion(toggleTaskId);
                    return;
                }

                // Hit order is bar, then badge, then arrow, then empty space; the first match
                // handles the press and returns.
                if (_renderer.TryHitTask(e.X, e.Y, out int hitTaskId))
                {
                    // Drag threshold decides multi-select vs. dependency link creation later on mouse-up.

                    HandleTaskBarLeftDown(e, canvas!, hitTaskId);
                    return;
                }

                // Hit dependency badge before arrow (badge is in body area, not a task bar)
                if (_renderer.TryHitDependencyBadge(e.X, e.Y, out int badgeTaskId, out bool badgeIsPred))
                {
                    // A left press on a badge toggles its pin and clears task and arrow selection,
                    // with no event raised.
                    PinBadgeAndClearSelection(badgeTaskId, badgeIsPred);
                    return;
                }

                // Hit dependency arrow
                if (_renderer.TryHitDependency(e.X, e.Y, out int predId, out int succId))
                {
                    // Checked after bars and badges, so an arrow that passes under either cannot
                    // be selected there.
                    HandleDependencyArrowLeftDown(e, predId, succId);
                    return;
                }

                // Empty area: click clears selection/active badge and starts a rubber-band gesture.
                HandleEmptyAreaLeftDown(e);
            }
        }
        else if (e.Button == MouseButtons.Right && e.Y > _renderer.EffectiveHeaderHeight)
        {
            // Right presses in the body go to badge, arrow, task or empty-area context handling.
            HandleBodyRightDown(e, canvas!);
        }
        else if (e.Button == MouseButtons.Right && e.Y < _renderer.EffectiveHeaderHeight)
        {
            // A right press in the header reports the time under the pointer at once; no zoom drag
            // starts.
            OnTimeScaleClicked?.Invoke(new TimeScaleClickedEventArgs
            {
                ClickedTime = GetTimeAtX(e.X),
                Button = MouseButtons.Right,
                Location = e.Location
            });
        }
    }
    
    /// <summary>
    /// Processes mouse up events.
    /// </summary>
    public void ProcessMouseUp(MouseEventArgs e)
    {
        // Fetched once and shared by the commit helpers below.
        var canvas = GetCanvas();

        // Break editing claims the release only while its coordinator is dragging; otherwise the
        // normal commit paths run.
        if (TryHandleBreakEditMouseUp(e))
        {
            return;
        }

        // Rubber-band selection commit (drag) or empty click.
        if (_rubberBand.IsActive)
        {
            // A rubber-band release ends here, so no other commit path can run on the same
            // release.
            CommitRubberBand(e);
            canvas!.Cursor = Cursors.Default;
            return;
        }

        // Zoom finalization
        if (_zoomManager.IsHeaderZoomDragging)
        {
            // Distance is measured from the press X. A zoom drag too short to count as a drag is
            // still committed, and is also reported as a left header click.
            bool hadDrag = ZoomManager.IsZoomDragDistance(e.X - _zoomManager.HeaderDragStartX);
            _zoomManager.CommitHeaderZoom(e.X, CreateZoomContext());
            InvalidateGantt(true);

            // There is no return after the zoom branch, so a release can still reach the link,
            // resize and drag commits below, whose flags are normally clear during a zoom.
            if (!hadDrag)
            {
                OnTimeScaleClicked?.Invoke(new TimeScaleClickedEventArgs
                {
                    ClickedTime = GetTimeAtX(e.X),
                    Button = MouseButtons.Left,
                    Location = e.Location
                });
            }
        }

        // Dependency link creation finalization
        if (IsDependencyDragging) HandleDependencyDragUp(e, canvas!);

        // Resize commit
        if (_taskResizeHandler.IsResizing && _taskResizeHandler.ResizeTask != null)
        {
            // The resize commit returns, so a release never commits a resize and a move together.
            HandleResizeCommitUp(e, canvas!);
            return;
        }

        // Drag commit
        if (_taskDragHandler.IsDragging && _taskDragHandler.DragTask != null)
        {
            // Reached only when no resize was active; DragTask must be set for a commit.
            HandleDragCommitUp(e, canvas!);
        }
    }
    
    /// <summary>
    /// Processes mouse double-click events.
    /// </summary>
    public void ProcessMouseDoubleClick(MouseEventArgs e)
    {
        // Double-clicks in the header are ignored; the two presses already went through
        // ProcessMouseDown.
        if (e.Y < _renderer.EffectiveHeaderHeight)
        {
            return;
        }

        // In break-edit mode this consumes every body double-click, so task double-click handling
        // is skipped.
        if (TryHandleBreakEditDoubleClick(e))
        {
            return;
        }

        // Only left double-clicks on a bar continue; other buttons and empty space do nothing.
        if (e.Button == MouseButtons.Left && _renderer.TryHitTask(e.X, e.Y, out int taskId))
        {
            // A stale id that no longer resolves ends the double-click silently.
            GanttTask? task = FindTaskById(taskId);
            if (task != null)
            {
                // OnTaskDoubleClicked 발생
                OnTaskDoubleClicked?.Invoke(new TaskClickedEventArgs
                {
                    TaskId = task.Id,
                    Task = task,
                    Button = MouseButtons.Left,
                    Location = e.Location
                });

                // TaskActivating 이벤트 발생 (취소 가능)
                if (OnTaskActivating != null)
                {
                    // IsSummary is copied in so a listener can decide on cancelling without
                    // inspecting the task.
                    TaskActivatingEventArgs activatingArgs = new TaskActivatingEventArgs
                    {
                        TaskId = task.Id,
                        Task = task,
                        IsSummary = task.IsSummary
                    };
                    // The handler runs synchronously, and Cancel is read immediately afterwards.
                    OnTaskActivating(activatingArgs);
                    // Cancel affects only the follow-up action; OnTaskDoubleClicked has already
                    // been raised.
                    if (activatingArgs.Cancel)
                    {
                        return;
                    }
                }

                // 요약 작업은 펼침/접힘, 일반 작업은 선택 후 편집
                if (task.IsSummary)
                {
                    // Summaries expand or collapse and are never selected or edited by a
                    // double-click.
                    ToggleTaskExpansion(task.Id);
                    return;
                }

                // Selecting first makes the edited task the single current selection.
                _selectionService.Select(task);
                EditTask(task);
            }
        }
    }
    
    /// <summary>
    /// Processes mouse move events.
    /// </summary>
    public void ProcessMouseMove(MouseEventArgs e)
    {
        // Fetched once; the break-edit, tooltip and cursor paths all use this control.
        var canvas = GetCanvas();

        // An active break drag is updated here even when the pointer leaves the body, so the drag
        // follows the pointer anywhere.
        if (TryHandleBreakEditMouseMove(e, canvas!))
        {
            return;
        }

        // Task resize gesture
        if (_taskResizeHandler.IsResizing)
        {
            // Resize re-reads modifiers on every move, so pressing or releasing a key mid-gesture
            // can change its behaviour.
            _taskResizeHandler.TryUpdateModifiers(GetModifierKeys());
            // Only X matters for a resize; the offset is taken from the pointer position.
            _taskResizeHandler.UpdateResizeOffset(e.X);
            InvalidateGantt(false);
            return;
        }

        // Dependency link drag (create link by dragging from the bar body)
        if (IsDependencyDragging)
        {
            // Link drags only track the pointer; the link is decided in HandleDependencyDragUp.
            DependencyDragCurrentX = e.X;
            DependencyDragCurrentY = e.Y;
            InvalidateGantt(false);
            return;
        }

        // Task drag gesture
        if (_taskDragHandler.IsDragging)
        {
            // Both axes are passed, because a vertical move can change the target row or resource.
            _taskDragHandler.UpdateDragOffset(e.X, e.Y);
            // 드래그 임계 도달 시 한 번만 가용 리소스 하이라이트를 시작한다.
            if (MovableResourceHighlightPolicy.ShouldStartHighlight(
                    _movableHighlightShown,
                    _taskDragHandler.MovableResourceIds != null,
                    _taskDragHandler.HasReachedDragThreshold(_renderer)))
            {
                // MovableResourceIds is dereferenced only after ShouldStartHighlight has been told
                // whether it is non-null.
                OnMovableHighlightStart?.Invoke(_taskDragHandler.MovableResourceIds!);
                _movableHighlightShown = true;
            }
            InvalidateGantt(false);
            return;
        }

        // Rubber-band selection gesture (empty-area drag).
        if (_rubberBand.IsActive)
        {
            // Update runs before the threshold test, so the rectangle always reflects the latest
            // pointer position.
            _rubberBand.Update(e.X, e.Y);
            // Live preview of the selection that would commit if the user released now.
            // Below-threshold drags preview an empty selection, so the highlight and the
            // mouse-up fallback (KeepsBaseSelectionOnClick) stay consistent: a pure Ctrl click
            // keeps the current selection until the drag actually commits.
            if (_rubberBand.HasReachedThreshold(5))
            {
                // The preview uses the same composition as CommitRubberBand, so what is
                // highlighted is what a release would select.
                _renderer.PreviewSelectedIds = ComposeRubberBandSelection();
            }
            else
            {
                // Below 5 px no preview is drawn, which matches the click fallback applied on
                // release.
                _renderer.PreviewSelectedIds = null;
            }
            InvalidateGantt(false);
            return;
        }

        // Hover tooltips are requested between BeginHoverFrame and EndHoverFrame. Both the header
        // and body paths reach EndHoverFrame, while every gesture branch above returns before
        // BeginHoverFrame.
        _tooltipManager.BeginHoverFrame();

        // Unlike the press handler, a hover exactly on the header's bottom edge goes to the body
        // path.
        if (e.Y < _renderer.EffectiveHeaderHeight)
        {
            HandleHeaderHoverMove(e, canvas!);
        }
        else
        {
            HandleBodyHoverMove(e, canvas!);
        }

        _tooltipManager.EndHoverFrame(canvas!);
    }

    /// <summary>
    /// Selecting an arrow clears task selection and the active badge, so only one kind of item is
    /// highlighted at a time.
    /// </summary>
    private void HandleDependencyArrowLeftDown(MouseEventArgs e, int predId, int succId)
    {
        // The tuple is stored first and then passed to the renderer, keeping both in step.
        SelectedDependency = (predId, succId);
        _renderer.SetSelectedDependency(SelectedDependency);

        // 작업 셀렉션과 활성 배지는 초기화한다(중복 강조 방지).
        _selectionService.ClearSelection();
        _renderer.ClearActiveBadge();
        InvalidateGantt(true);

        // Notify event listener
        OnDependencyClicked?.Invoke(new DependencyClickedEventArgs
        {
            PredecessorId = predId,
            SuccessorId = succId,
            Button = MouseButtons.Left,
            Location = e.Location
        });
    }

    /// <summary>
    /// Decides what a bar-press link drag becomes: a range selection or a new finish-to-start
    /// dependency. The drag state is always reset at the end.
    /// </summary>
    private void HandleDependencyDragUp(MouseEventArgs e, Control canvas)
    {
        // Left-drag from a task body may become a dependency-link drag or a range-select gesture.
        // On mouse-up we decide by drag distance, link eligibility, and drop target.
        canvas.Cursor = Cursors.Default;

        // Distance uses the private press point, which is set together with the public start
        // coordinates.
        float screenDeltaX = e.X - _shiftClickStartX;
        float screenDeltaY = e.Y - _shiftClickStartY;
        float screenDist = (float)Math.Sqrt(screenDeltaX * screenDeltaX + screenDeltaY * screenDeltaY);

        // The drop target is hit-tested once; the result serves both the self-drop check and the
        // dependency target.
        var dropOnTask = _renderer.TryHitTask(e.X, e.Y, out int dropOnTaskId);
        // Three cases fall back to range selection: a move under 5 px, a drop back on the source
        // bar, or a drag that was never link-eligible, such as extend-clicking a summary or links
        // being hidden.
        if (screenDist < ShiftClickDistanceThreshold
            || (dropOnTask && dropOnTaskId == DependencySourceTaskId)
            || !DependencyDragCanCreateLink)
        {
            // Click (or a drag below the auto-link threshold) → extend selection to the whole
            // visible range between source and drop target.
            int endTaskId = dropOnTask ? dropOnTaskId : DependencySourceTaskId;
            // With no bar under the release, the range ends at the source task itself.
            GanttTask? endTask = FindTaskById(endTaskId);
            if (endTask != null)
            {
                // The range is extended from the selection's existing anchor to the end task; the
                // choice of anchor lies with the selection service.
                _selectionService.RangeSelectTo(endTask);
            }
        }
        else if (IsEditingAllowed?.Invoke() ?? true)
        {
            // 편집 허용 상태에서 다른 작업에 드롭 → 의존성 생성(기본 FS 0).
            if (dropOnTask)
            {
                // The full display list is passed so the service can validate the new link against
                // current tasks.
                List<GanttTask> allTasks = GetCurrentDisplayTasks();
                // Creates a finish-to-start link with zero lag as a minimum constraint. Conflicts
                // are refreshed and the chart repainted only when AddDependency reports success; a
                // drop on empty space creates nothing.
                if (_dependencyService.AddDependency(DependencySourceTaskId, dropOnTaskId, DependencyType.FS, allTasks, 0d, DependencyLagConstraint.Minimum))
                {
                    RefreshDependencyConflicts();
                    InvalidateGantt(true);
                }
            }
        }

        // Reset runs on every path, including refused or failed link creation, so the next press
        // starts clean.
        ResetDependencyDragState();
        InvalidateGantt(false);
    }

    /// <summary>Resets all dependency-drag state to its initial (non-dragging) value.</summary>
    private void ResetDependencyDragState()
    {
        // Only the flag, the eligibility and the source id are reset; the start and current
        // coordinates keep their last values.
        IsDependencyDragging = false;
        DependencyDragCanCreateLink = false;
        DependencySourceTaskId = -1;
    }

    /// <summary>
    /// Cancels an in-progress dependency-link drag. Esc must be preview-independent:
    /// the drag may not have exceeded the 5px threshold yet, so no preview line may exist.
    /// Throw-free: callable when no gesture is active (returns false).
    /// </summary>
    /// <returns>True when a drag was cancelled (caller should mark the event handled).</returns>
    public bool CancelDependencyDrag()
    {
        // With no drag active the call has no side effects.
        if (!IsDependencyDragging)
        {
            return false;
        }

        // Nothing is committed: no selection change and no dependency.
        ResetDependencyDragState();
        InvalidateGantt(true);
        return true;
    }

    /// <summary>
    /// Header hover clears the hovered task, shows the hidden-gap tooltip and drives an active
    /// header zoom drag.
    /// </summary>
    private void HandleHeaderHoverMove(MouseEventArgs e, Control canvas)
    {
        // The header holds no tasks, so hover reporting is cleared here.
        ReportHoveredTask?.Invoke(null);
        int headerHeight = _renderer.EffectiveHeaderHeight;
        // The hit-test clip spans the full canvas width and the header height only.
        var virtualClipRect = new Rectangle(0, 0, canvas.Width, headerHeight);

        // Hidden gaps are tested only when non-working time is hidden; the gap's other out values
        // are discarded.
        if (_renderer.HideNonWorking && _renderer.TryHitHiddenGapAt(e.X, virtualClipRect, out var hitGap, out _, out _, out bool isPrevBoundary))
        {
            _tooltipManager.HandleHiddenGapTooltip(
                canvas,
                e.X,
                e.Y,
                hitGap);
        }

        // The header always shows the horizontal resize cursor, signalling that dragging zooms.
        canvas.Cursor = Cursors.SizeWE;

        if (!_zoomManager.IsHeaderZoomDragging)
        {
            return;
        }

        // The canvas is repainted directly only when the zoom manager reports a change for this X.
        if (_zoomManager.HandleHeaderMouseMove(e.X))
        {
            canvas.Invalidate();
        }
    }

    /// <summary>
    /// Body hover sets the cursor, reports the hovered task, and picks one of the badge, task,
    /// dependency-violation or guide-line tooltips.
    /// </summary>
    private void HandleBodyHoverMove(MouseEventArgs e, Control canvas)
    {
        // resize 핸들 호버 시 SizeWE 커서, 요약/마일스톤 작업이나 그 외 위치에서는 Hand.
        ResizeEdge hoverEdge = ResizeEdge.None;

        // With resize disallowed, hoverEdge stays None and the cursor is always Hand.
        if (IsResizeAllowed())
        {
            hoverEdge = _renderer.GetResizeEdge(e.X, e.Y, out int resizeTaskId);
            if (hoverEdge != ResizeEdge.None)
            {
                GanttTask? hoverTask = FindTaskById(resizeTaskId);
                // Summary and effective-milestone bars cannot be resized, so their edges keep the
                // Hand cursor.
                if (hoverTask?.IsSummary == true || hoverTask?.IsMilestoneEffective == true)
                {
                    hoverEdge = ResizeEdge.None;
                }
            }
        }

        // Hand is the default body cursor even over empty space; the badge branch sets it again.
        canvas.Cursor = hoverEdge != ResizeEdge.None ? Cursors.SizeWE : Cursors.Hand;         

        // Reported before tooltip handling, so hover reporting is not affected by tooltip
        // suppression.
        int? taskIdAtPoint = _renderer.GetTaskAt(e.X, e.Y);
        ReportHoveredTask?.Invoke(taskIdAtPoint);

        // With no delegate, nothing is suppressed.
        bool tooltipSuppressed = IsTooltipSuppressed?.Invoke(e.X, e.Y) ?? false;

        // 마커 호버 → 프리뷰 갱신
        DependencyLinkStyle markerInfo = _renderer.DependencyLinkStyle;
        // Badge hit-testing runs only when the link style enables a hover preview or a hover
        // tooltip.
        if (markerInfo.BadgeHoverPreview || markerInfo.BadgeHoverTooltip)
        {
            if (_renderer.TryHitDependencyBadge(e.X, e.Y, out int hovBadgeTaskId, out bool hovIsPred))
            {
                // A badge over a resize edge still shows Hand, because this overrides the cursor
                // set above.
                canvas.Cursor = Cursors.Hand;

                (int tid, bool isPred) currentHover = (hovBadgeTaskId, hovIsPred);

                // The preview is refreshed on every move over a badge, not only when the badge
                // changes.
                if (markerInfo.BadgeHoverPreview)
                {
                    _renderer.SetBadgeHover(hovBadgeTaskId, hovIsPred);
                    InvalidateGantt(true);
                }

                // 연결 작업 툴팁 갱신 — 마커가 바뀐 경우에만 다시 구성, BadgeHoverTooltip ON일 때만
                if (markerInfo.BadgeHoverTooltip && !tooltipSuppressed)
                {
                    // Nullable tuple comparison: a move to the other side of the same task counts
                    // as a different badge and rebuilds the text.
                    bool shouldUpdate = _lastHoverBadge is null || _lastHoverBadge != currentHover;
                    if (shouldUpdate)
                    {
                        // The names come from the current display list, so links to tasks not
                        // shown are left out of the text.
                        List<string> linkedTaskNames = GetBadgeLinkedTaskNames(GetCurrentDisplayTasks(), hovBadgeTaskId, hovIsPred);
                        // A predecessor-side badge lists successors after an arrow pointing right;
                        // a successor-side badge lists predecessors after one pointing left.
                        string direction = hovIsPred ? "→" : "←";
                        string tooltipText = $"{direction} {string.Join(", ", linkedTaskNames)}";
                        _tooltipManager.HandleDependencyViolationTooltip(
                            canvas,
                            ToDeviceX(e.X),
                            ToDeviceY(e.Y),
                            tooltipText);
                    }
                    else
                    {
                        // Same badge as last time, so the existing tooltip is kept instead of
                        // being rebuilt.
                        _tooltipManager.KeepVisible(TooltipKind.DependencyViolation);
                    }
                }
                // Stored even when tooltips are off or suppressed, so turning them on later
                // compares against the real last badge.
                _lastHoverBadge = currentHover;
                // Returning here skips the task, violation and guide-line tooltips while the
                // pointer is on a badge.
                return;
            }
        }

        // 마커 호버 종료 → 프리뷰 해제
        if (_renderer.ClearBadgeHoverIfNeeded())
        {
            // Repaints only when a badge preview was actually cleared.
            InvalidateGantt(true);
        }
        // Leaving every badge forgets the last one, so returning to it rebuilds its tooltip.
        _lastHoverBadge = null;

        // Task tooltip (호버 안정화기로 위/아래 화살표 호버 시 task tooltip 표시)
        TaskTooltipRequest taskTooltipRequest = _renderer.TaskTooltipRequest;
        // Null means no task tooltip target, which unlocks the dependency and guide-line tooltips
        // below.
        int? tooltipTaskId;
        // The stabilizer is given a bounds lookup that reports the nearest bar rectangle for an
        // id, and returns the last stable task to keep the tooltip from flickering.
        if (taskTooltipRequest.Enabled && !tooltipSuppressed)
        {
            // 위/아래 화살표 호버 안정화: 마지막으로 안정된 task에 고정해 스파이크 방지.
            tooltipTaskId = _hoverStabilizer.Resolve(
                taskIdAtPoint,
                e.X,
                e.Y,
                (int id, float x, float y, out SKRect r) => _renderer.TryGetTaskBoundsNearest(id, x, y, out r));
        }
        else
        {
            // With task tooltips off or suppressed, the stabilizer is cleared so stale state is
            // not used later.
            _hoverStabilizer.Reset();
            tooltipTaskId = taskIdAtPoint;
        }

        // 의존성 선 위반 툴팁 (선 호버 시, task 영역 밖에서만)
        if (tooltipTaskId is null && !tooltipSuppressed && _renderer.TryHitDependency(e.X, e.Y, out int hovPredId, out int hovSuccId))
        {
            // Violation tooltips are looked for only when no task tooltip target exists and an
            // arrow is under the pointer.
            List<GanttTask> displayTasks = GetCurrentDisplayTasks();
            // The first link in display order with the same predecessor and successor ids is used,
            // even if several exist.
            TaskDependency? hovDep = displayTasks.SelectMany(t => t.DependencyLinks)
                .FirstOrDefault(d => d.PredecessorId == hovPredId && d.SuccessorId == hovSuccId);
            // Arrows without a violation show no tooltip.
            if (hovDep is not null && hovDep.IsViolated)
            {
                // Both ends are looked up in the display list; an end not shown stays null and is
                // passed on as null to the describer.
                GanttTask? predTask = null;
                GanttTask? succTask = null;
                foreach (var t in displayTasks)
                {
                    if (t.Id == hovDep.PredecessorId) predTask = t;
                    else if (t.Id == hovDep.SuccessorId) succTask = t;
                }

                // The describer receives the dependency and both possibly-null tasks.
                string textcontent = DescribeDependencyViolation is not null
                    ? DescribeDependencyViolation(hovDep, predTask, succTask)
                    : $"{hovDep.Type} 의존성 위반";
                // A null text from the describer means no tooltip.
                if (textcontent != null)
                {
                    _tooltipManager.HandleDependencyViolationTooltip(
                        canvas,
                        ToDeviceX(e.X),
                        ToDeviceY(e.Y),
                        textcontent);
                }
            }
        }

        // Cancel a header zoom drag that left the header area
        if (_zoomManager.IsHeaderZoomDragging)
        {
            // A header zoom drag that reaches the body is cancelled rather than committed.
            _zoomManager.CancelHeaderZoomIfActive();
            canvas.Invalidate();
        }

        // Requires the feature on, no suppression and a resolved id; an id that no longer resolves
        // shows nothing.
        if (taskTooltipRequest.Enabled && !tooltipSuppressed && tooltipTaskId is { } hoverTaskId)
        {
            GanttTask? hoverTask = FindTaskById(hoverTaskId);
            if (hoverTask != null)
            {
                _tooltipManager.HandleTaskTooltip(
                    canvas,
                    ToDeviceX(e.X),
                    ToDeviceY(e.Y),
                    hoverTask,
                    hoverTaskId,
                    taskTooltipRequest);
            }
        }

        // 가이드 라인 툴팁 (task 영역 밖에서만)
        if (tooltipTaskId is null && !tooltipSuppressed)
        {
            // Pixel tolerance for guideline tooltip (in DIP units)
            const float tolerance = 4f;
            // The same 4 px tolerance is used for click notification in NotifyGuideLineClicked.
            GuideLine? guideLine = _renderer.GetGuideLineAt(e.X, e.Y, tolerance);
            
            if (guideLine != null)
            {
                // Shown only when no task tooltip target exists, so task tooltips take priority
                // over guide lines.
                _tooltipManager.HandleGuideLineTooltip(
                    canvas,
                    ToDeviceX(e.X),
                    ToDeviceY(e.Y),
                    FormatGuideLineTooltip(guideLine));
            }
        }
    }

    /// <summary>
    /// 가이드라인 툴팁 텍스트. 날짜만 지정된 줄(시각 00:00)은 날짜만, 시각이 있으면 "날짜 시각" 형식.
    /// </summary>
    private static string FormatGuideLineTooltip(GuideLine line)
    {
        // A midnight time of day prints the date only; any other time adds hours and minutes in
        // 24-hour form.
        string dateText = line.Date.TimeOfDay == TimeSpan.Zero
            ? line.Date.ToString("yyyy-MM-dd")
            : line.Date.ToString("yyyy-MM-dd HH:mm");
        // An empty or null label leaves just the date; otherwise the label goes on the first line
        // and the date on the second.
        return string.IsNullOrEmpty(line.Label)
            ? dateText
            : $"{line.Label}\n{dateText}";
    }

    /// <summary>
    /// 마커 호버로 툴팁을 띄울 때, 반대쪽 task 이름들을 수집한다 (중복 제거).
    /// 선행 측 마커(→)는 badgeTaskId 작업이 선행인 모든 후행 task,
    /// 후행 측 마커(←)는 badgeTaskId 작업이 후행인 모든 선행 task를 반환한다.
    /// 원본 <paramref name="allTasks"/> 순서를 유지하되 식별자 중복은 제거한다.
    /// </summary>
    private static List<string> GetBadgeLinkedTaskNames(IList<GanttTask> allTasks, int badgeTaskId, bool isPredSide)
    {
        // The first pass finds the first task with the badge's id and collects the ids at the
        // other end of its links. Links 3→7, 3→9 and 3→7 on task 3 on the predecessor side give
        // {7, 9}.
        var linkedIds = new HashSet<int>();

        foreach (var task in allTasks)
        {
            if (task.Id != badgeTaskId)
            {
                continue;
            }

            // Only the badge task's own DependencyLinks are scanned; links stored only on other
            // tasks are not seen.
            foreach (var link in task.DependencyLinks)
            {
                if (isPredSide && link.PredecessorId == badgeTaskId)
                {
                    linkedIds.Add(link.SuccessorId);
                }
                else if (!isPredSide && link.SuccessorId == badgeTaskId)
                {
                    linkedIds.Add(link.PredecessorId);
                }
            }

            // Stops after the first task with this id; duplicate ids are not scanned.
            break;
        }

        var names = new List<string>(linkedIds.Count);
        // The second pass walks the display order, so names appear in list order rather than link
        // order.
        foreach (var task in allTasks)
        {
            // Remove returns true once per id, so a task listed twice contributes its name only
            // once.
            if (linkedIds.Remove(task.Id))
            {
                names.Add(task.Name);
            }

            // Exits as soon as every linked id has been found; ids not in the list are simply left
            // out.
            if (linkedIds.Count == 0)
            {
                break;
            }
        }

        return names;
    }

    /// <summary>
    /// Clears every body-hover side effect (badge preview, last badge, stabilizer, header zoom
    /// drag, tooltip) when break editing takes over the pointer.
    /// </summary>
    private void ResetBodyHoverTransients(Control canvas)
    {
        if (_renderer.ClearBadgeHoverIfNeeded())
        {
            InvalidateGantt(true);
        }
        _lastHoverBadge = null;
        _hoverStabilizer.Reset();

        // Same cancellation as in body hover, so break mode cannot leave a zoom drag hanging.
        if (_zoomManager.IsHeaderZoomDragging)
        {
            _zoomManager.CancelHeaderZoomIfActive();
            canvas.Invalidate();
        }

        _tooltipManager.Hide(canvas);
    }

    /// <summary>
    /// Handles a left press on empty body space: guide-line notice, rubber-band start, and badge
    /// and arrow unfocus.
    /// </summary>
    private void HandleEmptyAreaLeftDown(MouseEventArgs e)
    {
        // Guideline body click — notify listener before clearing the selection.
        NotifyGuideLineClicked(e);

        // 러버밴드 후보 드래그 시작(빈 영역). 임계 미달에서 떼면 mouse-up에서 수식키 종류에 따라
        // 현재 선택을 유지하거나 비운다. 거리 임계는 mouse-move에서 산정한다.
        Keys modifiers = GetModifierKeys();
        // Both the press-time modifiers and the selection at that moment are snapshotted;
        // composing the final selection uses these, not the live state.
        _rubberBand.Start(e.X, e.Y, modifiers, _selectionService.SelectedTaskIds);

        // Empty-area click clears active badge and selected dependency.
        _renderer.ClearActiveBadge();
        // Compared first so an already clear selection causes no renderer call.
        if (SelectedDependency != null)
        {
            SelectedDependency = null;
            _renderer.SetSelectedDependency(null);
        }
    }

    private void NotifyGuideLineClicked(MouseEventArgs e)
    {
        // The 4 px tolerance matches the guide-line hover tooltip.
        const float tolerance = 4f;
        GuideLine? guideLine = _renderer.GetGuideLineAt(e.X, e.Y, tolerance);
        if (guideLine == null)
        {
            return;
        }

        OnGuideLineClicked?.Invoke(new GuideLineClickedEventArgs
        {
            GuideLine = guideLine,
            Button = MouseButtons.Left,
            Location = e.Location
        });
    }

    /// <summary>
    /// 러버밴드 드래그를 커밋합니다. 임계 이상이면 교차 작업을 선택하고, 임계 미달(빈 영역 클릭)이면 수식키에 따라
    /// 현재 선택 유지 또는 선택 해제를 수행합니다. 상태는 항상 리셋됩니다.
    /// </summary>
    private void CommitRubberBand(MouseEventArgs e)
    {
        // The 5 px test matches the preview threshold in ProcessMouseMove, so the commit matches
        // what was shown.
        if (_rubberBand.HasReachedThreshold(5))
        {
            HashSet<int> composed = ComposeRubberBandSelection();
            if (composed.Count == 0)
            {
                // A qualifying drag that composes to nothing clears the selection instead of
                // keeping it.
                _selectionService.ClearSelection();
            }
            else
            {
                // Ids that no longer resolve are dropped silently instead of failing.
                var selectedTasks = new List<GanttTask>(composed.Count);
                foreach (int taskId in composed)
                {
                    GanttTask? task = FindTaskById(taskId);
                    if (task != null)
                    {
                        selectedTasks.Add(task);
                    }
                }

                // The composed set replaces the selection in one call.
                _selectionService.SetSelection(selectedTasks);
            }
        }
        else if (!RubberBandSelectionHandler.KeepsBaseSelectionOnClick(_rubberBand.StartModifiers, GetMouseShortcuts()))
        {
            // A click below threshold clears the selection unless the press-time modifiers are
            // configured to keep it.
            _selectionService.ClearSelection();
        }

        // Cancel clears the rectangle and preview and repaints; its return value is not needed
        // here.
        CancelRubberBand();
    }

    /// <summary>
    /// 진행 중인 러버밴드 드래그를 취소합니다(Esc 등). 비활성 상태에서 호출돼도 예외 없이 false를 반환합니다.
    /// </summary>
    /// <returns>러버밴드가 취소되면 true, 비활성이었으면 false.</returns>
    public bool CancelRubberBand()
    {
        // Lets Esc handling call this without checking state first.
        if (!_rubberBand.IsActive)
        {
            return false;
        }

        // Only the gesture and preview are dropped; the selection is untouched.
        _rubberBand.Cancel();
        _renderer.PreviewSelectedIds = null;
        InvalidateGantt(true);
        return true;
    }

    /// <summary>
    /// 러버밴드 드래그 시 시작 시점 선택 스냅숏과 사각형 안 작업을 수식키에 따라 합성합니다.
    /// 실제 선택 상태는 건드리지 않습니다.
    /// </summary>
    private HashSet<int> ComposeRubberBandSelection()
    {
        // The renderer's select mode decides whether touching or fully enclosed bars are swept.
        List<int> swept = _renderer.GetTaskIdsInRect(_rubberBand.SelectionRect, _renderer.RubberBandSelectMode);
        return RubberBandSelectionHandler.ComposeSelection(
            _rubberBand.BaseSelectionSnapshot,
            swept,
            _rubberBand.StartModifiers,
            GetMouseShortcuts());
    }

    /// <summary>
    /// Handles a left press on a bar: a link drag, a toggle, a summary select, a resize or a move,
    /// chosen in that order.
    /// </summary>
    private void HandleTaskBarLeftDown(MouseEventArgs e, Control canvas, int taskId)
    {
        // A stale id resolves to null and the press does nothing.
        GanttTask? task = FindTaskById(taskId);
        if (task != null)
        {
            // Raised before any gesture decision, for every bar press, even in read-only mode.
            OnTaskClicked?.Invoke(new TaskClickedEventArgs
            {
                TaskId = task.Id,
                Task = task,
                Button = MouseButtons.Left,
                Location = e.Location
            });

            // A bar press always drops the arrow selection.
            ClearSelectedDependencyIfAny();

            Keys modifiers = GetModifierKeys();
            // A missing gate means editing is allowed.
            bool isEditingAllowed = IsEditingAllowed?.Invoke() ?? true;

            bool isLinkModeActive = IsLinkModeActive?.Invoke() ?? false;
            // Link gestures need links shown and a non-summary source.
            bool linkGestureEligible = _renderer.ShowDependencyLinks && !task.IsSummary;

            MouseShortcutSettings shortcuts = GetMouseShortcuts();
            // Read once here; at mouse up the drag commit re-checks it against the stored
            // modifiers.
            bool toggling = shortcuts.IsHeld(MouseModifierRole.ToggleSelection, modifiers);

            // Starts even when editing is disallowed, because link creation is gated at mouse up;
            // an extend drag from a summary is not link-eligible and becomes a range selection.
            if (shortcuts.IsHeld(MouseModifierRole.ExtendSelection, modifiers) || (isLinkModeActive && linkGestureEligible))
            {
                IsDependencyDragging = true;
                DependencyDragCanCreateLink = linkGestureEligible;
                DependencySourceTaskId = task.Id;
                DependencyDragStartX = e.X;
                DependencyDragStartY = e.Y;
                DependencyDragCurrentX = e.X;
                DependencyDragCurrentY = e.Y;
                _shiftClickStartX = e.X;
                _shiftClickStartY = e.Y;

                SelectedDependency = null;
                _renderer.SetSelectedDependency(null);
                // The cross cursor signals a possible link; otherwise the default cursor shows the
                // press acts as a range selection.
                canvas.Cursor = linkGestureEligible ? Cursors.Cross : Cursors.Default;
                return;
            }

            // An immediate toggle happens only in read-only mode or on summaries. For editable
            // normal bars the toggle waits until mouse up, so a drag can still move the whole
            // selection.
            if (toggling && (!isEditingAllowed || task.IsSummary))
            {
                _selectionService.ToggleSelect(task);
                return;
            }

            // 요약 작업은 이동/리사이즈 대상이 아니므로 단일 선택만 합니다.
            if (task.IsSummary)
            {
                // Summaries get a single selection and no drag or resize.
                _selectionService.Select(task);
                InvalidateGantt(true);
                return;
            }

            // 다중 선택 유지 정책: 이미 선택된 작업을 누르면 선택 축소를 미룬다(일괄 이동 대비).
            bool deferSelectionCollapse = MultiSelectDragPlan.ShouldDeferSelectionCollapse(
                isEditingAllowed, toggling, _selectionService.SelectedTaskIds.Contains(task.Id));
            // When collapsing is deferred, the existing multi-selection stays in place so the drag
            // can carry every selected task.
            if (!deferSelectionCollapse)
            {
                _selectionService.Select(task);
            }

            // 읽기 모드 — 리사이즈/드래그 모두 비허용
            if (isEditingAllowed)
            {
                // Resize is offered only without the toggle modifier, when allowed, and on
                // non-milestone bars.
                ResizeEdge resizeEdge = !toggling && IsResizeAllowed() && !task.IsMilestoneEffective
                    ? _renderer.GetResizeEdge(e.X, e.Y, out _)
                    : ResizeEdge.None;
                if (resizeEdge != ResizeEdge.None)
                {
                    // A resize acts on one task, so a deferred multi-selection is collapsed to it
                    // now.
                    if (deferSelectionCollapse)
                    {
                        _selectionService.Select(task);
                    }
                    // The press-time modifiers are stored with the resize for the modify events.
                    _taskResizeHandler.TryStartResize(task, e.X, resizeEdge, modifiers);
                    canvas.Cursor = Cursors.SizeWE;
                    return;
                }

                // Null when no provider is set; the highlight is then never started.
                ISet<int>? movableIds = GetMovableResources?.Invoke(task);

                // 클릭점의 표시 막대 rect를 구해 드래그 시작에 전달한다.
                // 찾지 못하면 빈 rect가 전달된다.
                _renderer.TryGetTaskBoundsNearest(task.Id, e.X, e.Y, out SKRect barBounds);
                // Starts the move with the scroll offsets, the bar rectangle at the press point
                // (empty if not found), an optional snap context, the modifiers and the companions
                // for a multi-task move.
                _taskDragHandler.TryStartDrag(
                    task, e.X, e.Y, movableIds,
                    _renderer.ScrollX, _renderer.ScrollY,
                    barBounds.Left, barBounds.Top, barBounds.Height, barBounds.Width, 
                    BuildDragSnapContext?.Invoke(task), modifiers,
                    BuildDragCompanions(task, e.X, e.Y));

                // The highlight flag is reset so this drag can start its own highlight once.
                _movableHighlightShown = false;
                canvas.Cursor = Cursors.SizeAll;

                // Raised on the press, before the drag threshold is known to be reached.
                OnTaskDragStarted?.Invoke();
            }
        }
    }

    /// <summary>
    /// 앵커와 같은 이동량으로 컴패니언을 커밋하고, 변경된 작업마다 TaskModified를 발생시킵니다.
    /// </summary>
    private void CommitDragCompanions(
        IReadOnlyList<DragCompanion> companions,
        GanttTask anchor,
        DateTime anchorOriginalStart,
        TaskDragCommitContext context,
        Keys gestureModifiers)
    {
        // The offset is measured on the committed anchor: if its start moved from 09:00 to 11:30,
        // the delta is 2.5 hours and every companion is shifted by it.
        TimeSpan delta = anchor.StartDate - anchorOriginalStart;
        // The anchor's new resource is passed so companions that shared its resource can follow
        // it.
        SyncGantt.Models.Resource? anchorResource = anchor.GetResource(context.DisplayResources);

        foreach (DragCompanion companion in companions)
        {
            // Each companion is committed before its change check, so the event reflects the final
            // values.
            MultiSelectDragPlan.CommitCompanion(companion, delta, anchorResource, context);
            // The captured originals of each companion are the baseline; unchanged companions
            // raise nothing.
            RaiseModifiedIfChanged(
                companion.Task, TaskModificationKind.Move,
                companion.OriginalStart, companion.OriginalEnd, companion.OriginalResourceIds, gestureModifiers);
        }
    }

    /// <summary>
    /// 갱신 후 시간/리소스가 바뀐 경우 TaskModified를 발생시킵니다.
    /// </summary>
    private void RaiseModifiedIfChanged(
        GanttTask task,
        TaskModificationKind kind,
        DateTime oldStart,
        DateTime oldEnd,
        IReadOnlyList<int> oldResourceIds,
        Keys modifiers)
    {
        // With no listener, the change comparison is skipped entirely.
        if (OnTaskModified == null)
        {
            return;
        }

        // The resource list is copied once and reused for both the comparison and the event.
        var newResourceIds = task.AssignedResourceIds.ToList();
        // SequenceEqual is order-sensitive, so the same ids in a different order count as a
        // change.
        if (task.StartDate == oldStart && task.EndDate == oldEnd && oldResourceIds.SequenceEqual(newResourceIds))
        {
            return;
        }

        // The old and new resource lists are both included, so a listener can compare
        // reassignments.
        OnTaskModified(new TaskModifiedEventArgs
        {
            TaskId = task.Id,
            Task = task,
            Kind = kind,
            OldStart = oldStart,
            OldEnd = oldEnd,
            NewStart = task.StartDate,
            NewEnd = task.EndDate,
            OldResourceIds = oldResourceIds,
            NewResourceIds = newResourceIds,
            Modifiers = modifiers
        });
    }

    /// <summary>
    /// 일괄 이동 컴패니언을 구성합니다: 선택 집합이 2건 이상이고 앵커를 포함할 때만,
    /// 각 표시 rect는 <see cref="GanttChartRenderer.TryGetTaskBoundsNearest"/>로 산출합니다.
    /// </summary>
    internal IReadOnlyList<DragCompanion> BuildDragCompanions(GanttTask anchor, float anchorX, float anchorY)
    {
        // Read at drag start; the companions are fixed for the whole gesture.
        ISet<int> selectedIds = _selectionService.SelectedTaskIds;
        // 1건(단일) 또는 앵커 미포함 — 일괄 이동 비적용.
        if (selectedIds.Count < 2 || !selectedIds.Contains(anchor.Id))
        {
            // A single selection, or a press on an unselected bar, moves only the anchor.
            return Array.Empty<DragCompanion>();
        }

        // The bounds lookup yields null when a companion's bar cannot be located near the anchor
        // point.
        return MultiSelectDragPlan.BuildCompanions(
            anchor,
            selectedIds,
            GetCurrentDisplayTasks(),
            (int id) => _renderer.TryGetTaskBoundsNearest(id, anchorX, anchorY, out var r) ? r : null,
            t => GetMovableResources?.Invoke(t));
    }

    /// <summary>
    /// Commits a resize: optional cancellable preview, then commit, change event, data-changed
    /// notice and rebinding.
    /// </summary>
    private void HandleResizeCommitUp(MouseEventArgs e, Control canvas)
    {
        // Non-null here because ProcessMouseUp checked ResizeTask before calling.
        GanttTask resizeTask = _taskResizeHandler.ResizeTask!;
        // A left edge changes the start; any other edge counts as an end resize.
        TaskModificationKind kind = _taskResizeHandler.Edge == ResizeEdge.Left
            ? TaskModificationKind.ResizeStart
            : TaskModificationKind.ResizeEnd;
        DateTime originalStart = _taskResizeHandler.OriginalStart;
        DateTime originalEnd = _taskResizeHandler.OriginalEnd;
        Keys gestureModifiers = _taskResizeHandler.GestureModifiers;

        // One context serves both calendar resolution for the preview and the commit.
        TaskDragCommitContext commitContext = CreateDragCommitContext(e.Y);

        // Preview the proposed dates so a listener can validate/cancel.
        if (OnTaskModifying != null && Math.Abs(_taskResizeHandler.CurrentResizeOffset) >= 5)
        {
            // The task's own calendar is used so the preview dates match what the commit would
            // produce.
            IWorkCalendarService calendar = commitContext.ResolveCalendar(resizeTask);
            (DateTime proposedStart, DateTime proposedEnd) = _taskResizeHandler.GetPreviewDates(_renderer, calendar);

            var resizeArgs = new TaskModifyingEventArgs
            {
                TaskId = resizeTask.Id,
                Task = resizeTask,
                Kind = kind,
                OriginalStart = originalStart,
                OriginalEnd = originalEnd,
                ProposedStart = proposedStart,
                ProposedEnd = proposedEnd,
                OriginalResourceIds = resizeTask.AssignedResourceIds.ToList(),
                Modifiers = gestureModifiers
            };

            // The listener may set Cancel to reject the proposed dates.
            OnTaskModifying(resizeArgs);

            if (resizeArgs.Cancel)
            {
                // Cancel restores the gesture without committing anything, and no modified event
                // follows.
                _taskResizeHandler.CancelResize();
                canvas.Cursor = Cursors.Default;
                InvalidateGantt(true);
                return;
            }
        }

        // A commit that reports false ends quietly, with no modified or data-changed notice.
        if (!_taskResizeHandler.CommitResize(commitContext))
        {
            canvas.Cursor = Cursors.Default;
            InvalidateGantt(true);
            return;
        }

        // The old resource ids are taken after the commit, so only date changes can raise the
        // event here.
        RaiseModifiedIfChanged(
            resizeTask, kind, originalStart, originalEnd,
            resizeTask.AssignedResourceIds.ToList(), gestureModifiers);

        // Raised before ResetTaskBindings so listeners see the data before rebinding.
        OnTaskDataChanged?.Invoke();
        ResetTaskBindings();

        canvas.Cursor = Cursors.Default;
        InvalidateGantt(true);
    }

    /// <summary>
    /// Commits a move: optional cancellable preview for the anchor and each companion, then anchor
    /// commit, companion commits and one deferred conflict refresh.
    /// </summary>
    private void HandleDragCommitUp(MouseEventArgs e, Control canvas)
    {
        // Non-null here because ProcessMouseUp checked DragTask before calling.
        GanttTask dragTask = _taskDragHandler.DragTask!;
        DateTime originalStart = _taskDragHandler.DragOriginalStart;
        DateTime originalEnd = _taskDragHandler.DragOriginalEnd;
        // Captured before the commit, which may reassign resources.
        List<int> originalResourceIds = dragTask.AssignedResourceIds.ToList();
        Keys gestureModifiers = _taskDragHandler.GestureModifiers;
        // The companion list is read before the commit, so cancellation and commit use the same
        // set.
        IReadOnlyList<DragCompanion> companions = _taskDragHandler.Companions;
        // Captured so the highlight can be ended after the flag is reset.
        bool movableHighlightShowing = _movableHighlightShown;

        // Built from the release Y, which identifies the drop row.
        TaskDragCommitContext commitContext = CreateDragCommitContext(e.Y);

        // Preview the proposed move before committing so a listener can validate/cancel
        // (e.g. forced-dependency check). Only previewed when actually dragging.
        if (OnTaskModifying != null && _taskDragHandler.HasReachedDragThreshold(_renderer))
        {
            (DateTime proposedStart, DateTime proposedEnd) = _taskDragHandler.GetProposedDates(_renderer);
            // The drop-target resource is resolved once and reused for companions that share the
            // anchor's resource.
            SyncGantt.Models.Resource? proposedResource = commitContext.ResolveDropTargetResource();
            var moveArgs = new TaskModifyingEventArgs
            {
                TaskId = dragTask.Id,
                Task = dragTask,
                Kind = TaskModificationKind.Move,
                OriginalStart = originalStart,
                OriginalEnd = originalEnd,
                ProposedStart = proposedStart,
                ProposedEnd = proposedEnd,
                OriginalResourceIds = originalResourceIds,
                ProposedResource = proposedResource,
                Modifiers = gestureModifiers
            };

            // The anchor is asked first; if it cancels, no companion is asked.
            OnTaskModifying(moveArgs);

            // Mirror the anchor's gate onto each companion (same delta) so listener
            // cancellation is global.
            TimeSpan delta = proposedStart - originalStart;
            // Tracks whether any listener has cancelled so far.
            bool anyCancelled = moveArgs.Cancel;
            // The loop stops at the first cancel, so later companions are never asked.
            foreach (DragCompanion companion in companions)
            {
                if (anyCancelled)
                {
                    break;
                }

                // Each companion's proposal is its original range shifted by the anchor's delta;
                // ProposedResource is null unless it shared the anchor's resource.
                var companionArgs = new TaskModifyingEventArgs
                {
                    TaskId = companion.Task.Id,
                    Task = companion.Task,
                    Kind = TaskModificationKind.Move,
                    OriginalStart = companion.OriginalStart,
                    OriginalEnd = companion.OriginalEnd,
                    ProposedStart = companion.OriginalStart + delta,
                    ProposedEnd = companion.OriginalEnd + delta,
                    OriginalResourceIds = companion.OriginalResourceIds,
                    ProposedResource = companion.SharesAnchorResource ? proposedResource : null,
                    Modifiers = gestureModifiers
                };

                // Same handler as the anchor's, once per companion.
                OnTaskModifying(companionArgs);
                // Only the latest answer is kept, which is enough because any earlier cancel has
                // already stopped the loop.
                anyCancelled = companionArgs.Cancel;
            }

            if (anyCancelled)
            {
                // A cancelled preview moves nothing, neither anchor nor companions.
                _taskDragHandler.CancelDrag();

                // 가용 리소스 하이라이트는 취소 경로에서도 반드시 종료한다.
                if (movableHighlightShowing)
                {
                    // The highlight is ended on the cancel path as well, so it never outlives the
                    // drag.
                    OnMovableHighlightEnd?.Invoke();
                }
                // Reset so the next drag can start the highlight again.
                _movableHighlightShown = false;

                canvas.Cursor = Cursors.Default;
                InvalidateGantt(true);
                return;
            }
        }

        // With companions, the conflict refresh is deferred until the last companion has
        // committed.
        bool hasCompanions = companions.Count > 0;
        // With companions, the anchor's commit skips the conflict refresh until every companion
        // has moved.
        commitContext.DeferConflictRefresh = hasCompanions;

        // Returns false when nothing moved, which happens on a plain click.
        bool moved = _taskDragHandler.CommitDrag(commitContext);

        // 가용 리소스 하이라이트 종료 - 커밋 성공 / 무변화 모두 무조건 소거.
        if (movableHighlightShowing)
        {
            // Ends the highlight whether or not the drag moved anything.
            OnMovableHighlightEnd?.Invoke();
        }
        _movableHighlightShown = false;

        // A press and release without movement is treated as a click.
        if (!moved)
        {
            // A plain click (no move) collapses the selection at mouse-up, or toggles the
            // task when the toggle modifier was held.
            if (GetMouseShortcuts().IsHeld(MouseModifierRole.ToggleSelection, gestureModifiers))
            {
                // The toggle modifier held at press time toggles this task's membership.
                _selectionService.ToggleSelect(dragTask);
            }
            else
            {
                // Without it, a click collapses any deferred multi-selection to this task.
                _selectionService.Select(dragTask);
            }

            canvas.Cursor = Cursors.Default;
            InvalidateGantt(true);
            return;
        }

        // The anchor's change event fires before any companion is committed.
        RaiseModifiedIfChanged(
            dragTask, TaskModificationKind.Move, originalStart, originalEnd, originalResourceIds, gestureModifiers);

        if (hasCompanions)
        {
            // Companions follow the committed anchor's actual delta, which can differ from the
            // preview delta.
            CommitDragCompanions(companions, dragTask, originalStart, commitContext, gestureModifiers);
            // Re-enabled before the manual refresh so the context returns to its normal state.
            commitContext.DeferConflictRefresh = false;
            // One refresh covers the anchor and all companions.
            commitContext.OnRefreshDependencyConflicts();
        }

        // Raised once per gesture, after all tasks have moved.
        OnTaskDataChanged?.Invoke();
        ResetTaskBindings();

        canvas.Cursor = Cursors.Default;
        InvalidateGantt(true);
    }

    // ── 휴식 편집 ─────────────────────────────────────────

    private BreakEditCoordinator? ActiveBreakEdit
    {
        // Break editing counts as active only when a coordinator exists, is enabled, is applicable
        // and editing is allowed. Move and up use BreakEdit directly, so a gesture already
        // underway can finish when a gate changes.
        get
        {
            BreakEditCoordinator? coordinator = BreakEdit;
            if (coordinator == null
                || !coordinator.IsEnabled
                || !(IsBreakEditApplicable?.Invoke() ?? true)
                || !(IsEditingAllowed?.Invoke() ?? true))
            {
                return null;
            }
            return coordinator;
        }
    }

    /// <summary>
    /// Strictly below the header; a Y equal to the header height is not body.
    /// </summary>
    private bool IsBodyY(int y) => y > _renderer.EffectiveHeaderHeight;

    /// <summary>
    /// Converts a date to a view X with a zero origin and at least 1 pixel per unit, for break
    /// hit-testing.
    /// </summary>
    private float BreakDateToX(DateTime date) =>
        TimelineScaleExtensions.DateToPixel(
            _renderer.CurrentScale, date, 0f, Math.Max(1, _renderer.EffectivePixelsPerUnit), _renderer.ScrollX);

    /// <summary>
    /// Takes every left press in the body while break editing is active, even when nothing is hit.
    /// </summary>
    private bool TryHandleBreakEditMouseDown(MouseEventArgs e, Control canvas)
    {
        BreakEditCoordinator? coordinator = ActiveBreakEdit;
        if (coordinator == null || e.Button != MouseButtons.Left || !IsBodyY(e.Y))
        {
            return false;
        }

        // The expand toggle stays usable in break-edit mode.
        if (_renderer.TryHitExpandToggle(e.X, e.Y, out int toggleTaskId))
        {
            ToggleTaskExpansion(toggleTaskId);
            return true;
        }

        // Guide-line clicks are still reported in break-edit mode.
        NotifyGuideLineClicked(e);
        // Clears any badge or arrow focus so it cannot compete with the break selection.
        ClearBadgeAndDependencyFocus();

        // The pressed time is computed once for the hit test and for any new gesture.
        DateTime time = GetTimeAtX(e.X);
        // No editable row under the pointer: the break selection is cleared and the press is
        // consumed.
        if (ResolveBreakEditRowAtY?.Invoke(e.Y) is not { } row)
        {
            SelectBreak(coordinator, null);
            return true;
        }

        // Breaks are hit within 6 px using BreakDateToX; the hit kind picks a move or an edge
        // resize.
        if (coordinator.HitTest(row.Resource.Id, time, e.X, BreakDateToX, 6f) is { } hit)
        {
            var target = new ResourceBreakRef(row.Resource, hit.Break);
            SelectBreak(coordinator, target);
            if (hit.Kind == BreakGestureKind.Move)
            {
                // Move and resize both receive the row, the target, the press X and the time.
                coordinator.BeginMove(row, target, e.X, time);
            }
            else
            {
                coordinator.BeginResize(row, target, hit.Kind, e.X, time);
            }
            // The cursor matches the chosen gesture: move or horizontal resize.
            canvas.Cursor = hit.Kind == BreakGestureKind.Move ? Cursors.SizeAll : Cursors.SizeWE;
            return true;
        }

        // A press off any break clears the break selection before a new one is created.
        SelectBreak(coordinator, null);
        // A blocked create still consumes the press, so no task gesture starts.
        if (CanBeginBreakCreate?.Invoke(row.Resource, time) == false)
        {
            return true;
        }

        // Starts a create gesture anchored at the pressed time.
        coordinator.Begin(row, e.X, time);
        return true;
    }

    private bool TryHandleBreakEditMouseMove(MouseEventArgs e, Control canvas)
    {
        // Uses BreakEdit directly, so an active drag keeps updating even if the gates in
        // ActiveBreakEdit turn false.
        BreakEditCoordinator? coordinator = BreakEdit;
        if (coordinator == null)
        {
            return false;
        }

        // During a drag, every move updates the range whatever the Y position.
        if (coordinator.IsDragging)
        {
            coordinator.Update(e.X, GetTimeAtX(e.X));
            InvalidateGantt(false);
            return true;
        }

        // Outside break mode, or over the header, normal hover handling runs.
        if (ActiveBreakEdit == null || !IsBodyY(e.Y))
        {
            return false;
        }

        // Clears task-hover effects so they don't linger while break editing owns the body.
        ResetBodyHoverTransients(canvas);
        ReportHoveredTask?.Invoke(null);

        // Cross means create, Hand means move a break, SizeWE means resize an edge, and Default
        // means creation is blocked here.
        Cursor cursor = Cursors.Cross;
        if (ResolveBreakEditRowAtY?.Invoke(e.Y) is { } row)
        {
            DateTime time = GetTimeAtX(e.X);
            if (coordinator.HitTest(row.Resource.Id, time, e.X, BreakDateToX, 6f) is { } hit)
            {
                cursor = hit.Kind == BreakGestureKind.Move ? Cursors.Hand : Cursors.SizeWE;
            }
            else if (CanBeginBreakCreate?.Invoke(row.Resource, time) == false)
            {
                cursor = Cursors.Default;
            }
        }

        // Assigns the cursor only when it differs, to avoid redundant sets on every move.
        SetCursorIfChanged(canvas, cursor);
        return true;
    }

    /// <summary>
    /// Takes the release only when a break drag is active; otherwise normal mouse-up handling runs.
    /// </summary>
    private bool TryHandleBreakEditMouseUp(MouseEventArgs e)
    {
        BreakEditCoordinator? coordinator = BreakEdit;
        if (coordinator == null || !coordinator.IsDragging)
        {
            return false;
        }

        // Releasing any other button is swallowed and the drag continues.
        if (e.Button != MouseButtons.Left)
        {
            return true;
        }

        // A final update runs only if the pointer moved since the last update.
        if (e.X != coordinator.CurrentX)
        {
            coordinator.Update(e.X, GetTimeAtX(e.X));
        }

        // A create whose range is still empty drew no preview, so no repaint is needed for it.
        bool hadPreview = coordinator.Gesture != BreakGestureKind.Create || coordinator.RangeStart != coordinator.RangeEnd;
        // Commits only with at least 5 px of travel; the span in pixels is passed as well.
        BreakGestureCommit? commit = coordinator.TryCommit(5, RangeSpanPx(coordinator));
        if (hadPreview)
        {
            InvalidateGantt(false);
        }

        // A null commit means the gesture ended with nothing to apply.
        if (commit is null)
        {
            return true;
        }

        // A create is passed to the listener as a request; this class adds nothing itself.
        if (commit.Kind == BreakGestureKind.Create)
        {
            OnBreakCreating?.Invoke(new BreakCreatingEventArgs
            {
                Resource = commit.Target.Resource,
                StartTime = commit.Start,
                EndTime = commit.End
            });
        }
        else if (commit.Kind is BreakGestureKind.Move or BreakGestureKind.ResizeStart or BreakGestureKind.ResizeEnd)
        {
            // Move and resize commits go to the listener unchanged.
            OnBreakModifyRequested?.Invoke(commit);
        }

        return true;
    }

    /// <summary>
    /// In break-edit mode every double-click is consumed, even when it hits no break.
    /// </summary>
    private bool TryHandleBreakEditDoubleClick(MouseEventArgs e)
    {
        BreakEditCoordinator? coordinator = ActiveBreakEdit;
        if (coordinator == null)
        {
            return false;
        }

        if (e.Button != MouseButtons.Left || !IsBodyY(e.Y))
        {
            return true;
        }

        // The row and the break hit must both resolve for a double-click event.
        if (ResolveBreakEditRowAtY?.Invoke(e.Y) is { } row
            && coordinator.HitTest(row.Resource.Id, GetTimeAtX(e.X), e.X, BreakDateToX, 6f) is { } hit)
        {
            OnBreakDoubleClicked?.Invoke(new ResourceBreakRef(row.Resource, hit.Break), e.Location);
        }

        return true;
    }

    /// <summary>
    /// Returns the break at the clicked time on the row's resource, for the context menu.
    /// </summary>
    private WorkBreak? FindBreakForContextMenu(SyncGantt.Models.Resource? resource, DateTime time)
    {
        if (resource == null)
        {
            return null;
        }

        // Null when break editing is inactive, so context menus carry no break then.
        BreakEditCoordinator? coordinator = ActiveBreakEdit;
        return coordinator?.FindBreakAt(resource.Id, time);
    }

    /// <summary>
    /// 진행 중인 휴식 편집 제스처를 취소합니다.
    /// </summary>
    /// <returns>제스처가 취소되면 true.</returns>
    public bool CancelBreakEditGesture()
    {
        // Cancel returns false when no gesture was in progress.
        BreakEditCoordinator? coordinator = BreakEdit;
        if (coordinator == null || !coordinator.Cancel())
        {
            return false;
        }

        // Repaints only when something was actually cancelled.
        InvalidateGantt(false);
        return true;
    }

    /// <summary>
    /// Raises the selection event only when the coordinator reports a change.
    /// </summary>
    private void SelectBreak(BreakEditCoordinator coordinator, ResourceBreakRef? target)
    {
        if (!coordinator.Select(target))
        {
            return;
        }

        // The target may be null, meaning the selection was cleared.
        OnBreakSelectionChanged?.Invoke(target);
        InvalidateGantt(false);
    }

    /// <summary>
    /// Pixel width of the current break range: from units 2.0 to 3.5 at 40 pixels per unit gives 60
    /// px.
    /// </summary>
    private float RangeSpanPx(BreakEditCoordinator coordinator)
    {
        int pixelsPerUnit = Math.Max(1, _renderer.EffectivePixelsPerUnit);
        return (float)((_renderer.DateTimeToUnits(coordinator.RangeEnd) - _renderer.DateTimeToUnits(coordinator.RangeStart)) * pixelsPerUnit);
    }

    /// <summary>
    /// Clears the active badge, repainting only when one was cleared, and drops any selected arrow.
    /// </summary>
    private void ClearBadgeAndDependencyFocus()
    {
        if (_renderer.ClearActiveBadge())
        {
            InvalidateGantt(true);
        }
        ClearSelectedDependencyIfAny();
    }

    /// <summary>
    /// Skips assignment when the cursor is already set.
    /// </summary>
    private static void SetCursorIfChanged(Control canvas, Cursor cursor)
    {
        if (canvas.Cursor != cursor)
        {
            canvas.Cursor = cursor;
        }
    }

    // ── 좌표변환 헬퍼 ──
    // 디바이스 픽셀 비율에 따른 좌표 스케일링

    private int ToDeviceX(int logicalX) => Scale != 1f ? (int)(logicalX * Scale) : logicalX;
    /// <summary>
    /// Device coordinates are truncated, not rounded: 101 at scale 1.25 gives 126.25, which becomes
    /// 126.
    /// </summary>
    private int ToDeviceY(int logicalY) => Scale != 1f ? (int)(logicalY * Scale) : logicalY;

    private Point ToDeviceLocation(MouseEventArgs e)
    {
        // Scales both axes; at scale 1 the original point is returned unchanged.
        if (Scale != 1f)
        {
            return new Point((int)(e.X * Scale), (int)(e.Y * Scale));
        }
        return e.Location;
    }

    /// <summary>
    /// Processes body right mouse down.
    /// Handles badge, dependency, task, and empty-area sub-paths, raising
    /// <see cref="OnContextMenuRequested"/> and optionally showing the built-in context menu.
    /// </summary>
    private void HandleBodyRightDown(MouseEventArgs e, Control canvas)
    {
        // A badge right-click toggles the pin and raises the event with the badge task id, but
        // never opens the built-in menu.
        if (_renderer.TryHitDependencyBadge(e.X, e.Y, out int badgeTaskId, out bool badgeIsPred))
        {
            PinBadgeAndClearSelection(badgeTaskId, badgeIsPred);

            // The first argument is the dependency pair (null here), the second is the task id and
            // the last is the break (null here).
            var badgeArgs = ContextMenuRequestFactory.CreateForChart(
                null,
                badgeTaskId,
                GetResourceForRowAtY(e.Y),
                _selectionService.SelectedTaskIds,
                e.Location,
                canvas.PointToScreen(ToDeviceLocation(e)),
                GetTimeAtX(e.X),
                null);
            // Cancel is not read, because no built-in menu follows.
            OnContextMenuRequested?.Invoke(badgeArgs);
            return;
        }

        // An arrow right-click selects it, reports the click and opens the dependency menu.
        if (_renderer.TryHitDependency(e.X, e.Y, out int depPredId, out int depSuccId))
        {
            // The arrow is selected before the event, so listeners see it as selected.
            SelectedDependency = (depPredId, depSuccId);
            _renderer.SetSelectedDependency(SelectedDependency);
            InvalidateGantt(true);

            // Reported with the right button so listeners can tell menu clicks from selection
            // clicks.
            OnDependencyClicked?.Invoke(new DependencyClickedEventArgs
            {
                PredecessorId = depPredId,
                SuccessorId = depSuccId,
                Button = MouseButtons.Right,
                Location = e.Location
            });

            // Looked up only to pass its type to the built-in menu; it is null when the link is
            // not in the display list.
            TaskDependency? selectedDependency = GetCurrentDisplayTasks()
                .SelectMany(t => t.DependencyLinks)
                .FirstOrDefault(d => d.PredecessorId == depPredId && d.SuccessorId == depSuccId);

            // The event carries the dependency pair and no task id.
            var depArgs = ContextMenuRequestFactory.CreateForChart(
                (depPredId, depSuccId),
                null,
                GetResourceForRowAtY(e.Y),
                _selectionService.SelectedTaskIds,
                e.Location,
                canvas.PointToScreen(ToDeviceLocation(e)),
                GetTimeAtX(e.X),
                null);
            OnContextMenuRequested?.Invoke(depArgs);

            // Cancel is respected before the built-in menu opens.
            if (!depArgs.Cancel && GetUseBuiltInContextMenu())
            {
                GetContextMenuManager().ShowDependencyContextMenu(canvas, ToDeviceLocation(e), selectedDependency?.Type);
            }

            return;
        }

        // Any other right-click clears the arrow selection first.
        ClearSelectedDependencyIfAny();
        DateTime clickedTime = GetTimeAtX(e.X);
        // The task under the pointer, or null for empty space.
        int? clickedTaskId = _renderer.GetTaskAt(e.X, e.Y);
        SyncGantt.Models.Resource? clickedRes = GetResourceForRowAtY(e.Y);

        int targetTaskId;
        string? taskName = null;

        // A task id that no longer resolves still becomes the target id, but with no name and no
        // click event.
        if (clickedTaskId != null)
        {
            targetTaskId = clickedTaskId.Value;
            GanttTask? clickedTask = FindTaskById(clickedTaskId.Value);
            taskName = clickedTask?.Name;

            if (clickedTask != null)
            {
                // Raised with the right button before the selection changes.
                OnTaskClicked?.Invoke(new TaskClickedEventArgs
                {
                    TaskId = clickedTask.Id,
                    Task = clickedTask,
                    Button = MouseButtons.Right,
                    Location = e.Location
                });

                // 미포함 우클릭만 단일 선택으로 전환한다(포함 시 다중 선택 유지 — 묶음 삭제용).
                if (!_selectionService.SelectedTaskIds.Contains(clickedTask.Id)
                    && !GetMouseShortcuts().IsHeld(MouseModifierRole.ToggleSelection, GetModifierKeys()))
                {
                    // Right-clicking a task that is already selected keeps the multi-selection, so
                    // a menu action can apply to all of them.
                    _selectionService.Select(clickedTask);
                }
            }
        }
        else
        {
            // -1 marks empty space for SetClickInfo and the built-in menu.
            targetTaskId = -1;
        }

        // Set before the event, so listeners and the menu see the clicked time, task and resource.
        SetClickInfo(clickedTime, targetTaskId, clickedRes);

        // The break under the click is attached only when break editing is active.
        var taskArgs = ContextMenuRequestFactory.CreateForChart(
            null,
            clickedTaskId,
            clickedRes,
            _selectionService.SelectedTaskIds,
            e.Location,
            canvas.PointToScreen(ToDeviceLocation(e)),
            clickedTime,
            FindBreakForContextMenu(clickedRes, clickedTime));
        OnContextMenuRequested?.Invoke(taskArgs);

        // The built-in task menu gets the target id and the possibly-null task name.
        if (!taskArgs.Cancel && GetUseBuiltInContextMenu())
            GetContextMenuManager().ShowTaskContextMenu(canvas, ToDeviceLocation(e), targetTaskId, taskName);
    }

    /// <summary>
    /// ScrollX is in pixels, so adding the click X gives an absolute pixel position that is divided
    /// by pixels per unit.
    /// </summary>
    private DateTime GetTimeAtX(int x)
    {
        // Clamped to at least 1, so a zero setting cannot divide by zero.
        double pixelsPerUnit = Math.Max(1, _renderer.EffectivePixelsPerUnit);
        // With ScrollX 200, a click at X 100 and 50 pixels per unit, the result is 6 units before
        // conversion to a date.
        double units = (_renderer.ScrollX + x) / pixelsPerUnit;
        return _renderer.UnitsToDateTime(units);
    }

    private void ClearSelectedDependencyIfAny()
    {
        // Skips the renderer call and repaint when nothing is selected.
        if (SelectedDependency is null)
        {
            return;
        }

        SelectedDependency = null;
        _renderer.SetSelectedDependency(null);
        InvalidateGantt(true);
    }

    /// <summary>
    /// 마커 고정을 토글하고 작업 선택과 선택된 연결선을 해제한다.
    /// </summary>
    private void PinBadgeAndClearSelection(int taskId, bool isPredSide)
    {
        // Pinning toggles, so a second click on the same badge unpins it.
        _renderer.ToggleBadgePin(taskId, isPredSide);
        _selectionService.ClearSelection();
        SelectedDependency = null;
        _renderer.SetSelectedDependency(null);
        InvalidateGantt(true);
    }
}
