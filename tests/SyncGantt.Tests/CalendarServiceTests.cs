/*
 * Checks the working-time calendar service end to end. A weekday calendar with a half-capacity
 * afternoon gets a year's holiday preset and is resolved through the cache. Effort, duration,
 * snapping and non-working-period queries are then run across a holiday weekend. Refreshing the
 * cache must change the answers of the service instance already handed out, and the resolver picks
 * that service for a task whose resource names the calendar.
 */
using NodaTime;
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Tests;

public class CalendarServiceTests
{
    /// <summary>
    /// All five weekday patterns share one segment list, so they reference the same two WorkSegment
    /// objects; any extra exceptions are appended after them.
    /// </summary>
    private static WorkCalendar Korean(params CalendarException[] extra)
    {
        // Weekdays 08-12 at full capacity and 13-17 at half capacity.
        var segments = new List<WorkSegment>
        {
            new() { Start = new LocalTime(8, 0), End = new LocalTime(12, 0) },
            new() { Start = new LocalTime(13, 0), End = new LocalTime(17, 0), CapacityFactor = 0.5 },
        };
        var calendar = new WorkCalendar { Id = "KR" };
        foreach (var day in new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday })
        {
            calendar.WorkingDayPatterns.Add(new WorkingDayPattern { Day = day, Segments = segments });
        }

        calendar.Exceptions.AddRange(extra);
        return calendar;
    }

    [Fact]
    public void WorkingTimeEffortAndSnappingSkipHolidaysThroughTheCachedService()
    {
        var calendar = Korean();
        Assert.Equal(8, KoreanHolidayPresetService.ApplyToCalendar(calendar, 2026));
        // A second application adds nothing, so holidays already present are not duplicated.
        Assert.Equal(0, KoreanHolidayPresetService.ApplyToCalendar(calendar, 2026));
        var cache = new CalendarServiceCache(new WorkCalendarService());
        var service = (WorkCalendarService)cache.GetOrCreate(calendar);
        // Lookup ignores case: "kr" resolves to the service made for "KR".
        Assert.Same(service, cache.GetOrCreate(new WorkCalendar { Id = "kr" }));
        Assert.Same(cache.DefaultService, cache.GetOrCreate(new WorkCalendar { Id = "default" }));

        // Thursday 8 Oct 2026; Friday 9 Oct is Hangul Day, then the weekend.
        var thu11 = new DateTime(2026, 10, 8, 11, 0, 0);
        var mon09 = new DateTime(2026, 10, 12, 9, 0, 0);
        Assert.Equal("한글날", service.GetHolidayName(new DateTime(2026, 10, 9)));
        Assert.False(service.IsWorking(new DateTime(2026, 10, 9, 10, 0, 0)));
        Assert.Equal(new DateTime(2026, 10, 12, 8, 0, 0), service.SnapToNextWorking(new DateTime(2026, 10, 8, 17, 30, 0)));
        Assert.Equal(new DateTime(2026, 10, 8, 13, 0, 0), service.SnapToNextWorking(new DateTime(2026, 10, 8, 12, 15, 0)));
        // Effort trace: Thursday 11-12 at factor 1 gives 1, 13-17 at 0.5 gives 2, Friday and the
        // weekend are skipped, and Monday 08-09 gives 1, so 4 hours end at 09:00 Monday.
        Assert.Equal(mon09, service.AddEffortHours(thu11, 4));
        Assert.Equal(4, service.GetEffortHoursBetween(thu11, mon09), 9);
        // Duration counts clock hours regardless of capacity: 1 + 4 + 1 = 6.
        Assert.Equal(TimeSpan.FromHours(6), service.GetWorkingDuration(thu11, mon09));
        Assert.Equal(mon09, service.AddWorkingDuration(thu11, TimeSpan.FromHours(6)));
        // Going back two working hours from Monday 09:00 takes one hour to 08:00, jumps to
        // Thursday 17:00, then takes one more hour to 16:00.
        Assert.Equal(new DateTime(2026, 10, 8, 16, 0, 0), service.MoveToPreviousWorking(mon09, TimeSpan.FromHours(-2)));
        Assert.Contains((new DateTime(2026, 10, 8, 17, 0, 0), new DateTime(2026, 10, 12, 8, 0, 0)), service.GetNonWorkingPeriods(thu11, mon09));

        // A refreshed calendar with a working override on the holiday updates the same service.
        cache.Refresh(Korean(new CalendarException
        {
            StartDate = new LocalDate(2026, 10, 9), EndDate = new LocalDate(2026, 10, 9), IsWorkingOverride = true,
            OverrideSegments = [new WorkSegment { Start = new LocalTime(9, 0), End = new LocalTime(11, 0) }],
        }));
        Assert.Equal(new DateTime(2026, 10, 9, 9, 0, 0), service.SnapToNextWorking(new DateTime(2026, 10, 8, 17, 30, 0)));
        // With Friday 09-11 working at the default factor, Thursday 16-17 gives 0.5 and Friday
        // gives 2, so 2.5 effort hours end at 11:00.
        Assert.Equal(new DateTime(2026, 10, 9, 11, 0, 0), service.AddEffortHours(new DateTime(2026, 10, 8, 16, 0, 0), 2.5));

        var map = new ResourceCalendarMapService(cache.DefaultService.Calendar);
        map.RegisterCalendar(service.Calendar);
        var task = new GanttTask { Id = 1 };
        task.AssignResource(new Resource { Id = 7, CalendarId = "KR" });
        Assert.Same(service, cache.CreateResolver(map)(task));
        Assert.Same(cache.DefaultService, cache.CreateResolver(map)(new GanttTask { Id = 2 }));
    }
}
