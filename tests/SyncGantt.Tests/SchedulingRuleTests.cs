/*
 * Checks scheduling rules on the production calendar read from the sample JSON. PropagateSchedule
 * must place a successor for each link type and lag, TaskMovementCoordinator must settle a one-day
 * move under each move mode, and RowOverlapResolver must push apart tasks that overlap on a shared
 * resource row. Every expected time is worked out against the calendar's shift hours and its
 * holiday.
 */
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Tests;

/// <summary>Rules the drag, keyboard and link jobs rest on, on the production calendar (Mon-Sat 06-22, Christmas off).</summary>
public class SchedulingRuleTests
{
    /// <summary>
    /// The calendar is read once for the class from the test build's output folder.
    /// </summary>
    private static readonly WorkCalendar Production = new CalendarJsonService().LoadFromFile(Path.Combine(AppContext.BaseDirectory, "SampleData", "cal-production.json"));
    private static readonly IWorkCalendarService Calendar = new WorkCalendarService(Production);

    private static DateTime Dec(int day, int hour) => new(2026, 12, day, hour, 0, 0);

    /// <summary>
    /// Each task made here has one allocation, to resource 1 unless another is given, which decides
    /// the row it lies on.
    /// </summary>
    private static GanttTask Task(int id, DateTime start, DateTime end, int resourceId = 1)
    {
        var task = new GanttTask { Id = id, StartDate = start, EndDate = end };
        task.ResourceAllocations.Add(new ResourceAllocation { ResourceId = resourceId, TaskId = id });
        return task;
    }

    [Fact]
    public void EachLinkTypeAndLagSetsTheEarliestStartOfItsSuccessor()
    {
        var service = new DependencyService();
        // The predecessor runs Monday 06:00 to Tuesday 14:00; each successor sits on its own
        // resource, so only its link can move it.
        var pred = Task(1, Dec(14, 6), Dec(15, 14));
        var fs = Task(2, Dec(14, 6), Dec(14, 14), 2);
        var ss = Task(3, Dec(14, 6), Dec(14, 14), 3);
        var ff = Task(4, Dec(14, 6), Dec(14, 14), 4);
        var sf = Task(5, Dec(14, 6), Dec(14, 14), 5);
        var lead = Task(6, Dec(14, 6), Dec(14, 14), 6);
        var later = Task(7, Dec(18, 6), Dec(18, 14), 7);
        var all = new List<GanttTask> { pred, fs, ss, ff, sf, lead, later };
        Assert.True(service.AddDependency(1, 2, DependencyType.FS, all));
        // Start-to-start with a 2 h lag: Monday 06:00 plus 2 h gives 08:00.
        Assert.True(service.AddDependency(1, 3, DependencyType.SS, all, lagHours: 2));
        Assert.True(service.AddDependency(1, 4, DependencyType.FF, all));
        // The 24 h start-to-finish lag holds the finish at or after Tuesday 06:00; an 8 h bar
        // ending there would start Monday 22:00.
        Assert.True(service.AddDependency(1, 5, DependencyType.SF, all, lagHours: 24));
        // A negative lag is a lead: Tuesday 14:00 minus 4 h lets the successor start at 10:00.
        Assert.True(service.AddDependency(1, 6, DependencyType.FS, all, lagHours: -4));
        Assert.True(service.AddDependency(1, 7, DependencyType.FS, all));

        var moved = service.PropagateSchedule(pred, all, _ => Calendar);

        Assert.Equal(Dec(15, 14), fs.StartDate);
        Assert.Equal(Dec(14, 8), ss.StartDate);
        // Finish-to-finish holds the end at the predecessor's Tuesday 14:00 finish.
        Assert.Equal(Dec(15, 14), ff.EndDate);
        Assert.Equal(Dec(15, 6), sf.StartDate); // Mon 22:00 is after the shift: the next working time
        Assert.Equal(Dec(15, 10), lead.StartDate);
        Assert.Equal(Dec(18, 6), later.StartDate); // never pulled earlier
        // Each moved successor keeps its 8 h length.
        Assert.All(new[] { fs, ss, ff, sf, lead }, t => Assert.Equal(TimeSpan.FromHours(8), t.Duration));
        // Task 7 is not returned because it already starts late enough.
        Assert.Equal(new[] { 2, 3, 4, 5, 6 }, moved.Select(t => t.Id).OrderBy(id => id));

        // A finish on Christmas Eve's last hour puts the successor on the next working day after the holiday.
        pred.EndDate = Dec(24, 22);
        service.PropagateSchedule(pred, all, _ => Calendar);
        Assert.Equal(Dec(26, 6), fs.StartDate);
        // Task 7, which was left alone before, now starts ahead of the new bound and is moved as
        // well.
        Assert.Equal(Dec(26, 6), later.StartDate);
    }

    [Fact]
    public void EachMoveModeSettlesTheRowItsOwnWay()
    {
        // Each mode gets fresh tasks and a fresh coordinator because MoveTask changes the tasks in
        // place.
        foreach (var mode in new[] { TaskMoveMode.Manual, TaskMoveMode.Auto, TaskMoveMode.Stack, TaskMoveMode.Overlap })
        {
            // The first task runs Monday 06:00 to Tuesday 14:00 and the second starts exactly at
            // that end on the same row; the third is on resource 2.
            var first = Task(1, Dec(14, 6), Dec(15, 14));
            var second = Task(2, Dec(15, 14), Dec(16, 22));
            var elsewhere = Task(3, Dec(15, 6), Dec(15, 22), 2);
            var relaidOut = 0;
            var coordinator = new TaskMovementCoordinator(new SchedulingService(), new CalendarServiceCache(new WorkCalendarService(Production)), new ResourceCalendarMapService(Production))
            {
                GetCurrentDisplayTasks = () => new List<GanttTask> { first, second, elsewhere },
                GetTaskMoveMode = () => mode,
                OnRowLayoutsDirty = () => relaidOut++,
            };

            var moved = coordinator.MoveTask(first, MoveUnit.Day, 1);

            // Only Manual refuses this move and leaves the task where it was; every other mode
            // shifts it a day, to Tuesday 06:00, keeping its 32 h.
            Assert.Equal(mode != TaskMoveMode.Manual, moved);
            Assert.Equal(mode == TaskMoveMode.Manual ? Dec(14, 6) : Dec(15, 6), first.StartDate);
            Assert.Equal(TimeSpan.FromHours(32), first.Duration);
            // Auto chains the second task to the first's new end, Wednesday 14:00; Stack and
            // Overlap leave it where it was.
            Assert.Equal(mode == TaskMoveMode.Auto ? Dec(16, 14) : Dec(15, 14), second.StartDate);
            Assert.Equal(TimeSpan.FromHours(32), second.Duration);
            Assert.Equal(Dec(15, 6), elsewhere.StartDate);
            // OnRowLayoutsDirty is called once, and only in Stack mode.
            Assert.Equal(mode == TaskMoveMode.Stack ? 1 : 0, relaidOut);
        }

        // Backward moves walk back through working time: an hour before Monday 06:00 is Saturday 21:00.
        var task = Task(4, Dec(14, 6), Dec(14, 14));
        var back = new TaskMovementCoordinator(new SchedulingService(), new CalendarServiceCache(new WorkCalendarService(Production)), new ResourceCalendarMapService(Production))
        {
            GetCurrentDisplayTasks = () => new List<GanttTask> { task },
            GetTaskMoveMode = () => TaskMoveMode.Manual,
            OnRowLayoutsDirty = () => { },
        };
        // In Manual mode a move with nothing in its way is accepted.
        Assert.True(back.MoveTask(task, MoveUnit.Hour, -1));
        Assert.Equal(Dec(12, 21), task.StartDate);
    }

    [Fact]
    public void RowOverlapsArePushedApartAcrossSharedRowsAndTouchingIsNoConflict()
    {
        var scheduling = new SchedulingService();
        var a = Task(1, Dec(14, 6), Dec(14, 14));
        var b = Task(2, Dec(14, 10), Dec(14, 18));
        // b gets a second allocation, to resource 2, so it lies on both rows and joins them.
        b.ResourceAllocations.Add(new ResourceAllocation { ResourceId = 2, TaskId = 2 });
        var c = Task(3, Dec(14, 18), Dec(14, 22), 2);
        var summary = Task(4, Dec(14, 6), Dec(14, 22));
        // As a summary this task overlaps all three but must stay where it is.
        summary.IsSummary = true;

        // c starts exactly at b's 18:00 end, which is no conflict; b does overlap a on row 1.
        Assert.False(scheduling.HasConflict(c, new[] { b }));
        Assert.True(scheduling.HasConflict(b, new[] { a, c }));

        var moved = new RowOverlapResolver(scheduling).ResolveAll(new[] { summary, a, b, c }, _ => Calendar);

        // b leaves a's time on row 1, which pushes c on row 2 past the shift's end into the next morning.
        Assert.Equal((Dec(14, 6), Dec(14, 14)), (a.StartDate, a.EndDate));
        Assert.Equal((Dec(14, 14), Dec(14, 22)), (b.StartDate, b.EndDate));
        Assert.Equal((Dec(15, 6), Dec(15, 10)), (c.StartDate, c.EndDate));
        Assert.Equal(Dec(14, 6), summary.StartDate);
        // Only b and c are returned, in that order; a and the summary keep their places.
        Assert.Equal(new[] { 2, 3 }, moved.Select(t => t.Id));
    }
}
