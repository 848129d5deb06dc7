using System;
using System.Collections.Generic;
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// 선행 Task 스냅을 위한 순수 수학 로직.
/// Forms/렌더링 어디에도 의존하지 않아 단위 테스트와 데모 없이 검증 가능하다.
/// </summary>
internal static class PredecessorSnapMath
{
    /// <summary>
    /// 스냅 후보 중 제안 시작(proposedU)에 가장 가까운 것을 threshold(U) 이내에서 고른다.
    /// 없으면 -1. 배열 순서 우선·엄격 부등(&lt;) 사용으로 안정성 고정
    /// (같은 거리면 먼저 나온 후보를 유지).
    /// </summary>
    /// <param name="proposedU">계산된 제안 시작 (U 단위)</param>
    /// <param name="candidatesU">필요 시작일 후보들 (U 단위)</param>
    /// <param name="thresholdU">"가까움" 판단 기준 (U 단위)</param>
    /// <returns>선택된 후보의 원소 인덱스 — 호출자가 대응 추가 정보(DependencyType 등)를
    /// 알기 위해 값 자체가 아닌 인덱스가 필요하다. 후보가 없거나 전부 threshold 밖이면 -1.</returns>
    public static int FindNearestWithinThreshold(double proposedU, IReadOnlyList<double> candidatesU, double thresholdU)
    {
        // A zero or negative threshold turns snapping off.
        if (candidatesU.Count == 0 || thresholdU <= 0) return -1;

        var bestIdx = -1;
        var bestDist = double.MaxValue;
        for (int i = 0; i < candidatesU.Count; i++)
        {
            var dist = Math.Abs(candidatesU[i] - proposedU);
            // The threshold is inclusive. Example: proposed 10, threshold 2, candidates [12, 8.5,
            // 9] give distances 2, 1.5 and 1, so index 2 is chosen.
            if (dist <= thresholdU && dist < bestDist)
            {
                bestDist = dist;
                bestIdx = i;
            }
        }

        return bestIdx;
    }

    /// <summary>
    /// 의존 종류·선행 Task·지연시간(Lag)으로부터 드래그 대상의 필요 시작일(픽셀 변환 전
    /// 시각 기준)을 계산한다. type·LagHours·predStart/predEnd·드래그 기간(FF/SF 종류에서
    /// 끝점 정렬을 시작점 필요값으로 환산하는 데 사용)만 쓴다.
    /// </summary>
    public static DateTime ComputeRequiredStart(DependencyType type, DateTime predStart, DateTime predEnd,
        double lagHours, TimeSpan dragDuration)
    {
        // FF example: predecessor ends at 17:00, lag is 2h and the dragged duration is 8h, so the
        // required start is 11:00.
        var lag = TimeSpan.FromHours(lagHours);
        return type switch
        {
            DependencyType.FS => predEnd + lag,
            DependencyType.SS => predStart + lag,
            // FF/SF는 요청처(task) 끝점을 선행 끝점+지연(FF) 또는
            // 선행 시작+지연(SF)에 정렬해야 하므로, 막대 시작은 그 끝점에서
            // 자기 자신 기간(dragDuration)을 뺀 값이다.
            DependencyType.FF => predEnd + lag - dragDuration,
            DependencyType.SF => predStart + lag - dragDuration,
            // 미확인 값은 FS로 처리한다.
            _ => predEnd + lag,
        };
    }
}

/// <summary>
/// Snap 후보 캐시/세션 타입.
/// 드래그 한 번 동안 선행 관계 후보를 1회 구축하고, 행별 후보를 캐시해 재사용한다.
/// </summary>
internal sealed class PredecessorSnapSession
{
    // 행 지정이 없을 때(드래그 대상 자신의 행들) 쓰는 캐시 키 — ID가 이 값이 될 수 없으므로 충돌 없음.
    private const int OwnRowsKey = int.MinValue;
    private readonly GanttTask _dragTask;
    private readonly IReadOnlyList<GanttTask> _allTasks;
    private readonly List<DateTime> _linkCandidates;
    private readonly Dictionary<int, IReadOnlyList<DateTime>> _cache = new();

    /// <param name="dragTask">현재 드래그 대상 Task</param>
    /// <param name="allTasks">전체 화면의 Task 리스트</param>
    /// <param name="dragDuration">drag Task의 기간 — FF/SF 종류의 필요 시작 계산에 사용</param>
    public PredecessorSnapSession(GanttTask dragTask, IReadOnlyList<GanttTask> allTasks, TimeSpan dragDuration)
    {
        _dragTask = dragTask ?? throw new ArgumentNullException(nameof(dragTask));
        _allTasks = allTasks ?? throw new ArgumentNullException(nameof(allTasks));
        // Link candidates are built once per session and shared by every row lookup.
        _linkCandidates = CollectLinkCandidates(dragDuration);
    }

    /// <summary>
    /// 스냅 후보를 돌려준다. 선행 관계로부터 구한 필요 시작일에 더해, 같은 행에 있는
    /// 다른 Task(요약 제외)의 종료 시각을 후보에 포함한다.
    /// `targetResourceId`가 없으면 드래그 대상 Task에 배정된 모든 리소스의 행을 훑고,
    /// 있으면 그 리소스 행만 쓴다. 결과는 행별로 캐시된다.
    /// </summary>
    public IReadOnlyList<DateTime> GetCandidates(int? targetResourceId)
    {
        // A cached list is returned as-is for the rest of the session.
        var cacheKey = targetResourceId ?? OwnRowsKey;
        if (_cache.TryGetValue(cacheKey, out var cached)) return cached;

        // Copying keeps row additions out of the shared link candidate list.
        var addedRows = new List<DateTime>(_linkCandidates);

        AddRowNeighborEnds(targetResourceId, addedRows);
        _cache[cacheKey] = addedRows;
        return addedRows;
    }

    private List<DateTime> CollectLinkCandidates(TimeSpan dragDuration)
    {
        var set = new List<DateTime>();
        // A link object stored on both of its tasks is seen twice, so this key counts it once.
        var seen = new HashSet<(int, int, DependencyType, double)>();

        foreach (var task in _allTasks)
        {
            foreach (var link in task.DependencyLinks)
            {
                // 이 Task의 선행 관계(inbound)만 계산한다.
                if (link.SuccessorId != _dragTask.Id) continue;
                if (seen.Add((link.PredecessorId, link.SuccessorId, link.Type, link.LagHours)))
                {
                    var pred = FindTask(link.PredecessorId);
                    // A predecessor that is not in the list adds no candidate.
                    if (pred != null) set.Add(PredecessorSnapMath.ComputeRequiredStart(link.Type, pred.StartDate, pred.EndDate, link.LagHours, dragDuration));
                }
            }
        }

        return set;
    }

    private void AddRowNeighborEnds(int? targetResourceId, List<DateTime> candidates)
    {
        foreach (var task in _allTasks)
        {
            if (task.Id == _dragTask.Id) continue;
            // Summary tasks are never used as row neighbors.
            if (task.IsSummary) continue;
            if (!IsInTargetRow(task, targetResourceId)) continue;
            candidates.Add(task.EndDate);
        }
    }

    private bool IsInTargetRow(GanttTask task, int? targetResourceId)
    {
        if (targetResourceId.HasValue)
        {
            return task.AssignedResourceIds.Contains(targetResourceId.Value);
        }

        // Without a target row, a task qualifies if it shares any resource with the dragged task.
        // A dragged task with no resources gets no row neighbors.
        foreach (var resourceId in _dragTask.AssignedResourceIds)
        {
            if (task.AssignedResourceIds.Contains(resourceId)) return true;
        }

        return false;
    }

    private GanttTask? FindTask(int id)
    {
        foreach (var t in _allTasks)
            if (t.Id == id) return t;
        return null;
    }
}
