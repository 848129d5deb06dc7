/*
 * Holds the master task list and a resource-filtered copy, and derives the rows to render. It
 * applies the hierarchy service's collapse-aware visibility to all tasks, then, while filtering is
 * on, keeps only tasks whose Id is in the filtered copy. That render list is cached behind a dirty
 * flag. Changes to tasks or to expansion state are not observed here, so callers must call
 * InvalidateVisibleTasks after them. GetDisplayTasks ignores collapse state.
 */
using SyncGantt.Models;
using SyncGantt.Utils;

namespace SyncGantt.Services;

internal sealed class TaskViewBacking
{
    private readonly ITaskHierarchyService _hierarchyService;
    private readonly TaskExpansionState _expansionState;
    private readonly SortableBindingList<GanttTask> _tasks = [];
    private readonly SortableBindingList<GanttTask> _filteredTasks = [];
    private bool _useFilteredTasks;
    /// <summary>
    /// Starts dirty so the first GetRenderTasks call always computes.
    /// </summary>
    private bool _visibleTasksDirty = true;
    private List<GanttTask>? _visibleTasksCache;

    public TaskViewBacking(ITaskHierarchyService hierarchyService, TaskExpansionState expansionState)
    {
        _hierarchyService = hierarchyService;
        _expansionState = expansionState;
    }

    public SortableBindingList<GanttTask> Tasks => _tasks;

    public bool UseFilteredTasks => _useFilteredTasks;

    public IReadOnlyList<GanttTask> FilterAwareTasks => _useFilteredTasks ? _filteredTasks : _tasks;

    public void InvalidateVisibleTasks() => _visibleTasksDirty = true;

    /// <summary>
    /// The result is cached until InvalidateVisibleTasks, RecalculateFilter or DisableFilter
    /// marks it dirty.
    /// </summary>
    public List<GanttTask> GetRenderTasks()
    {
        // The cached list itself is returned, so a caller that mutates it alters the cache until
        // the next invalidation.
        if (!_visibleTasksDirty && _visibleTasksCache is not null)
            return _visibleTasksCache;

        // Visibility runs over the full list, not the filtered one, so a collapsed ancestor still
        // hides its descendants even when the ancestor itself is filtered out.
        var visibleTasks = _hierarchyService.GetVisibleTasks(_tasks.ToList(), _expansionState.CollapsedTaskIds);
        if (_useFilteredTasks)
        {
            // Matching is by Id, not by reference.
            var filteredIds = new HashSet<int>(_filteredTasks.Select(t => t.Id));
            visibleTasks = [.. visibleTasks.Where(t => filteredIds.Contains(t.Id))];
        }

        _visibleTasksCache = visibleTasks;
        _visibleTasksDirty = false;
        return visibleTasks;
    }

    public List<GanttTask> GetDisplayTasks()
    {
        return _useFilteredTasks ? _filteredTasks.ToList() : _tasks.ToList();
    }

    public void RecalculateFilter(List<int>? activeResourceIds, bool hasResourceFilter)
    {
        // Suppresses per-item change events while rebuilding, so bound views get a single reset at
        // the end instead.
        _filteredTasks.RaiseListChangedEvents = false;
        _filteredTasks.Clear();

        // No ids and no filter requested: the copy mirrors all tasks and filtering is off. Filter
        // requested with no ids: the copy stays empty and filtering is on, so nothing renders.
        // Otherwise: a task is kept if any assigned resource id is in the set.
        if ((activeResourceIds == null || activeResourceIds.Count == 0) && !hasResourceFilter)
        {
            foreach (var task in _tasks)
                _filteredTasks.Add(task);
            _useFilteredTasks = false;
        }
        else if (activeResourceIds == null || activeResourceIds.Count == 0)
        {
            _useFilteredTasks = true;
        }
        else
        {
            var resourceSet = new HashSet<int>(activeResourceIds);
            foreach (var task in _tasks)
            {
                if (task.AssignedResourceIds.Any(rid => resourceSet.Contains(rid)))
                    _filteredTasks.Add(task);
            }
            _useFilteredTasks = true;
        }
        _visibleTasksDirty = true;

        _filteredTasks.RaiseListChangedEvents = true;
        _filteredTasks.ResetBindings();
    }

    public void DisableFilter()
    {
        // The filtered copy is left as it is; only the flag stops it being used.
        _useFilteredTasks = false;
        _visibleTasksDirty = true;
    }
}
