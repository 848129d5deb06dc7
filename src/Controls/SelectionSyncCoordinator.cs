using System.Windows.Forms;
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Controls;

/// <summary>
/// 간트 차트 ↔ 테이블(그리드) 선택 동기화 담당.
/// - 차트에서 작업 선택 → 테이블 행 강조
/// - 테이블(그리드)에서 작업 선택 → <see cref="ISelectionSyncHost.SelectionService"/> 갱신 → 차트 강조
/// 무한 루프(차트 클릭 → 테이블 선택 → 차트 선택 …)는 <see cref="SuppressChartSelectionSync"/>로 차단한다
/// (플래그는 <see cref="BeginGridRowsRebuild"/>에서도 켜진다). 그리드는 호스트의 <c>Grid</c> 프로퍼티로 접근한다.
/// </summary>
internal sealed class SelectionSyncCoordinator
{
    private readonly ISelectionSyncHost _host;
    private bool _suppressChartSelectionSync;
    private bool _rebuildOwnsGuard;  // BeginGridRowsRebuild가 가드를 켰는지

    /// <summary>방금 클릭한 작업 ID.</summary>
    public int ClickedTaskId { get; set; } = -1;

    public SelectionSyncCoordinator(ISelectionSyncHost host)
    {
        _host = host;
    }

    /// <summary>테이블 선택 → 차트 선택 전파 억제 플래그 (무한 루프 차단).</summary>
    public bool SuppressChartSelectionSync
    {
        get => _suppressChartSelectionSync;
        set => _suppressChartSelectionSync = value;
    }

    /// <summary>방금 클릭한 차트 위치 시각</summary>
    public DateTime ClickedTime { get; set; }

    public Resource? ClickedResource { get; set; }

    /// <summary>차트 선택(외부) → 테이블 행 강조. 그동안 억제 플래그를 켜고, 끝나면 원래 값으로 되돌린다.</summary>
    public void SyncGridSelection(ISet<int> selectedTaskIds)
    {
        GanttGridViewControl? grid = _host.Grid;
        if (grid == null) return;

        // 그리드가 선택 변경 이벤트를 내도 차트로 되돌아오지 않도록 플래그로 묶는다.
        bool wasSuppressed = _suppressChartSelectionSync;
        _suppressChartSelectionSync = true;
        try
        {
            // 자원 배치 모드에서는 "선택 작업이 배치된 자원"만 강조한다.
            if (grid.IsResourceMode)
            {
                HashSet<int> resourceIds = new();
                // An empty selection still reaches the grid as an empty set, which clears the
                // resource highlight.
                if (selectedTaskIds.Count > 0)
                {
                    foreach (GanttTask task in _host.Tasks)
                    {
                        if (!selectedTaskIds.Contains(task.Id)) continue;
                        foreach (ResourceAllocation allocation in task.ResourceAllocations)
                            resourceIds.Add(allocation.ResourceId);
                    }
                }

                grid.SetSelectedResourceIds(resourceIds);
            }
            else
            {
                grid.SetSelectedTaskIds(selectedTaskIds);
            }
        }
        finally
        {
            _suppressChartSelectionSync = wasSuppressed;
        }
    }

    /// <summary>테이블(그리드) 선택 → 선택 서비스로 전파한다.</summary>
    public void HandleGridSelectionChanged()
    {
        // Grid selection events raised while the chart is driving the grid stop here.
        if (_suppressChartSelectionSync) return; // 내부에서 차트 선택 변경에 의해 발생한 재귀 호출 방지

        // 자원 행 선택은 차트 선택을 비우지 않는다.
        if (_host.Grid.IsResourceMode) return;

        List<GanttTask> selectedTasks = new();
        foreach (DataGridViewRow row in _host.Grid.SelectedRows)
        {
            // 자원 행(Resource) 선택은 차트 선택을 건드리지 않는다.
            if (row.DataBoundItem is GanttTask task)
            {
                selectedTasks.Add(task);
            }
            else if (row.DataBoundItem is Resource)
            {
                // A single resource row anywhere in the selection stops the whole propagation, and
                // the service is left unchanged.
                return;
            }
        }

        // 무한 루프 방지를 위해 플래그 제어
        _suppressChartSelectionSync = true;
        try
        {
            // None, one and several selected tasks map to ClearSelection, Select and SetSelection
            // respectively.
            if (selectedTasks.Count == 0)
            {
                _host.SelectionService.ClearSelection();
            }
            else if (selectedTasks.Count == 1)
            {
                _host.SelectionService.Select(selectedTasks[0]);
            }
            else
            {
                _host.SelectionService.SetSelection(selectedTasks);
            }
        }
        finally
        {
            _suppressChartSelectionSync = false; // 다음 제어를 위해 해제
        }
    }

    /// <summary>
    /// 그리드 행 재구성 시작. 억제 플래그가 꺼져 있을 때만 켜고, 이 코디네이터가 켠 가드임을 기록한다.
    /// </summary>
    public void BeginGridRowsRebuild()
    {
        // If a guard is already on, the rebuild does not take ownership, so EndGridRowsRebuild
        // will not release a guard it did not set.
        if (_suppressChartSelectionSync) return;
        _suppressChartSelectionSync = true;
        _rebuildOwnsGuard = true;
    }

    /// <summary>
    /// 그리드 행 재구성 끝. 스스로 켠 가드면 재동기화를 예약한다. 다른 쪽이 켠 가드는 건드리지 않는다.
    /// </summary>
    public void EndGridRowsRebuild()
    {
        if (_rebuildOwnsGuard)
        {
            _rebuildOwnsGuard = false;
            PostGridSelectionResync();
            return;
        }

        if (_suppressChartSelectionSync) return;   // 외부가 켠 가드 — 손대지 않는다
        // No guard was on and this rebuild did not own one, so the guard is turned on here until
        // the posted resync runs and clears it.
        _suppressChartSelectionSync = true;
        PostGridSelectionResync();
    }

    /// <summary>서비스 현재 선택으로 그리드를 재동기화한 뒤 억제 플래그를 푼다. 핸들이 있으면 메시지 루프로 미룬다.</summary>
    public void PostGridSelectionResync()
    {
        void Resync()
        {
            SyncGridSelection(_host.SelectionService.SelectedTaskIds);
            // SyncGridSelection restores the value it saw, which is true here, so the flag has to
            // be cleared explicitly afterward.
            _suppressChartSelectionSync = false;
        }
        // BeginInvoke runs the resync after the current message, so grid selection events from the
        // rebuild are still suppressed when they arrive.
        if (_host.IsHandleCreated)
        {
            _host.BeginInvoke(new Action(Resync));
            return;
        }

        Resync();
    }

    /// <summary>
    /// <paramref name="visibleTasks"/>에 없는 선택 작업을 선택에서 뺀다. <paramref name="candidates"/>가 주어지면
    /// 그 안에 든 작업만 뺀다. 뺀 것이 있으면 선택 서비스의 결과를 돌려준다.
    /// </summary>
    public bool ReleaseSelectionOutside(
        IReadOnlyList<GanttTask> visibleTasks,
        IReadOnlyList<GanttTask>? candidates = null)
    {
        TaskSelectionService selection = _host.SelectionService;
        if (selection.SelectedCount == 0) return false;

        HashSet<int> visibleIds = ToIdSet(visibleTasks);
        HashSet<int>? candidateIds = candidates != null ? ToIdSet(candidates) : null;
        List<int>? stale = null;
        foreach (int id in selection.SelectedTaskIds)
        {
            if (visibleIds.Contains(id)) continue;
            // With candidates given, a hidden task outside the candidates keeps its selection.
            if (candidateIds != null && !candidateIds.Contains(id)) continue;
            (stale ??= new List<int>()).Add(id);
        }

        // Deselect is called only when at least one stale Id was found.
        return stale != null && selection.Deselect(stale);
    }

    private static HashSet<int> ToIdSet(IReadOnlyList<GanttTask> tasks)
    {
        HashSet<int> ids = new();
        foreach (GanttTask task in tasks) ids.Add(task.Id);
        return ids;
    }
}
