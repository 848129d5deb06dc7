/*
 * Loads, builds and saves resources and Gantt tasks, and links them through ResourceAllocation
 * objects that point to both a task and a resource. Loading reads both files through the two owned
 * JSON services and then wires each task's allocations to resources by ID. The sample builder
 * creates the same two-way links from in-memory lists. AssignTaskToResource adds a new allocation
 * to both sides. The two analysis methods only read active resources, and saving hands each list
 * to its own service without any linking step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyncGantt.Models;

namespace SyncGantt.Services
{
    /// <summary>
    /// 통합 데이터 서비스 - 리소스와 작업을 함께 관리
    /// </summary>
    public class IntegratedDataService : IIntegratedDataService
    {
        /// <summary>
        /// Created in the constructor and used for every resource read and write; tasks go through
        /// the separate task service below.
        /// </summary>
        private readonly ResourceJsonService _resourceService;
        private readonly TasksJsonService _taskService;

        public IntegratedDataService()
        {
            _resourceService = new ResourceJsonService();
            _taskService = new TasksJsonService();
        }

        /// <summary>
        /// 통합 데이터 로드
        /// </summary>
        public (List<Resource> Resources, List<GanttTask> Tasks) LoadIntegratedData(string resourceFilePath, string taskFilePath)
        {
            var resources = _resourceService.LoadFromFile(resourceFilePath);
            // ToDictionary throws on a repeated Id, so a resource file with duplicate IDs makes
            // the whole load fail before tasks are read.
            var resourceMap = resources.ToDictionary(r => r.Id);
            
            var tasks = _taskService.LoadFromFile(taskFilePath);
            
            // GanttTask와 Resource 간의 관계 설정
            foreach (var task in tasks)
            {
                // Links are built from the task side only, so a resource learns about an
                // allocation only if some loaded task lists it.
                foreach (var allocation in task.ResourceAllocations)
                {
                    // An allocation whose ResourceId matches no loaded resource is left in the
                    // task's list with Resource and Task not set here.
                    if (resourceMap.TryGetValue(allocation.ResourceId, out var resource))
                    {
                        allocation.Resource = resource;
                        allocation.Task = task;
                        // This guard keeps the allocation from being listed twice on the resource
                        // when its Allocations list already contains it.
                        if (!resource.Allocations.Contains(allocation))
                        {
                            resource.Allocations.Add(allocation);
                        }
                    }
                }
            }

            return (resources, tasks);
        }

        /// <summary>
        /// 통합 샘플 데이터 생성
        /// </summary>
        public (List<Resource> Resources, List<GanttTask> Tasks) CreateSampleIntegratedData()
        {
            var resources = _resourceService.CreateSampleData();
            var resourceMap = resources.ToDictionary(r => r.Id);
            
            // Each task starts with an empty allocation list; the loop below fills it so each
            // linked allocation sits in both the task's and the resource's list exactly once.
            var tasks = new List<GanttTask>
            {
                new GanttTask
                {
                    Id = 1,
                    Name = "제품 A 생산 계획",
                    StartDate = DateTime.Today.AddDays(1),
                    EndDate = DateTime.Today.AddDays(5),
                    Progress = 25,
                    Priority = 1,
                    Description = "제품 A의 주요 생산 라인 작업",
                    EffortHours = 40,
                    WorkingDuration = TimeSpan.FromHours(40),
                    ResourceAllocations = new List<ResourceAllocation>()
                },
                new GanttTask
                {
                    Id = 2,
                    Name = "제품 B 품질 검사",
                    StartDate = DateTime.Today.AddDays(2),
                    EndDate = DateTime.Today.AddDays(4),
                    Progress = 60,
                    Priority = 2,
                    Description = "제품 B의 품질 검사 및 승인",
                    EffortHours = 16,
                    WorkingDuration = TimeSpan.FromHours(16),
                    ResourceAllocations = new List<ResourceAllocation>()
                },
                new GanttTask
                {
                    Id = 3,
                    Name = "설비 유지보수",
                    StartDate = DateTime.Today.AddDays(3),
                    EndDate = DateTime.Today.AddDays(5),
                    Progress = 40,
                    Priority = 1,
                    Description = "생산 라인 설비 정기 점검 및 보수",
                    EffortHours = 20,
                    WorkingDuration = TimeSpan.FromHours(20),
                    ResourceAllocations = new List<ResourceAllocation>()
                }
            };

            // 리소스 할당 생성
            var allocations = new List<ResourceAllocation>
            {
                new ResourceAllocation
                {
                    // These sample IDs are set directly as 1 to 5 and do not use the TaskId * 1000
                    // + ResourceId form that AssignTaskToResource produces.
                    Id = 1,
                    ResourceId = 1, // 높은 효율성 설비
                    TaskId = 1,
                    AllocationPercentage = 80,
                    EstimatedHours = 25,
                    ActualHours = 10
                },
                new ResourceAllocation
                {
                    Id = 2,
                    ResourceId = 2, // 중간 효율성 설비
                    TaskId = 1,
                    AllocationPercentage = 50,
                    EstimatedHours = 15,
                    ActualHours = 5
                },
                new ResourceAllocation
                {
                    Id = 3,
                    ResourceId = 2,
                    TaskId = 2,
                    AllocationPercentage = 100,
                    EstimatedHours = 16,
                    ActualHours = 12
                },
                new ResourceAllocation
                {
                    Id = 4,
                    ResourceId = 3, // 낮은 효율성 설비
                    TaskId = 3,
                    AllocationPercentage = 90,
                    EstimatedHours = 18,
                    ActualHours = 8
                },
                new ResourceAllocation
                {
                    Id = 5,
                    ResourceId = 1,
                    TaskId = 3,
                    AllocationPercentage = 20,
                    EstimatedHours = 2,
                    ActualHours = 1
                }
            };

            // 관계 설정
            foreach (var allocation in allocations)
            {
                // A linear search is enough for three tasks; if either lookup finds nothing, the
                // allocation is dropped by the check below and linked nowhere.
                var task = tasks.FirstOrDefault(t => t.Id == allocation.TaskId);
                var resource = resourceMap.GetValueOrDefault(allocation.ResourceId);
                
                if (task != null && resource != null)
                {
                    allocation.Task = task;
                    allocation.Resource = resource;
                    task.ResourceAllocations.Add(allocation);
                    resource.Allocations.Add(allocation);
                }
            }

            return (resources, tasks);
        }

        /// <summary>
        /// 통합 데이터 저장
        /// </summary>
        public void SaveIntegratedData(List<Resource> resources, List<GanttTask> tasks, 
            string resourceFilePath, string taskFilePath)
        {
            // The resource file is written before the task file, and the two writes are
            // independent calls with nothing shared between them.
            _resourceService.SaveToFile(resources, resourceFilePath);
            _taskService.SaveToFile(tasks, taskFilePath);
        }

        /// <summary>
        /// 작업을 리소스에 할당 (시간 기반 리소스 관리)
        /// </summary>
        public ResourceAllocation AssignTaskToResource(GanttTask task, Resource resource, 
            double allocationPercentage = 100, double estimatedHours = 0)
        {
            // EstimatedHours falls back to the task's EffortHours when the argument is zero or
            // negative. For example, the default 0 on a task with EffortHours 40 gives 40.
            var allocation = new ResourceAllocation
            {
                Id = GenerateAllocationId(task, resource),
                ResourceId = resource.Id,
                TaskId = task.Id,
                Resource = resource,
                Task = task,
                AllocationPercentage = allocationPercentage,
                EstimatedHours = estimatedHours > 0 ? estimatedHours : task.EffortHours
            };

            // Unlike loading, there is no Contains check here, so calling this twice for the same
            // pair adds two allocations with the same ID.
            task.ResourceAllocations.Add(allocation);
            resource.Allocations.Add(allocation);

            return allocation;
        }

        /// <summary>
        /// 할당 ID 생성
        /// </summary>
        private int GenerateAllocationId(GanttTask task, Resource resource)
        {
            // For example, task 3 and resource 2 give 3 * 1000 + 2 = 3002.
            return task.Id * 1000 + resource.Id;
        }

        /// <summary>
        /// 리소스별 가용성 분석
        /// </summary>
        public Dictionary<int, double> AnalyzeResourceAvailability(List<Resource> resources, DateTime date)
        {
            var availability = new Dictionary<int, double>();
            
            // Inactive resources get no key at all, so callers must not assume every resource ID
            // appears in the result.
            foreach (var resource in resources.Where(r => r.IsActive))
            {
                availability[resource.Id] = resource.GetAvailability(date);
            }
            
            return availability;
        }

        /// <summary>
        /// 과부하 리소스 식별
        /// </summary>
        public List<Resource> FindOverloadedResources(List<Resource> resources, DateTime startDate, DateTime endDate)
        {
            var overloadedResources = new List<Resource>();
            
            foreach (var resource in resources.Where(r => r.IsActive))
            {
                // Each step adds whole days to startDate and keeps its time of day. For example, a
                // start at 10:00 on day 1 with an end at 00:00 on day 3 checks day 1 and day 2
                // only, because day 3 at 10:00 is past endDate. If startDate is after endDate, no
                // day is checked.
                var currentDate = startDate;
                while (currentDate <= endDate)
                {
                    if (resource.IsOverloaded(currentDate))
                    {
                        overloadedResources.Add(resource);
                        // Stopping at the first overloaded day means each resource appears in the
                        // result at most once, in the same order as the input list.
                        break;
                    }
                    currentDate = currentDate.AddDays(1);
                }
            }
            
            return overloadedResources;
        }
    }
}
