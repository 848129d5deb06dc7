/*
 * Tests SchedulingService, RowOverlapResolver, DependencyService and BulkTaskEditor against the
 * default calendar. The scheduling part recalculates an effort-based task, chains a move along a
 * row and resolves row overlaps. The dependency part checks which links are accepted, how a late
 * predecessor becomes a conflict and how propagation clears it. Type changes and removal are
 * checked afterwards. The bulk part checks that shifts keep a task's length and that an edit
 * writes only the fields it flags.
 */
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Tests;

public class SchedulingServiceTests
{
    // The default calendar works Monday to Friday, 08-12 and 13-17; 14 Dec 2026 is a Monday.
    private static readonly WorkCalendarService Calendar = new();

    private static DateTime Mon(int hour) => new(2026, 12, 14, hour, 0, 0);

    private static GanttTask Task(int id, DateTime start, double hours, int resourceId = 1, SchedulingMode mode = SchedulingMode.Manual)
    {
        // The clock span and WorkingDuration are both set to the given hours, and the single
        // allocation puts the task on its resource's row.
        var task = new GanttTask { Id = id, Name = $"T{id}", StartDate = start, EndDate = start.AddHours(hours), Mode = mode, WorkingDuration = TimeSpan.FromHours(hours) };
        task.ResourceAllocations.Add(new ResourceAllocation { ResourceId = resourceId, TaskId = id });
        return task;
    }

    [Fact]
    public void SchedulingDependenciesAndRowOverlapsMoveTasksThroughTheCalendar()
    {
        var scheduling = new SchedulingService();
        var effort = new GanttTask { Id = 9, StartDate = new DateTime(2026, 12, 12, 10, 0, 0), EndDate = new DateTime(2026, 12, 12, 11, 0, 0), Mode = SchedulingMode.EffortBased, EffortHours = 6 };
        // The task starts on Saturday 12th, so Recalculate moves it to Monday 08:00 and spreads 6
        // hours over 08-12 and 13-15, ending at 15:00.
        scheduling.Recalculate(effort, Calendar);
        Assert.Equal((Mon(8), Mon(15), TimeSpan.FromHours(6)), (effort.StartDate, effort.EndDate, effort.WorkingDuration));

        // Auto move: the moved task and the rest of its row are chained one after another, keeping their lengths.
        var a = Task(1, Mon(8), 4);
        var b = Task(2, Mon(13), 2);
        var moved = Task(3, Mon(10), 1);
        // 10-11 overlaps a's 08-12, while 12-13 only touches a's end and b's start, which is no
        // conflict.
        Assert.True(scheduling.HasConflict(moved, new[] { a, b }));
        Assert.False(scheduling.HasConflict(Task(4, Mon(12), 1), new[] { a, b }));
        // The moved task is placed after a; 12:00 falls in lunch, so it takes 13-14, and b, which
        // started at 13:00, is pushed to 14-16.
        scheduling.ChainMove(moved, new List<GanttTask> { a, b }, _ => Calendar);
        Assert.Equal((Mon(13), Mon(14)), (moved.StartDate, moved.EndDate));
        Assert.Equal((Mon(14), Mon(16)), (b.StartDate, b.EndDate));

        var overlapping = Task(5, Mon(10), 1);
        var otherRow = Task(6, Mon(9), 1, resourceId: 2);
        // Task 7 keeps 08-12, the overlapping task goes past lunch to 13:00, and the task on
        // resource 2 is not touched; only the moved task is returned.
        Assert.Equal(new[] { overlapping }, new RowOverlapResolver(scheduling).ResolveAll(new[] { Task(7, Mon(8), 4), overlapping, otherRow }, _ => Calendar));
        Assert.Equal((Mon(13), Mon(14), Mon(9)), (overlapping.StartDate, overlapping.EndDate, otherRow.StartDate));

        var deps = new DependencyService();
        var created = 0;
        deps.DependencyCreated += (_, _) => created++;
        var p = Task(11, Mon(8), 4);
        var s = Task(12, Mon(13), 4, mode: SchedulingMode.FixedWorking);
        var t = Task(13, Mon(8).AddDays(1), 4, mode: SchedulingMode.FixedWorking);
        var all = new List<GanttTask> { p, s, t };
        Assert.True(deps.AddDependency(11, 12, DependencyType.FS, all));
        Assert.True(deps.AddDependency(12, 13, DependencyType.FS, all, lagHours: 2));
        // Rejected links are a cycle back to 11, a self-link, a second link between 11 and 12 even
        // with another type, and an unknown id; DependencyCreated fires only for the two accepted
        // links.
        Assert.False(deps.AddDependency(13, 11, DependencyType.FS, all));
        Assert.False(deps.AddDependency(12, 12, DependencyType.FS, all));
        Assert.False(deps.AddDependency(11, 12, DependencyType.SS, all));
        Assert.False(deps.AddDependency(11, 99, DependencyType.FS, all));
        Assert.Equal(2, created);
        // The predecessor and the successor hold the same link object.
        Assert.Same(s.DependencyLinks.Single(l => l.PredecessorId == 11), p.DependencyLinks.Single());

        p.EndDate = Mon(15);
        // With p now ending at 15:00, s at 13:00 starts 2 h too early, and that is the violation
        // amount.
        var conflict = Assert.Single(deps.DetectAllConflicts(all).Conflicts);
        Assert.Equal((12, TimeSpan.FromHours(2)), (conflict.Link.SuccessorId, conflict.ViolationAmount));

        // The successor takes 15-17 and 08-10 on Tuesday; the next one waits 2 h, snaps past lunch to 13:00.
        Assert.Equal(new[] { s, t }, deps.PropagateSchedule(p, all, _ => Calendar));
        Assert.Equal((Mon(15), Mon(10).AddDays(1)), (s.StartDate, s.EndDate));
        Assert.Equal((Mon(13).AddDays(1), Mon(17).AddDays(1)), (t.StartDate, t.EndDate));
        Assert.False(deps.DetectAllConflicts(all).HasConflicts);

        // The new type is seen through s's link list.
        Assert.True(deps.ChangeDependencyType(11, 12, DependencyType.SS, all));
        Assert.Equal(DependencyType.SS, s.DependencyLinks.Single(l => l.PredecessorId == 11).Type);
        Assert.True(deps.RemoveDependency(11, 12, all));
        Assert.Empty(p.DependencyLinks);
        // A second removal finds no link and returns false; with the link gone, 13 to 11 no longer
        // closes a cycle and is accepted.
        Assert.False(deps.RemoveDependency(11, 12, all));
        Assert.False(deps.HasCycle(13, 11, all));
        Assert.True(deps.AddDependency(13, 11, DependencyType.FS, all));
    }

    [Fact]
    public void BulkEditShiftsKeepingLengthAndWritesOnlyTheChosenFields()
    {
        var task = Task(1, Mon(8), 4);
        task.Status = "Open";
        // ShiftStart moves both ends by the same span without calendar snapping: Monday 08:00
        // minus 30 h is Sunday 02:00.
        BulkTaskEditor.ShiftStart(task, TimeSpan.FromHours(-30));
        Assert.Equal((Mon(8).AddHours(-30), Mon(12).AddHours(-30)), (task.StartDate, task.EndDate));
        // SetStart keeps the 4 h length, so 13:00 gives an end of 17:00.
        BulkTaskEditor.SetStart(task, Mon(13));
        Assert.Equal((Mon(13), Mon(17)), (task.StartDate, task.EndDate));

        var crane = new Resource { Id = 8, Name = "Crane" };
        var byId = new Dictionary<int, Resource> { [8] = crane };
        // Status is given without SetStatus and stays "Open"; resource 8 is looked up in byId and
        // linked on the crane's side too.
        BulkTaskEditor.ApplyEdit(task, new BulkEditSpec { SetProgress = true, Progress = 50, Status = "Done", SetResourceId = true, ResourceId = 8, SetColor = true, Color = SKColors.Red }, byId);
        Assert.Equal((50.0, "Open", 8, (SKColor?)SKColors.Red), (task.Progress, task.Status, task.PrimaryResourceId!.Value, task.BarColor));
        Assert.Same(task, crane.Allocations.Single().Task);

        // The status is trimmed to "Done"; resource 9 is not in byId, so resource 8 and the
        // progress stay as they were.
        BulkTaskEditor.ApplyEdit(task, new BulkEditSpec { SetStatus = true, Status = " Done ", SetResourceId = true, ResourceId = 9 }, byId);
        Assert.Equal(("Done", 8, 50.0), (task.Status, task.PrimaryResourceId!.Value, task.Progress));
    }
}
