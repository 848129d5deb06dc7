/*
 * Builds repeatable synthetic Gantt data for performance runs from one seeded Random that every
 * method shares, so the results depend on both the seed and the order of calls. GenerateTasks
 * creates tasks first, then optionally links them with finish-to-start dependencies and assigns
 * each task one random resource. GenerateResourceTaskMap groups tasks per resource, and SaveToJson
 * hands a list to TasksJsonService.
 */
using SyncGantt.Models;

namespace SyncGantt.Services;

public class PerformanceTestDataGenerator
{
    private readonly Random _random;

    /// <summary>
    /// A fixed default seed makes identical calls on a fresh instance yield identical data.
    /// </summary>
    public PerformanceTestDataGenerator(int seed = 42)
    {
        _random = new Random(seed);
    }

    public List<GanttTask> GenerateTasks(int taskCount, int dependencyCount = 0, int resourceCount = 0)
    {
        var tasks = new List<GanttTask>(taskCount);
        var projectStart = new DateTime(2025, 1, 6, 9, 0, 0);

        for (int i = 0; i < taskCount; i++)
        {
            // Random.Next excludes its upper bound, so 100 tasks start on days 0 to 19. Math.Max
            // keeps the bound at 1 when taskCount is below 5, and every such task starts on day 0.
            var dayOffset = _random.Next(0, Math.Max(1, taskCount / 5));
            // Durations run from 4 to 79 hours, and EffortHours is set to 80% of the duration.
            var durationHours = _random.Next(4, 80);
            var startDate = projectStart.AddDays(dayOffset).AddHours(_random.Next(0, 8));
            var task = new GanttTask
            {
                Id = i + 1,
                Name = $"작업 {i + 1:D5}",
                StartDate = startDate,
                EndDate = startDate.AddHours(durationHours),
                Progress = _random.Next(0, 101),
                Priority = _random.Next(1, 6),
                Status = PickRandom("진행중", "완료", "지연", "대기", "검토중"),
                Description = $"성능 테스트용 작업 {i + 1} 설명",
                Mode = SchedulingMode.Manual,
                EffortHours = durationHours * 0.8,
                WorkingDuration = TimeSpan.FromHours(durationHours)
            };
            tasks.Add(task);
        }

        // AddDependencies needs two tasks because it picks a predecessor below the last index.
        if (dependencyCount > 0 && taskCount > 1)
            AddDependencies(tasks, dependencyCount);

        if (resourceCount > 0)
        {
            // These resources are not returned. They can only be reached through each task's
            // allocations.
            var resources = GenerateResources(resourceCount);
            AssignResources(tasks, resources);
        }

        return tasks;
    }

    public List<Resource> GenerateResources(int count)
    {
        var resources = new List<Resource>(count);
        var departments = new[] { "개발팀", "디자인팀", "QA팀", "기획팀", "인프라팀" };
        for (int i = 0; i < count; i++)
        {
            resources.Add(new Resource
            {
                Id = i + 1,
                Name = $"리소스 {i + 1:D3}",
                Email = $"resource{i + 1}@test.com",
                Department = departments[i % departments.Length],
                Capacity = 8,
                IsActive = true,
                StartDate = new DateTime(2025, 1, 1),
                EndDate = new DateTime(2025, 12, 31)
            });
        }
        return resources;
    }

    public Dictionary<int, List<GanttTask>> GenerateResourceTaskMap(List<Resource> resources, List<GanttTask> tasks)
    {
        var map = new Dictionary<int, List<GanttTask>>();
        foreach (var r in resources)
            map[r.Id] = new List<GanttTask>();

        foreach (var task in tasks)
        {
            if (task.ResourceAllocations.Count > 0)
            {
                foreach (var alloc in task.ResourceAllocations)
                {
                    if (map.TryGetValue(alloc.ResourceId, out var list))
                        list.Add(task);
                }
            }
            else
            {
                // A task with no allocations goes to a random resource. The indexer succeeds
                // because every resource id was added as a key above.
                var resourceId = resources[_random.Next(resources.Count)].Id;
                map[resourceId].Add(task);
            }
        }
        return map;
    }

    public void SaveToJson(List<GanttTask> tasks, string filePath)
    {
        var jsonService = new TasksJsonService();
        jsonService.SaveToFile(tasks, filePath);
    }

    private void AddDependencies(List<GanttTask> tasks, int count)
    {
        var added = new HashSet<(int, int)>();
        int attempts = 0;
        // Capping attempts at three times count stops repeated duplicate picks from looping
        // forever, so fewer than count links may be added.
        int maxAttempts = count * 3;

        while (added.Count < count && attempts < maxAttempts)
        {
            attempts++;
            // fromIdx is at most Count-2 and toIdx is always above it, so every link points
            // forward in list order and no cycle can form.
            int fromIdx = _random.Next(0, tasks.Count - 1);
            int toIdx = _random.Next(fromIdx + 1, tasks.Count);

            var fromId = tasks[fromIdx].Id;
            var toId = tasks[toIdx].Id;

            if (added.Contains((fromId, toId))) continue;

            var dep = new TaskDependency
            {
                PredecessorId = fromId,
                SuccessorId = toId,
                Type = DependencyType.FS,
                LagHours = 0
            };
            // The same dependency object is shared by both tasks, so the predecessor and the
            // successor each see the link.
            tasks[toIdx].DependencyLinks.Add(dep);
            tasks[fromIdx].DependencyLinks.Add(dep);
            added.Add((fromId, toId));

            // Moves an overlapping successor to one hour after the predecessor ends and keeps its
            // length. For example, a 10-hour task starting at 10:00 after a predecessor ending at
            // 14:00 becomes 15:00 to 01:00.
            if (tasks[toIdx].StartDate < tasks[fromIdx].EndDate)
            {
                var duration = tasks[toIdx].EndDate - tasks[toIdx].StartDate;
                tasks[toIdx].StartDate = tasks[fromIdx].EndDate.AddHours(1);
                tasks[toIdx].EndDate = tasks[toIdx].StartDate + duration;
            }
        }
    }

    private void AssignResources(List<GanttTask> tasks, List<Resource> resources)
    {
        foreach (var task in tasks)
        {
            // Each task gets exactly one allocation, and its Id reuses the task Id.
            var resource = resources[_random.Next(resources.Count)];
            var alloc = new ResourceAllocation
            {
                Id = task.Id,
                ResourceId = resource.Id,
                TaskId = task.Id,
                AllocationPercentage = _random.Next(50, 101),
                EstimatedHours = task.EffortHours,
                Resource = resource,
                Task = task
            };
            task.ResourceAllocations.Add(alloc);
            resource.Allocations.Add(alloc);
        }
    }

    private string PickRandom(params string[] options)
    {
        return options[_random.Next(options.Length)];
    }
}
