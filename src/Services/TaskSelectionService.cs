/*
 * Holds task selection state for the Gantt view: one primary task with its index in the flat task
 * list, a set of selected task IDs, and an anchor ID used by range selection. The task list,
 * display list, resource list and tree-mode flag are not stored; they are pulled through provider
 * delegates on each call, and with no task-list provider most lookups give null or false. Keyboard
 * navigation moves within a resource row by start time, across rows by resource order or display
 * order, and along dependency links, always finishing through Select. State changes raise
 * SelectionChanged with a copy of the selected IDs.
 */
using SyncGantt.Models;

namespace SyncGantt.Services
{
    /// <summary>
    /// 選擇狀態服務實作
    /// </summary>
    public class TaskSelectionService : ITaskSelectionService, ITaskSelectionNavigator
    {
        private GanttTask? _selectedTask;
        /// <summary>
        /// This is an index into GetTaskList, not into the display list, and it is -1 when nothing
        /// is selected or the task is not in the list.
        /// </summary>
        private int _selectedIndex = -1;
        /// <summary>
        /// Select, ToggleSelect, RangeSelectTo, SelectAll and SetSelection rebuild or edit this
        /// set; the public SelectedTaskIds property returns the live instance.
        /// </summary>
        private readonly HashSet<int> _selectedTaskIds = new();
        /// <summary>
        /// This is the fixed end for range selection, with -1 meaning none. A successful
        /// RangeSelectTo leaves it in place, so repeated range clicks keep extending from the same
        /// task.
        /// </summary>
        private int _anchorTaskId = -1;
        private Func<IList<GanttTask>>? _taskListProvider;
        private Func<IList<GanttTask>>? _displayTaskListProvider;
        private Func<IList<Resource>>? _resourceListProvider;
        private Func<bool>? _treeModeProvider;

        /// <summary>
        /// Shared instance handed to event handlers when nothing is selected, which avoids creating
        /// a new empty set for each clear.
        /// </summary>
        private static readonly ISet<int> EmptySet = new HashSet<int>();

        public event EventHandler<TaskSelectionChangedEventArgs>? SelectionChanged;

        public void SetResourceListProvider(Func<IList<Resource>>? provider)
        {
            _resourceListProvider = provider;
        }

        /// <inheritdoc />
        public GanttTask? SelectedTask => _selectedTask;

        /// <inheritdoc />
        public int SelectedIndex => _selectedIndex;

        /// <inheritdoc />
        public bool HasSelection => _selectedTask != null;

        /// <inheritdoc />
        public HashSet<int> SelectedTaskIds => _selectedTaskIds;

        /// <inheritdoc />
        public int SelectedCount => _selectedTaskIds.Count;

        /// <inheritdoc />
        public bool IsSelected(int taskId) => _selectedTaskIds.Contains(taskId);

        /// <inheritdoc />
        public void SetTaskListProvider(Func<IList<GanttTask>>? provider)
        {
            _taskListProvider = provider;
        }

        /// <inheritdoc />
        public void SetDisplayTaskListProvider(Func<IList<GanttTask>>? provider)
        {
            _displayTaskListProvider = provider;
        }

        /// <inheritdoc />
        public void SetTreeModeProvider(Func<bool>? provider)
        {
            _treeModeProvider = provider;
        }

        /// <inheritdoc />
        public bool Select(GanttTask? task)
        {
            // Reselecting the current primary is a no-op only when it is the sole selection.
            // During a multi-selection the same call collapses the selection to this one task.
            // Select(null) with nothing selected also returns false here.
            if (ReferenceEquals(_selectedTask, task) && _selectedTaskIds.Count <= 1)
                return false;

            var previousTask = _selectedTask;
            var previousIndex = _selectedIndex;

            _selectedTask = task;
            // GetTaskIndex matches by reference or by Id, so a different instance with the same Id
            // still gets a valid index.
            _selectedIndex = task != null ? GetTaskIndex(task) : -1;

            _selectedTaskIds.Clear();
            if (task != null)
            {
                _selectedTaskIds.Add(task.Id);
                _anchorTaskId = task.Id;
            }
            else
            {
                _anchorTaskId = -1;
            }

            OnSelectionChanged(previousTask, task, previousIndex, _selectedIndex,
                task != null ? SelectionChangeType.Single : SelectionChangeType.Clear);
            return true;
        }

        /// <inheritdoc />
        public bool SelectByIndex(int index)
        {
            // Comparing with the current index first means that with no selection (index -1), a
            // call with -1 returns false without clearing anything.
            if (_selectedIndex == index)
                return false;

            var tasks = GetTaskList();
            if (tasks == null)
                return false;

            // An out-of-range index clears the selection rather than being rejected; Select(null)
            // then returns false if nothing was selected.
            if (index < 0 || index >= tasks.Count)
                return Select(null);

            return Select(tasks[index]);
        }

        /// <inheritdoc />
        public bool SelectById(int taskId)
        {
            var tasks = GetTaskList();
            if (tasks == null)
                return false;

            // An unknown Id gives null, so this clears the current selection.
            var task = tasks.FirstOrDefault(t => t.Id == taskId);
            return Select(task);
        }

        /// <inheritdoc />
        public bool ClearSelection()
        {
            // Checks both fields because a multi-selection can remain after the primary task has
            // been lost, for example when the task list was unavailable in ToggleSelect.
            if (_selectedTask == null && _selectedTaskIds.Count == 0)
                return false;

            var previousTask = _selectedTask;
            var previousIndex = _selectedIndex;

            _selectedTask = null;
            _selectedIndex = -1;
            _selectedTaskIds.Clear();
            _anchorTaskId = -1;

            OnSelectionChanged(previousTask, null, previousIndex, -1, SelectionChangeType.Clear);
            return true;
        }

        /// <inheritdoc />
        public bool SelectLeftInRow()
        {
            if (_selectedTask == null)
                return SelectFirst();

            var tasks = GetTaskList();
            if (tasks == null || tasks.Count == 0)
                return false;

            // 左鍵：同資源列中時間上比目前任務早的最近任務
            var currentStart = _selectedTask.StartDate;
            // A task with no assigned resources has no row peers, so left and right navigation
            // returns false for it.
            var selectedResourceIds = new HashSet<int>(_selectedTask.AssignedResourceIds);

            // 找出與當前任務共用至少一個資源的任務
            var sameRowTasks = tasks
                .Where(t => t != _selectedTask && t.AssignedResourceIds.Any(rid => selectedResourceIds.Contains(rid)))
                .ToList();

            // 左鍵：找出開始時間最近且早於當前任務的任務
            GanttTask? target = null;
            // Starting at MaxValue lets the first earlier task win. The strict < keeps the
            // earliest-listed task when two tasks tie on distance.
            var minDistance = TimeSpan.MaxValue;

            foreach (var t in sameRowTasks)
            {
                // Tasks that start at exactly the same moment as the current one are skipped in
                // both directions.
                if (t.StartDate < currentStart)
                {
                    var distance = currentStart - t.StartDate;
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        target = t;
                    }
                }
            }

            return target != null && Select(target);
        }

        /// <inheritdoc />
        public bool SelectRightInRow()
        {
            if (_selectedTask == null)
                return SelectFirst();

            var tasks = GetTaskList();
            if (tasks == null || tasks.Count == 0)
                return false;

            // 右鍵：同資源列中時間上比目前任務晚的最近任務
            var currentStart = _selectedTask.StartDate;
            var selectedResourceIds = new HashSet<int>(_selectedTask.AssignedResourceIds);

            // 找出與當前任務共用至少一個資源的任務
            var sameRowTasks = tasks
                .Where(t => t != _selectedTask && t.AssignedResourceIds.Any(rid => selectedResourceIds.Contains(rid)))
                .ToList();

            // 右鍵：找出開始時間最近且晚於當前任務的任務
            GanttTask? target = null;
            // Mirror of the left search. For example, with the current task starting at 10:00 and
            // row peers at 11:00 and 13:00, the 11:00 task is chosen.
            var minDistance = TimeSpan.MaxValue;

            foreach (var t in sameRowTasks)
            {
                if (t.StartDate > currentStart)
                {
                    var distance = t.StartDate - currentStart;
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        target = t;
                    }
                }
            }

            return target != null && Select(target);
        }

        /// <inheritdoc />
        public bool SelectTaskInRowAbove()
        {
            return SelectTaskInAdjacentRow(-1);
        }

        /// <inheritdoc />
        public bool SelectTaskInRowBelow()
        {
            return SelectTaskInAdjacentRow(1);
        }

        /// <summary>
        /// A direction of -1 moves up and +1 moves down. In tree mode rows follow the display list,
        /// so this moves one step through it.
        /// </summary>
        private bool SelectTaskInAdjacentRow(int direction)
        {
            if (_selectedTask == null)
                return SelectFirst();

            if (IsTreeMode)
                return SelectAdjacentInDisplayOrder(direction);

            var tasks = GetTaskList();
            if (tasks == null || tasks.Count == 0)
                return false;

            // A task with no resources has no row, so vertical navigation stops here.
            var currentResourceIds = _selectedTask.AssignedResourceIdSet;
            if (currentResourceIds.Count == 0)
                return false;

            var resources = _resourceListProvider?.Invoke();
            int? targetResourceId;

            if (resources != null && resources.Count > 0)
            {
                var currentRowIndex = ResourceRowNavigationMath.ResolveRowIndex(resources, _selectedTask.AssignedResourceIds);
                if (currentRowIndex < 0)
                    return false;

                // The predicate passed on is membership in the set of resources that own at least
                // one task other than the current one.
                var resourceIdsWithTasks = CollectResourceIdsWithSelectableTasks(tasks);
                targetResourceId = ResourceRowNavigationMath.FindAdjacentRowWithTasks(
                    resources, currentRowIndex, direction, resourceIdsWithTasks.Contains);
            }
            else
            {
                // Without a resource list, the target row is taken from the first new resource
                // found in the flat task list on the requested side of the current index.
                targetResourceId = FindTargetResourceIdInTaskOrder(tasks, currentResourceIds, direction);
            }

            if (targetResourceId == null)
                return false;

            // Within the target row, the task closest in time is selected, which keeps horizontal
            // position roughly steady while moving up or down.
            var selectedTask = FindNearestTaskInTime(tasks, targetResourceId.Value);
            return selectedTask != null && Select(selectedTask);
        }

        private HashSet<int> CollectResourceIdsWithSelectableTasks(IList<GanttTask> tasks)
        {
            var resourceIds = new HashSet<int>();
            foreach (var task in tasks)
            {
                // The current task is left out, so a row whose only task is the selected one is
                // not counted as having tasks.
                if (task == _selectedTask)
                    continue;
                foreach (var resourceId in task.AssignedResourceIds)
                    resourceIds.Add(resourceId);
            }

            return resourceIds;
        }

        private GanttTask? FindNearestTaskInTime(IList<GanttTask> tasks, int targetResourceId)
        {
            var anchorTime = TimeCenterOf(_selectedTask!);
            GanttTask? best = null;
            var minDistance = TimeSpan.MaxValue;

            foreach (var task in tasks)
            {
                if (task == _selectedTask || !task.AssignedResourceIdSet.Contains(targetResourceId))
                    continue;

                // Duration makes the distance absolute. For example, the current task spans 1 to 3
                // Jan (centre 2 Jan) and a candidate spans 4 to 6 Jan (centre 5 Jan), so the
                // distance is 3 days.
                var distance = (TimeCenterOf(task) - anchorTime).Duration();
                if (distance < minDistance)
                {
                    minDistance = distance;
                    best = task;
                }
            }

            return best;
        }

        private static DateTime TimeCenterOf(GanttTask task)
        {
            // Adds half the tick span to the start. A task from 08:00 to 12:00 has its centre at
            // 10:00.
            return task.StartDate.AddTicks((task.EndDate - task.StartDate).Ticks / 2);
        }

        private int? FindTargetResourceIdInTaskOrder(
            IList<GanttTask> tasks,
            ISet<int> currentResourceIds,
            int direction)
        {
            // Up scans indexes [0, selectedIndex) and down scans (selectedIndex, Count), both in
            // ascending order, so the first qualifying resource in list order wins. With
            // _selectedIndex at -1, down scans from 0 and up scans nothing.
            var searchFrom = direction < 0 ? 0 : _selectedIndex + 1;
            var searchTo = direction < 0 ? _selectedIndex : tasks.Count;

            for (var i = Math.Max(0, searchFrom); i < Math.Min(searchTo, tasks.Count); i++)
            {
                foreach (var resourceId in tasks[i].AssignedResourceIds)
                {
                    // Only positive IDs that the current task does not already hold count as a
                    // different row.
                    if (resourceId > 0 && !currentResourceIds.Contains(resourceId))
                        return resourceId;
                }
            }

            return null;
        }

        /// <inheritdoc />
        public bool SelectNextDependencyTask()
        {
            // Forward step: among tasks that succeed the current one, the one that starts earliest
            // wins.
            return SelectDependencyTask(
                link => link.PredecessorId == _selectedTask!.Id,
                link => link.SuccessorId,
                (candidate, best) => candidate.StartDate < best.StartDate);
        }

        /// <inheritdoc />
        public bool SelectPreviousDependencyTask()
        {
            // Backward step: among the current task's predecessors, the one that finishes latest
            // wins.
            return SelectDependencyTask(
                link => link.SuccessorId == _selectedTask!.Id,
                link => link.PredecessorId,
                (candidate, best) => candidate.EndDate > best.EndDate);
        }

        private bool SelectDependencyTask(
            Func<TaskDependency, bool> linkFilter,
            Func<TaskDependency, int> idSelector,
            Func<GanttTask, GanttTask, bool> isBetterCandidate)
        {
            if (_selectedTask == null)
                return SelectFirst();

            var tasks = GetTaskList();
            if (tasks == null || tasks.Count == 0)
                return false;

            // Links are gathered from every task's DependencyLinks, and Distinct makes an ID
            // reached through several links count once.
            var relatedIds = tasks
                .SelectMany(t => t.DependencyLinks)
                .Where(linkFilter)
                .Select(idSelector)
                .Distinct()
                .ToList();

            if (relatedIds.Count == 0)
                return false;

            GanttTask? best = null;
            foreach (var task in tasks)
            {
                if (!relatedIds.Contains(task.Id))
                    continue;
                // The comparers are strict, so on a tie the task that appears first in the list is
                // kept.
                if (best == null || isBetterCandidate(task, best))
                    best = task;
            }

            return best != null && Select(best);
        }

        /// <inheritdoc />
        public bool SelectFirst()
        {
            // In tree mode "first" means the top of the display list. Otherwise it is index 0 of
            // the flat list, which returns false when index 0 is already selected.
            if (IsTreeMode)
            {
                var displayTasks = GetDisplayTaskList();
                return displayTasks != null && displayTasks.Count > 0 && Select(displayTasks[0]);
            }

            return SelectByIndex(0);
        }

        /// <inheritdoc />
        public bool SelectLast()
        {
            var tasks = GetTaskList();
            if (tasks == null || tasks.Count == 0)
                return false;

            // This always uses the flat list, even in tree mode.
            return SelectByIndex(tasks.Count - 1);
        }

        /// <inheritdoc />
        public void RefreshSelection()
        {
            // Reconciles the stored state with the current task list. SelectionChanged is raised
            // only when the primary task has disappeared; pruned secondary IDs or a shifted index
            // change state silently.
            var tasks = GetTaskList();
            if (tasks == null)
                return;

            // 移除已不在列表中的已選任務
            if (_selectedTaskIds.Count > 0)
            {
                // Each selected Id is checked with a linear scan of the list.
                _selectedTaskIds.RemoveWhere(id =>
                {
                    for (int i = 0; i < tasks.Count; i++)
                        if (tasks[i].Id == id) return false;
                    return true;
                });
            }

            // 錨點若已不再存在則清除
            if (_anchorTaskId >= 0 && !_selectedTaskIds.Contains(_anchorTaskId))
            {
                bool found = false;
                for (int i = 0; i < tasks.Count; i++)
                    if (tasks[i].Id == _anchorTaskId) { found = true; break; }
                if (!found) _anchorTaskId = -1;
            }

            if (_selectedTask == null)
                return;

            // Because the match is by reference or Id, a rebuilt task object with the same Id
            // still counts as present, while _selectedTask keeps the old instance.
            var newIndex = GetTaskIndex(_selectedTask);
            if (newIndex != _selectedIndex)
            {
                var previousIndex = _selectedIndex;
                _selectedIndex = newIndex;
                if (newIndex < 0)
                {
                    // 選中任務已不在列表中
                    var removed = _selectedTask;
                    _selectedTask = null;
                    _selectedTaskIds.Remove(removed.Id);
                    if (_selectedTaskIds.Count > 0)
                    {
                        // 退回到其他已選任務作為主選擇
                        var nextId = _selectedTaskIds.First();
                        var nextTask = tasks.FirstOrDefault(t => t.Id == nextId);
                        if (nextTask != null)
                        {
                            _selectedTask = nextTask;
                            _selectedIndex = GetTaskIndex(nextTask);
                        }
                    }
                    // The event is raised with type Single even when no fallback primary was found
                    // and currentTask is null.
                    OnSelectionChanged(removed, _selectedTask, previousIndex, _selectedIndex, SelectionChangeType.Single);
                }
            }
        }

        /// <inheritdoc />
        public bool ToggleSelect(GanttTask task)
        {
            var previousTask = _selectedTask;
            var previousIndex = _selectedIndex;

            // ToggleSelect always returns true and always raises a Toggle event, whichever branch
            // runs.
            if (_selectedTaskIds.Contains(task.Id))
            {
                // 取消選擇此任務
                _selectedTaskIds.Remove(task.Id);
                if (ReferenceEquals(_selectedTask, task) || _selectedTask?.Id == task.Id)
                {
                    // 若取消的是主選任務，切換到剩餘已選任務中的第一個
                    if (_selectedTaskIds.Count > 0)
                    {
                        var tasks = GetTaskList();
                        var nextId = _selectedTaskIds.First();
                        // If the task list is unavailable, the primary becomes null while other
                        // IDs stay selected.
                        _selectedTask = tasks?.FirstOrDefault(t => t.Id == nextId);
                        _selectedIndex = _selectedTask != null ? GetTaskIndex(_selectedTask) : -1;
                    }
                    else
                    {
                        _selectedTask = null;
                        _selectedIndex = -1;
                        _anchorTaskId = -1;
                    }
                }
            }
            else
            {
                // 加入選擇
                _selectedTaskIds.Add(task.Id);
                // An added task becomes both the primary and the new anchor for later range
                // selection.
                _selectedTask = task;
                _selectedIndex = GetTaskIndex(task);
                _anchorTaskId = task.Id;
            }

            OnSelectionChanged(previousTask, _selectedTask, previousIndex, _selectedIndex, SelectionChangeType.Toggle);
            return true;
        }

        /// <inheritdoc />
        public bool Deselect(IEnumerable<int> taskIds)
        {
            bool removed = false;
            foreach (var id in taskIds)
                removed |= _selectedTaskIds.Remove(id);
            // No event is raised when none of the IDs were selected.
            if (!removed) return false;

            var previousTask = _selectedTask;
            var previousIndex = _selectedIndex;

            // 若主選項被移除，切到剩餘中的任一個
            if (_selectedTaskIds.Count == 0)
            {
                _selectedTask = null;
                _selectedIndex = -1;
                _anchorTaskId = -1;
            }
            else if (_selectedTask != null && !_selectedTaskIds.Contains(_selectedTask.Id))
            {
                // Unlike ToggleSelect and RefreshSelection, this fallback picks the remaining task
                // that comes first in list order.
                _selectedTask = FirstSelectedInListOrder();
                _selectedIndex = _selectedTask != null ? GetTaskIndex(_selectedTask) : -1;
            }

            OnSelectionChanged(previousTask, _selectedTask, previousIndex, _selectedIndex,
                _selectedTaskIds.Count > 0 ? SelectionChangeType.Toggle : SelectionChangeType.Clear);
            return true;
        }

        private GanttTask? FirstSelectedInListOrder()
        {
            var tasks = GetTaskList();
            if (tasks == null) return null;
            for (int i = 0; i < tasks.Count; i++)
                if (_selectedTaskIds.Contains(tasks[i].Id))
                    return tasks[i];
            return null;
        }

        /// <inheritdoc />
        public bool RangeSelectTo(GanttTask task)
        {
            // Ranges are measured over the display list, so in tree mode they follow the visible
            // order.
            var tasks = GetDisplayTaskList();
            if (tasks == null || tasks.Count == 0)
                return false;

            var previousTask = _selectedTask;
            var previousIndex = _selectedIndex;

            // If the anchor is not in the display list, the anchor is treated as missing and the
            // call falls back to single selection.
            var anchorTask = _anchorTaskId >= 0 ? tasks.FirstOrDefault(t => t.Id == _anchorTaskId) : null;
            var rangeTasks = anchorTask != null
                ? ComputeRangeTasks(tasks, anchorTask, task)
                : null;

            // The range replaces the existing selection rather than adding to it.
            _selectedTaskIds.Clear();
            if (rangeTasks != null)
            {
                foreach (var t in rangeTasks)
                    _selectedTaskIds.Add(t.Id);
            }
            else
            {
                // 無錨點或找不到目標任務：退化為單選
                _selectedTaskIds.Add(task.Id);
                // Only this fallback moves the anchor; a successful range keeps the old anchor so
                // later clicks pivot on it.
                _anchorTaskId = task.Id;
            }

            _selectedTask = task;
            // The primary index is still taken from the flat task list, not from the display list
            // used for the range.
            _selectedIndex = GetTaskIndex(task);

            OnSelectionChanged(previousTask, _selectedTask, previousIndex, _selectedIndex,
                _selectedTaskIds.Count > 1 ? SelectionChangeType.Range : SelectionChangeType.Single);
            return true;
        }

        private List<GanttTask>? ComputeRangeTasks(IList<GanttTask> tasks, GanttTask anchorTask, GanttTask targetTask)
        {
            // Outside tree mode, when both ends resolve to resource rows, the range covers a band
            // of rows. Otherwise it follows display order.
            if (!IsTreeMode)
            {
                var resources = _resourceListProvider?.Invoke();
                var anchorRow = ResourceRowNavigationMath.ResolveRowIndex(resources, anchorTask.AssignedResourceIds);
                var targetRow = ResourceRowNavigationMath.ResolveRowIndex(resources, targetTask.AssignedResourceIds);
                if (anchorRow >= 0 && targetRow >= 0)
                {
                    return RangeSelectionMath.ComputeRowBandRange(
                        tasks, resources, anchorTask, targetTask, anchorRow, targetRow);
                }
            }

            return RangeSelectionMath.ComputeDisplayOrderRange(tasks, anchorTask, targetTask);
        }

        /// <inheritdoc />
        public bool SelectAll()
        {
            // Selects everything in the display list, keeps any existing primary, and leaves the
            // anchor unchanged.
            var tasks = GetDisplayTaskList();
            if (tasks == null || tasks.Count == 0)
                return false;

            var previousTask = _selectedTask;
            var previousIndex = _selectedIndex;

            _selectedTaskIds.Clear();
            foreach (var t in tasks)
                _selectedTaskIds.Add(t.Id);

            // 若無主選，取第一個為主選項
            if (_selectedTask == null)
            {
                _selectedTask = tasks[0];
                _selectedIndex = 0;
            }

            OnSelectionChanged(previousTask, _selectedTask, previousIndex, _selectedIndex, SelectionChangeType.SelectAll);
            return true;
        }

        /// <inheritdoc />
        public bool SetSelection(IEnumerable<GanttTask> tasks)
        {
            // The last enumerated task becomes primary and anchor. Empty input clears everything
            // but still returns true and raises Single with a null current task.
            var previousTask = _selectedTask;
            var previousIndex = _selectedIndex;

            _selectedTaskIds.Clear();
            GanttTask? last = null;
            foreach (var task in tasks)
            {
                _selectedTaskIds.Add(task.Id);
                last = task;
            }

            _selectedTask = last;
            _selectedIndex = last != null ? GetTaskIndex(last) : -1;
            _anchorTaskId = last?.Id ?? -1;

            OnSelectionChanged(previousTask, _selectedTask, previousIndex, _selectedIndex,
                _selectedTaskIds.Count > 1 ? SelectionChangeType.Range : SelectionChangeType.Single);
            return true;
        }

        #region 內部方法

        private IList<GanttTask>? GetTaskList()
        {
            return _taskListProvider?.Invoke();
        }

        private IList<GanttTask>? GetDisplayTaskList()
        {
            // With no display provider, the flat task list also serves as the display order.
            return (_displayTaskListProvider ?? _taskListProvider)?.Invoke();
        }

        /// <summary>
        /// Tree mode is off when no provider has been set.
        /// </summary>
        private bool IsTreeMode => _treeModeProvider?.Invoke() ?? false;

        /// <summary>
        /// Moves one step by delta and stops at either end without wrapping.
        /// </summary>
        private bool SelectAdjacentInDisplayOrder(int delta)
        {
            var displayTasks = GetDisplayTaskList();
            if (displayTasks == null || displayTasks.Count == 0 || _selectedTask == null)
                return false;

            var currentIndex = -1;
            for (var i = 0; i < displayTasks.Count; i++)
            {
                if (displayTasks[i].Id == _selectedTask.Id)
                {
                    currentIndex = i;
                    break;
                }
            }

            if (currentIndex < 0)
                return false;

            var targetIndex = currentIndex + delta;
            if (targetIndex < 0 || targetIndex >= displayTasks.Count)
                return false;

            return Select(displayTasks[targetIndex]);
        }

        /// <summary>
        /// Linear search, matching by reference or by Id.
        /// </summary>
        private int GetTaskIndex(GanttTask task)
        {
            var tasks = GetTaskList();
            if (tasks == null)
                return -1;

            for (int i = 0; i < tasks.Count; i++)
            {
                if (ReferenceEquals(tasks[i], task) || tasks[i].Id == task.Id)
                    return i;
            }

            return -1;
        }

        private GanttTask? GetTaskAtIndex(int index)
        {
            var tasks = GetTaskList();
            if (tasks == null || index < 0 || index >= tasks.Count)
                return null;

            return tasks[index];
        }

        private void OnSelectionChanged(GanttTask? previousTask, GanttTask? currentTask,
            int previousIndex, int currentIndex,
            SelectionChangeType changeType = SelectionChangeType.Single)
        {
            // 傳遞資訊時用快照
            var ids = _selectedTaskIds.Count == 0
                ? EmptySet
                : _selectedTaskIds.Count == 1
                    ? (ISet<int>)new HashSet<int> { _selectedTaskIds.First() }
                    : new HashSet<int>(_selectedTaskIds);
            SelectionChanged?.Invoke(this, new TaskSelectionChangedEventArgs(
                previousTask, currentTask, previousIndex, currentIndex, ids, changeType));
        }

        #endregion
    }
}
