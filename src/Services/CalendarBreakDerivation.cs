using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;
using SyncGantt.Models;

#nullable enable

namespace SyncGantt.Services;

/// <summary>
/// Pure date arithmetic for the break-centric calendar editor: deriving the breaks implied by the
/// <see cref="WorkingDayPattern"/> segments and the <see cref="CalendarException"/> overrides.
/// <para>
/// Model encoding recap: the pattern holds the working segments per weekday; a <c>NonWorking</c>
/// exception with <c>IsWorkingOverride == true</c> replaces that date's hours with
/// <c>OverrideSegments</c>; <c>IsWorkingOverride == false</c> closes the date outright.
/// </para>
/// <para>
/// Break windows clamp to the actual working window (exceptions resolved first), not the raw
/// pattern. Every function here is free of side effects.
/// </para>
/// </summary>
internal static class CalendarBreakDerivation
{
    /// <summary>
    /// How far past the requested instant the nearest-window search looks for a working window
    /// before giving up.
    /// </summary>
    private const int ClampSearchDays = 7;

    /// <summary>
    /// Derives the <see cref="WorkBreak"/> rows implied by a calendar within [rangeStart, rangeEnd]:
    /// for every date, the complement of the actual working hours inside that date's window
    /// (exceptions take precedence over the weekly pattern).
    /// <para>
    /// A date with no window contributes no rows; a date with a window but no working hours
    /// contributes one row spanning the whole window. <paramref name="maxBreakHours"/>
    /// (0 = derive everything) drops complement rows longer than the given limit.
    /// </para>
    /// </summary>
    public static List<WorkBreak> Derive(WorkCalendar calendar, DateTime rangeStart, DateTime rangeEnd,
        double maxBreakHours = 0)
    {
        ArgumentNullException.ThrowIfNull(calendar);
        var result = new List<WorkBreak>();
        if (rangeEnd < rangeStart)
        {
            return result;
        }

        var last = rangeEnd.Date;
        // The scan is capped at 1100 dates counted from rangeStart (start date plus 1099 days,
        // inclusive), so a very wide range yields rows only for that leading stretch and the tail
        // is silently dropped.
        var ceiling = rangeStart.Date.AddDays(GanttConstants.BreakEditCalendarDeriveMaxDays - 1);
        if (last > ceiling)
        {
            last = ceiling;
        }
        for (var day = rangeStart.Date; day <= last; day = day.AddDays(1))
        {
            if (ResolveDay(calendar, day) is not { } resolvedDay)
            {
                continue;
            }

            if (resolvedDay.Working.Count == 0)
            {
                result.Add(new WorkBreak(resolvedDay.Window.Start, resolvedDay.Window.End, resolvedDay.Name, null, BreakOrigin.Calendar));
                continue;
            }

            var workingRanges = resolvedDay.Working.Select(w => (w.Start, w.End)).ToList();
            foreach (var (start, end) in Complement(resolvedDay.Window.Start, resolvedDay.Window.End, workingRanges))
            {
                // The length limit is only applied to complement rows; a fully closed day always
                // yields its whole-window row.
                if (maxBreakHours > 0 && (end - start).TotalHours > maxBreakHours)
                {
                    continue;
                }

                result.Add(new WorkBreak(start, end, resolvedDay.Name, null, BreakOrigin.Calendar));
            }
        }

        // Rows are emitted per date already in order, but sorting by start keeps the result
        // ordered even if windows of neighbouring dates overlap.
        result.Sort((a, b) => a.Start.CompareTo(b.Start));
        return result;
    }

    /// <summary>
    /// The resolved working window for <paramref name="date"/> -- the same exception-first
    /// resolution the derivation uses. Null when no usable window exists.
    /// </summary>
    public static (DateTime Start, DateTime End)? WindowOf(WorkCalendar calendar, DateTime date)
    {
        ArgumentNullException.ThrowIfNull(calendar);
        return ResolveDay(calendar, date) is { } day ? day.Window : null;
    }

    /// <summary>
    /// True when <paramref name="time"/> falls inside the resolved working window of its own date.
    /// </summary>
    public static bool IsCreatableTime(WorkCalendar calendar, DateTime time)
    {
        return WindowOf(calendar, time.Date) is { } window && time >= window.Start && time < window.End;
    }

    /// <summary>True when an exception of the calendar other than a non-working one covers <paramref name="date"/>.</summary>
    public static bool IsHolidayCovered(WorkCalendar calendar, DateTime date)
    {
        ArgumentNullException.ThrowIfNull(calendar);
        var day = LocalDate.FromDateTime(date.Date);
        return calendar.Exceptions.Any(ex => ex.Type != CalendarExceptionType.NonWorking && day >= ex.StartDate && day <= ex.EndDate);
    }

    /// <summary>
    /// Clamps a break's time span to working windows.
    /// <para>
    /// With <paramref name="keepLength"/> the span keeps its length and is slid into the working
    /// window of its start date; when that date has no window or the span does not fit,
    /// <paramref name="fallback"/> is returned.
    /// </para>
    /// <para>
    /// Otherwise the start snaps to the first working instant at or after it and the end to the
    /// last working instant at or before it; when those cross, the result collapses to the start.
    /// </para>
    /// </summary>
    public static (DateTime Start, DateTime End) ClampToWorkingWindow(
        WorkCalendar calendar, DateTime start, DateTime end, bool keepLength, (DateTime Start, DateTime End) fallback)
    {
        ArgumentNullException.ThrowIfNull(calendar);
        if (keepLength)
        {
            // The span keeps its length: both bounds must sit in one window -- otherwise fall back.
            if (WindowOf(calendar, start.Date) is not { } window)
            {
                return fallback;
            }

            var (winStart, winEnd) = window;
            var keptLength = end - start;
            // A span longer than the window can never fit, so sliding is not attempted.
            if (keptLength > winEnd - winStart)
            {
                return fallback;
            }

            // The start is moved up to the window start first, then the whole span is pulled back
            // if its end overshoots; the length check above guarantees the pulled-back start stays
            // inside the window.
            var kept = start < winStart ? winStart : start;
            if (kept + keptLength > winEnd)
            {
                kept = winEnd - keptLength;
            }

            return (kept, kept + keptLength);
        }

        // When no window exists within ClampSearchDays, the original bound is kept unchanged.
        var winStartNearest = FirstWorkingAtOrAfter(calendar, start) ?? start;
        var winEndNearest = LastWorkingAtOrBefore(calendar, end) ?? end;
        // When the snapped bounds meet or cross (for example a span lying wholly inside a closed
        // stretch), the result is empty at the snapped start.
        return winEndNearest > winStartNearest
            ? (winStartNearest, winEndNearest)
            : (winStartNearest, winStartNearest);
    }

    /// <summary>
    /// Applies one break-block change on <paramref name="date"/>: the <paramref name="removed"/>
    /// span (clipped to the day's window) is given back to working time at the pattern's capacity,
    /// the <paramref name="added"/> span is cut out of it, and the result is written as a single
    /// exception for that date. When the result equals the plain weekly pattern the date's
    /// override is dropped instead; when no working time is left the date is closed.
    /// </summary>
    public static WorkCalendar ApplyBlockChangeOnDate(
        WorkCalendar calendar, DateTime date, (DateTime Start, DateTime End)? removed,
        (DateTime Start, DateTime End)? added, string name)
    {
        ArgumentNullException.ThrowIfNull(calendar);
        var day = date.Date;
        if (ResolveDay(calendar, day) is not { } resolved)
        {
            // An unresolvable date is left unchanged, but a fresh calendar object is still
            // returned so callers always get a new instance.
            return CloneWithId(calendar, calendar.Id);
        }

        var pattern = PatternSegments(calendar, day);
        var working = resolved.Working;
        // Removal is applied before addition so that a block moved within the day first restores
        // its old span and then carves out the new one; with the order reversed, an overlap
        // between the two spans would end up working.
        if (removed is { } removedRange && ClipToWindow(resolved.Window, removedRange) is { } clippedRemoved)
        {
            // Restored time takes the pattern's capacity at the span's start instant, not the
            // capacity it had under the override.
            working = UnionRange(working, clippedRemoved, CapacityAt(pattern, clippedRemoved.Start));
        }

        if (added is { } addedRange && ClipToWindow(resolved.Window, addedRange) is { } clipped)
        {
            working = SubtractRange(working, clipped);
        }

        working = MergeAdjacent(working);
        // The pattern is merged too, so a pattern split into touching equal-capacity segments
        // still compares equal to the merged working list.
        if (SameRanges(working, MergeAdjacent(pattern)))
        {
            // The day is back to the plain pattern: no override left behind.
            return WithExceptionsForDate(calendar, day, null);
        }

        var origin = LocalDate.FromDateTime(day);
        // With nothing left working, the date is closed outright rather than given an empty
        // override segment list, which ResolveWorking would treat the same but which would fail
        // the pattern comparison on later edits.
        var replacement = working.Count == 0
            ? new CalendarException { Name = name ?? resolved.Name, Type = CalendarExceptionType.NonWorking,
                StartDate = origin, EndDate = origin, IsWorkingOverride = false }
            : new CalendarException { Name = name ?? resolved.Name, Type = CalendarExceptionType.NonWorking,
                StartDate = origin, EndDate = origin, IsWorkingOverride = true,
                OverrideSegments = working.Select(r => new WorkSegment
                {
                    Start = LocalTime.FromTicksSinceMidnight(r.Start.TimeOfDay.Ticks),
                    End = LocalTime.FromTicksSinceMidnight(r.End.TimeOfDay.Ticks),
                    CapacityFactor = r.CapacityFactor
                }).ToList() };
        return WithExceptionsForDate(calendar, day, replacement);
    }

    /// <summary>
    /// A copy of the calendar with a new identifier; the exception list is copied, the weekly
    /// patterns are shared.
    /// </summary>
    public static WorkCalendar CloneWithId(WorkCalendar calendar, string id)
    {
        return new WorkCalendar
        {
            Id = id,
            Name = calendar.Name,
            TimeZoneId = calendar.TimeZoneId,
            WorkingDayPatterns = calendar.WorkingDayPatterns,
            Exceptions = new List<CalendarException>(calendar.Exceptions)
        };
    }

    /// <summary>
    /// The dates a break row covers: an overnight span shows on every date it touches, and an
    /// End exactly at midnight does not add the following date.
    /// </summary>
    public static IEnumerable<DateTime> DatesOf(WorkBreak b)
    {
        // An End exactly at midnight belongs to the previous date, e.g. 22:00-00:00 covers one
        // date, not two.
        var last = b.End.TimeOfDay == TimeSpan.Zero ? b.End.Date.AddDays(-1) : b.End.Date;
        for (var d = b.Start.Date; d <= last; d = d.AddDays(1))
        {
            yield return d;
        }
    }

    /// <summary>The break's part inside one calendar day, or null when the day holds none of it.</summary>
    public static (DateTime Start, DateTime End)? ClampToDay(WorkBreak b, DateTime date)
    {
        var start = b.Start < date.Date ? date.Date : b.Start;
        // The day is taken as half-open [midnight, next midnight), matching the DatesOf rule.
        var end = b.End > date.Date.AddDays(1) ? date.Date.AddDays(1) : b.End;
        return end > start ? (start, end) : null;
    }

    // === RESOLUTION ===

    private readonly record struct ResolvedDay(List<(DateTime Start, DateTime End, double CapacityFactor)> Working,
        (DateTime Start, DateTime End) Window, string? Name);

    private static ResolvedDay? ResolveDay(WorkCalendar calendar, DateTime date)
    {
        var day = date.Date;
        // Any exception whose type is not NonWorking makes the date unresolvable, even before
        // override exceptions are considered; such dates produce no window and no derived rows.
        if (IsHolidayCovered(calendar, day))
        {
            return null;
        }

        var pattern = PatternSegments(calendar, day);
        var (working, name) = ResolveWorking(calendar, day, pattern);
        DateTime start, end;
        if (working.Count > 0)
        {
            start = working[0].Start;
            end = working[^1].End;
            // The window is widened to the pattern's outer bounds, so an override that shortens
            // the day shows the lost hours as breaks instead of shrinking the window. Example:
            // pattern 08:00-17:00 with override 09:00-12:00 gives window 08:00-17:00 and breaks
            // 08:00-09:00 and 12:00-17:00.
            if (pattern.Count > 0)
            {
                if (pattern[0].Start < start)
                {
                    start = pattern[0].Start;
                }

                if (pattern[^1].End > end)
                {
                    end = pattern[^1].End;
                }
            }
        }
        else if (pattern.Count > 0)
        {
            start = pattern[0].Start;
            end = pattern[^1].End;
        }
        else
        {
            // No override hours and no pattern segments means there is nothing to clamp breaks to,
            // so the date yields no window at all rather than an empty one.
            return null;
        }

        return new ResolvedDay(working, (start, end), name);
    }

    /// <summary>
    /// The date's working span list + name: the first exception covering the date decides
    /// (closed, or its override segments); otherwise the weekly pattern applies.
    /// </summary>
    private static (List<(DateTime Start, DateTime End, double CapacityFactor)> Working, string? Name) ResolveWorking(
        WorkCalendar calendar, DateTime date, List<(DateTime Start, DateTime End, double CapacityFactor)> pattern)
    {
        var day = LocalDate.FromDateTime(date.Date);
        // Only the first covering exception in list order counts; later overlapping ones are
        // ignored. WithExceptionsForDate relies on this by inserting its replacement at index 0.
        var exception = calendar.Exceptions.FirstOrDefault(e => day >= e.StartDate && day <= e.EndDate);
        if (exception != null)
        {
            if (!exception.IsWorkingOverride)
            {
                return (new List<(DateTime, DateTime, double)>(), exception.Name);
            }

            // A working override with a null segment list falls through to the weekly pattern,
            // while an empty list yields no working hours and so a whole-window break.
            if (exception.OverrideSegments != null)
            {
                var overrideRanges = new List<(DateTime Start, DateTime End, double CapacityFactor)>();
                foreach (var seg in exception.OverrideSegments)
                {
                    var (start, end) = ToRange(date, seg);
                    if (end > start)
                    {
                        overrideRanges.Add((start, end, seg.CapacityFactor));
                    }
                }
                overrideRanges.Sort((a, b) => a.Start.CompareTo(b.Start));
                return (overrideRanges, exception.Name);
            }
        }

        // A copy is returned so callers can replace or reorder the list without touching the
        // pattern list.
        return (new List<(DateTime, DateTime, double)>(pattern), null);
    }

    // === REBUILD ===

    /// <summary>
    /// <paramref name="replacement"/> (or a plain removal) over day <paramref name="day"/>:
    /// non-working exceptions covering the day are split around it, every other exception is kept.
    /// </summary>
    private static WorkCalendar WithExceptionsForDate(WorkCalendar calendar, DateTime day, CalendarException? replacement)
    {
        var origin = LocalDate.FromDateTime(day);
        var rebuilt = new List<CalendarException>();
        foreach (var ex in calendar.Exceptions)
        {
            // Exceptions of other types are kept whole even when they cover the date; only
            // NonWorking ones are split around it.
            if (!(origin >= ex.StartDate && origin <= ex.EndDate) || ex.Type != CalendarExceptionType.NonWorking)
            {
                rebuilt.Add(ex);
                continue;
            }

            // Keep a copy of the exception on each side of the edited date.
            if (ex.StartDate < origin)
            {
                // The copies share the original's OverrideSegments list, as Clone does not copy
                // it.
                rebuilt.Add(Clone(ex, ex.StartDate, origin.PlusDays(-1)));
            }

            if (ex.EndDate > origin)
            {
                rebuilt.Add(Clone(ex, origin.PlusDays(1), ex.EndDate));
            }
        }

        if (replacement != null)
        {
            // Inserted first so ResolveWorking's first-match lookup picks the replacement over any
            // other exception still covering the date.
            rebuilt.Insert(0, replacement);
        }

        return new WorkCalendar
        {
            Id = calendar.Id,
            Name = calendar.Name,
            TimeZoneId = calendar.TimeZoneId,
            WorkingDayPatterns = calendar.WorkingDayPatterns,
            Exceptions = rebuilt
        };
    }

    private static CalendarException Clone(CalendarException ex, LocalDate start, LocalDate end)
    {
        return new CalendarException
        {
            Name = ex.Name,
            Type = ex.Type,
            StartDate = start,
            EndDate = end,
            IsWorkingOverride = ex.IsWorkingOverride,
            OverrideSegments = ex.OverrideSegments
        };
    }

    // === RANGE PRIMITIVES (half-open) ===

    /// <summary>
    /// The weekly pattern segments of the date's weekday as (start, end, capacity) tuples,
    /// start-ascending.
    /// </summary>
    private static List<(DateTime Start, DateTime End, double CapacityFactor)> PatternSegments(
        WorkCalendar calendar, DateTime date)
    {
        var pattern = calendar.WorkingDayPatterns.FirstOrDefault(p => p.Day == date.DayOfWeek);
        if (pattern == null)
        {
            return new List<(DateTime, DateTime, double)>();
        }

        var list = new List<(DateTime Start, DateTime End, double CapacityFactor)>();
        foreach (var seg in pattern.Segments)
        {
            var (start, end) = ToRange(date, seg);
            if (end > start)
            {
                list.Add((start, end, seg.CapacityFactor));
            }
        }

        list.Sort((a, b) => a.Start.CompareTo(b.Start));
        return list;
    }

    private static (DateTime Start, DateTime End) ToRange(DateTime date, WorkSegment seg)
    {
        // Only hours, minutes and seconds are used; sub-second parts of the segment times are
        // dropped.
        return (date.Date.AddHours(seg.Start.Hour).AddMinutes(seg.Start.Minute)
                    .AddSeconds(seg.Start.Second),
                date.Date.AddHours(seg.End.Hour).AddMinutes(seg.End.Minute).AddSeconds(seg.End.Second));
    }

    /// <summary>
    /// The window sub-ranges NOT covered by <paramref name="working"/> -- the derived
    /// breaks. <paramref name="working"/> must be start-ascending.
    /// </summary>
    private static IEnumerable<(DateTime Start, DateTime End)> Complement(
        DateTime windowStart, DateTime windowEnd, IReadOnlyList<(DateTime Start, DateTime End)> working)
    {
        var cursor = windowStart;
        foreach (var w in working)
        {
            if (w.Start > cursor)
            {
                // A gap beginning before the window but running past its end is cut at the window
                // end.
                yield return (cursor, w.Start < windowEnd ? w.Start : windowEnd);
            }

            // Cursor only moves forward, so a working range nested inside an earlier one does not
            // reopen covered time.
            if (w.End > cursor)
            {
                cursor = w.End;
            }

            // Once the window is exhausted later ranges cannot add breaks, so the scan stops
            // early.
            if (cursor >= windowEnd)
            {
                yield break;
            }
        }

        if (cursor < windowEnd)
        {
            yield return (cursor, windowEnd);
        }
    }

    /// <summary>
    /// Clips a range to a resolved window: null when there is no range or the clipped range is empty.
    /// </summary>
    private static (DateTime Start, DateTime End)? ClipToWindow(
        (DateTime Start, DateTime End) window, (DateTime Start, DateTime End)? range)
    {
        if (range is not { } value)
        {
            return null;
        }

        var start = value.Start < window.Start ? window.Start : value.Start;
        var end = value.End > window.End ? window.End : value.End;
        return end > start ? (start, end) : null;
    }

    /// <summary>Cuts a range out of the span list, keeping the outside pieces with their own capacity.</summary>
    private static List<(DateTime Start, DateTime End, double CapacityFactor)> SubtractRange(
        List<(DateTime Start, DateTime End, double CapacityFactor)> working, (DateTime Start, DateTime End) cut)
    {
        var result = new List<(DateTime Start, DateTime End, double CapacityFactor)>();
        foreach (var w in working)
        {
            // Ranges touching the cut only at a boundary are kept whole, as ranges are half-open.
            if (w.End <= cut.Start || w.Start >= cut.End)
            {
                result.Add(w);
                continue;
            }

            if (w.Start < cut.Start)
            {
                result.Add((w.Start, cut.Start, w.CapacityFactor));
            }

            if (w.End > cut.End)
            {
                result.Add((cut.End, w.End, w.CapacityFactor));
            }
        }

        return result;
    }

    /// <summary>Unions a range into the span list with the given capacity, replacing whatever it overlapped.</summary>
    private static List<(DateTime Start, DateTime End, double CapacityFactor)> UnionRange(
        List<(DateTime Start, DateTime End, double CapacityFactor)> working,
        (DateTime Start, DateTime End) add, double capacity)
    {
        var result = SubtractRange(working, add);
        // The added range replaces overlapped parts at the given capacity; the sort restores start
        // order required by Complement and MergeAdjacent.
        result.Add((add.Start, add.End, capacity));
        result.Sort((a, b) => a.Start.CompareTo(b.Start));
        return result;
    }

    private static List<(DateTime Start, DateTime End, double CapacityFactor)> MergeAdjacent(
        List<(DateTime Start, DateTime End, double CapacityFactor)> ranges)
    {
        var result = new List<(DateTime Start, DateTime End, double CapacityFactor)>();
        foreach (var r in ranges)
        {
            // Ranges join only when they touch exactly and share a capacity within 1e-9; a gap or
            // differing capacity keeps them separate.
            if (result.Count > 0 && result[^1].End == r.Start && Math.Abs(result[^1].CapacityFactor - r.CapacityFactor) < 1e-9)
            {
                result[^1] = (result[^1].Start, r.End, r.CapacityFactor);
            }
            else
            {
                result.Add(r);
            }
        }

        return result;
    }

    private static double CapacityAt(List<(DateTime Start, DateTime End, double CapacityFactor)> pattern, DateTime time)
    {
        if (pattern.Count == 0)
        {
            // An empty pattern falls back to full capacity 1.
            return 1;
        }

        foreach (var range in pattern)
        {
            if (range.Start <= time && time < range.End)
            {
                return range.CapacityFactor;
            }
        }

        // Outside every segment: the latest segment ending at or before the instant decides,
        // else the first segment.
        double? before = null;
        foreach (var range in pattern)
        {
            if (range.End <= time)
            {
                before = range.CapacityFactor;
            }
        }

        // A time before every segment takes the first segment's capacity; one after the last takes
        // the last's.
        return before ?? pattern[0].CapacityFactor;
    }

    private static bool SameRanges(
        List<(DateTime Start, DateTime End, double CapacityFactor)> a,
        List<(DateTime Start, DateTime End, double CapacityFactor)> b)
    {
        if (a.Count != b.Count)
        {
            return false;
        }

        for (var i = 0; i < a.Count; i++)
        {
            if (a[i].Start != b[i].Start || a[i].End != b[i].End || Math.Abs(a[i].CapacityFactor - b[i].CapacityFactor) > GanttConstants.NumericEpsilon)
            {
                return false;
            }
        }

        return true;
    }

    // === NEAREST-WINDOW SEARCH ===

    private static DateTime? FirstWorkingAtOrAfter(WorkCalendar calendar, DateTime time)
    {
        for (var extra = 0; extra <= ClampSearchDays; extra++)
        {
            if (WindowOf(calendar, time.Date.AddDays(extra)) is not { } window)
            {
                continue;
            }

            var (winStart, winEnd) = window;
            // On a later date any instant of the original date is already behind, so the window
            // start is the first working instant.
            if (extra > 0 || time <= winStart)
            {
                return winStart;
            }

            if (time < winEnd)
            {
                return time;
            }
        }

        return null;
    }

    private static DateTime? LastWorkingAtOrBefore(WorkCalendar calendar, DateTime time)
    {
        for (var extra = 0; extra <= ClampSearchDays; extra++)
        {
            if (WindowOf(calendar, time.Date.AddDays(-extra)) is not { } window)
            {
                continue;
            }

            var (winStart, winEnd) = window;
            // On an earlier date the window end is the last working instant before the original
            // time.
            if (extra > 0 || time >= winEnd)
            {
                return winEnd;
            }

            if (time > winStart)
            {
                return time;
            }
        }

        return null;
    }
}
