namespace SyncGantt.Models.Events;

/// <summary>미배정 목록 행 선택 변경 시 발생. 해제면 TaskId == null.</summary>
public sealed class UnassignedTaskSelectionChangedEventArgs : EventArgs
{
    /// <summary>
    /// TaskId and Task are both null when the selection is cleared.
    /// </summary>
    public int? TaskId { get; init; }

    /// <summary>선택된 미배정 GanttTask (조회 편의용).</summary>
    public GanttTask? Task { get; init; }
}
