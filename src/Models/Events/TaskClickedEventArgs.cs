/*
 * Reports a click on a task bar with the task, its id, the button and the point.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SyncGantt.Models.Events;

/// <summary>
/// 태스크 바가 클릭되었을 때 발생.
/// </summary>
public sealed class TaskClickedEventArgs : EventArgs
{
    public required int TaskId { get; init; }

    public required GanttTask Task { get; init; }

    public required MouseButtons Button { get; init; }

    public required Point Location { get; init; }

    /// <summary>
    /// Read from Task on each access rather than captured when the args were built.
    /// </summary>
    public bool IsSummary => Task.IsSummary;
}
