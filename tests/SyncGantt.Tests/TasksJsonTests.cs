/*
 * Round-trips tasks through TasksJsonService. It checks a save and load to a temp file, JSON keys
 * read in any order, and the sample snapshot wrapper against a bare task array. It also checks
 * that every enum reachable from TestDataWrapper's serialized properties is written by its
 * camelCase name. Temp files get fresh GUID names and are deleted in finally.
 */
using System.Reflection;
using System.Text.Json;
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Tests;

public class TasksJsonTests
{
    [Fact]
    public void SaveThenLoadKeepsTasksAndTheirLinks()
    {
        // A GUID in the name keeps repeated or concurrent runs from sharing a file.
        var path = Path.Combine(Path.GetTempPath(), $"sg-tasks-{Guid.NewGuid():N}.json");
        var a = new GanttTask { Id = 1, Name = "Cut", StartDate = new DateTime(2026, 3, 2, 8, 0, 0), EndDate = new DateTime(2026, 3, 3, 17, 0, 0) };
        var b = new GanttTask { Id = 2, Name = "Weld", StartDate = new DateTime(2026, 3, 4, 8, 0, 0), EndDate = new DateTime(2026, 3, 5, 17, 0, 0) };
        // An SS link with a 4-hour lag, so type and lag go through the file and not only the
        // default FS.
        b.DependencyLinks.Add(new TaskDependency { PredecessorId = 1, SuccessorId = 2, Type = DependencyType.SS, LagHours = 4 });
        try
        {
            var service = new TasksJsonService();
            service.SaveToFile(new[] { a, b }, path);
            var loaded = service.LoadFromFile(path);

            Assert.Equal(new[] { "Cut", "Weld" }, loaded.Select(t => t.Name));
            Assert.Equal(b.StartDate, loaded[1].StartDate);
            Assert.Equal(b.DependencyLinks[0], Assert.Single(loaded[1].DependencyLinks));

            // Keys in another order (endDate before startDate) give the same dates.
            File.WriteAllText(path, """[{"endDate":"2026-03-03T17:00:00","id":1,"startDate":"2026-03-02T08:00:00"}]""");
            Assert.Equal((a.StartDate, a.EndDate), service.LoadFromFile(path).Select(t => (t.StartDate, t.EndDate)).Single());
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void LoadWithSettingsReadsTheSnapshotWrapperAndABareArray()
    {
        var service = new TasksJsonService();
        var (tasks, settings) = service.LoadFromFileWithSettings(Path.Combine(AppContext.BaseDirectory, "SampleData", "default-showcase.json"));

        // Assert.Same: the task list returned is the very list held by the settings, not a copy.
        Assert.Same(settings!.Tasks, tasks);
        Assert.Equal(new DateTime(2026, 12, 14, 6, 0, 0), tasks.Single(t => t.Id == 1).StartDate);
        Assert.Equal(DependencyType.FS, tasks.Single(t => t.Id == 2).DependencyLinks.Single().Type);
        Assert.Equal("QUALITY", settings.Resources!.Single(r => r.Id == 4).CalendarId);
        Assert.Equal(new NodaTime.LocalTime(13, 0), settings.WorkCalendar!.WorkingDayPatterns.Single(p => p.Day == DayOfWeek.Monday).Segments[1].Start);
        Assert.Equal(30, settings.ParkedTasks!.Single().Task.Id);
        Assert.True(settings.ShowOrderGantt);
        // The sample snapshot sets no move mode, so the nullable setting reads back as null.
        Assert.Null(settings.TaskMoveMode);

        var path = Path.Combine(Path.GetTempPath(), $"sg-array-{Guid.NewGuid():N}.json");
        try
        {
            service.SaveToFile(tasks, path);
            // A file written by SaveToFile holds a bare array, so loading it with settings yields
            // the tasks and null settings.
            var (again, none) = service.LoadFromFileWithSettings(path);
            Assert.Null(none);
            Assert.Equal(tasks.Select(t => (t.Id, t.EndDate)), again.Select(t => (t.Id, t.EndDate)));
        }
        finally
        {
            File.Delete(path);
        }
    }

    /// <summary>Rule: every enum a snapshot can hold is written by its camelCase name and read back to the same value.</summary>
    [Fact]
    public void EveryEnumInASnapshotRoundTripsByItsCamelCaseName()
    {
        var options = TasksJsonService.CreateOptions();
        var enums = new HashSet<Type>();
        // Walks the snapshot wrapper's type graph; the two Contains checks prove the walk reached
        // nested models.
        CollectEnums(typeof(TestDataWrapper), new HashSet<Type>(), enums);
        Assert.Contains(typeof(DependencyType), enums);
        Assert.Contains(typeof(TaskMoveMode), enums);

        foreach (var type in enums)
        {
            foreach (var name in Enum.GetNames(type))
            {
                var value = Enum.Parse(type, name);
                var json = JsonSerializer.Serialize(value, type, options);
                // Enum values must serialize as a quoted camelCase name, not as a number.
                Assert.Equal($"\"{JsonNamingPolicy.CamelCase.ConvertName(name)}\"", json);
                Assert.Equal(value, JsonSerializer.Deserialize(json, type, options));
            }
        }
    }

    /// <summary>
    /// Collects enum types into enums by recursing through nullables, array elements, generic
    /// arguments and public properties; seen stops revisiting a type, so self-referencing models
    /// end.
    /// </summary>
    private static void CollectEnums(Type type, HashSet<Type> seen, HashSet<Type> enums)
    {
        // Unwraps int? style types so an enum held as nullable is still found.
        type = Nullable.GetUnderlyingType(type) ?? type;
        if (!seen.Add(type))
        {
            return;
        }

        if (type.IsEnum)
        {
            enums.Add(type);
            return;
        }

        if (type.IsArray)
        {
            CollectEnums(type.GetElementType()!, seen, enums);
            return;
        }

        // Generic arguments cover collections such as List<GanttTask>, whose element type is not a
        // property of the list itself.
        foreach (var arg in type.IsGenericType ? type.GetGenericArguments() : Type.EmptyTypes)
        {
            CollectEnums(arg, seen, enums);
        }

        // Only the models' own assembly is searched for properties; framework types such as
        // DateTime are not walked.
        if (type.Assembly != typeof(GanttTask).Assembly)
        {
            return;
        }

        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            // Indexers cannot be read as plain properties, and JsonIgnore properties never reach a
            // snapshot, so both are skipped.
            if (property.GetIndexParameters().Length == 0 && property.GetCustomAttribute<System.Text.Json.Serialization.JsonIgnoreAttribute>() == null)
            {
                CollectEnums(property.PropertyType, seen, enums);
            }
        }
    }
}
