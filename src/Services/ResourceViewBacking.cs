using SyncGantt.Models;
using SyncGantt.Utils;

namespace SyncGantt.Services;

/// <summary>
/// 자원 화면이 빌려 쓰는 백킹.
/// </summary>
internal sealed class ResourceViewBacking
{
    private readonly List<Resource> _all = new();

    /// <summary>자원 화면의 모든 자원 (로드 순서)</summary>
    public IReadOnlyList<Resource> All => _all;

    /// <summary>화면 표시·정렬용 리스트 (그리드 데이터 소스)</summary>
    public SortableBindingList<Resource> View { get; } = new();

    /// <summary>
    /// Cleared by Load and MarkAllocationsDirty; set only after a successful Rebuild, so an
    /// exception there leaves it false and the next call retries.
    /// </summary>
    private bool _allocationsLinked;

    /// <summary>로드 순서상 처음으로 ID가 일치하는 자원. 없으면 null.</summary>
    public Resource? FindById(int resourceId)
    {
        foreach (var resource in _all)
        {
            if (resource.Id == resourceId) return resource;
        }
        return null;
    }

    /// <summary>
    /// 전체 목록과 표시용 목록을 새 자원으로 채운다.
    ///
    /// 표시용 목록은 변경 알림을 끈 채 채운 뒤 바인딩을 한 번에 갱신한다.
    /// </summary>
    public void Load(IEnumerable<Resource> resources)
    {
        ArgumentNullException.ThrowIfNull(resources);

        // The input is materialised once, so a lazy sequence is enumerated only once and feeds
        // both lists.
        var loaded = resources.ToList();
        _all.Clear();
        _all.AddRange(loaded);
        _allocationsLinked = false;

        // Turning notifications off avoids one ListChanged per Add; the single ResetBindings
        // afterwards refreshes the grid once.
        View.RaiseListChangedEvents = false;
        View.Clear();
        foreach (var resource in loaded) View.Add(resource);
        View.RaiseListChangedEvents = true;
        View.ResetBindings();
    }

    /// <summary>연결 대상 작업이 바뀐 경우 다음에 다시 연결하도록 표시한다.</summary>
    public void MarkAllocationsDirty() => _allocationsLinked = false;

    /// <summary>
    /// 자원-작업 배정 연결이 아직 없으면 주어진 작업으로 다시 만든다.
    /// </summary>
    public void EnsureAllocationsLinked(IEnumerable<GanttTask> tasks)
    {
        // Once linked, later calls ignore their tasks argument until the flag is cleared.
        if (_allocationsLinked) return;
        ResourceAllocationLinker.Rebuild(_all, tasks);
        _allocationsLinked = true;
    }
}
