/*
 * Keeps an in-memory register of resource allocations and links each one to both its resource and
 * its task. CreateAllocation and RemoveAllocation keep three lists in step: the service list,
 * Resource.Allocations and Task.ResourceAllocations. The lookups and DetectConflicts read only the
 * service list, while the availability and suggestion methods rely on the resource's own
 * calculations. AutoScheduleTask combines ranking and creation.
 */
using SyncGantt.Models;

namespace SyncGantt.Services;

public class ResourceAllocationService : IResourceAllocationService
{
    /// <summary>
    /// Holds only the allocations made through CreateAllocation. Allocations attached to tasks by
    /// other means are invisible to the lookups and to DetectConflicts.
    /// </summary>
    private readonly List<ResourceAllocation> _allocations;
    /// <summary>
    /// Ids start at 1, increase with each creation and are not reused after a removal.
    /// </summary>
    private int _nextId = 1;

    public ResourceAllocationService()
    {
        _allocations = new List<ResourceAllocation>();
    }

    public ResourceAllocation CreateAllocation(Resource resource, GanttTask task,
        double allocationPercentage = 100, double estimatedHours = 0)
    {
        // Any estimatedHours of zero or below falls back to the task's EffortHours.
        var allocation = new ResourceAllocation
        {
            Id = _nextId++,
            ResourceId = resource.Id,
            TaskId = task.Id,
            Resource = resource,
            Task = task,
            AllocationPercentage = allocationPercentage,
            EstimatedHours = estimatedHours > 0 ? estimatedHours : task.EffortHours
        };

        _allocations.Add(allocation);
        resource.Allocations.Add(allocation);
        task.ResourceAllocations.Add(allocation);

        return allocation;
    }

    public void RemoveAllocation(ResourceAllocation allocation)
    {
        _allocations.Remove(allocation);
        // The null-conditionals skip a side whose navigation property is unset.
        allocation.Resource?.Allocations.Remove(allocation);
        allocation.Task?.ResourceAllocations.Remove(allocation);
    }

    public List<ResourceAllocation> GetAllocationsForResource(int resourceId)
    {
        return _allocations.Where(a => a.ResourceId == resourceId).ToList();
    }

    public List<ResourceAllocation> GetAllocationsForTask(int taskId)
    {
        return _allocations.Where(a => a.TaskId == taskId).ToList();
    }

    /// <summary>
    /// Steps one day at a time from startDate, keeping its time of day, so the last instant checked
    /// is the latest one not after endDate. An endDate before startDate checks nothing and returns
    /// false.
    /// </summary>
    public bool IsResourceOverloaded(Resource resource, DateTime startDate, DateTime endDate)
    {
        // Check each day in the date range
        for (var date = startDate; date <= endDate; date = date.AddDays(1))
        {
            if (resource.IsOverloaded(date))
                return true;
        }

        return false;
    }

    public List<Resource> SuggestBestResources(GanttTask task, List<Resource> availableResources)
    {
        // Inactive resources are dropped. The rest are ordered by hours already allocated on the
        // task's start date, and ties go to the larger capacity.
        return availableResources
            .Where(r => r.IsActive)
            .OrderBy(r => r.GetTotalAllocatedHours(task.StartDate)) // Least allocated first
            .ThenByDescending(r => r.Capacity) // Higher capacity preferred
            .ToList();
    }

    public List<Resource> GetAvailableResources(DateTime date, List<Resource> allResources,
        double minimumAvailability = 0.1)
    {
        return allResources
            .Where(r => r.IsActive && r.GetAvailability(date) >= minimumAvailability)
            .OrderByDescending(r => r.GetAvailability(date))
            .ToList();
    }

    public List<ResourceAllocation> DetectConflicts()
    {
        var conflicts = new List<ResourceAllocation>();

        var resourceGroups = _allocations.GroupBy(a => a.ResourceId);

        foreach (var group in resourceGroups)
        {
            // Compares every pair within one resource. Two overlapping allocations of 60% and 50%
            // total 110% and are both flagged, while 50% and 50% are not. The Contains checks keep
            // each allocation in the result only once.
            var allocations = group.ToList();

            for (int i = 0; i < allocations.Count; i++)
            {
                for (int j = i + 1; j < allocations.Count; j++)
                {
                    var alloc1 = allocations[i];
                    var alloc2 = allocations[j];

                    if (alloc1.Task != null && alloc2.Task != null &&
                        TasksOverlap(alloc1.Task, alloc2.Task) &&
                        alloc1.AllocationPercentage + alloc2.AllocationPercentage > 100)
                    {
                        if (!conflicts.Contains(alloc1))
                            conflicts.Add(alloc1);
                        if (!conflicts.Contains(alloc2))
                            conflicts.Add(alloc2);
                    }
                }
            }
        }

        return conflicts;
    }

    private bool TasksOverlap(GanttTask task1, GanttTask task2)
    {
        // Both comparisons are inclusive, so a task ending exactly when another starts still
        // counts as overlapping.
        return task1.StartDate <= task2.EndDate && task2.StartDate <= task1.EndDate;
    }

    public void AutoScheduleTask(GanttTask task, List<Resource> availableResources)
    {
        var suggestedResources = SuggestBestResources(task, availableResources);

        // Allocates 100% of the top-ranked resource, and does nothing when no active resource is
        // given.
        if (suggestedResources.Any())
        {
            var bestResource = suggestedResources.First();
            CreateAllocation(bestResource, task, 100, task.EffortHours);
        }
    }
}
