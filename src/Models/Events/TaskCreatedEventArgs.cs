namespace SyncGantt.Models.Events;

/// <summary>
/// 태스크 하나가 생성된 직후 발생.
/// </summary>
public sealed class TaskCreatedEventArgs : EventArgs
{
    public required GanttTask Task { get; init; }

    /// <summary>
    /// Always equal to Task.Id.
    /// </summary>
    public int TaskId => Task.Id;
}
