/*
 * Moves tasks between the main Gantt chart and the unassigned Gantt chart, called directly, from
 * drag drop coordinates, or from a right-click menu on the unassigned chart's canvas. All tasks,
 * services, renderers and policy flags come from the IParkUnparkContext; the class itself holds
 * only the lazily built menu, the canvas it hooks and the last right-clicked task id. When the
 * task or parked entry is found, a park or unpark raises a cancellable modifying event, calls
 * UnassignedTaskService, and raises a modified event on success. It then refreshes filters,
 * signals data change and redraws. InitContextMenu must run before the menu can appear, and
 * Dispose unhooks it.
 */
using SkiaSharp;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Services;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

/// <summary>
/// 미지정 간트 마우스 드래그 + 메인 ↔ 미지정 간트 양방향 주차/회수.
/// 마우스 핸들러는 호스트 공간 좌표 정규화 + 컨텍스트 메뉴 분기 + 컨트롤 간
/// 인터랙션 경계 (메인 간트 ↔ 미지정 간트) 만 담당.
/// </summary>
internal sealed class ParkUnparkInteraction : IDisposable
{
    /// <summary>
    /// Sole source of tasks, parking state, services, renderers and events; every read goes through
    /// it at call time, so nothing here caches chart geometry.
    /// </summary>
    private readonly IParkUnparkContext _context;
    private ContextMenuStrip? _contextMenu;
    private Control? _menuCanvas;
    /// <summary>
    /// -1 means no task; it is set only just before the built-in menu is shown, and the revert
    /// handler ignores negative values.
    /// </summary>
    private int _clickedTaskId = -1;

    public ParkUnparkInteraction(IParkUnparkContext context)
    {
        _context = context;
    }

    /// <summary>미지정 간트 호스트의 현재 차트.</summary>
    private AuxChartControl? UnassignedChart => _context.UnassignedHost.ChartControl;

    /// <summary>
    /// 기본 제공 우클릭 메뉴 — <see cref="InitContextMenu"/> 호출 전에는 <c>null</c>.
    /// </summary>
    internal ContextMenuStrip? BuiltInContextMenu => _contextMenu;

    /// <summary>주어진 스크린 좌표가 미지정 간트의 시각적 캔버스 영역(표시 중인 캔버스)과 겹치는지.</summary>
    public bool IsCursorInsideUnassignedCanvas(System.Drawing.Point screenPt)
    {
        // A missing chart or a hidden host counts as outside, so a hidden canvas never captures a
        // drop.
        if (UnassignedChart == null || !_context.UnassignedHost.IsVisible)
            return false;
        // Tests against the visible screen rectangle of the drag surface, so parts clipped by
        // parent controls do not count.
        if (ControlVisibleBounds.TryGetVisibleScreenBounds(UnassignedChart.DragSurface) is { } r)
            return r.Contains(screenPt);
        return false;
    }

    /// <summary>마우스 위치에 있는 미지정 태스크 히트 → 태스크 ID; 없으면 null.</summary>
    public int? TryHitUnassignedTask(System.Drawing.Point screenPt)
    {
        // Only an UnassignedTasksRenderer can resolve task hits; any other active renderer yields
        // null.
        if (UnassignedChart?.ActiveRenderer is not UnassignedTasksRenderer uar)
            return null;
        Control cnv = UnassignedChart.DragSurface;
        // PointToClient needs a window handle, so a canvas without one reports no hit.
        if (!cnv.IsHandleCreated) return null;
        // Screen point to device client point to logical point, because the renderer hit-tests in
        // logical space against the viewport, sync state and vertical scroll.
        Point logical = UnassignedChart.ToLogical(cnv.PointToClient(screenPt));
        return uar.GetTaskIdAt(logical.X, logical.Y,
            UnassignedChart.LogicalViewport,
            UnassignedChart.CurrentSyncState, UnassignedChart.CurrentScrollY);
    }

    /// <summary>
    /// 미지정 태스크 히트 + 태스크바 내부 앵커 좌표. 메인 ↔ 미지정 마우스 ghost 동기화에 사용.
    /// 태스크바 영역을 구하지 못하면 앵커는 <see cref="Point.Empty"/>.
    /// </summary>
    public (int TaskId, Point Anchor)? TryHitUnassignedTaskWithAnchor(System.Drawing.Point screenPt)
    {
        if (UnassignedChart?.ActiveRenderer is not UnassignedTasksRenderer uar)
            return null;
        Control cnv = UnassignedChart.DragSurface;
        if (!cnv.IsHandleCreated) return null;
        Point logical = UnassignedChart.ToLogical(cnv.PointToClient(screenPt));
        SKRect viewport = UnassignedChart.LogicalViewport;
        int? id = uar.GetTaskIdAt(logical.X, logical.Y,
            viewport,
            UnassignedChart.CurrentSyncState, UnassignedChart.CurrentScrollY);
        // No task under the cursor returns null, so the anchor is never computed.
        if (id is null) return null;
        // The anchor stays Point.Empty when the bar rectangle cannot be found, but the task id is
        // still returned.
        Point anchor = Point.Empty;
        if (uar.TryGetTaskBarClientRect(id.Value, viewport,
            UnassignedChart.CurrentSyncState, UnassignedChart.CurrentScrollY, out var barRect))
            anchor = TaskMoveGhostGeometry.ComputeAnchor(logical, barRect);
        return (id.Value, anchor);
    }

    // ──────────── 우클릭 메뉴 ────────────

    public void InitContextMenu()
    {
        // Repeat calls do nothing, so the canvas handler is hooked at most once.
        if (_contextMenu != null)
            return;
        // Without a chart no menu is built, BuiltInContextMenu stays null and right-clicks are
        // never handled.
        if (UnassignedChart == null)
            return;
        _contextMenu = new ContextMenuStrip();
        // The lambda reads _clickedTaskId when the item is clicked, not when it is created, so it
        // always targets the last right-clicked task.
        var revertItem = new ToolStripMenuItem("메인 간트로 복원(&R)", null,
            (_, _) => { if (_clickedTaskId >= 0) Unpark(_clickedTaskId); });
        _contextMenu.Items.Add(revertItem);

        // Keeps the exact control that was hooked so Dispose unhooks the same one even if the
        // host's chart changes later.
        _menuCanvas = UnassignedChart.DragSurface;
        _menuCanvas.MouseDown += OnMenuCanvasMouseDown;
    }

    private void OnMenuCanvasMouseDown(object? sender, MouseEventArgs e)
    {
        // Only right-button presses are handled.
        if (e.Button != MouseButtons.Right) return;
        var chart = UnassignedChart;
        if (chart == null) return;
        var canvas = _menuCanvas;
        if (canvas == null) return;
        Point screen = canvas.PointToScreen(e.Location);
        // A right-click on empty space raises no event and shows no menu.
        if (TryHitUnassignedTask(screen) is not { } hit) return;

        // The request is raised before read-only and built-in menu checks, so subscribers get it
        // in every mode.
        var menuArgs = ContextMenuRequestFactory.CreateForUnassignedTask(
            hit,
            _context.SelectionService.SelectedTaskIds,
            e.Location,
            screen,
            ResolveClickedTime(chart, e.Location));
        _context.RaiseContextMenuRequested(menuArgs);

        // A subscriber that cancels, or a host that disables the built-in menu, stops here after
        // the event.
        if (menuArgs.Cancel || !_context.UseBuiltInContextMenu)
            return;
        if (_context.IsReadOnly)
            return;

        // Stored only when the menu will really show, so a cancelled request leaves the previous
        // id.
        _clickedTaskId = hit;
        // Items[0] is the single revert item; its text is rewritten each time to name the clicked
        // task.
        _contextMenu!.Items[0].Text = $"메인 간트로 복원(&R) — Task {hit}";
        _contextMenu.Show(canvas, e.Location);
    }

    private DateTime? ResolveClickedTime(AuxChartControl chart, Point deviceClientPoint)
    {
        // For the right placement the X coordinate is not mapped to a date, matching
        // ParkAtDropPosition, so the request carries no clicked time.
        if (_context.UnassignedHost.Placement == UnassignedGanttPlacement.Right)
            return null;
        // Device client X goes to logical X before projection; TryPixelToDate may give null.
        return AuxChartProjection.TryPixelToDate(chart.ToLogical(deviceClientPoint).X, chart.CurrentSyncState);
    }

    // ──────────── 주차 / 회수 ────────────

    /// <param name="taskId">주차 대상 태스크 ID.</param>
    public void Park(int taskId)
    {
        if (_context.IsReadOnly)
            return;
        // An unknown id returns silently with no events.
        var task = _context.Tasks.FirstOrDefault(t => t.Id == taskId);
        if (task == null) return;
        // A cancelled modifying event skips all refresh work.
        if (!TryCommitPark(task))
            return;

        AfterParkCommitted();
    }

    /// <summary>
    /// Parks each eligible task, skipping ones already parked, not in the context's task list, or
    /// cancelled, then refreshes once. Example: three tasks with one already parked and one
    /// cancelled return 1 and trigger one refresh.
    /// </summary>
    public int ParkMany(IReadOnlyList<GanttTask> tasks)
    {
        if (_context.IsReadOnly)
            return 0;
        int count = 0;
        foreach (var task in tasks)
        {
            if (_context.Parking.Contains(task.Id)) continue;
            if (!_context.Tasks.Contains(task)) continue;
            if (!TryCommitPark(task)) continue;
            count++;
        }

        // With zero parked, selection, visibility and redraw are left untouched.
        if (count > 0)
            AfterParkCommitted();
        return count;
    }

    /// <summary>드롭 지점 X 로 시작일을 계산해 주차 후 날짜를 갱신한다.</summary>
    /// <param name="taskId">주차 대상 태스크 ID.</param>
    public void ParkAtDropPosition(int taskId, Point cursorScreen, Point anchor)
    {
        if (_context.IsReadOnly)
        {
            // In read-only mode the drop only redraws without a content change.
            AbandonDropWithoutParking();
            return;
        }
        var task = _context.Tasks.FirstOrDefault(t => t.Id == taskId);
        // Falls back to plain Park, which keeps the task's current dates, or returns silently if
        // the task is missing.
        if (task == null || UnassignedChart == null) { Park(taskId); return; }

        DateTime overrideStart;
        DateTime overrideEnd;
        if (_context.UnassignedHost.Placement == UnassignedGanttPlacement.Right)
        {
            // 우측 배치에서는 드롭 지점 X 로 날짜를 추정하지 않고
            // 태스크의 현재 일정(StartDate/EndDate 그대로) 을 보존한다.
            overrideStart = task.StartDate;
            overrideEnd = task.EndDate;
        }
        else
        {
            Control cnv = UnassignedChart.DragSurface;
            // Without a handle the drop point becomes Point.Empty and the dates are computed from
            // that.
            Point logical = cnv.IsHandleCreated
                ? UnassignedChart.ToLogical(cnv.PointToClient(cursorScreen))
                : Point.Empty;
            (overrideStart, overrideEnd) = ParkDropGeometry.ComputeParkDropDates(
                logical, anchor, UnassignedChart.CurrentSyncState,
                task.StartDate, task.EndDate);
        }

        if (!TryCommitPark(task, overrideStart, overrideEnd))
        {
            // A cancelled drop only redraws; the unassigned chart content is unchanged.
            AbandonDropWithoutParking();
            return;
        }

        AfterParkCommitted();
    }

    /// <summary>
    /// 주차 없이 드롭을 포기했을 때 — 미지정 간트는 갱신하지 않고 간트만 다시 그린다.
    /// </summary>
    private void AbandonDropWithoutParking()
    {
        _context.InvalidateGantt(contentChanged: false);
    }

    private bool TryCommitPark(GanttTask task, DateTime? overrideStart = null, DateTime? overrideEnd = null)
    {
        // Captured before the service mutates the task, so Original and Old values reflect the
        // pre-park state.
        var before = ParkSnapshot.Capture(task);

        // Proposed dates are the overrides when given, otherwise the original ones; plain Park
        // therefore proposes unchanged dates.
        if (!NotifyParkModifying(task, before,
            overrideStart ?? before.Start, overrideEnd ?? before.End))
        {
            return false;
        }

        // Null overrides leave date handling to the service.
        _context.UnassignedTaskService.Park(task, _context.Tasks, overrideStart, overrideEnd);
        // New dates are read from the task after the service ran, so they may differ from the
        // proposed ones.
        NotifyParkModified(task, before);
        return true;
    }

    private void AfterParkCommitted()
    {
        // Filter cache first so data-change listeners and the redraw see the parked task removed.
        _context.RefreshFilteredTasksIfActive();
        _context.NotifyTaskDataChanged();
        _context.SelectionService.ClearSelection();
        // Shows the unassigned host so the newly parked task is visible.
        if (!_context.UnassignedHost.IsVisible)
            _context.UnassignedHost.SetVisible(true);
        _context.InvalidateGantt(contentChanged: true);
    }

    // ── Park 라이프사이클 이벤트 헬퍼 ──

    private bool NotifyParkModifying(GanttTask task, ParkSnapshot before,
        DateTime proposedStart, DateTime proposedEnd)
    {
        var args = new TaskModifyingEventArgs
        {
            TaskId = task.Id,
            Task = task,
            Kind = TaskModificationKind.Park,
            OriginalStart = before.Start,
            OriginalEnd = before.End,
            ProposedStart = proposedStart,
            ProposedEnd = proposedEnd,
            OriginalResourceIds = before.ResourceIds,
            // Park 단계에서 새 리소스를 도입하지 않음. Unpark 시 채워진다.
            ProposedResource = null
        };
        _context.RaiseTaskModifying(args);
        return !args.Cancel;
    }

    private void NotifyParkModified(GanttTask task, ParkSnapshot before)
    {
        _context.RaiseTaskModified(new TaskModifiedEventArgs
        {
            TaskId = task.Id,
            Task = task,
            Kind = TaskModificationKind.Park,
            OldStart = before.Start,
            OldEnd = before.End,
            NewStart = task.StartDate,
            NewEnd = task.EndDate,
            OldResourceIds = before.ResourceIds,
            NewResourceIds = Array.Empty<int>()
        });
    }

    /// <summary>주차 직전 태스크 일정·리소스 ID 의 복제본.</summary>
    private readonly record struct ParkSnapshot(
        DateTime Start,
        DateTime End,
        IReadOnlyList<int> ResourceIds)
    {
        /// <summary>
        /// Distinct lists a resource with several allocations once; ToList copies the ids so later
        /// allocation changes do not alter the snapshot.
        /// </summary>
        public static ParkSnapshot Capture(GanttTask task) => new(
            task.StartDate,
            task.EndDate,
            task.ResourceAllocations.Select(a => a.ResourceId).Distinct().ToList());
    }

    private readonly record struct UnparkSnapshot(
        DateTime Start,
        DateTime End,
        IReadOnlyList<int> ResourceIds)
    {
        /// <summary>
        /// Uses the allocations remembered at park time, not the parked task's current ones.
        /// </summary>
        public static UnparkSnapshot Capture(ParkedTask parked) => new(
            parked.Task.StartDate,
            parked.Task.EndDate,
            parked.OriginalAllocations.Select(a => a.ResourceId).Distinct().ToList());
    }

    /// <summary>회수 드롭 좌표(메인 캔버스 논리 좌표)와 그로부터 계산된 일정·대상 리소스.</summary>
    private readonly record struct UnparkDropTarget(
        Point ClientInMain,
        DateTime NewStart,
        DateTime NewEnd,
        Resource? TargetResource);

    public void Unpark(int taskId)
    {
        if (_context.IsReadOnly)
            return;
        // When no parked entry is found no events are raised, but the service Unpark still runs
        // below.
        var parked = _context.Parking.Find(taskId);
        // The default snapshot is never read, because both event calls require a parked entry.
        var before = parked is not null ? UnparkSnapshot.Capture(parked) : default;

        if (parked is not null
            && !NotifyUnparkModifying(parked, before))
        {
            return;
        }

        // AllResources is copied into a new list on each call before being handed to the service.
        var restoreResult = _context.UnassignedTaskService.Unpark(taskId, _context.Tasks, _context.AllResources.ToList());

        _context.RefreshFilteredTasksIfActive();

        // The modified event fires only for a known entry and a successful restore; data change
        // and redraw run either way.
        if (parked is not null && restoreResult.Success)
            NotifyUnparkModified(parked.Task, before);

        _context.NotifyTaskDataChanged();
        _context.InvalidateGantt(contentChanged: true);
    }

    public void UnparkAtDropPosition(int taskId, Point cursorScreen, Point anchor)
    {
        if (_context.IsReadOnly)
        {
            _context.InvalidateGantt(contentChanged: false);
            return;
        }
        var parked = _context.Parking.Find(taskId);
        // An id that is not parked falls back to Unpark, which restores without drop dates.
        if (parked == null)
        {
            Unpark(taskId);
            return;
        }

        var drop = ResolveUnparkDropTarget(cursorScreen, anchor, parked);
        var before = UnparkSnapshot.Capture(parked);

        // The modifying event is raised before the drop policy check, so subscribers may see a
        // drop that is then rejected.
        if (!NotifyUnparkModifying(parked, before, drop))
            return;

        // Host policy decides by parked task and target resource id, which is null in tree mode or
        // off any row.
        if (!_context.IsUnparkDropAllowed(parked, drop.TargetResource?.Id))
        {
            _context.InvalidateGantt(contentChanged: false);
            return;
        }

        var restoreResult = _context.UnassignedTaskService.Unpark(taskId, _context.Tasks, _context.AllResources.ToList());
        if (!restoreResult.Success)
        {
            // A failed restore still redraws with content change.
            _context.InvalidateGantt(contentChanged: true);
            return;
        }
        // The service may give the restored task a new id, so the task is looked up by that id.
        var newId = restoreResult.RegeneratedId ?? taskId;
        var task = _context.Tasks.FirstOrDefault(t => t.Id == newId);
        if (task == null)
        {
            _context.InvalidateGantt(contentChanged: true);
            return;
        }

        // Replaces the restored dates with the drop dates.
        task.StartDate = drop.NewStart;
        task.EndDate = drop.NewEnd;

        if (drop.TargetResource != null)
            task.AssignResource(drop.TargetResource, 100, 0);

        // UnassignedTaskService.Unpark 가 복원한 Start/End 를 드롭 좌표로 덮어썼으므로 필터 캐시도 이 시점에 다시 한 번 갱신한다.
        _context.RefreshFilteredTasksIfActive();
        // The park-time dates are passed as the values to fall back to if propagation reverts.
        CommitUnparkWithPropagation(task, drop, before.Start, before.End);

        // Raised after conflict resolution, so New dates and resource ids are the task's final
        // state.
        NotifyUnparkModified(task, before);

        _context.NotifyTaskDataChanged();
        _context.InvalidateGantt(contentChanged: true);
    }

    // ── Unpark 라이프사이클 이벤트 헬퍼 ──

    private bool NotifyUnparkModifying(ParkedTask parked, UnparkSnapshot before,
        UnparkDropTarget? drop = null)
    {
        var args = new TaskModifyingEventArgs
        {
            TaskId = parked.Task.Id,
            Task = parked.Task,
            Kind = TaskModificationKind.Unpark,
            OriginalStart = before.Start,
            OriginalEnd = before.End,
            // 드롭 경로에서는 새 구간·재할당을 Proposed* 로 넘기고, 우클릭 경로(drop=null)는 원래 일정을 넘긴다.
            ProposedStart = drop?.NewStart ?? before.Start,
            ProposedEnd = drop?.NewEnd ?? before.End,
            OriginalResourceIds = before.ResourceIds,
            ProposedResource = drop?.TargetResource
        };
        _context.RaiseTaskModifying(args);
        return !args.Cancel;
    }

    private void NotifyUnparkModified(GanttTask task, UnparkSnapshot before)
    {
        _context.RaiseTaskModified(new TaskModifiedEventArgs
        {
            TaskId = task.Id,
            Task = task,
            Kind = TaskModificationKind.Unpark,
            OldStart = before.Start,
            OldEnd = before.End,
            NewStart = task.StartDate,
            NewEnd = task.EndDate,
            OldResourceIds = before.ResourceIds,
            NewResourceIds = task.AssignedResourceIds.ToList()
        });
    }

    /// <summary>메인 캔버스의 디바이스 클라이언트 좌표를 논리 좌표로 변환한다.</summary>
    private Point ToLogicalMainClient(Point deviceClientPoint)
    {
        // Both axes are divided by the same zoom factor.
        float s = _context.ScaleFactor;
        return new Point(
            ZoomFactorScaleMath.ToLogicalPosition(deviceClientPoint.X, s),
            ZoomFactorScaleMath.ToLogicalPosition(deviceClientPoint.Y, s));
    }

    /// <summary>
    /// 미지정→메인 이관의 드롭 좌표를 메인 간트 차트로 해석하여
    /// StartDate/EndDate 와 TargetResource(태스크 트리 모드에선 null) 를 결정한다.
    /// </summary>
    private UnparkDropTarget ResolveUnparkDropTarget(Point cursorScreen, Point anchor, ParkedTask parked)
    {
        Control cnv = _context.MainCanvas;
        // Without a handle the drop is resolved at Point.Empty.
        Point logical = cnv.IsHandleCreated
            ? ToLogicalMainClient(cnv.PointToClient(cursorScreen))
            : Point.Empty;

        GanttChartRenderer r = _context.Renderer;
        // Horizontal placement uses the main renderer's scroll, pixel-per-unit scale and
        // unit-to-date mapping with the anchor offset.
        var (newStart, newEnd) = UnparkDropGeometry.ComputeUnparkDropDates(
            logical, anchor,
            r.ScrollX, r.EffectivePixelsPerUnit, r.UnitsToDateTime,
            parked.Task.StartDate,
            parked.Task.EndDate);

        // The row under logical Y picks the target resource using header height, scroll, move mode
        // and current row layouts.
        Resource? target = _context.IsTaskTreeMode
            ? null
            : TaskDragHandler.ResolveResourceAtMouseY(
                logical.Y, r.EffectiveHeaderHeight, r.ScrollY,
                _context.TaskMoveMode, _context.EnsureRowLayouts(), _context.GetCurrentDisplayResources(),
                r.RowHeight);
        return new UnparkDropTarget(logical, newStart, newEnd, target);
    }

    /// <summary>
    /// 미지정 → 메인 이관 드래그 중 커서가 메인 캔버스 위에 있으면
    /// ghost 를 맞출 행 슬롯(스크린 top, 높이) 을 반환한다.
    /// </summary>
    public (int Top, int Height)? ResolveUnparkGhostSnapSlot(Point cursorScreen, bool isMilestone)
    {
        // With row snapping off, or in task tree mode, the ghost is not snapped.
        if (!_context.SnapDragPreviewToRow)
            return null;
        if (_context.IsTaskTreeMode)
            return null;
        Control cnv = _context.MainCanvas;
        // Cursor outside the visible part of the main canvas gives no slot.
        if (ControlVisibleBounds.TryGetVisibleScreenBounds(cnv) is not { } vis
            || !vis.Contains(cursorScreen))
        {
            return null;
        }

        GanttChartRenderer r = _context.Renderer;
        float zs = _context.ScaleFactor;
        Point logical = ToLogicalMainClient(cnv.PointToClient(cursorScreen));
        GhostBarSlot? snap = DragRowSnapMath.ComputeUnparkGhostSlot(
            logical.Y,
            r.EffectiveHeaderHeight,
            r.ScrollY,
            r.RowHeight,
            _context.TaskMoveMode,
            _context.EnsureRowLayouts(),
            _context.GetCurrentDisplayResources(),
            isMilestone,
            r.RowBarSlots);
        if (snap is not { } slot)
            return null;

        // Slot top is logical; it is scaled to device pixels, then converted to screen Y with X
        // fixed at 0 since only Y is used.
        int screenTop = cnv.PointToScreen(new System.Drawing.Point(0, ZoomFactorScaleMath.ToDevicePosition(slot.Top, zs))).Y;
        // Height is scaled separately as a length, not a position.
        int screenHeight = ZoomFactorScaleMath.ToDeviceLength(slot.Height, zs);
        return (screenTop, screenHeight);
    }

    /// <summary>
    /// 드롭 행 기준 커밋 컨텍스트로 대상 리소스의 충돌 태스크를 해소·전파한다.
    /// 되돌리기 동작으로는 원래 일정(originalStart/originalEnd) 을 복원한다.
    /// </summary>
    private void CommitUnparkWithPropagation(
        GanttTask task,
        UnparkDropTarget drop,
        DateTime originalStart,
        DateTime originalEnd)
    {
        // The commit context is built for the drop row from the logical Y.
        TaskDragCommitContext ctx = _context.BuildDragCommitContext(drop.ClientInMain.Y);
        // Without a target resource there are no conflict peers, but propagation still runs with
        // an empty list.
        List<GanttTask> conflicts = drop.TargetResource != null
            ? ctx.GetConflictPeers(task, drop.TargetResource.Id)
            : new List<GanttTask>();
        IWorkCalendarService cal = ctx.ResolveCalendar(task);

        // The revert action restores only the dates; the resource assigned above is not undone in
        // it.
        ctx.ResolveConflictsAndPropagate(task, conflicts, cal, () =>
        {
            task.StartDate = originalStart;
            task.EndDate = originalEnd;
        });
    }

    /// <summary>
    /// 캔버스의 MouseDown 구독을 해제하고 <see cref="ContextMenuStrip"/> 를 해제한다.
    /// </summary>
    public void Dispose()
    {
        // After the first call both fields are null, so further calls do nothing more.
        if (_menuCanvas != null)
        {
            _menuCanvas.MouseDown -= OnMenuCanvasMouseDown;
        }
        _menuCanvas = null;

        _contextMenu?.Dispose();
        _contextMenu = null;
    }
}
