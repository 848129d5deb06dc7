using System.Text.Json;
using System.Text.Json.Serialization;
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// SPP 실데이터(Excel 파생 JSON)를 SyncGantt3 TestDataWrapper 형식으로 변환하는 서비스
///
/// 라이브러리 사용 예:
///   var converter = new SppDataConverterService();
///   TestDataWrapper data = converter.ConvertFromFolder("path/to/extracted");
///   // 또는 경로를 알고 있을 때
///   TestDataWrapper data = converter.ConvertFromFiles("resource.json", "schedule.json", "task.json");
///   // 파일로 저장
///   converter.SaveAsJson(data, "output.json");
/// </summary>
#pragma warning disable IL2026, IL3050 // JSON 직렬화는 이 모듈에서만 사용하며 NativeAOT/AOT trim 대상이 아님
public class SppDataConverterService
{
    // 원본: .NET Date로 변환하면 epoch ms의 KST 벽시계값에 로컬TZ(KST)를 한 번 더 적용하는 문제
    // (원본 convertSppData.js:177-189, "표 45 주석" 참고)
    // C#의 DateTime은 Parse("2026-06-20 18:33")가 그대로 이 "가짜 UTC 라벨 클럭 시각"임.
    // 따라서 KST(+9h)를 더해 갭·계층 계산(절대시각 기준)과 간트 그리드(로컬TZ 기준)가
    // 같은 벽시계 표시일을 갖도록 보정함
    private static readonly TimeSpan KstOffset = TimeSpan.FromHours(9);

    /// <summary>폴더에 필수 3개 파일이 모두 있는지</summary>
    public static bool IsValidFolder(string folder)
    {
        // True only when all three of resource.json, schedule.json and task.json exist under the
        // folder; an empty or missing folder yields false.
        return RequiredFiles.All(f => File.Exists(Path.Combine(folder, f)));
    }

    private static readonly string[] RequiredFiles = ["resource.json", "schedule.json", "task.json"];

    /// <summary>
    /// 폴더 경로로 변환 (폴더에 resource.json, schedule.json, task.json 필요)
    /// </summary>
    public TestDataWrapper ConvertFromFolder(string folderPath)
    {
        var resourcePath = Path.Combine(folderPath, "resource.json");
        var schedulePath = Path.Combine(folderPath, "schedule.json");
        var taskPath = Path.Combine(folderPath, "task.json");

        if (!File.Exists(resourcePath))
            throw new FileNotFoundException("resource.json 파일을 찾을 수 없습니다.", resourcePath);
        if (!File.Exists(schedulePath))
            throw new FileNotFoundException("schedule.json 파일을 찾을 수 없습니다.", schedulePath);
        if (!File.Exists(taskPath))
            throw new FileNotFoundException("task.json 파일을 찾을 수 없습니다.", taskPath);

        return ConvertFromFiles(resourcePath, schedulePath, taskPath);
    }

    /// <summary>
    /// 파일 경로로 변환
    /// </summary>
    public TestDataWrapper ConvertFromFiles(string resourcePath, string schedulePath, string taskPath)
    {
        // Order matters here: the resource code-to-id map and the (mo, seq) lookup must exist
        // before schedules are parsed, because ParseSchedules drops rows whose resource code is
        // absent from the map.
        var (resources, resourceCodeToId) = ParseResources(resourcePath);
        var taskLookup = ParseOperationTasks(taskPath);
        var tasks = ParseSchedules(schedulePath, resourceCodeToId, taskLookup);

        // 리소스별 할당 정보 연결
        var resourceDict = resources.ToDictionary(r => r.Id);
        // Links each allocation both ways: the allocation points to its task and resource, and the
        // resource's Allocations list gains the allocation. An allocation whose ResourceId has no
        // resource stays unlinked.
        foreach (var task in tasks)
        {
            foreach (var alloc in task.ResourceAllocations)
            {
                if (resourceDict.TryGetValue(alloc.ResourceId, out var resource))
                {
                    alloc.Resource = resource;
                    alloc.Task = task;
                    resource.Allocations.Add(alloc);
                }
            }
        }

        return new TestDataWrapper
        {
            Resources = resources,
            Tasks = tasks,
            TaskMoveMode = TaskMoveMode.Auto,
            ShowDependencyViolations = false,
            ShowDependencyLinks = false,
            ShowNonWorkingBackground = true,
            ShowHolidayHeader = true,
            ShowTodayLine = true
        };
    }

    /// <summary>
    /// TestDataWrapper를 JSON 파일로 저장
    /// </summary>
    public void SaveAsJson(TestDataWrapper wrapper, string outputPath)
    {
        // 직렬화 시 순환 참조 방지: Task → Resource, Resource → Allocation 역방향 참조 제거
        var allocBackup = new List<(ResourceAllocation alloc, Resource resource, GanttTask task)>();

        // Resources is checked for null but Tasks is not, so a wrapper with null Tasks throws
        // here.
        if (wrapper.Resources != null)
        {
            foreach (var resource in wrapper.Resources)
                resource.Allocations.Clear();
        }

        // Back-references are cut before serialization so the object graph has no cycle. Each
        // original pair is kept first so that it can be put back afterwards.
        foreach (var task in wrapper.Tasks)
        {
            foreach (var alloc in task.ResourceAllocations)
            {
                allocBackup.Add((alloc, alloc.Resource, alloc.Task));
                alloc.Resource = null!;
                alloc.Task = null!;
            }
        }

        // The restore runs in finally, so a save that throws (a bad path, a full disk) still leaves
        // every allocation linked in memory.
        try
        {
            using (var fs = File.Create(outputPath))
            {
                JsonSerializer.Serialize(fs, wrapper, s_saveOptions);
            }
        }
        finally
        {
            // 직렬화만 제외하고 인메모리 참조는 복구
            foreach (var (alloc, resource, task) in allocBackup)
            {
                alloc.Resource = resource;
                alloc.Task = task;
                resource?.Allocations.Add(alloc);
            }
        }
    }

    // RowId만 초기화해 PascalCase로 쓰면 다른 Program(ganttv2/sample)이 읽을 때 매핑되지 않음
    // → BarStyleOverride까지 있으면 색·단계도 소실됨. 원본(camelCase)과 같은 키 규약
    private static readonly JsonSerializerOptions s_saveOptions = new(TasksJsonService.CreateOptions())
    {
        WriteIndented = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    #region resource.json 파싱

    private (List<Resource> resources, Dictionary<string, int> resourceCodeToId) ParseResources(string path)
    {
        using var fs = File.OpenRead(path);
        using var doc = JsonDocument.Parse(fs);
        var rows = doc.RootElement.GetProperty("rows");

        // display=1인 행만 추출
        var displayRows = new List<(string code, string name, string div, int order)>();
        foreach (var row in rows.EnumerateArray())
        {
            // Only rows with display equal to 1 become resources. A schedule row that names any
            // other resource code is skipped later.
            int display = row.GetProperty("display").GetInt32();
            if (display != 1) continue;

            string code = row.GetProperty("resource_code").GetString()!;
            string name = row.GetProperty("resource_name").GetString()!;
            string div = row.GetProperty("division_code").GetString() ?? "";
            int order = row.GetProperty("display_order").GetInt32();

            displayRows.Add((code, name, div, order));
        }

        // display_order 기준 정렬 (원본 convertSppData.js:319 — 간트 표시·id 부여 순서의 기준)
        displayRows.Sort((a, b) => a.order.CompareTo(b.order));

        var resources = new List<Resource>();
        var resourceCodeToId = new Dictionary<string, int>();
        int id = 1;

        foreach (var (code, name, div, _) in displayRows)
        {
            // A repeated resource_code overwrites the map entry with the later id, but both rows
            // still become resources.
            resourceCodeToId[code] = id;
            resources.Add(new Resource
            {
                Id = id,
                Name = name,
                Department = div,
                CalendarId = "default",
                Capacity = 24.0,
                IsActive = true,
                StartDate = new DateTime(2026, 1, 1),
                EndDate = new DateTime(2027, 1, 1)
            });
            id++;
        }

        return (resources, resourceCodeToId);
    }

    #endregion

    #region task.json 파싱

    private Dictionary<(string mo, string seq), (string itemName, string operationName, string itemCode)> ParseOperationTasks(string path)
    {
        using var fs = File.OpenRead(path);
        using var doc = JsonDocument.Parse(fs);
        var rows = doc.RootElement.GetProperty("rows");

        var lookup = new Dictionary<(string, string), (string, string, string)>();
        foreach (var row in rows.EnumerateArray())
        {
            string mo = row.GetProperty("mo_code").GetString()!;
            string seq = row.GetProperty("seq_no").GetString()!;
            string itemName = row.GetProperty("item_name").GetString() ?? "";
            string opName = row.GetProperty("operation_name").GetString() ?? "";
            string itemCode = row.GetProperty("item_code").GetString() ?? "";

            // A repeated (mo_code, seq_no) pair keeps only the last row's names.
            lookup[(mo, seq)] = (itemName, opName, itemCode);
        }

        return lookup;
    }

    #endregion

    #region schedule.json 파싱

    private List<GanttTask> ParseSchedules(
        string path,
        Dictionary<string, int> resourceCodeToId,
        Dictionary<(string mo, string seq), (string itemName, string operationName, string itemCode)> taskLookup)
    {
        using var fs = File.OpenRead(path);
        using var doc = JsonDocument.Parse(fs);
        var rows = doc.RootElement.GetProperty("rows");

        var tasks = new List<GanttTask>();
        // Task and allocation ids both start at 1 and grow together. This makes each allocation id
        // equal to its task id, since every task gets exactly one allocation.
        int taskId = 1;
        int allocId = 1;

        foreach (var row in rows.EnumerateArray())
        {
            string mo = row.GetProperty("mo_code").GetString()!;
            string seq = row.GetProperty("seq_no").GetString()!;
            string resourceCode = row.GetProperty("resource_code").GetString()!;

            // 유효 자원만 처리 (display=1인 자원만 resources에 있으므로)
            if (!resourceCodeToId.TryGetValue(resourceCode, out int rid))
                continue;

            DateTime startTime = ParseDateTime(row, "start_time");
            DateTime endTime = ParseDateTime(row, "end_time");
            DateTime prepareStart = ParseDateTime(row, "prepare_start_time");
            DateTime teardownEnd = ParseDateTime(row, "teardown_end_time");
            double setupTime = GetNumericProperty(row, "setup_time");
            double processTime = GetNumericProperty(row, "process_time");
            double quantity = GetNumericProperty(row, "quantity");

            // 색상/이름 매칭
            string taskName;
            string description;
            if (taskLookup.TryGetValue((mo, seq), out var info))
            {
                // 이름 30자 제한 (UI 가독성)
                taskName = info.itemName.Length > 30 ? info.itemName[..30] + "…" : info.itemName;
                description = $"MO: {mo} | 공정: {info.operationName} | 품목: {info.itemCode} | 수량: {quantity:N0}";
            }
            else
            {
                taskName = mo;
                description = $"MO: {mo} | Seq: {seq} | 수량: {quantity:N0}";
            }

            // prepare→start: setup이 0이면 prepareStart가 공급 출처가 아니므로 의도적 갭(0 유지)
            DateTime prepareAnchor = (setupTime > 0 && prepareStart != DateTime.MinValue) ? prepareStart : startTime;
            // The prepare span is set only when the bar is anchored on prepareStart and start is
            // strictly later. For example, prepare 08:00 and start 08:30 give 30 minutes. A
            // missing prepare time with a missing start time also compares equal here, but the
            // MinValue check on startTime then yields null.
            TimeSpan? prepareDuration = (prepareAnchor == prepareStart && startTime != DateTime.MinValue && startTime > prepareStart)
                ? startTime - prepareStart : null;

            // teardown_end > end이면 teardown_end를 작업 종료로 채택하고 그 차이를 테어다운 시간으로 둠
            bool adoptTeardown = teardownEnd != DateTime.MinValue && teardownEnd > endTime;
            DateTime taskEndDate = adoptTeardown ? teardownEnd : endTime;
            TimeSpan? teardownDuration = adoptTeardown ? teardownEnd - endTime : null;

            var task = new GanttTask
            {
                Id = taskId,
                Name = taskName,
                StartDate = prepareAnchor,
                EndDate = taskEndDate,
                PrepareDuration = prepareDuration,
                TeardownDuration = teardownDuration,
                Progress = 0,
                Priority = 1,
                Description = description,
                Status = "",
                Mode = SchedulingMode.Manual,
                EffortHours = processTime / 60.0,
                WorkingDuration = TimeSpan.FromMinutes(processTime),
                ResourceAllocations =
                [
                    new ResourceAllocation
                    {
                        Id = allocId,
                        ResourceId = rid,
                        TaskId = taskId,
                        AllocationPercentage = 100,
                        EstimatedHours = processTime / 60.0,
                    }
                ]
            };

            tasks.Add(task);
            taskId++;
            allocId++;
        }

        return tasks;
    }

    #endregion

    #region 유틸

    private DateTime ParseDateTime(JsonElement row, string propertyName)
    {
        // A missing, null, empty or unparseable value returns DateTime.MinValue. Callers test for
        // that sentinel rather than for null.
        if (!row.TryGetProperty(propertyName, out var el) || el.ValueKind == JsonValueKind.Null)
            return DateTime.MinValue;

        string? value = el.GetString();
        if (string.IsNullOrEmpty(value))
            return DateTime.MinValue;

        // 원본(convertSppData.js:172)이 요구하는 결합형 폴백(공백구분/T/sss누락) 전부 대응,
        // KST 오프셋 가산 (같은 KST 벽시계일을 그리드·계층 양쪽 TZ 해석에서 일치시키기 위함)
        if (DateTime.TryParse(value, out var dt))
            return dt.Add(KstOffset);

        return DateTime.MinValue;
    }

    private static double GetNumericProperty(JsonElement row, string propertyName, double defaultValue = 0)
    {
        // Numbers stored as JSON strings are not converted and fall back to the default of 0.
        if (!row.TryGetProperty(propertyName, out var el) || el.ValueKind != JsonValueKind.Number)
            return defaultValue;

        return el.TryGetDouble(out double v) ? v : defaultValue;
    }

    #endregion
}
