using System.Collections.Generic;
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Idempotent 이중 참조 복원기.
/// ResourceAllocation에는 Resource / Task 점프 프로퍼티가 있지만, JSON 영속 시에는
/// ResourceId / TaskId 만 저장되고 Task가 로드될 때 네비게이션은 null이다.
/// 그 결과 "Task.ResourceAllocations[i].Resource.Allocations[j]" 같은 이중 참조
/// 경로가 끊어져 InfoPanel 등 소비자에서 역추적이 막혔다. 이 메서드는
/// 로드/마이그레이션/프로젝트 초기화 직후 호출해 항상 양방향 참조를 깨끗하게 재구성한다.
/// </summary>
internal static class ResourceAllocationLinker
{
    /// <summary>
    /// 모든 태스크의 ResourceAllocations를 순회해
    /// allocation.Resource / allocation.Task 점프와
    /// Resource.Allocations 역참조를 동시에 재구성한다.
    /// </summary>
    internal static void Rebuild(IEnumerable<Resource> resources, IEnumerable<GanttTask> tasks)
    {
        ArgumentNullException.ThrowIfNull(resources);
        ArgumentNullException.ThrowIfNull(tasks);

        var resourceById = new Dictionary<int, Resource>();
        foreach (var r in resources)
        {
            // With duplicate resource ids, the later resource wins.
            resourceById[r.Id] = r;
            // Clearing first makes the rebuild repeatable, so a second call doesn't duplicate
            // back-references.
            r.Allocations.Clear();
        }

        foreach (var task in tasks)
        {
            foreach (var alloc in task.ResourceAllocations)
            {
                alloc.Task = task;
                // An allocation whose resource id is unknown still gets its Task link, but its
                // Resource is left unchanged.
                if (resourceById.TryGetValue(alloc.ResourceId, out var res))
                {
                    alloc.Resource = res;
                    res.Allocations.Add(alloc);
                }
            }
        }
    }
}
