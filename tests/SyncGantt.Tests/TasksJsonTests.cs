using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Tests;

public class TasksJsonTests
{
    [Fact]
    public void SaveThenLoadKeepsTasksAndTheirLinks()
    {
        var path = Path.Combine(Path.GetTempPath(), $"sg-tasks-{Guid.NewGuid():N}.json");
        var a = new GanttTask { Id = 1, Name = "Cut", StartDate = new DateTime(2026, 3, 2, 8, 0, 0), EndDate = new DateTime(2026, 3, 3, 17, 0, 0) };
        var b = new GanttTask { Id = 2, Name = "Weld", StartDate = new DateTime(2026, 3, 4, 8, 0, 0), EndDate = new DateTime(2026, 3, 5, 17, 0, 0) };
        b.DependencyLinks.Add(new TaskDependency { PredecessorId = 1, SuccessorId = 2, Type = DependencyType.SS, LagHours = 4 });
        try
        {
            var service = new TasksJsonService();
            service.SaveToFile(new[] { a, b }, path);
            var loaded = service.LoadFromFile(path);

            Assert.Equal(new[] { "Cut", "Weld" }, loaded.Select(t => t.Name));
            Assert.Equal(b.StartDate, loaded[1].StartDate);
            Assert.Equal(b.DependencyLinks[0], Assert.Single(loaded[1].DependencyLinks));
        }
        finally
        {
            File.Delete(path);
        }
    }
}
