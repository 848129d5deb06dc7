namespace SyncGantt.Models.Events;

/// <summary>GanttTask 삭제 완료 후 발생.</summary>
public sealed class TaskDeletedEventArgs : EventArgs
{
    public required int TaskId { get; init; }

    /// <summary>
    /// Task and TaskId are set separately, so the handler keeps the deleted object.
    /// </summary>
    public required GanttTask Task { get; init; }
}

/// <summary>
/// GanttTask 삭제 직전 발생. Cancel = true 로 처리 중단 가능.
/// </summary>
public sealed class TaskDeletingEventArgs : EventArgs
{
    public required int TaskId { get; init; }

    public required GanttTask Task { get; init; }

    public bool Cancel { get; set; }
}
