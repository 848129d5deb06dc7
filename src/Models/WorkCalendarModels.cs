/*
 * Plain data shapes for working calendars: a calendar holds per-weekday patterns of time-of-day
 * segments, each with a capacity factor, plus date-range exceptions that can carry override
 * segments. WorkBreak and ResolvedWorkSegment carry concrete DateTime spans rather than times of
 * day.
 */
using NodaTime;

namespace SyncGantt.Models;

public sealed record WorkBreak(DateTime Start, DateTime End, string? BreakType = null, string? Key = null, BreakOrigin Origin = BreakOrigin.Supplied);

public class WorkCalendar
{
    public string Id { get; init; } = "DEFAULT";
    public string Name { get; init; } = "기본 캘린더";
    public string TimeZoneId { get; init; } = "Asia/Seoul";
    public List<WorkingDayPattern> WorkingDayPatterns { get; init; } = new();
    public List<CalendarException> Exceptions { get; init; } = new();
}

public class WorkingDayPattern
{
    public DayOfWeek Day { get; init; }
    public List<WorkSegment> Segments { get; init; } = new();
}

public class WorkSegment
{
    public LocalTime Start { get; init; }
    public LocalTime End { get; init; }
    /// <summary>
    /// Defaults to full capacity; CollapsedDayWidthMath skips segments whose factor is zero or
    /// below.
    /// </summary>
    public double CapacityFactor { get; init; } = 1.0;
}

public class CalendarException
{
    public string? Name { get; init; }
    public CalendarExceptionType Type { get; init; }
    public LocalDate StartDate { get; init; }
    public LocalDate EndDate { get; init; }
    public bool IsWorkingOverride { get; init; }
    public List<WorkSegment>? OverrideSegments { get; init; }
}

public record ResolvedWorkSegment(DateTime Start, DateTime End, double CapacityFactor);
