using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Loads, creates and saves resources together with their tasks and allocations, and analyses
/// resource load.
/// </summary>
public interface IIntegratedDataService
{
    (List<Resource> Resources, List<GanttTask> Tasks) LoadIntegratedData(string resourceFilePath, string taskFilePath);

    (List<Resource> Resources, List<GanttTask> Tasks) CreateSampleIntegratedData();

    void SaveIntegratedData(List<Resource> resources, List<GanttTask> tasks,
        string resourceFilePath, string taskFilePath);

    ResourceAllocation AssignTaskToResource(GanttTask task, Resource resource,
        double allocationPercentage = 100, double estimatedHours = 0);

    Dictionary<int, double> AnalyzeResourceAvailability(List<Resource> resources, DateTime date);

    List<Resource> FindOverloadedResources(List<Resource> resources, DateTime startDate, DateTime endDate);
}
