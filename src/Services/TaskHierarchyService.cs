/*
 * Flattens nested task trees into one list linked by ParentId, then derives summary flags, depths
 * and the rows to show when some tasks are collapsed. Flatten is the only step that turns SubTasks
 * into ParentId links; the other methods read only ParentId. A task whose ParentId is null, equals
 * its own Id, or names no task in the list counts as a root everywhere. Every walk that follows
 * parent links stops on a repeated id, so cyclic links cannot loop.
 */
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Owns hierarchy normalization, cycle-safe flattening, and top-down visibility projection.
/// </summary>
public class TaskHierarchyService : ITaskHierarchyService
{
    public void Flatten(IList<GanttTask> tasks)
    {
        ArgumentNullException.ThrowIfNull(tasks);
        if (tasks.Count == 0) return;

        // Keeps the first task for each id, so a nested object whose id is already known resolves
        // to that first instance and is not added again.
        var knownById = new Dictionary<int, GanttTask>(tasks.Count);
        foreach (var task in tasks)
            knownById.TryAdd(task.Id, task);

        // Breadth-first over the list as given. The visited set compares by reference, so a task
        // reached again through a second parent or a cycle is expanded only once.
        var queue = new Queue<GanttTask>(tasks);
        var visited = new HashSet<GanttTask>();
        while (queue.Count > 0)
        {
            var task = queue.Dequeue();
            if (!visited.Add(task) || task.SubTasks.Count == 0) continue;

            foreach (var nested in task.SubTasks)
            {
                if (knownById.TryGetValue(nested.Id, out var known))
                {
                    // An existing ParentId wins, and only an unset one takes the nesting task's
                    // id. The known instance is queued so that its own SubTasks are flattened too.
                    if (known.ParentId is null) known.ParentId = task.Id;
                    queue.Enqueue(known);
                    continue;
                }

                knownById[nested.Id] = nested;
                if (nested.ParentId is null) nested.ParentId = task.Id;
                // Appends to the caller's list. For example, A nesting B nesting C ends as [A, B,
                // C], with B.ParentId = A.Id and C.ParentId = B.Id.
                tasks.Add(nested);
                queue.Enqueue(nested);
            }

            // ParentId is now the only link, so calling Flatten again moves nothing.
            task.SubTasks.Clear();
        }
    }

    public void RefreshHierarchyMetadata(IReadOnlyList<GanttTask> tasks)
    {
        ArgumentNullException.ThrowIfNull(tasks);
        if (tasks.Count == 0) return;

        var byId = BuildIdMap(tasks);
        // Only parents that pass the root test count, so a self-reference or a dangling ParentId
        // makes no task a summary.
        var parentIds = new HashSet<int>();
        foreach (var task in tasks)
        {
            if (task.ParentId is int parentId && parentId != task.Id && byId.ContainsKey(parentId))
                parentIds.Add(parentId);
        }

        foreach (var task in tasks)
        {
            task.IsSummary = parentIds.Contains(task.Id);
            task.HierarchyDepth = ComputeDepth(task, byId);
        }
    }

    public IReadOnlyDictionary<int, List<GanttTask>> BuildChildrenIndex(IReadOnlyList<GanttTask> tasks)
    {
        ArgumentNullException.ThrowIfNull(tasks);
        var byId = BuildIdMap(tasks);
        var index = new Dictionary<int, List<GanttTask>>();
        foreach (var task in tasks)
        {
            // Roots get no entry, and children keep their order from the input list.
            if (task.ParentId is not int parentId || parentId == task.Id || !byId.ContainsKey(parentId))
                continue;
            if (!index.TryGetValue(parentId, out var children))
                index[parentId] = children = [];
            children.Add(task);
        }
        return index;
    }

    public List<GanttTask> GetVisibleTasks(IReadOnlyList<GanttTask> allTasks, ISet<int> collapsedTaskIds)
    {
        ArgumentNullException.ThrowIfNull(allTasks);
        ArgumentNullException.ThrowIfNull(collapsedTaskIds);
        var byId = BuildIdMap(allTasks);
        var childrenIndex = BuildChildrenIndex(allTasks);
        var visible = new List<GanttTask>(allTasks.Count);
        var visited = new HashSet<int>();

        // First pass is a depth-first preorder from each root, so each subtree follows its parent.
        // A collapsed task is shown but its descendants are not.
        foreach (var task in allTasks)
            if (task.ParentId is not int parentId || parentId == task.Id || !byId.ContainsKey(parentId))
                AddSubtree(task, childrenIndex, collapsedTaskIds, visible, visited);

        // Second pass adds tasks that no root reached, such as tasks whose parent links form a
        // cycle, unless a collapsed ancestor hides them. Because visited is keyed by id, a later
        // task that repeats a seen id is skipped in both passes.
        foreach (var task in allTasks)
        {
            if (visited.Contains(task.Id) || HasCollapsedAncestor(task, byId, collapsedTaskIds)) continue;
            visited.Add(task.Id);
            visible.Add(task);
        }

        return visible;
    }

    private static Dictionary<int, GanttTask> BuildIdMap(IReadOnlyList<GanttTask> tasks)
    {
        var byId = new Dictionary<int, GanttTask>(tasks.Count);
        foreach (var task in tasks) byId.TryAdd(task.Id, task);
        return byId;
    }

    private static int ComputeDepth(GanttTask task, Dictionary<int, GanttTask> byId)
    {
        int depth = 0;
        var seen = new HashSet<int> { task.Id };
        var current = task;
        // Counts steps up the parent chain. For example, C under B under A gives 2. A and B that
        // name each other give 1 each, because the walk stops when it returns to its start.
        while (current.ParentId is int parentId && parentId != current.Id && byId.TryGetValue(parentId, out var parent) && seen.Add(parentId))
        {
            depth++;
            current = parent;
        }
        return depth;
    }

    private static void AddSubtree(
        GanttTask task,
        IReadOnlyDictionary<int, List<GanttTask>> childrenIndex,
        ISet<int> collapsedTaskIds,
        List<GanttTask> result,
        HashSet<int> visited)
    {
        // Keyed by id, so cycles and duplicate ids cannot add a subtree twice.
        if (!visited.Add(task.Id)) return;
        result.Add(task);
        if (collapsedTaskIds.Contains(task.Id)) return;
        if (childrenIndex.TryGetValue(task.Id, out var children))
            foreach (var child in children)
                AddSubtree(child, childrenIndex, collapsedTaskIds, result, visited);
    }

    private static bool HasCollapsedAncestor(GanttTask task, Dictionary<int, GanttTask> byId, ISet<int> collapsedTaskIds)
    {
        var seen = new HashSet<int> { task.Id };
        var current = task;
        while (current.ParentId is int parentId && parentId != current.Id && byId.TryGetValue(parentId, out var parent))
        {
            // A repeated id means a cycle with no collapsed task on it, so the task is treated as
            // not hidden.
            if (!seen.Add(parentId)) return false;
            if (collapsedTaskIds.Contains(parentId)) return true;
            current = parent;
        }
        return false;
    }
}
