using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// 리소스→작업 맵 조각들의 인스턴스 동일성 비교에 쓰는 순수 함수.
///
/// 전부 참조 비교다. 값 비교(내용 해시 등)는 하지 않는다.
/// </summary>
internal static class ResourceTaskMapComposition
{
    /// <summary>
    /// previous 가 current 와 같은 집계 맵이면 true.
    ///
    /// 키 개수가 같고, 같은 키의 작업 리스트가 같은 순서로 같은 작업 인스턴스를 담고 있어야 한다.
    /// </summary>
    public static bool AreSame(
        IReadOnlyDictionary<int, List<GanttTask>>? previous,
        IReadOnlyDictionary<int, List<GanttTask>> current)
    {
        // A null previous map never matches, so the first build always counts as a change; only
        // the key count is compared up front, and missing keys are caught per key below.
        if (previous == null || previous.Count != current.Count) return false;

        foreach (var (id, tasks) in current)
        {
            if (!previous.TryGetValue(id, out var prevTasks) || prevTasks.Count != tasks.Count) return false;

            for (int i = 0; i < tasks.Count; i++)
            {
                // Identity only: an equal but newly built task in the same slot counts as a
                // difference.
                if (!ReferenceEquals(prevTasks[i], tasks[i])) return false;
            }
        }

        return true;
    }
}
