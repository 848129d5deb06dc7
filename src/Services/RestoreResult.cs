namespace SyncGantt.Services;

/// <summary>
/// 휴지통에서 프로젝트를 되살린 결과.
/// </summary>
/// <remarks>
/// 삭제 시점에 끊어진 의존성·자원 배정은 되살릴 상대가 그대로 있는 것만 돌아온다.
/// 상대가 이미 사라진 건은 복원하지 않으며, 그 개수를 <see cref="DroppedLinkCount"/> /
/// <see cref="DroppedAllocationCount"/> 로 돌려준다 — 성공 메시지에 반영할 수 있어야 복원이 투명하다.
/// </remarks>
public sealed class RestoreResult
{
    /// <summary>
    /// When false, FailureReason holds the cause and every count stays at zero, as Failed shows.
    /// </summary>
    public required bool Success { get; init; }

    /// <summary>실패 사유. 성공이면 null.</summary>
    public string? FailureReason { get; init; }

    /// <summary>되살러 돌아온 의존성 수</summary>
    public int RestoredLinkCount { get; init; }

    /// <summary>상대가 없어 버려진 의존성 수</summary>
    public int DroppedLinkCount { get; init; }

    /// <summary>되살러 돌아온 자원 배정 수</summary>
    public int RestoredAllocationCount { get; init; }

    /// <summary>상대가 없어 버려진 자원 배정 수</summary>
    public int DroppedAllocationCount { get; init; }

    /// <summary>
    /// ID 충돌로 새로 발급한 ID. 충돌이 없었으면 null.
    /// </summary>
    public int? RegeneratedId { get; init; }

    /// <summary>되살린 프로젝트의 원래 ID (휴지통 항목의 것). 실패에는 null.</summary>
    public int? OriginalId { get; init; }

    /// <summary>
    /// 연결이 하나도 빠지지 않고 완전히 되살아났는지.
    /// </summary>
    public bool IsFullyRestored => Success && DroppedLinkCount == 0 && DroppedAllocationCount == 0;

    public static RestoreResult Failed(string reason) => new() { Success = false, FailureReason = reason };
}
