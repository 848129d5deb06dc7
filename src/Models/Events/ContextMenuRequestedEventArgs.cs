/*
 * Describes a context-menu request: the kind of target that was hit, plus whichever task, link
 * ends, time, resource or break lay under the pointer.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SyncGantt.Models.Events;

public sealed class ContextMenuRequestedEventArgs : EventArgs
{
    public required ContextMenuTargetKind Target { get; init; }

    public int? TaskId { get; init; }

    public int? PredecessorId { get; init; }

    public int? SuccessorId { get; init; }

    public DateTime? ClickedTime { get; init; }

    public Resource? ClickedResource { get; init; }

    public WorkBreak? ClickedBreak { get; init; }

    /// <summary>
    /// Defaults to an empty array, so readers never see null when no tasks are selected.
    /// </summary>
    public IReadOnlyCollection<int> SelectedTaskIds { get; init; } = Array.Empty<int>();

    public required Point Location { get; init; }

    public Point ScreenLocation { get; init; }

    public bool Cancel { get; set; }
}
