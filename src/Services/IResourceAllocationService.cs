using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Allocates resources to tasks and checks their load.
/// </summary>
public interface IResourceAllocationService
{
    ResourceAllocation CreateAllocation(Resource resource, GanttTask task,
        double allocationPercentage = 100, double estimatedHours = 0);

    void RemoveAllocation(ResourceAllocation allocation);

    List<ResourceAllocation> GetAllocationsForResource(int resourceId);

    List<ResourceAllocation> GetAllocationsForTask(int taskId);

    bool IsResourceOverloaded(Resource resource, DateTime startDate, DateTime endDate);

    List<Resource> SuggestBestResources(GanttTask task, List<Resource> availableResources);

    List<Resource> GetAvailableResources(DateTime date, List<Resource> allResources,
        double minimumAvailability = 0.1);

    List<ResourceAllocation> DetectConflicts();

    void AutoScheduleTask(GanttTask task, List<Resource> availableResources);
}
