namespace SyncGantt.Services;

/// <summary>
/// 트리 전환기.
///
/// "접힌 집합"을 권위 상태로 둔다. `IsExpanded`는
/// 역산 파생이다 — 플래그를 이중 저장하지 않아 저장 권위가 흔들리지 않는다.
///
/// 이 집합은 **뷰 상태**이지 작업 데이터가 아니다. 그래서 Gantt의
/// `Tasks` 정본 JSON(공유 백그라운드 스냅샷 포함)에 저장하지 않는다.
/// 이 분리를 깨면 PM-1(Undo 경계 선언)이 실데이터로 드러나고, 선행 6건
/// 저장 계약(`docs/architecture/jsonschema.md`)을 다시 흔든다.
///
/// 정렬 불변(SORT-7): 펼침/접음은 순회·그리기만 바꾸고 `Tasks` 리스트를
/// 재배열하지 않는다. 이 타입은 `Tasks` 참조를 갖지 않는다.
/// </summary>
public sealed class TaskExpansionState
{
    /// <summary>접힌 요약 작업의 TaskId 집합(권위 상태).</summary>
    private readonly HashSet<int> _collapsedTaskIds = new();

    /// <summary>접힌 작업 TaskId 스냅샷(열거 전용 — 직렬화 대상 아님).</summary>
    public ISet<int> CollapsedTaskIds => _collapsedTaskIds;

    /// <summary>해당 요약 작업이 펼쳐져 있는지. 기본값 true(펼침).</summary>
    public bool IsExpanded(int taskId) => !_collapsedTaskIds.Contains(taskId);

    /// <summary>펼침 ↔ 접힘을 뒤집는다.</summary>
    /// <returns>전환 **후** 펼침 여부.</returns>
    public bool Toggle(int taskId)
    {
        // Remove returns true only if the id was collapsed, so this single lookup both tests the
        // state and expands.
        if (_collapsedTaskIds.Remove(taskId))
            return true;

        _collapsedTaskIds.Add(taskId);
        return false;
    }

    /// <summary>지정 상태로 직접 설정한다(전체 펼침/접힘의 원자 단위).</summary>
    public bool SetExpanded(int taskId, bool expanded)
    {
        // The return value reports whether the set changed, not the resulting state. For example,
        // expanding an already expanded task returns false.
        return expanded
            ? _collapsedTaskIds.Remove(taskId)
            : _collapsedTaskIds.Add(taskId);
    }

    /// <summary>보이는 요약 작업을 일괄 접는다. 호출부가 가시 후손이 있는 요약만 고른다.</summary>
    public void CollapseAll(IEnumerable<int> summaryTaskIds)
    {
        ArgumentNullException.ThrowIfNull(summaryTaskIds);
        // Ids that are already collapsed are ignored. A null sequence throws before any id is
        // added.
        foreach (int id in summaryTaskIds)
            _collapsedTaskIds.Add(id);
    }

    /// <summary>일괄 펼침 — 정렬을 건드리지 않고 역산 플래그만 기본(펼침)으로 되돌린다.</summary>
    public void ExpandAll() => _collapsedTaskIds.Clear();

    /// <summary>전부 초기화(데이터 전체 갈아끼움 시).</summary>
    public void Clear() => _collapsedTaskIds.Clear();

    /// <summary>
    /// 단건 정리(SchedulingService.DeleteTask 선행 훅).
    /// 작업이 삭제되면 그 id가 이 집합에 남아 다른 작업을 접힌 것으로
    /// 오인시키지 않도록 한다.
    /// </summary>
    public void Remove(int taskId) => _collapsedTaskIds.Remove(taskId);
}

/// <summary>
/// 펼침 상태 변경 사실("미니멀 이벤트").
///
/// 역할 분담: 이 이벤트는 "상태가 바뀌었다"와 "어느 행이 바뀌었는지"만
/// 알린다. 가시 행의 재계산 자체는 구독 측(GanttChart)이 자기 캐시를
/// 스스로 비우는 것으로 끝난다. 따라서 이 이벤트는 데이터도 `Tasks` 정본도
/// 변경시키지 않는다 — UndoRedo에 기록되지도 않는다(Undo 경계).
/// </summary>
public sealed class TaskExpansionChangedEventArgs : EventArgs
{
    /// <summary>토글된 작업 id. 일괄 변경이면 null.</summary>
    public int? TaskId { get; init; }

    /// <summary>전환 후 펼침 여부(일괄 변경도 포함).</summary>
    public bool IsExpanded { get; init; }
}
