namespace SyncGantt.Models;

/// <summary>
/// 일괄 시간대 조정의 변경 요청. 상대 이동은 Delta, 절대 이동은 AbsoluteStart를 쓰고 어느 쪽인지는
/// IsAbsolute가 고른다.
/// </summary>
public sealed class BulkShiftSpec
{
    /// <summary>
    /// true: AbsoluteStart 기준 절대 이동.
    /// false: Delta만큼 상대 이동.
    /// </summary>
    public bool IsAbsolute { get; set; }

    /// <summary>
    /// Used only when IsAbsolute is false. It may be negative to move earlier.
    /// </summary>
    public TimeSpan Delta { get; set; }

    /// <summary>
    /// Used only when IsAbsolute is true. Delta is then ignored.
    /// </summary>
    public DateTime AbsoluteStart { get; set; }
}
