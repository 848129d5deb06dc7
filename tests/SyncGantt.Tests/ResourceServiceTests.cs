/*
 * Exercises ResourceAllocationService on plain objects: creating allocations, spotting overloads,
 * picking and suggesting resources, auto-scheduling and removing, with every allocation kept
 * linked on both the task and the resource side. It then checks the daily capacity points built
 * from the default calendar, and the linker that turns id-only allocations into object links.
 */
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Tests;

public class ResourceServiceTests
{
    private static readonly DateTime Mon = new(2026, 12, 14);

    [Fact]
    public void AllocationsLinkBothWaysFindConflictsAndCapacityFollowsTheCalendar()
    {
        var service = new ResourceAllocationService();
        var press = new Resource { Id = 1, Capacity = 8 };
        var crane = new Resource { Id = 2, Capacity = 6 };
        var idle = new Resource { Id = 3, Capacity = 10, IsActive = false };
        var big = new Resource { Id = 4, Capacity = 12 };
        var first = new GanttTask { Id = 1, StartDate = Mon, EndDate = Mon.AddDays(1) };
        var second = new GanttTask { Id = 2, StartDate = Mon, EndDate = Mon.AddDays(1) };
        var third = new GanttTask { Id = 3, StartDate = Mon, EndDate = Mon.AddDays(1), EffortHours = 5 };

        // 16 h over a two-day span is 8 h a day, capped at 60 % and 50 % of 8 h: 4.8 + 4 = 8.8 h on the press.
        var a1 = service.CreateAllocation(press, first, 60, 16);
        var a2 = service.CreateAllocation(press, second, 50, 16);
        // Together the allocations exceed the press's 8 h, so both are reported, in creation
        // order.
        Assert.Equal(new[] { a1, a2 }, service.DetectConflicts());
        // A window from Sunday to Monday reaches the booked Monday and counts as overloaded;
        // Wednesday to Sunday, after the two-day span, does not.
        Assert.True(service.IsResourceOverloaded(press, Mon.AddDays(-1), Mon));
        Assert.False(service.IsResourceOverloaded(press, Mon.AddDays(2), Mon.AddDays(6)));
        // The press is booked and the idle resource is inactive, so on Monday only the crane is
        // free.
        Assert.Equal(new[] { crane }, service.GetAvailableResources(Mon, new List<Resource> { press, crane, idle }));
        // The inactive resource is left out, and the press comes last even though its 8 h capacity
        // is above the crane's 6 h.
        Assert.Equal(new[] { big, crane, press }, service.SuggestBestResources(third, new List<Resource> { press, crane, idle, big }));

        service.AutoScheduleTask(third, new List<Resource> { press, crane });
        // Auto-scheduling passes over the overloaded press and books the crane with the task's 5
        // effort hours.
        Assert.Equal((2, 5.0), (third.ResourceAllocations.Single().ResourceId, crane.Allocations.Single().EstimatedHours));
        Assert.Single(service.GetAllocationsForResource(2));
        // Removing an allocation unlinks it from both the task and the resource, which clears the
        // conflict.
        service.RemoveAllocation(a2);
        Assert.Empty(second.ResourceAllocations);
        Assert.Equal(new[] { a1 }, press.Allocations);
        Assert.Empty(service.DetectConflicts());

        // Friday 18 Dec works 8 h, the weekend none, Monday 8 h again: one point for each change, per resource.
        var points = ResourceCapacityCalculator.BuildDailyCapacityPoints(new WorkCalendarService(), new[] { 1, 2 }, Mon.AddDays(4).AddHours(15), Mon.AddDays(8));
        // The range starts Friday at 15:00, yet the first point falls on Friday's midnight, so
        // points are taken per calendar day.
        Assert.Equal(new[] { (Mon.AddDays(4), 8.0), (Mon.AddDays(5), 0.0), (Mon.AddDays(7), 8.0) }, points.Where(p => p.ResourceId == 1).Select(p => (p.Time, p.Capacity)));
        // Two resources with three points each give six.
        Assert.Equal(6, points.Count);

        // Allocations read from JSON carry only ids; the linker joins them both ways, as often as it is called.
        var loaded = new GanttTask { Id = 5 };
        loaded.ResourceAllocations.Add(new ResourceAllocation { ResourceId = 1 });
        // Resource 42 is in neither list, so its allocation keeps its task link but gets no
        // resource.
        loaded.ResourceAllocations.Add(new ResourceAllocation { ResourceId = 42 });
        ResourceAllocationLinker.Rebuild(new[] { press, crane }, new[] { loaded });
        // A second call must not add duplicates: the press still holds exactly one allocation.
        ResourceAllocationLinker.Rebuild(new[] { press, crane }, new[] { loaded });
        Assert.Equal(new[] { loaded.ResourceAllocations[0] }, press.Allocations);
        Assert.Empty(crane.Allocations);
        Assert.Same(press, loaded.ResourceAllocations[0].Resource);
        Assert.Equal((loaded, (Resource?)null), (loaded.ResourceAllocations[1].Task, loaded.ResourceAllocations[1].Resource));
    }
}
