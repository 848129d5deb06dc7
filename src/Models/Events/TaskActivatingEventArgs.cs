namespace SyncGantt.Models.Events;

/// <summary>
/// 태스크를 활성화하기 직전 발생. Cancel=true로 두면 기본 동작을 차단한다.
/// </summary>
public sealed class TaskActivatingEventArgs : EventArgs
{
    public required int TaskId { get; init; }

    public required GanttTask Task { get; init; }

    /// <summary>
    /// Given as its own value here, not read from Task.
    /// </summary>
    public required bool IsSummary { get; init; }

    public bool Cancel { get; set; }
}
