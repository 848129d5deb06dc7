using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Ctrl+클릭 이웃 행 이동의 순수 계산(v1.11). 작업을 옮기는 로직은 없으며,
/// 현재 작업 소속 리소스 행 해석과 방향별 이웃 행(작업이 있는) 탐색만 수행합니다.
/// </summary>
internal static class ResourceRowNavigationMath
{
    /// <summary>
    /// 현재 작업이 소속된 리소스 행 인덱스(할당 순서대로 가장 먼저 일치하는 행, 없으면 -1)입니다.
    /// </summary>
    public static int ResolveRowIndex(IList<Resource>? resources, IReadOnlyList<int> assignedResourceIds)
    {
        if (resources == null || resources.Count <= 0 || assignedResourceIds.Count == 0)
        {
            return -1;
        }

        // Assignment order takes priority over row order: the first assigned id that has a row
        // wins, even if a later id is higher in the grid.
        foreach (var rid in assignedResourceIds)
        {
            for (int i = 0; i < resources.Count; i++)
            {
                if (resources[i].Id == rid)
                {
                    return i;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// 현재 행에서 direction(음수=위, 양수=아래) 방향으로 lookup 함수(rowHasTasks)가 true를 돌려줄 때까지,
    /// 중간 행을 건너뛰어 이동한 "이웃 행"의 리소스 Id를 구합니다. 해당 방향에 해당 행이 없으면 null입니다.
    /// </summary>
    public static int? FindAdjacentRowWithTasks(
        IList<Resource>? resources,
        int currentRowIndex,
        int direction,
        Func<int, bool> rowHasTasks)
    {
        if (resources == null || resources.Count <= 0 || direction == 0)
        {
            return null;
        }

        if (currentRowIndex < 0 || currentRowIndex >= resources.Count)
        {
            return null;
        }

        // Only the sign of direction matters, so any magnitude moves one row at a time.
        int step = direction < 0 ? -1 : 1;

        // Rows without tasks are skipped and scanning stops at either end, so no wrap-around
        // happens.
        for (int i = currentRowIndex + step; i >= 0 && i < resources.Count; i += step)
        {
            int rid = resources[i].Id;
            if (rowHasTasks(rid))
            {
                return rid;
            }
        }

        return null;
    }
}
