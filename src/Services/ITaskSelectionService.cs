using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// The task selection: one current task plus the set of selected task ids.
/// </summary>
public interface ITaskSelectionService
{
    GanttTask? SelectedTask { get; }

    bool HasSelection { get; }

    HashSet<int> SelectedTaskIds { get; }

    int SelectedCount { get; }

    bool IsSelected(int taskId);

    bool Select(GanttTask? task);

    bool ClearSelection();

    bool ToggleSelect(GanttTask task);

    bool RangeSelectTo(GanttTask task);

    bool SelectAll();

    bool SetSelection(IEnumerable<GanttTask> tasks);
}
