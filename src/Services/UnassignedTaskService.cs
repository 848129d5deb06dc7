/*
 * Moves tasks between the main list and a parking store. Park detaches every dependency link
 * touching the task and its resource allocations, snapshotting both with the task's list index,
 * and removes the task from the list. Unpark reinserts the task near its old index and gives it a
 * fresh Id if the old one is taken. It then reattaches only the links whose peer still exists and
 * that form no cycle, and only the allocations whose resource still exists. The outcome comes back
 * as counts. Hydrate and Export replace or expose the store's whole contents.
 */
using SyncGantt.Models;

namespace SyncGantt.Services;

public sealed class UnassignedTaskService : IUnassignedTaskService
{
    private readonly UnassignedTaskParking _parking;
    private readonly IDependencyService _dependencyService;

    public UnassignedTaskService(UnassignedTaskParking parking, IDependencyService? dependencyService = null)
    {
        _parking = parking ?? throw new ArgumentNullException(nameof(parking));
        _dependencyService = dependencyService ?? new DependencyService();
    }

    public ParkedTask Park(GanttTask task, IList<GanttTask> mainTasks, DateTime? overrideStart = null, DateTime? overrideEnd = null)
    {
        ArgumentNullException.ThrowIfNull(task);
        ArgumentNullException.ThrowIfNull(mainTasks);

        // Preconditions: the task must not already be parked and must be in mainTasks; either
        // failure throws before any state changes.
        if (_parking.Contains(task.Id))
            throw new InvalidOperationException($"Task {task.Id}는 이미 보관 중입니다.");

        if (!mainTasks.Contains(task))
            throw new InvalidOperationException($"Task {task.Id}가 메인 작업 목록에 없습니다.");

        // Overrides are written before the snapshot, so the parked task keeps the new dates; each
        // bound is applied independently.
        if (overrideStart.HasValue)
            task.StartDate = overrideStart.Value;
        if (overrideEnd.HasValue)
            task.EndDate = overrideEnd.Value;

        var incoming = new List<TaskDependency>();
        var outgoing = new List<TaskDependency>();
        // Dedupes by (predecessor, successor) pair, because one link usually sits in both
        // endpoints' lists and would otherwise be saved twice.
        var seen = new HashSet<(int, int)>();

        void Classify(TaskDependency link)
        {
            if (!seen.Add((link.PredecessorId, link.SuccessorId)))
                return;

            // A self-link counts as incoming; a link in the task's own list that touches neither
            // end is not saved but is still cleared below.
            if (link.SuccessorId == task.Id)
                incoming.Add(link);
            else if (link.PredecessorId == task.Id)
                outgoing.Add(link);
        }

        foreach (var link in task.DependencyLinks)
            Classify(link);

        foreach (var other in mainTasks)
        {
            if (other.Id == task.Id)
                continue;
            foreach (var link in other.DependencyLinks)
            {
                if (link.PredecessorId == task.Id || link.SuccessorId == task.Id)
                    Classify(link);
            }
        }

        // Removal runs only after every link has been classified, so the snapshot sees the links
        // from both sides.
        foreach (var other in mainTasks)
        {
            if (other.Id == task.Id)
                continue;
            other.DependencyLinks.RemoveAll(l =>
                l.PredecessorId == task.Id || l.SuccessorId == task.Id);
        }
        task.DependencyLinks.Clear();

        var savedAllocations = new List<ResourceAllocation>();
        foreach (var alloc in task.ResourceAllocations)
        {
            // Copies keep only ids and figures, without Resource or Task references; Unpark
            // rebuilds those references against the current resources.
            savedAllocations.Add(new ResourceAllocation
            {
                ResourceId = alloc.ResourceId,
                TaskId = alloc.TaskId,
                AllocationPercentage = alloc.AllocationPercentage,
                EstimatedHours = alloc.EstimatedHours,
                ActualHours = alloc.ActualHours,
            });
            alloc.Resource?.Allocations.Remove(alloc);
        }
        task.ResourceAllocations.Clear();
        task.InvalidateResourceCache();

        // The index is recorded before removal so Unpark can put the task back in roughly the same
        // row.
        int originalIndex = mainTasks.IndexOf(task);
        if (originalIndex >= 0)
            mainTasks.RemoveAt(originalIndex);
        else
            mainTasks.Remove(task);

        var parked = new ParkedTask
        {
            Task = task,
            ParkedAt = DateTime.Now,
            OriginalIndex = originalIndex,
            OriginalIncomingLinks = incoming,
            OriginalOutgoingLinks = outgoing,
            OriginalAllocations = savedAllocations,
        };
        _parking.AddInternal(parked);
        return parked;
    }

    public RestoreResult Unpark(int taskId, IList<GanttTask> mainTasks, IList<Resource> mainResources)
    {
        ArgumentNullException.ThrowIfNull(mainTasks);
        ArgumentNullException.ThrowIfNull(mainResources);

        var parked = _parking.Find(taskId);
        // An unknown id yields a failed result rather than an exception.
        if (parked is null)
            return RestoreResult.Failed($"Task {taskId}는 보관소에 없습니다.");

        var t = parked.Task;
        int originalId = t.Id;
        int? regeneratedId = null;

        // If another task now holds this Id, a new one is drawn from all Ids in use in the main
        // list and in the other parked tasks. The task and its saved links are then rewritten to
        // the new Id before anything is attached.
        if (FindById(mainTasks, t.Id) is not null)
        {
            int newId = TaskIdAllocator.AllocateNextFreeId(
                mainTasks.Select(x => x.Id).Concat(
                    _parking.Parked.Where(p => !ReferenceEquals(p, parked)).Select(p => p.Task.Id)));
            RemapTaskId(parked, newId, mainTasks);
            regeneratedId = newId;
        }

        // A negative index appends, and a stale index is clamped; for example, index 7 with 5
        // tasks inserts at 5, the end.
        int insertIdx = parked.OriginalIndex < 0
            ? mainTasks.Count
            : Math.Min(parked.OriginalIndex, mainTasks.Count);
        // The task is inserted before links are restored, so the cycle check sees it in mainTasks.
        mainTasks.Insert(insertIdx, t);

        int restoredLinks = 0, droppedLinks = 0;
        // For incoming links the peer is the predecessor; for outgoing links it is the successor.
        RestoreLinks(parked.OriginalIncomingLinks, l => l.PredecessorId, mainTasks, t,
            ref restoredLinks, ref droppedLinks);
        RestoreLinks(parked.OriginalOutgoingLinks, l => l.SuccessorId, mainTasks, t,
            ref restoredLinks, ref droppedLinks);

        int restoredAllocs = 0, droppedAllocs = 0;
        foreach (var alloc in parked.OriginalAllocations)
        {
            Resource? resource = FindResourceById(mainResources, alloc.ResourceId);
            if (resource is null)
            {
                droppedAllocs++;
                continue;
            }

            // Fresh allocations are wired both ways and use the current, possibly regenerated,
            // task Id.
            var restored = new ResourceAllocation
            {
                ResourceId = alloc.ResourceId,
                TaskId = t.Id,
                AllocationPercentage = alloc.AllocationPercentage,
                EstimatedHours = alloc.EstimatedHours,
                ActualHours = alloc.ActualHours,
                Resource = resource,
                Task = t,
            };
            t.ResourceAllocations.Add(restored);
            resource.Allocations.Add(restored);
            restoredAllocs++;
        }

        t.InvalidateResourceCache();
        _parking.RemoveInternal(t.Id);

        return new RestoreResult
        {
            Success = true,
            RestoredLinkCount = restoredLinks,
            DroppedLinkCount = droppedLinks,
            RestoredAllocationCount = restoredAllocs,
            DroppedAllocationCount = droppedAllocs,
            OriginalId = originalId,
            RegeneratedId = regeneratedId,
        };
    }

    public IReadOnlyList<ParkedTask> GetAll() => _parking.Parked;

    /// <summary>
    /// Replaces the whole store with the snapshot as given; entries are not checked against the
    /// main list.
    /// </summary>
    public void Hydrate(IEnumerable<ParkedTask> snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        _parking.ClearInternal();
        foreach (var p in snapshot)
            _parking.AddInternal(p);
    }

    /// <summary>
    /// Hands out the same live list as GetAll, not a copy.
    /// </summary>
    public IEnumerable<ParkedTask> Export() => _parking.Parked;

    private void RestoreLinks(
        IList<TaskDependency> snapshot,
        Func<TaskDependency, int> peerIdSelector,
        IList<GanttTask> mainTasks,
        GanttTask task,
        ref int restoredLinks,
        ref int droppedLinks)
    {
        foreach (var link in snapshot)
        {
            var peer = FindById(mainTasks, peerIdSelector(link));
            if (peer is null)
            {
                droppedLinks++;
                continue;
            }

            // Each check sees the links restored earlier in this loop, so the order of the
            // snapshot decides which of two conflicting links survives.
            if (_dependencyService.HasCycle(link.PredecessorId, link.SuccessorId, mainTasks))
            {
                droppedLinks++;
                continue;
            }

            // The same link instance is added to both endpoints, matching how links are found at
            // park time.
            task.DependencyLinks.Add(link);
            peer.DependencyLinks.Add(link);
            restoredLinks++;
        }
    }

    private static GanttTask? FindById(IList<GanttTask> tasks, int id)
    {
        for (int i = 0; i < tasks.Count; i++)
            if (tasks[i].Id == id) return tasks[i];
        return null;
    }

    /// <summary>
    /// Besides the task and its saved links, only ParentId values in the main list are rewritten;
    /// other tasks' dependency lists no longer mention the old Id after Park.
    /// </summary>
    private static void RemapTaskId(ParkedTask parked, int newId, IList<GanttTask> mainTasks)
    {
        int oldId = parked.Task.Id;
        parked.Task.Id = newId;

        RemapLinks(parked.OriginalIncomingLinks, oldId, newId);
        RemapLinks(parked.OriginalOutgoingLinks, oldId, newId);

        for (int i = 0; i < mainTasks.Count; i++)
        {
            if (mainTasks[i].ParentId == oldId)
                mainTasks[i].ParentId = newId;
        }
    }

    private static void RemapLinks(IList<TaskDependency> links, int oldId, int newId)
    {
        for (int i = 0; i < links.Count; i++)
        {
            var link = links[i];
            if (link.PredecessorId == oldId || link.SuccessorId == oldId)
            {
                // Links are records, so a modified copy replaces the list entry; a self-link has
                // both ends remapped.
                links[i] = link with
                {
                    PredecessorId = link.PredecessorId == oldId ? newId : link.PredecessorId,
                    SuccessorId = link.SuccessorId == oldId ? newId : link.SuccessorId,
                };
            }
        }
    }

    private static Resource? FindResourceById(IList<Resource> resources, int id)
    {
        for (int i = 0; i < resources.Count; i++)
            if (resources[i].Id == id) return resources[i];
        return null;
    }
}
