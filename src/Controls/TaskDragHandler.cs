/*
 * TaskDragHandler holds the state of one task-bar drag. TryStartDrag records the task's original
 * dates, the mouse point, the scroll offsets, the bar geometry, the allowed resources and the snap
 * context. UpdateDragOffset then tracks the mouse delta, and GetProposedDates turns the
 * scroll-corrected horizontal delta into a new start and end, snapping to a predecessor time when
 * one is close enough. CommitDrag writes those dates, resolves the drop resource through
 * TaskDragCommitContext, and either restores the task or hands it to the context's conflict
 * resolution and propagation. Both commit and cancel clear the state, so the next gesture must
 * begin with TryStartDrag again.
 */
using System.Collections.Generic;
using System.Linq;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Services;
using WinKeys = System.Windows.Forms.Keys;

namespace SyncGantt.Controls;

/// <summary>
/// ガントチャートのドラッグ&ドロップ操作を管理する。
/// タスクバーのドラッグログは GanttControl 内で直接呼び出す（Control.AutoLog が必要なため）。
/// </summary>
internal sealed class TaskDragHandler
{
    /// <summary>ドラッグ中かどうか</summary>
    public bool IsDragging { get; private set; } = false;

    /// <summary>ドラッグ中のタスク</summary>
    public GanttTask? DragTask { get; private set; } = null;

    /// <summary>ドラッグ開始時のマウスX座標</summary>
    public int DragStartMouseX { get; private set; }

    /// <summary>ドラッグ開始時のマウスY座標</summary>
    public int DragStartMouseY { get; private set; }

    /// <summary>現在のドラッグオフセット（ピクセル）</summary>
    public int CurrentDragOffset { get; private set; } = 0;

    /// <summary>現在のY方向ドラッグオフセット（ピクセル）</summary>
    public int CurrentDragOffsetY { get; private set; } = 0;

    /// <summary>ドラッグ開始時のタスク日程（復元用）</summary>
    public DateTime DragOriginalStart { get; private set; }
    /// <summary>
    /// Paired with DragOriginalStart, this fixes the duration that GetProposedDates keeps constant,
    /// and it is the end date that CommitDrag restores.
    /// </summary>
    public DateTime DragOriginalEnd { get; private set; }

    /// <summary>
    /// ドラッグ中に担当変更が許可されているリソースIDセット。
    /// nullなら制限なし（通常タスク）。空の場合は変更先なし（独立タスク）。
    /// </summary>
    public ISet<int>? MovableResourceIds { get; private set; }

    /// <summary>ドラッグ開始時のスクロール X オフセット（ピクセル）</summary>
    public int DragOriginalScrollX { get; private set; }

    /// <summary>ドラッグ開始時のスクロール Y オフセット（ピクセル）</summary>
    public int DragOriginalScrollY { get; private set; }

    /// <summary>ドラッグ開始時点のタスクバー左端 X（committed 座標空間）。子ドラッグスナップ計算用。</summary>
    public float DragOriginalBarLeft { get; private set; }

    /// <summary>ドラッグ開始時点のタスクバー上端 Y（committed 座標空間）。子ドラッグスナップ計算用。</summary>
    public float DragOriginalBarTop { get; private set; }

    /// <summary>ドラッグ開始時点のタスクバー高さ（committed 座標空間）。1ステップ移動計算用。</summary>
    public float DragOriginalBarHeight { get; private set; }

    /// <summary>ドラッグ開始時点のタスクバー幅（committed 座標空間）。子ドラッグスナップ計算用。</summary>
    public float DragOriginalBarWidth { get; private set; }

    /// <summary>プレデスネクタスナップ用コンテキスト（Task 移動ドラッグ開始時に設定される）</summary>
    public DragSnapContext? SnapContext { get; private set; }

    /// <summary>ドラッグ開始時のモディファイアキー（Alt で行きがけ座標計算を抑止）</summary>
    public WinKeys GestureModifiers { get; private set; } = WinKeys.None;

    /// <summary>
    /// ドラッグ開始（カーソルを掴む）。手離しコミット or 手離しなしのキャンセルが完結するまで
    /// <see cref="IsDragging"/> は true を維持する。
    /// </summary>
    public void TryStartDrag(GanttTask task, int mouseX, int mouseY, ISet<int>? movableResourceIds = null,
        int scrollX = 0, int scrollY = 0, float barLeft = 0, float barTop = 0,
        float barHeight = 0, float barWidth = 0, DragSnapContext? snapContext = null,
        WinKeys modifiers = WinKeys.None, IReadOnlyList<DragCompanion>? companions = null)
    {
        // Every field is overwritten here, so no value from an earlier drag carries into this one.
        IsDragging = true;
        DragTask = task;
        DragStartMouseX = mouseX;
        DragStartMouseY = mouseY;
        CurrentDragOffset = 0;
        CurrentDragOffsetY = 0;
        // The dates are captured before CommitDrag changes the task, and both restore paths read
        // them back from here.
        DragOriginalStart = task.StartDate;
        DragOriginalEnd = task.EndDate;
        MovableResourceIds = movableResourceIds;
        DragOriginalScrollX = scrollX;
        DragOriginalScrollY = scrollY;
        DragOriginalBarLeft = barLeft;
        DragOriginalBarTop = barTop;
        DragOriginalBarHeight = barHeight;
        DragOriginalBarWidth = barWidth;
        SnapContext = snapContext;
        GestureModifiers = modifiers;
        // A null argument becomes an empty array, so Companions is never null.
        Companions = companions ?? System.Array.Empty<DragCompanion>();
    }

    /// <summary>
    /// ドラッグ中のマウス移動（ドラッグオフセットを更新する）
    /// </summary>
    public void UpdateDragOffset(int mouseX, int mouseY)
    {
        // The offset is measured from the grab point, not from the last move. For example, a grab
        // at x=100 with the mouse now at 130 gives 30.
        CurrentDragOffset = mouseX - DragStartMouseX;
        CurrentDragOffsetY = mouseY - DragStartMouseY;
    }

    /// <summary>
    /// ドラッグ中の水平方向潜在オフセットをピクセルで計算する（自動スクロールを補正）。
    /// </summary>
    internal static int ComputeEffectiveHorizontalDeltaPx(int dragOffsetX, int currentScrollX, int originalScrollX)
        => dragOffsetX + (currentScrollX - originalScrollX);

    /// <summary>
    /// ドラッグ中の潜在開始・終了日時を計算する。
    /// ドラッグが指すY行に属するリソースのプレデスネクタ基準時刻へのスナップを試みる（Task 移動時のみ）。
    /// </summary>
    public (DateTime Start, DateTime End) GetProposedDates(GanttChartRenderer renderer)
    {
        // Auto-scroll during the drag is added to the mouse offset. For example, an offset of 30
        // with scroll moving from 200 to 260 gives an effective delta of 90.
        var effectiveDelta = ComputeEffectiveHorizontalDeltaPx(CurrentDragOffset, renderer.ScrollX, DragOriginalScrollX);
        // The value is clamped to at least 1, so the divisions below and in TrySnapToPredecessor
        // never divide by zero.
        var ppu = Math.Max(1, renderer.EffectivePixelsPerUnit);
        var originalStartUnit = renderer.DateTimeToUnits(DragOriginalStart);
        // Fractional units are kept. For example, 90 px at 30 px per unit gives 3.0 units.
        var deltaUnits = effectiveDelta / (double)ppu;
        var proposedStartUnit = originalStartUnit + deltaUnits;
        // The duration comes from the original dates, so the bar moves without being resized.
        var duration = DragOriginalEnd - DragOriginalStart;

        var snapped = TrySnapToPredecessor(renderer, proposedStartUnit, ppu);
        // A snapped predecessor time replaces the computed start. Otherwise the unit position is
        // converted back to a date.
        var newStart = snapped ?? renderer.UnitsToDateTime(proposedStartUnit);
        return (newStart, newStart + duration);
    }

    /// <summary>
    /// Task 移動ドラッグで開始日が近いプレデスネクタ時刻へスナップすべきかを判定して返す。
    /// 適用条件: スナップコンテキストが設定済み かつ しきい値が正
    ///         かつ 候補が存在ししきい値内の候補が見つかる。
    /// </summary>
    private DateTime? TrySnapToPredecessor(GanttChartRenderer renderer, double proposedUnit, int ppu)
    {
        var ctx = SnapContext;
        // Snapping is off when there is no context, the threshold is zero or negative, or no task
        // is being dragged.
        if (ctx == null || ctx.ThresholdPixels <= 0 || DragTask == null) return null;

        // ドロップ中のY座標（ドラッグ開始Y + 累積Yオフセット）で属するリソースを解決し、
        // そのリソースのプレデスネクタ基準時刻だけを候補にする。
        var dropY = DragStartMouseY + CurrentDragOffsetY;
        // The resource may be null when the drop point maps to no row, and its null id is still
        // passed to GetCandidates.
        var dropResource = ctx.ResolveDropResource(dropY);
        var candidateTimes = ctx.GetCandidates(dropResource?.Id);
        // With no candidates there is nothing to snap to, and the caller falls back to the
        // unsnapped date.
        if (candidateTimes.Count == 0) return null;

        // Candidate times are put on the same unit axis as proposedUnit, and the index order
        // matches candidateTimes.
        var units = new double[candidateTimes.Count];
        for (var i = 0; i < candidateTimes.Count; i++)
            units[i] = renderer.DateTimeToUnits(candidateTimes[i]);
        // The pixel threshold is converted to units. For example, 10 px at 20 px per unit gives
        // 0.5 units.
        var thresholdUnits = ctx.ThresholdPixels / (double)ppu;

        // A negative index means no candidate lies within the threshold. Otherwise the index picks
        // the original DateTime, not one rebuilt from units.
        var idx = PredecessorSnapMath.FindNearestWithinThreshold(proposedUnit, units, thresholdUnits);
        return idx < 0 ? null : candidateTimes[idx];
    }

    /// <summary>
    /// 最小ドラッグ距離（5px）に達しているかを検証する。
    /// </summary>
    public bool HasReachedDragThreshold(GanttChartRenderer renderer)
    {
        var effectiveDeltaPx = ComputeEffectiveHorizontalDeltaPx(CurrentDragOffset, renderer.ScrollX, DragOriginalScrollX);
        var totalDeltaY = CurrentDragOffsetY + (renderer.ScrollY - DragOriginalScrollY);
        // The Euclidean distance covers both axes and both scroll changes. For example, dx=3 and
        // dy=4 give 5.0, which is compared with MinDragDistance.
        var distance = Math.Sqrt((double)effectiveDeltaPx * effectiveDeltaPx + (double)totalDeltaY * totalDeltaY);
        return distance >= GanttConstants.MinDragDistance;
    }

    /// <summary>ドラッグを確定する（タスクタイプに応じた制約処理）</summary>
    public bool CommitDrag(TaskDragCommitContext context)
    {
        // Without an active drag there is nothing to commit, and false is returned.
        if (!IsDragging || DragTask == null)
            return false;

        // A move below the threshold counts as a plain click. The task's dates have not been
        // touched yet, so cancelling is enough.
        if (!HasReachedDragThreshold(context.Renderer))
        {
            CancelDrag();
            return false;
        }

        var originalStart = DragOriginalStart;
        var originalEnd = DragOriginalEnd;
        // The resource is looked up before any reassignment, because both restore paths need it.
        var originalResource = DragTask.GetResource(context.DisplayResources);
        var (proposedStart, proposedEnd) = GetProposedDates(context.Renderer);

        // The proposed dates are written first so that peer lookup, calendar resolution and
        // conflict checks all see the moved task.
        DragTask.StartDate = proposedStart;
        DragTask.EndDate = proposedEnd;

        var resourceTasks = new List<GanttTask>();
        // The resource is resolved from the context's MouseY. A null result, above the header or
        // outside every row, leaves the assignment unchanged and the peer list empty.
        var dropResource = context.ResolveDropTargetResource();
        if (dropResource != null)
        {
            // 移動不可リソースへのドロップは拒否して元位置に戻す
            if (!MovableResourceDropPolicy.IsDropAllowed(
                    MovableResourceIds, dropResource.Id))
            {
                // A rejected drop restores the dates and resource but still returns true, because
                // the drag was handled.
                DragTask.StartDate = originalStart;
                DragTask.EndDate = originalEnd;
                if (originalResource != null)
                    DragTask.AssignResource(originalResource, 100);
                ResetState();
                return true;
            }

            // The task is assigned to the drop resource at 100, and the tasks already on that
            // resource become the conflict peers.
            DragTask.AssignResource(dropResource, 100);
            resourceTasks = context.GetConflictPeers(DragTask, dropResource.Id);
        }

        // The calendar is resolved after the assignment above, so it is looked up for the task as
        // it is after the drop.
        var finalCalSvc = context.ResolveCalendar(DragTask);

        // The rollback lambda runs only when the context finds a conflict in Manual mode, just
        // before Recalculate.
        context.ResolveConflictsAndPropagate(DragTask, resourceTasks, finalCalSvc, () =>
        {
            DragTask.StartDate = originalStart;
            DragTask.EndDate = originalEnd;
            if (originalResource != null)
                DragTask.AssignResource(originalResource, 100);
        });

        // State is cleared on the success path too, so IsDragging is false whenever CommitDrag
        // returns.
        ResetState();
        return true;
    }

    /// <summary>ドラッグを取り消して元の位置に戻す</summary>
    public void CancelDrag()
    {
        // Nothing needs restoring here, because the task's dates and resource are changed only
        // inside CommitDrag.
        ResetState();
    }

    /// <summary>
    /// The mouse start point and the original dates are left as they are. TryStartDrag overwrites
    /// them on the next drag.
    /// </summary>
    private void ResetState()
    {
        IsDragging = false;
        DragTask = null;
        CurrentDragOffset = 0;
        CurrentDragOffsetY = 0;
        MovableResourceIds = null;
        DragOriginalScrollX = 0;
        DragOriginalScrollY = 0;
        DragOriginalBarLeft = 0;
        DragOriginalBarTop = 0;
        DragOriginalBarHeight = 0;
        DragOriginalBarWidth = 0;
        SnapContext = null;
        GestureModifiers = WinKeys.None;
        Companions = System.Array.Empty<DragCompanion>();
    }

    /// <summary>
    /// マウスY座標に対応するリソースを、行レイアウトキャッシュまたは行高さをもとに計算する。
    /// ヘッダーより上の領域では null を返す。
    /// </summary>
    internal static Resource? ResolveResourceAtMouseY(int mouseY, int effectiveHeaderHeight, int scrollY,
        TaskMoveMode moveMode, List<RowLayoutInfo> rowLayoutsCache, IList<Resource> resources,
        int? baseRowHeight = null)
    {
        // Points on or above the header bottom belong to no resource.
        if (mouseY <= effectiveHeaderHeight) return null;

        // The point is converted to content space. For example, mouse 150, header 50 and scroll
        // 300 give 400.
        var absoluteY = scrollY + (mouseY - effectiveHeaderHeight);

        // Cached row layouts are preferred because rows can differ in height. Stack mode also
        // accepts points below the last row.
        if (rowLayoutsCache != null && rowLayoutsCache.Count > 0)
            return FindResourceAtY(absoluteY, resources, rowLayoutsCache, moveMode == TaskMoveMode.Stack);

        var rowH = baseRowHeight ?? GanttConstants.RowHeight;
        // Without layouts, rows are taken as uniform. For example, 400 / 40 gives row 10, and an
        // index past the list returns null.
        var rowIdx = Math.Max(0, absoluteY / rowH);
        return rowIdx < resources.Count ? resources[rowIdx] : null;
    }

    private static Resource? FindResourceAtY(int absoluteY, IList<Resource> resources, List<RowLayoutInfo> rowLayouts, bool fallbackToLastRow)
    {
        // Rows are scanned in order with a half-open range, top included and bottom excluded. A
        // matched id missing from resources gives null.
        foreach (var layout in rowLayouts)
        {
            if (absoluteY >= layout.RowTop && absoluteY < layout.RowTop + layout.RowHeight)
                return resources.FirstOrDefault(r => r.Id == layout.ResourceId);
        }

        // The list is not empty here, because the only caller checks Count > 0 first.
        var lastLayout = rowLayouts[^1];
        // The fallback applies only below the bottom of the last row, not to gaps between rows.
        if (fallbackToLastRow && absoluteY >= lastLayout.RowTop + lastLayout.RowHeight)
            return resources.FirstOrDefault(r => r.Id == lastLayout.ResourceId);

        return null;
    }

    /// <summary>主ドラッグに同伴して移動する子ドラッグの情報。</summary>
    public IReadOnlyList<DragCompanion> Companions { get; private set; } = System.Array.Empty<DragCompanion>();
}

/// <summary>
/// ドラッグコミット時の副作用操作を注入するアダプタ。
/// <para>
/// GanttControl は Control 継承のため依存はデリゲート型で表現する。
/// </para>
/// </summary>
internal sealed class TaskDragCommitContext
{
    /// <summary>
    /// These are filled on first access and never refreshed for this instance, so all lookups in
    /// one commit see the same lists.
    /// </summary>
    private List<GanttTask>? _displayTasksCache;
    private List<Resource>? _displayResourcesCache;

    /// <summary>
    /// These services are required at initialisation and are used directly by the helper methods
    /// below.
    /// </summary>
    public required GanttChartRenderer Renderer { get; init; }
    public required ISchedulingService SchedulingService { get; init; }
    public required ICalendarServiceCache CalendarCache { get; init; }
    public required ResourceCalendarMapService MapService { get; init; }
    public required IDependencyService DependencyService { get; init; }

    /// <summary>重ね（Overlap）表示のとき、コミット完了後に<see cref="OnOverlapTopTask"/>を呼ぶ。</summary>
    public required TaskMoveMode TaskMoveMode { get; init; }

    /// <summary>プロパゲーションモード。</summary>
    public SchedulePropagationMode SchedulePropagationMode { get; init; }

    /// <summary>行レイアウトキャッシュ（ドロップ先リソースのY解決に使用）。</summary>
    public required List<RowLayoutInfo> RowLayoutsCache { get; init; }

    /// <summary>ドラッグ終了時のマウスY座標。</summary>
    public required int MouseY { get; init; }

    /// <summary>
    /// 現在の表示タスク列を取得するデリゲート。
    /// 同一ウォーム中（ドラッグ中）は初回生成結果を使い回し、取得するたび再取得する
    /// コストを抑える（<see cref="DisplayTasks"/>）。
    /// </summary>
    public required Func<List<GanttTask>> GetCurrentDisplayTasks { get; init; }

    /// <summary>
    /// 現在の表示リソース列を取得するデリゲート。
    /// 同一ウォーム中（ドラッグ中）は初回生成結果を使い回し、取得するたび再取得する
    /// コストを抑える（<see cref="DisplayResources"/>）。
    /// </summary>
    public required Func<List<Resource>> GetCurrentDisplayResources { get; init; }

    /// <summary>行レイアウトキャッシュ無効化（ResolveConflictsAndPropagate 実行後）。</summary>
    public required Action OnRowLayoutsDirty { get; init; }

    /// <summary>重ねモードで手動移動後に Renderer.OverlapTaskId を更新する。</summary>
    public required Action<int> OnOverlapTopTask { get; init; }

    /// <summary>依存関係によるタスクチェーン移動後の conflict 表示/集計を再評価する（移動後・undoスタック設定後）。</summary>
    public required Action OnRefreshDependencyConflicts { get; init; }

    /// <summary>
    /// ドロップ時のマウスY座標からドロップ先リソースを解決する。
    /// </summary>
    public Resource? ResolveDropTargetResource()
        => TaskDragHandler.ResolveResourceAtMouseY(
            MouseY,
            Renderer.EffectiveHeaderHeight,
            Renderer.ScrollY,
            TaskMoveMode,
            RowLayoutsCache,
            DisplayResources,
            Renderer.RowHeight);

    /// <summary>
    /// 現在の表示タスク列。ドラッグ中の1ウォーム中は初回生成結果を使い回す。
    /// </summary>
    public List<GanttTask> DisplayTasks => _displayTasksCache ??= GetCurrentDisplayTasks();

    /// <summary>
    /// 現在の表示リソース列。ドラッグ中の1ウォーム中は初回生成結果を使い回す。
    /// </summary>
    public List<Resource> DisplayResources => _displayResourcesCache ??= GetCurrentDisplayResources();

    /// <summary>
    /// <c>true</c> にすると <see cref="OnRefreshDependencyConflicts"/> の呼び出しを遅延する。
    /// 呼び出し元がUndoスタック設定完了後に手動で呼ぶ。
    /// </summary>
    public bool DeferConflictRefresh { get; set; }

    /// <summary>
    /// 指定タスクに適用されるカレンダーを解決する。
    /// </summary>
    public IWorkCalendarService ResolveCalendar(GanttTask task) =>
        CalendarCache.GetOrCreate(MapService.GetCalendarForTask(task));

    /// <summary>
    /// ドロップ先リソースに既にいる、<paramref name="task"/> 以外のタスク一覧。
    /// </summary>
    public List<GanttTask> GetConflictPeers(GanttTask task, int resourceId)
        => DisplayTasks
            .Where(t => t.Id != task.Id && t.AssignedResourceIds.Contains(resourceId))
            .ToList();

    /// <summary>
    /// 時間衝突の解決（移動モード別）＋プレデスネクタ伝播。
    /// </summary>
    /// <param name="onManualConflict">手動移動モードで衝突を検出したとき（<see cref="ISchedulingService.Recalculate"/> 直前に1回）。</param>
    public void ResolveConflictsAndPropagate(GanttTask task, List<GanttTask> resourceTasks, IWorkCalendarService calendarService,
        Action? onManualConflict = null)
    {
        // This local function adapts ResolveCalendar to the per-task resolver that ChainMove and
        // PropagateSchedule take.
        IWorkCalendarService Resolver(GanttTask t) => ResolveCalendar(t);

        // With no peers on the drop resource, no mode-specific handling is needed and only
        // Recalculate runs.
        if (resourceTasks.Count > 0)
        {
            switch (TaskMoveMode)
            {
                case TaskMoveMode.Manual:
                    // Both branches recalculate. A conflict only adds the rollback callback, which
                    // runs first.
                    if (SchedulingService.HasConflict(task, resourceTasks))
                    {
                        onManualConflict?.Invoke();
                        SchedulingService.Recalculate(task, calendarService);
                    }
                    else
                    {
                        SchedulingService.Recalculate(task, calendarService);
                    }
                    break;

                // In Auto mode the dropped task is recalculated, then the peers on its resource
                // are chained around it.
                case TaskMoveMode.Auto:
                    SchedulingService.Recalculate(task, calendarService);
                    SchedulingService.ChainMove(task, resourceTasks, Resolver);
                    break;

                // In Stack mode row heights may change, so the caller's layout cache is marked
                // dirty.
                case TaskMoveMode.Stack:
                    SchedulingService.Recalculate(task, calendarService);
                    OnRowLayoutsDirty();
                    break;

                // Any other mode, which the TaskMoveMode doc ties to overlap display, brings the
                // moved task to the top.
                default:
                    SchedulingService.Recalculate(task, calendarService);
                    OnOverlapTopTask(task.Id);
                    break;
            }
        }
        else
        {
            SchedulingService.Recalculate(task, calendarService);
        }

        // Propagation runs over the cached display tasks, the same list used for peer lookup.
        if (SchedulePropagationMode != SchedulePropagationMode.None)
        {
            var displayTasksForProp = DisplayTasks;
            var changed = DependencyService.PropagateSchedule(task, displayTasksForProp, Resolver);

            // 自動モード：伝播で重なったタスクを直接先行連鎖形成
            if (TaskMoveMode == TaskMoveMode.Auto && changed.Count > 0)
            {
                // Changed tasks are flattened into (task, resource) pairs, so a task on two
                // resources appears in two groups.
                var pairsByResource = changed
                    .SelectMany(t => t.AssignedResourceIds.Select(rid => (Task: t, ResourceId: rid)))
                    .GroupBy(x => x.ResourceId);
                // The groups are fixed into a list once, before ChainMove runs inside the loop.
                foreach (var resGroup in pairsByResource.ToList())
                {
                    var resId = resGroup.Key;
                    // All display tasks on the resource take part, not just the ones changed by
                    // propagation.
                    var tasksOnResource = displayTasksForProp.Where(t => t.AssignedResourceIds.Contains(resId)).ToList();
                    if (tasksOnResource.Count > 1)
                    {
                        // The first changed task in each group anchors the chain. For example, if
                        // tasks A and B both moved on resource 7, A is chained against every task
                        // on 7.
                        var firstDraggedTask = resGroup.First().Task;
                        SchedulingService.ChainMove(firstDraggedTask, tasksOnResource, Resolver);
                    }
                }
            }
        }

        // With DeferConflictRefresh set, the caller must call OnRefreshDependencyConflicts itself
        // once its undo state is ready.
        if (!DeferConflictRefresh)
            OnRefreshDependencyConflicts();
    }
}
