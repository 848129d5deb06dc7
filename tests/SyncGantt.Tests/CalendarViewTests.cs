/*
 * Checks how calendars shape the chart's view. A calendar registered and mapped to a resource
 * repaints that resource's lane, and an applied default calendar schedules unassigned tasks.
 * Hiding non-working time collapses the gaps between bars. Holiday headers and date-boundary lines
 * draw only when enabled. Each check compares snapshot pixels before and after a toggle, not fixed
 * colours.
 */
using NodaTime;
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Tests.Support;
using static SyncGantt.Tests.Support.ChartHost;

namespace SyncGantt.Tests;

public class CalendarViewTests
{
    /// <summary>A calendar working weekday mornings only, 06:00-10:00.</summary>
    private static WorkCalendar Mornings(string id) => new()
    {
        Id = id,
        WorkingDayPatterns = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>()
            .Where(d => d is not (DayOfWeek.Saturday or DayOfWeek.Sunday))
            .Select(d => new WorkingDayPattern { Day = d, Segments = { new WorkSegment { Start = new LocalTime(6, 0), End = new LocalTime(10, 0) } } })
            .ToList(),
    };

    [Fact]
    public void RegisteredCalendarMappedToAResourceGovernsItsLane()
    {
        using var host = new ChartHost();
        var changes = new List<string>();
        host.Chart.CalendarChanged += (_, e) => changes.Add($"{e.Kind} {e.CalendarId}");
        // Monday the 21st at noon in the cutting line's lane: working on its two-shift calendar.
        var noon = host.At(new DateTime(2026, 12, 21, 12, 0, 0), rowOfTask: 1);
        // Four pixels below bar 1 the probe samples the lane background, not the bar.
        noon.Y = (int)host.Bar(1).Bottom + 4;
        var working = host.Snapshot().GetPixel(noon.X, noon.Y);

        host.Chart.RegisterCalendars(new[] { Mornings("MORNINGS") });
        host.Chart.MapResource(1, "MORNINGS");
        host.Pump();
        // The change events are expected in call order: registration, then mapping.
        Assert.Equal(new[] { "Registered MORNINGS", "ResourceMapped MORNINGS" }, changes);
        var calendar = host.ResourceCalendar(1, out var id);
        Assert.Equal("MORNINGS", id);
        Assert.False(calendar.IsWorking(new DateTime(2026, 12, 21, 12, 0, 0)));
        var nonWorking = host.Snapshot().GetPixel(noon.X, noon.Y);
        // Noon falls outside 06:00-10:00, so the lane must now paint differently from the working
        // colour.
        Assert.NotEqual(working, nonWorking);

        host.Chart.SetNonWorkingBackgroundVisible(false);
        // With the non-working background hidden, the point paints as it did while it was working
        // time.
        Assert.Equal(working, host.Snapshot().GetPixel(noon.X, noon.Y));
    }

    [Fact]
    public void AppliedDefaultCalendarSchedulesTasksWithoutAResource()
    {
        using var host = new ChartHost();
        host.Chart.ApplyCalendar(Mornings("MORNINGS"));
        Assert.Equal("MORNINGS", host.Chart.GetCurrentCalendar().Id);

        var task = new GanttTask { Name = "Paperwork", StartDate = new DateTime(2026, 12, 21, 9, 0, 0), EndDate = new DateTime(2026, 12, 21, 10, 0, 0), Mode = SchedulingMode.EffortBased, EffortHours = 3 };
        Assert.True(host.Chart.AddTask(task));
        // One hour on Monday morning, two more on Tuesday from 06:00.
        Assert.Equal(new DateTime(2026, 12, 22, 8, 0, 0), task.EndDate);
    }

    [Fact]
    public void HiddenNonWorkingTimeCollapsesToSeams()
    {
        using var host = new ChartHost();
        host.Chart.SetZoom(ZoomLevel.Day);
        // On the cutting line, A-101 Cut ends Saturday 22:00 and A-102 Cut starts Monday 06:00.
        float Gap() => host.Bar(9).Left - host.Bar(5).Right;
        var open = Gap();
        host.Chart.SetHideNonWorking(true);
        Assert.True(host.Chart.IsNonWorkingCollapseEffective);
        // The open gap runs from Saturday 22:00 to Monday 06:00, 32 hours, so it must be wider
        // than 20 hours at a day zoom, where one unit is taken as 24 hours.
        Assert.True(open > 20 * host.Renderer.EffectivePixelsPerUnit / 24f, $"{open}");
        // Once collapsed, the gap is at most the fixed seam width plus one pixel of rounding.
        Assert.InRange(Gap(), 0, host.Chart.GetCollapsedFixedGapPixels() + 1);

        host.Chart.SetHideNonWorking(false);
        // Turning the collapse off restores exactly the original gap.
        Assert.Equal(open, Gap());
    }

    [Fact]
    public void HolidayHeaderAndDateBoundaryLinesDraw()
    {
        using var host = new ChartHost();
        host.Chart.SetZoom(ZoomLevel.Day);
        // The day cell of Christmas, a holiday of the chart's calendar, in the header's lower row.
        var header = host.At(new DateTime(2026, 12, 25, 2, 0, 0), rowOfTask: 1);
        // Four pixels above the header's bottom edge lands in its lower row.
        header.Y = host.Renderer.EffectiveHeaderHeight - 4;
        host.Chart.SetHolidayHeaderVisible(false);
        var plain = host.Snapshot().GetPixel(header.X, header.Y);
        host.Chart.SetHolidayHeaderVisible(true);
        Assert.NotEqual(plain, host.Snapshot().GetPixel(header.X, header.Y));

        var midnight = host.At(new DateTime(2026, 12, 28), rowOfTask: 1);
        // Thirty pixels above the canvas bottom samples the body at midnight between 27 and 28
        // December.
        midnight.Y = host.Canvas.Height - 30;
        host.Chart.SetShowDateBoundaryLines(false);
        plain = host.Snapshot().GetPixel(midnight.X, midnight.Y);
        host.Chart.SetShowDateBoundaryLines(true);
        Assert.NotEqual(plain, host.Snapshot().GetPixel(midnight.X, midnight.Y));
    }
}
