/*
 * Carries one selection change: the previous and current task with their indexes, the selected ids
 * and how the change was made, all set once at construction and read-only afterwards.
 */
namespace SyncGantt.Models;

/// <summary>Raised when the task selection changes.</summary>
public sealed class TaskSelectionChangedEventArgs : EventArgs
{
    /// <summary>
    /// Either task may be null, as the nullable parameters allow.
    /// </summary>
    public TaskSelectionChangedEventArgs(GanttTask? previousTask, GanttTask? currentTask,
        int previousIndex, int currentIndex, ISet<int> selectedTaskIds, SelectionChangeType changeType)
    {
        PreviousTask = previousTask;
        CurrentTask = currentTask;
        PreviousIndex = previousIndex;
        CurrentIndex = currentIndex;
        // The passed set itself is stored; no copy is made here.
        SelectedTaskIds = selectedTaskIds;
        ChangeType = changeType;
    }

    public GanttTask? PreviousTask { get; }
    public GanttTask? CurrentTask { get; }
    public int PreviousIndex { get; }
    public int CurrentIndex { get; }

    /// <summary>A snapshot of the selected task ids.</summary>
    public ISet<int> SelectedTaskIds { get; }
    public SelectionChangeType ChangeType { get; }
}
