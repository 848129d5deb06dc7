/*
 * Exercises the JSON persistence services against a fresh temporary folder: resource and calendar
 * files, the combined resource-and-task pair with its two-way allocation links, and conversion of
 * a folder of three SPP row files into a task snapshot. Each test writes its inputs into that
 * folder and reads them back through the services. It then compares the loaded objects field by
 * field, so round trips are checked rather than exact file layouts. The folder is created in the
 * constructor and removed in Dispose, and xUnit builds one instance per test, so tests never share
 * files.
 */
using NodaTime;
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Tests;

public sealed class DataServiceTests : IDisposable
{
    /// <summary>
    /// A GUID in the folder name keeps reruns and parallel test classes apart; the N format gives
    /// 32 hex digits with no dashes.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), $"sg-data-{Guid.NewGuid():N}");

    public DataServiceTests() => Directory.CreateDirectory(_dir);

    /// <summary>
    /// Removes the folder with everything the test wrote, including subfolders.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private string PathOf(string name) => Path.Combine(_dir, name);

    [Fact]
    public void ResourcesSaveAndLoadAndCalendarsLoadFromJson()
    {
        var resources = new ResourceJsonService();
        var sample = resources.CreateSampleData();
        // The extra is stored under "Shift" but read back under "shift", so after the round trip
        // the key must match in lower case.
        sample[0].SetExtra("Shift", "B");
        resources.SaveToFile(sample, PathOf("resources.json"));
        var loaded = resources.LoadFromFile(PathOf("resources.json"));

        Assert.Equal(sample.Select(r => (r.Id, r.Name, r.CalendarId, r.Capacity)), loaded.Select(r => (r.Id, r.Name, r.CalendarId, r.Capacity)));
        Assert.Equal("B", loaded[0].Extras["shift"]);
        // Reads the raw file text rather than the loaded objects, so non-ASCII names must be
        // written as they are and not as escape sequences.
        Assert.Contains("김철수", File.ReadAllText(PathOf("resources.json")));
        // A missing file gives an empty list, not an exception.
        Assert.Empty(resources.LoadFromFile(PathOf("missing.json")));

        // This calendar file comes from the SampleData folder next to the test assembly, so the
        // build output must contain it.
        var calendar = new CalendarJsonService().LoadFromFile(Path.Combine(AppContext.BaseDirectory, "SampleData", "cal-production.json"));
        Assert.Equal("PRODUCTION", calendar.Id);
        Assert.DoesNotContain(calendar.WorkingDayPatterns, p => p.Day == DayOfWeek.Sunday);
        // Segments[1] is Saturday's second working segment; its 22:00 end shows that days with
        // several segments survive parsing.
        Assert.Equal(new LocalTime(22, 0), calendar.WorkingDayPatterns.Single(p => p.Day == DayOfWeek.Saturday).Segments[1].End);
        // Assert.Single checks that there is exactly one exception and returns it.
        var christmas = Assert.Single(calendar.Exceptions);
        Assert.Equal((CalendarExceptionType.PublicHoliday, new LocalDate(2026, 12, 25)), (christmas.Type, christmas.StartDate));
    }

    [Fact]
    public void IntegratedDataSavesLoadsLinksAndFindsOverloadedResources()
    {
        var service = new IntegratedDataService();
        var (resources, tasks) = service.CreateSampleIntegratedData();
        // The sample already links both ways: task 0 holds allocations for resources 1 and 2, and
        // resource 0's first allocation points at that same task object.
        Assert.Equal(new[] { 1, 2 }, tasks[0].ResourceAllocations.Select(a => a.ResourceId));
        Assert.Same(tasks[0], resources[0].Allocations[0].Task);

        service.SaveIntegratedData(resources, tasks, PathOf("resources.json"), PathOf("tasks-with-resources.json"));
        // Loading must rebuild the links from ids, so the checks below compare object identity
        // across the loaded lists.
        var (loadedResources, loadedTasks) = service.LoadIntegratedData(PathOf("resources.json"), PathOf("tasks-with-resources.json"));

        var welder = loadedResources.Single(r => r.Id == 2);
        Assert.Equal(new[] { 1, 2 }, welder.Allocations.Select(a => a.Task!.Id).OrderBy(id => id));
        Assert.Same(welder, loadedTasks.Single(t => t.Id == 2).ResourceAllocations.Single().Resource);

        // Day 3: resource 2 carries 15 h / 5 days + 16 h / 3 days = 8.33 h of its 8 h; resource 1 25 h / 5 days + 2 h / 3 days.
        var today = tasks[0].StartDate.AddDays(-1);
        // today is one day before the first task starts, so day3 is two days after that start.
        var day3 = today.AddDays(3);
        var availability = service.AnalyzeResourceAvailability(loadedResources, day3);
        // 15/5 + 16/3 = 3 + 5.33 = 8.33 h against 8 h would give 1 - 8.33/8 ≈ -0.04; the expected
        // 0 means availability does not go below zero.
        Assert.Equal(0, availability[2]);
        // 25/5 + 2/3 = 5.67 h of 8 h leaves 1 - 0.708 ≈ 0.292, compared to six decimal places.
        Assert.Equal(1.0 - (25.0 / 5 + 2.0 / 3) / 8, availability[1], 6);
        loadedResources.Single(r => r.Id == 4).IsActive = false;
        // An inactive resource is left out of the result rather than reported with a value.
        Assert.False(service.AnalyzeResourceAvailability(loadedResources, day3).ContainsKey(4));
        Assert.Equal(new[] { 2 }, service.FindOverloadedResources(loadedResources, today, today.AddDays(6)).Select(r => r.Id));
        // A range ending at today+1 does not reach day 3, so no overload is found.
        Assert.Empty(service.FindOverloadedResources(loadedResources, today, today.AddDays(1)));
    }

    [Fact]
    public void SppFilesConvertToASnapshotThatSavesAndLoads()
    {
        // Resource X9 has display 0 and C1 has a null division; the display_order values are the
        // reverse of the row order.
        File.WriteAllText(PathOf("resource.json"), """
            {"rows": [
              {"resource_code": "W2", "resource_name": "Welder", "division_code": "D1", "display": 1, "display_order": 2},
              {"resource_code": "X9", "resource_name": "Hidden", "division_code": "D1", "display": 0, "display_order": 0},
              {"resource_code": "C1", "resource_name": "Cutter", "division_code": null, "display": 1, "display_order": 1}]}
            """);
        File.WriteAllText(PathOf("task.json"), """
            {"rows": [{"mo_code": "MO1", "seq_no": "10", "item_name": "Bracket", "operation_name": "Cut", "item_code": "BR-1"}]}
            """);
        // The rows mix a space-separated minute format with ISO format, and give process_time as a
        // number or a string; MO3 runs on the hidden X9.
        File.WriteAllText(PathOf("schedule.json"), """
            {"rows": [
              {"mo_code": "MO1", "seq_no": "10", "resource_code": "C1", "start_time": "2026-06-20 08:30", "end_time": "2026-06-20 10:00",
               "prepare_start_time": "2026-06-20 08:00", "teardown_end_time": "2026-06-20 10:15", "setup_time": 30, "process_time": 90, "quantity": 5},
              {"mo_code": "MO2", "seq_no": "20", "resource_code": "W2", "start_time": "2026-06-20T11:00:00", "end_time": "2026-06-20T12:00:00",
               "prepare_start_time": "2026-06-20T10:00:00", "setup_time": 0, "process_time": "60"},
              {"mo_code": "MO3", "seq_no": "30", "resource_code": "X9", "start_time": "2026-06-20 13:00", "end_time": "2026-06-20 14:00"}]}
            """);
        var converter = new SppDataConverterService();
        Assert.True(SppDataConverterService.IsValidFolder(_dir));

        var data = converter.ConvertFromFolder(_dir);

        // Only displayed resources remain, with ids following display_order, and the null division
        // becomes an empty Department.
        Assert.Equal(new[] { (1, "Cutter", ""), (2, "Welder", "D1") }, data.Resources!.Select(r => (r.Id, r.Name, r.Department)));
        var cut = data.Tasks[0];
        // Times come out nine hours later: the start is the 08:00 prepare start (17:00) and the
        // end is the 10:15 teardown end (19:15).
        Assert.Equal(("Bracket", new DateTime(2026, 6, 20, 17, 0, 0), new DateTime(2026, 6, 20, 19, 15, 0)), (cut.Name, cut.StartDate, cut.EndDate));
        // Prepare 08:00 to 08:30 is 30 min, teardown 10:00 to 10:15 is 15 min, and process_time 90
        // min gives 1.5 h effort.
        Assert.Equal((TimeSpan.FromMinutes(30), TimeSpan.FromMinutes(15), 1.5), (cut.PrepareDuration, cut.TeardownDuration, cut.EffortHours));
        var weld = data.Tasks[1];
        // MO2 has no task row, so its name is the mo_code; with setup_time 0 the prepare duration
        // is null and the start is 11:00 shifted to 20:00.
        Assert.Equal(("MO2", new DateTime(2026, 6, 20, 20, 0, 0), (TimeSpan?)null, 0.0), (weld.Name, weld.StartDate, weld.PrepareDuration, weld.EffortHours));
        // The MO3 row on the hidden X9 yields no task.
        Assert.Equal(2, data.Tasks.Count);
        Assert.Same(data.Resources[1], weld.ResourceAllocations.Single().Resource);
        Assert.Equal(TaskMoveMode.Auto, data.TaskMoveMode);

        converter.SaveAsJson(data, PathOf("out.json"));
        Assert.Same(weld, data.Resources[1].Allocations.Single().Task);
        // A save that fails still leaves the allocations linked in memory.
        Assert.Throws<DirectoryNotFoundException>(() => converter.SaveAsJson(data, PathOf("missing/out.json")));
        Assert.Same(weld, data.Resources[1].Allocations.Single().Task);
        Assert.Same(data.Resources[1], weld.ResourceAllocations.Single().Resource);
        // The converter's output is read back with the ordinary task loader, settings included.
        var (tasks, settings) = new TasksJsonService().LoadFromFileWithSettings(PathOf("out.json"));
        Assert.Equal(data.Tasks.Select(t => (t.Id, t.StartDate, t.EndDate)), tasks.Select(t => (t.Id, t.StartDate, t.EndDate)));
        Assert.Equal((TaskMoveMode?)TaskMoveMode.Auto, settings!.TaskMoveMode);
        // The reloaded allocation carries resource id 2, the Welder's id.
        Assert.Equal(2, tasks[1].ResourceAllocations.Single().ResourceId);

        File.Delete(PathOf("task.json"));
        Assert.False(SppDataConverterService.IsValidFolder(_dir));
        // Without task.json the folder is invalid, and conversion throws instead of returning
        // data.
        Assert.Throws<FileNotFoundException>(() => converter.ConvertFromFolder(_dir));
    }
}
