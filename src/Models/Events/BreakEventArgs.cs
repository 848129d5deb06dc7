using System.Drawing;

namespace SyncGantt.Models.Events;

/// <summary>휴식 생성 요청 시 발생하는 EventArgs.</summary>
public sealed class BreakCreatingEventArgs : EventArgs
{
    public required Resource Resource { get; init; }
    public required DateTime StartTime { get; init; }
    public required DateTime EndTime { get; init; }

    /// <summary>
    /// Derived each time from the two times; it is negative if EndTime precedes StartTime.
    /// </summary>
    public TimeSpan Duration => EndTime - StartTime;

    /// <summary>
    /// 호스트가 지정할 수 있는 휴식 종류 식별자.
    /// </summary>
    public string? BreakType { get; set; }

    /// <summary>
    /// 생성할 휴식의 키.
    /// </summary>
    public string? Key { get; set; }

    /// <summary>생성 의도.</summary>
    public BreakOrigin Origin { get; set; }

    /// <summary>
    /// Setting Cancel stops the creation; BreakType, Key and Origin are settable so the handler can
    /// fill them in first.
    /// </summary>
    public bool Cancel { get; set; }
}

/// <summary>휴식 생성 완료 시 발생하는 EventArgs.</summary>
public sealed class BreakCreatedEventArgs : EventArgs
{
    public required Resource Resource { get; init; }
    public required WorkBreak Break { get; init; }
}

/// <summary>
/// 휴식 이동/크기조절 직전에 발생하는 EventArgs.
/// ProposedStart/ProposedEnd는 제안된 새 시간이며 Cancel=true로 중단 가능합니다.
/// </summary>
public sealed class BreakModifyingEventArgs : EventArgs
{
    public required Resource Resource { get; init; }
    public required WorkBreak Break { get; init; }
    public required BreakModificationKind Kind { get; init; }
    /// <summary>
    /// Proposed times are the values the break would take if the change goes ahead; Cancel set to
    /// true stops it.
    /// </summary>
    public required DateTime ProposedStart { get; init; }
    public required DateTime ProposedEnd { get; init; }
    public bool Cancel { get; set; }
}

/// <summary>휴식의 실제 이동/크기조절이 완료된 직후 발생하는 EventArgs.</summary>
public sealed class BreakModifiedEventArgs : EventArgs
{
    public required Resource Resource { get; init; }
    /// <summary>
    /// 수정 직전 상태의 휴식. Before/After 비교에 사용.
    /// </summary>
    public required WorkBreak OriginalBreak { get; init; }
    /// <summary>
    /// Break holds the state after the change, OriginalBreak the state before it.
    /// </summary>
    public required WorkBreak Break { get; init; }
    public required BreakModificationKind Kind { get; init; }
}

/// <summary>휴식 삭제 직전에 발생하는 EventArgs. Cancel = true로 삭제를 중단할 수 있습니다.</summary>
public sealed class BreakDeletingEventArgs : EventArgs
{
    public required Resource Resource { get; init; }
    public required WorkBreak Break { get; init; }
    public bool Cancel { get; set; }
}

/// <summary>휴식 삭제 완료 시 발생하는 EventArgs (Undo/Redo용).</summary>
public sealed class BreakDeletedEventArgs : EventArgs
{
    public required Resource Resource { get; init; }
    /// <summary>
    /// Carries the removed break instance so it can be restored.
    /// </summary>
    public required WorkBreak Break { get; init; }
}

/// <summary>휴식 더블클릭 시 발생하는 EventArgs.</summary>
public sealed class BreakDoubleClickedEventArgs : EventArgs
{
    public required Resource Resource { get; init; }
    public required WorkBreak Break { get; init; }
    /// <summary>클릭 위치(마우스 좌표)</summary>
    public required Point Location { get; init; }
}

/// <summary>선택된 휴식(자원+인스턴스) 조합.</summary>
public sealed record ResourceBreakRef(Resource Resource, WorkBreak Break);

/// <summary>휴식 선택 변경 시 발생하는 EventArgs. Selected == null이면 해제.</summary>
public sealed class BreakSelectionChangedEventArgs : EventArgs
{
    public ResourceBreakRef? Selected { get; init; }
}
