using NodaTime;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Services;

namespace SyncGantt.Tests;

public class CalendarRuleTests
{
    private static DateTime Dec(int day, double hour) => new DateTime(2026, 12, day).AddHours(hour);

    /// <summary>Weekdays 08-12 and 13-17 (plus Saturday 08-12 when asked); Christmas Day off.</summary>
    private static WorkCalendar DayShift(string id = "DAY", bool saturdays = false)
    {
        var days = new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday };
        var calendar = new WorkCalendar
        {
            Id = id,
            Exceptions = { new CalendarException { Name = "Christmas", Type = CalendarExceptionType.PublicHoliday, StartDate = new LocalDate(2026, 12, 25), EndDate = new LocalDate(2026, 12, 25) } },
        };
        foreach (var day in days)
        {
            calendar.WorkingDayPatterns.Add(new WorkingDayPattern
            {
                Day = day,
                Segments = { new WorkSegment { Start = new LocalTime(8, 0), End = new LocalTime(12, 0) }, new WorkSegment { Start = new LocalTime(13, 0), End = new LocalTime(17, 0) } },
            });
        }

        if (saturdays)
        {
            calendar.WorkingDayPatterns.Add(new WorkingDayPattern { Day = DayOfWeek.Saturday, Segments = { new WorkSegment { Start = new LocalTime(8, 0), End = new LocalTime(12, 0) } } });
        }

        return calendar;
    }

    [Fact]
    public void EffortAndSnappingSkipResourceBreaksAndHolidays()
    {
        var breaks = new[]
        {
            new WorkBreak(Dec(28, 9), Dec(28, 10)),           // Monday morning
            new WorkBreak(Dec(29, 16), Dec(30, 9)),           // Tuesday 16:00 overnight to Wednesday 09:00
            new WorkBreak(Dec(27, 9), Dec(27, 11)),           // Sunday: nothing to take away
            new WorkBreak(Dec(25, 9), Dec(25, 11)),           // Christmas: the holiday stays as it is
            new WorkBreak(Dec(31, 11), Dec(31, 10)),          // inverted: ignored
        };
        // Only the 28th, 29th and 30th get NonWorking exceptions. The overnight break touches two
        // days, Sunday and Christmas are already off, and the inverted break is dropped.
        var derived = ResourceBreakCalendarBuilder.Build(DayShift(), "DAY#res4", breaks);
        Assert.Equal("DAY#res4", derived.Id);
        Assert.Equal(new[] { 28, 29, 30 }, derived.Exceptions.Where(e => e.Type == CalendarExceptionType.NonWorking).Select(e => e.StartDate.Day).OrderBy(d => d));

        var service = new WorkCalendarService(derived);
        // Nine hours of shift, less lunch and the 09-10 break: 4 - 1 + 4 = 7.
        Assert.Equal(7, service.GetEffortHoursBetween(Dec(28, 8), Dec(28, 17)), 9);
        // 08-09 is one hour, then the break, then 10-11 is the second.
        Assert.Equal(Dec(28, 11), service.AddEffortHours(Dec(28, 8), 2));
        Assert.Equal(Dec(28, 10), service.SnapToNextWorking(Dec(28, 9.5)));
        // Tuesday 15-16 gives one hour. The break runs to Wednesday 09:00, and 09-10 gives the
        // other.
        Assert.Equal(Dec(30, 10), service.AddEffortHours(Dec(29, 15), 2));
        // Thursday 16:00, over Christmas and the weekend, to Monday's first hour, which ends at the break.
        Assert.Equal(Dec(28, 9), service.AddEffortHours(Dec(24, 16), 2));
        // The inverted break on the 31st is ignored, so 2.5 hours from 08:00 end at 10:30.
        Assert.Equal(Dec(31, 10.5), service.AddEffortHours(Dec(31, 8), 2.5));
    }

    [Fact]
    public void CalendarBlocksDeriveMergeClampAndRestore()
    {
        var calendar = DayShift();
        // Lunch is the only block of each working day; Christmas and the weekend give none.
        var lunches = CalendarBreakDerivation.Derive(calendar, Dec(21, 0), Dec(27, 0), maxBreakHours: 8);
        Assert.Equal(new[] { 21, 22, 23, 24 }, lunches.Select(b => b.Start.Day));
        Assert.All(lunches, b => Assert.Equal((12d, 13d, BreakOrigin.Calendar), (b.Start.TimeOfDay.TotalHours, b.End.TimeOfDay.TotalHours, b.Origin)));

        // A null old block adds a new one. Later calls pass old and new to move a block, and a
        // null new block to remove it.
        var edited = CalendarBreakDerivation.ApplyBlockChangeOnDate(calendar, Dec(28, 0), null, (Dec(28, 14), Dec(28, 15)), "Calibration");
        Assert.Equal(new[] { (12d, 13d), (14d, 15d) }, Blocks(edited, 28));
        // Moved up against lunch, the block merges with it.
        edited = CalendarBreakDerivation.ApplyBlockChangeOnDate(edited, Dec(28, 0), (Dec(28, 14), Dec(28, 15)), (Dec(28, 10), Dec(28, 12)), "Calibration");
        Assert.Equal(new[] { (10d, 13d) }, Blocks(edited, 28));
        // Given back, the day is the weekly pattern again and keeps no override.
        edited = CalendarBreakDerivation.ApplyBlockChangeOnDate(edited, Dec(28, 0), (Dec(28, 10), Dec(28, 12)), null, "Calibration");
        // Back to the base count: the day keeps no exception of its own.
        Assert.Equal(calendar.Exceptions.Count, edited.Exceptions.Count);

        var fallback = (Dec(28, 9), Dec(28, 10));
        // With true, the two-hour span keeps its length and shifts to end at 17:00. On Saturday
        // the fallback is returned instead.
        Assert.Equal((Dec(28, 15), Dec(28, 17)), CalendarBreakDerivation.ClampToWorkingWindow(calendar, Dec(28, 16), Dec(28, 18), true, fallback));
        Assert.Equal(fallback, CalendarBreakDerivation.ClampToWorkingWindow(calendar, Dec(26, 9), Dec(26, 10), true, fallback));
        // With false, the span is cut to the working day, so 06-09 becomes 08-09.
        Assert.Equal((Dec(28, 8), Dec(28, 9)), CalendarBreakDerivation.ClampToWorkingWindow(calendar, Dec(28, 6), Dec(28, 9), false, fallback));
        // A span lying wholly on the weekend shrinks to nothing at Monday's first working hour.
        Assert.Equal((Dec(28, 8), Dec(28, 8)), CalendarBreakDerivation.ClampToWorkingWindow(calendar, Dec(26, 9), Dec(27, 12), false, fallback));

        // Lunch inside a working day can take a block. Before the shift starts or on a holiday it
        // cannot.
        Assert.True(CalendarBreakDerivation.IsCreatableTime(calendar, Dec(28, 12.5)));
        Assert.False(CalendarBreakDerivation.IsCreatableTime(calendar, Dec(28, 7)));
        Assert.False(CalendarBreakDerivation.IsCreatableTime(calendar, Dec(25, 10)));
    }

    /// <summary>
    /// Deriving from a date to the same date gives that one day's blocks, as start and end hours.
    /// </summary>
    private static (double, double)[] Blocks(WorkCalendar calendar, int day) =>
        CalendarBreakDerivation.Derive(calendar, Dec(day, 0), Dec(day, 0), 8).Select(b => (b.Start.TimeOfDay.TotalHours, b.End.TimeOfDay.TotalHours)).ToArray();

    [Fact]
    public void CollapsedScaleHidesTimeNoCalendarWorks()
    {
        var day = new WorkCalendarService(DayShift());
        var scale = new CollapsedWorkingTimelineScale(day);
        scale.Update(Dec(21, 0), Dec(31, 0), ZoomLevel.Hour, 10);
        double At(ITimelineScale s, DateTime t) => s.DateTimeToUnitPosition(t);

        // Lunch takes no width, so 12:00 and 13:00 share a position.
        Assert.Equal(At(scale, Dec(28, 12)), At(scale, Dec(28, 13)));
        // Both four-hour segments are the same width.
        Assert.Equal(At(scale, Dec(28, 12)) - At(scale, Dec(28, 8)), At(scale, Dec(28, 17)) - At(scale, Dec(28, 13)), 9);
        // Thursday evening to Monday morning, Christmas and the weekend included, takes no width.
        Assert.Equal(At(scale, Dec(24, 17)), At(scale, Dec(28, 8)), 9);
        Assert.Contains(new HiddenGap(Dec(24, 17), Dec(28, 8)), scale.GetHiddenGaps());
        // Position back to time gives the same instant.
        Assert.Equal(Dec(22, 10.5), scale.UnitPositionToDateTime(At(scale, Dec(22, 10.5))));

        // With a second calendar that works Saturday mornings, those stay on the axis.
        var both = new CollapsedWorkingTimelineScale(new IWorkCalendarService[] { day, new WorkCalendarService(DayShift("SAT", saturdays: true)) });
        both.Update(Dec(21, 0), Dec(31, 0), ZoomLevel.Hour, 10);
        // Saturday 08-12 takes four units because one of the two calendars works it.
        Assert.Equal(4, At(both, Dec(26, 12)) - At(both, Dec(26, 8)), 9);

        // A gapped scale keeps each hidden stretch 15 px wide: 1.5 units at 10 px a unit, after the working hour.
        var gapped = new GappedCollapsedWorkingTimelineScale(day, 15);
        gapped.Update(Dec(21, 0), Dec(31, 0), ZoomLevel.Hour, 10);
        // On the plain collapsed scale, 11:00-13:00 is 11-12 only: one unit.
        Assert.Equal(1, At(scale, Dec(28, 13)) - At(scale, Dec(28, 11)), 9);
        Assert.Equal(2.5, At(gapped, Dec(28, 13)) - At(gapped, Dec(28, 11)), 9);
    }
}
