using System.Collections.Generic;
using System.Windows.Forms;

namespace SyncGantt.Models.Events;

/// <summary>
/// 태스크 이동/크기조절 직전에 발생하는 EventArgs.
/// Cancel = true로 설정하면 모델 변경을 취소할 수 있습니다.
/// </summary>
public sealed class TaskModifyingEventArgs : EventArgs
{
    /// <summary>변경 대상 태스크 ID.</summary>
    public required int TaskId { get; init; }

    /// <summary>변경 대상 태스크.</summary>
    public required GanttTask Task { get; init; }

    /// <summary>조작 유형.</summary>
    public required TaskModificationKind Kind { get; init; }

    /// <summary>원래 시작 시간.</summary>
    public required DateTime OriginalStart { get; init; }

    /// <summary>원래 종료 시간.</summary>
    public required DateTime OriginalEnd { get; init; }

    /// <summary>제안하는 새 시작 시간.</summary>
    public required DateTime ProposedStart { get; init; }

    /// <summary>제안하는 새 종료 시간.</summary>
    public required DateTime ProposedEnd { get; init; }

    /// <summary>
    /// Empty by default rather than null.
    /// </summary>
    public IReadOnlyList<int> OriginalResourceIds { get; init; } = Array.Empty<int>();

    public Resource? ProposedResource { get; init; }

    public int? ProposedResourceId => ProposedResource?.Id;

    /// <summary>
    /// A Park move always clears the resource assignment, whatever ProposedResource holds.
    /// </summary>
    public bool ClearsResourceAssignment => Kind == TaskModificationKind.Park;

    /// <summary>조작 중 눌린 수정자 키.</summary>
    public Keys Modifiers { get; init; }

    /// <summary>true로 설정하면 이동/리사이즈를 취소.</summary>
    public bool Cancel { get; set; }
}

/// <summary>
/// 태스크 이동/크기조절이 완료된 직후 발생하는 EventArgs.
/// </summary>
public sealed class TaskModifiedEventArgs : EventArgs
{
    public required int TaskId { get; init; }
    public required GanttTask Task { get; init; }
    public required TaskModificationKind Kind { get; init; }
    public required DateTime OldStart { get; init; }
    public required DateTime OldEnd { get; init; }
    public required DateTime NewStart { get; init; }
    public required DateTime NewEnd { get; init; }
    /// <summary>
    /// Old and new resource id lists default to empty, never null.
    /// </summary>
    public IReadOnlyList<int> OldResourceIds { get; init; } = Array.Empty<int>();
    public IReadOnlyList<int> NewResourceIds { get; init; } = Array.Empty<int>();

    /// <summary>실행 시점 수정자 키.</summary>
    public Keys Modifiers { get; init; }
}
