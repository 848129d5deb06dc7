/*
 * Resolves a work calendar into dated working segments per day and uses them for time arithmetic
 * on the schedule. GetResolvedSegments is the hub: it picks an exception or the weekday pattern
 * for a date, maps its times of day onto that date, sorts the result and caches it per date until
 * SetCalendar swaps the calendar. Snapping, backward moves, effort and duration sums and
 * non-working periods walk those segments day by day. They count a segment as working only when
 * its capacity factor is positive, and most of the loops stop after a fixed day or iteration
 * limit.
 */
using NodaTime;
using SyncGantt.Models;

namespace SyncGantt.Services;

public class WorkCalendarService : IWorkCalendarService
{
    /// <summary>
    /// Resolved segments keyed by calendar date. Callers get the cached list instance itself, and
    /// SetCalendar is the only place the cache is emptied.
    /// </summary>
    private readonly Dictionary<DateTime, List<ResolvedWorkSegment>> _cache = new();
    private readonly DateTimeZone _timeZone;
    private WorkCalendar _calendar;

    public WorkCalendarService(WorkCalendar? calendar = null)
    {
        _calendar = calendar ?? CreateDefault();
        _timeZone = DateTimeZoneProviders.Tzdb[_calendar.TimeZoneId];
    }

    public WorkCalendar Calendar => _calendar;

    /// <summary>
    /// Bumped by <see cref="SetCalendar"/>, the only way the calendar's contents change.
    /// </summary>
    internal int ContentVersion { get; private set; }

    /// <summary>
    /// Content version of a calendar service of unknown concrete type: the
    /// <c>ContentVersion</c> of a <see cref="WorkCalendarService"/>, otherwise <c>-1</c>.
    /// </summary>
    internal static int ContentVersionOf(IWorkCalendarService service)
    {
        return service is WorkCalendarService concrete ? concrete.ContentVersion : -1;
    }

    /// <summary>
    /// Clearing the cache is required; otherwise lists resolved from the old calendar would keep
    /// being returned for dates already seen.
    /// </summary>
    public void SetCalendar(WorkCalendar calendar)
    {
        _calendar = calendar;
        _cache.Clear();

        // Every SetCalendar bumps the version unconditionally.
        ContentVersion = unchecked(ContentVersion + 1);
    }

    /// <summary>
    /// Uses the first non-working exception that has a name and covers the date, with both range
    /// ends inclusive, so working overrides never supply a name.
    /// </summary>
    public string? GetHolidayName(DateTime date)
    {
        var localDate = LocalDate.FromDateTime(date.Date);
        var ex = _calendar.Exceptions.FirstOrDefault(ex => !ex.IsWorkingOverride && ex.Name != null &&
                                                           localDate >= ex.StartDate && localDate <= ex.EndDate);
        return ex?.Name;
    }

    public CalendarExceptionType? GetDateType(DateTime date)
    {
        var localDate = LocalDate.FromDateTime(date.Date);
        var ex = _calendar.Exceptions.FirstOrDefault(ex => !ex.IsWorkingOverride &&
                                                           localDate >= ex.StartDate && localDate <= ex.EndDate);
        return ex?.Type;
    }

    public IReadOnlyList<ResolvedWorkSegment> GetResolvedSegments(DateTime date)
    {
        var key = date.Date;
        if (_cache.TryGetValue(key, out var cached)) return cached;

        var localDate = LocalDate.FromDateTime(date.Date);
        // The first covering exception wins, so list order matters. A non-working exception yields
        // an empty list. A working override with its own segments yields those. A working override
        // without segments falls back to the weekday pattern, as does a date with no exception.
        var ex = _calendar.Exceptions.FirstOrDefault(ex =>
            localDate >= ex.StartDate && localDate <= ex.EndDate);

        var segments = new List<ResolvedWorkSegment>();

        if (ex != null)
        {
            if (!ex.IsWorkingOverride)
            {
                _cache[key] = segments;
                return segments;
            }

            if (ex.OverrideSegments != null)
            {
                foreach (var seg in ex.OverrideSegments)
                    segments.Add(ToResolved(date, seg));
                segments.Sort((a, b) => a.Start.CompareTo(b.Start));
                _cache[key] = segments;
                return segments;
            }
        }

        var pattern = _calendar.WorkingDayPatterns.FirstOrDefault(p => p.Day == date.DayOfWeek);
        if (pattern != null)
            foreach (var seg in pattern.Segments)
                segments.Add(ToResolved(date, seg));
        // Sorting by start lets the walkers below find the first usable segment with a forward
        // scan. A weekday with no pattern, such as Saturday in the default calendar, resolves to
        // an empty list.
        segments.Sort((a, b) => a.Start.CompareTo(b.Start));

        _cache[key] = segments;
        return segments;
    }

    public bool IsWorking(DateTime dt)
    {
        // A segment's end is exclusive here, so 12:00 is not working under the default 08:00–12:00
        // morning segment.
        return GetResolvedSegments(dt).Any(s => dt >= s.Start && dt < s.End && s.CapacityFactor > 0);
    }

    public DateTime SnapToNextWorking(DateTime dt)
    {
        if (IsWorking(dt)) return dt;

        // Checks the rest of the same day first, then whole following days, and returns the first
        // positive-capacity segment start. With the default calendar, Friday 17:30 snaps to Monday
        // 08:00 and Wednesday 12:30 snaps to 13:00. If nothing is found within MaxCalendarDays,
        // the input comes back unchanged.
        var probe = dt;
        foreach (var seg in GetResolvedSegments(probe))
            if (probe <= seg.Start && seg.CapacityFactor > 0)
                return seg.Start;

        for (var i = 0; i < GanttConstants.MaxCalendarDays; i++)
        {
            probe = probe.Date.AddDays(1);
            var next = GetResolvedSegments(probe).FirstOrDefault(s => s.CapacityFactor > 0);
            if (next != null) return next.Start;
        }

        return dt;
    }

    /// <summary>
    /// The offset is applied as plain wall-clock time and only the result is snapped, so
    /// non-working time in between is not skipped.
    /// </summary>
    public DateTime MoveToNextWorking(DateTime from, TimeSpan offset)
    {
        var proposed = from.Add(offset);
        return SnapToNextWorking(proposed);
    }

    public DateTime MoveToPreviousWorking(DateTime from, TimeSpan offset)
    {
        var proposed = from.Add(offset);
        if (IsWorking(proposed)) return proposed;

        // When the plain result is not working, the method instead walks back from the start
        // through working time, consuming the offset's absolute hours. Default-calendar trace for
        // Tuesday 09:00 with −3 h: 1 h back to 08:00, a jump to Monday's 17:00 segment end, then 2
        // h more, giving Monday 15:00.
        var hoursRemaining = Math.Abs(offset.TotalHours);
        var probe = from;
        var safety = 366;
        while (hoursRemaining > 0 && safety-- > 0)
        {
            var segs = GetResolvedSegments(probe);
            ResolvedWorkSegment? current = null;
            foreach (var s in segs)
            {
                if (s.CapacityFactor <= 0) continue;
                // Start is exclusive and End inclusive here because the probe consumes the time
                // lying before it. A probe exactly at a segment start belongs to no segment and
                // jumps back instead.
                if (probe > s.Start && probe <= s.End)
                {
                    current = s;
                    break;
                }
            }

            if (current != null)
            {
                var segHours = (probe - current.Start).TotalHours;
                if (segHours >= hoursRemaining)
                {
                    probe = probe.AddHours(-hoursRemaining);
                    hoursRemaining = 0;
                }
                else
                {
                    hoursRemaining -= segHours;
                    probe = current.Start;
                }

                continue;
            }

            var prevEnd = FindPreviousSegmentEndFrom(probe);
            // FindPreviousSegmentEndFrom returns its input when it finds nothing earlier. The
            // probe then moves to 17:00 of the previous day, which is always earlier, so each pass
            // makes progress.
            if (prevEnd >= probe)
                probe = probe.Date.AddDays(-1).AddHours(17);
            else
                probe = prevEnd;
        }

        return probe;
    }

    /// <summary>
    /// Returns the latest positive-capacity segment end at or before dt on the same day, otherwise
    /// the last one on up to MaxCalendarDays earlier days, and dt itself when none exists.
    /// </summary>
    private DateTime FindPreviousSegmentEndFrom(DateTime dt)
    {
        var d = dt.Date;
        var sameDay = GetResolvedSegments(d);
        for (var i = sameDay.Count - 1; i >= 0; i--)
        {
            var seg = sameDay[i];
            if (seg.CapacityFactor > 0 && seg.End <= dt)
                return seg.End;
        }

        for (var safety = 0; safety < GanttConstants.MaxCalendarDays; safety++)
        {
            d = d.AddDays(-1);
            var last = GetResolvedSegments(d).LastOrDefault(s => s.CapacityFactor > 0);
            if (last != null)
                return last.End;
        }

        return dt;
    }

    /// <summary>
    /// Returns wall-clock <b>End</b> starting at <paramref name="start" /> (snapped to next
    /// working), after applying <paramref name="effortHours" /> of capacity through calendar
    /// segments in order. Zero effort yields <paramref name="start" /> unchanged. This is
    /// the calendar inverse of <see cref="GetEffortHoursBetween"/>.
    /// </summary>
    public DateTime AddEffortHours(DateTime start, double effortHours)
    {
        // Zero or tiny effort returns start as given, without snapping it.
        if (effortHours <= GanttConstants.NumericEpsilon) return start;

        var cursor = SnapToNextWorking(start);
        var remaining = effortHours;
        var safety = GanttConstants.SafetyGuardLimit;

        // Each pass fills the first usable segment on the cursor's day or jumps to the next
        // working day. With the default calendar, 5 effort hours from Monday 10:00 use 2 hours
        // before noon, then 3 of the afternoon's 4, ending at Monday 16:00. At capacity 0.5, each
        // effort hour takes two wall hours.
        while (remaining > GanttConstants.NumericEpsilon && safety-- > 0)
        {
            var segments = GetResolvedSegments(cursor);
            ResolvedWorkSegment? target = null;
            foreach (var s in segments)
            {
                if (cursor >= s.End) continue;
                if (s.CapacityFactor <= 0) continue;
                if (cursor <= s.Start)
                {
                    target = s;
                    break;
                }

                if (cursor > s.Start && cursor < s.End)
                {
                    target = s;
                    break;
                }
            }

            if (target == null)
            {
                cursor = SnapToNextWorking(cursor.Date.AddDays(1));
                continue;
            }

            var segEntry = cursor < target.Start ? target.Start : cursor;
            var hoursOfSpan = (target.End - segEntry).TotalHours;
            if (hoursOfSpan <= 0)
            {
                cursor = target.End;
                continue;
            }

            var capacity = target.CapacityFactor;
            if (capacity <= 0)
            {
                cursor = target.End;
                continue;
            }

            var effortInSeg = hoursOfSpan * capacity;
            // Comparing against remaining minus epsilon ends the walk in this segment when the
            // effort fits up to rounding error. For example, 4 hours from Monday 08:00 end at
            // 12:00, the segment's end, not at the next segment's start.
            if (effortInSeg >= remaining - GanttConstants.NumericEpsilon)
            {
                var wallHours = remaining / capacity;
                return segEntry.AddHours(wallHours);
            }

            remaining -= effortInSeg;
            cursor = target.End;
        }

        return cursor;
    }

    /// <summary>
    /// Sums each positive-capacity segment's overlap with the range, weighted by capacity, one
    /// calendar-day slice at a time. Monday 10:00 to 16:00 gives 2 + 3 = 5 hours, matching the
    /// AddEffortHours example. Slices beyond MaxCalendarDays are not counted.
    /// </summary>
    public double GetEffortHoursBetween(DateTime start, DateTime end)
    {
        if (end <= start) return 0;
        var total = 0.0;
        var cursor = start;
        var safety = 0;
        while (safety < GanttConstants.MaxCalendarDays && cursor < end)
        {
            safety++;
            var nextDay = cursor.Date.AddDays(1);
            var dayEnd = end < nextDay ? end : nextDay;
            var segments = GetResolvedSegments(cursor);
            foreach (var s in segments)
            {
                if (s.CapacityFactor <= 0) continue;
                var overlapStart = cursor > s.Start ? cursor : s.Start;
                var overlapEnd = dayEnd < s.End ? dayEnd : s.End;
                if (overlapEnd > overlapStart)
                {
                    var hours = (overlapEnd - overlapStart).TotalHours;
                    total += hours * s.CapacityFactor;
                }
            }

            cursor = dayEnd;
        }

        return total;
    }

    /// <summary>
    /// Same walk as AddEffortHours, but it counts plain wall time inside positive-capacity segments
    /// and ignores the size of the factor.
    /// </summary>
    public DateTime AddWorkingDuration(DateTime start, TimeSpan workingDuration)
    {
        if (workingDuration <= TimeSpan.Zero) return start;

        var cursor = SnapToNextWorking(start);
        var left = workingDuration;
        var safety = GanttConstants.SafetyGuardLimit;

        while (left > TimeSpan.Zero && safety-- > 0)
        {
            var segments = GetResolvedSegments(cursor);
            ResolvedWorkSegment? target = null;
            foreach (var s in segments)
            {
                if (cursor >= s.End) continue;
                if (s.CapacityFactor <= 0) continue;
                if (cursor <= s.Start) { target = s; break; }
                if (cursor > s.Start && cursor < s.End) { target = s; break; }
            }

            if (target == null)
            {
                cursor = SnapToNextWorking(cursor.Date.AddDays(1));
                continue;
            }

            var segEntry = cursor < target.Start ? target.Start : cursor;
            var remaining = target.End - segEntry;
            if (remaining <= TimeSpan.Zero)
            {
                cursor = target.End;
                continue;
            }

            if (remaining >= left)
                return segEntry.Add(left);

            left -= remaining;
            cursor = target.End;
        }

        return cursor;
    }

    /// <summary>
    /// Unweighted counterpart of GetEffortHoursBetween, with the same day-slice walk and
    /// MaxCalendarDays limit.
    /// </summary>
    public TimeSpan GetWorkingDuration(DateTime start, DateTime end)
    {
        if (end <= start) return TimeSpan.Zero;
        var total = TimeSpan.Zero;
        var cursor = start;
        var safety = 0;
        while (safety < GanttConstants.MaxCalendarDays && cursor < end)
        {
            safety++;
            var nextDay = cursor.Date.AddDays(1);
            var dayEnd = end < nextDay ? end : nextDay;
            var segments = GetResolvedSegments(cursor);
            foreach (var s in segments)
            {
                if (s.CapacityFactor <= 0) continue;
                var overlapStart = cursor > s.Start ? cursor : s.Start;
                var overlapEnd = dayEnd < s.End ? dayEnd : s.End;
                if (overlapEnd > overlapStart)
                    total += overlapEnd - overlapStart;
            }

            cursor = dayEnd;
        }

        return total;
    }

    /// <summary>
    /// Places the segment's hour, minute and second on the given date, so fractions of a second are
    /// dropped and both ends land on that same date.
    /// </summary>
    private ResolvedWorkSegment ToResolved(DateTime day, WorkSegment seg)
    {
        var start = day.Date
            .AddHours(seg.Start.Hour)
            .AddMinutes(seg.Start.Minute)
            .AddSeconds(seg.Start.Second);
        var end = day.Date
            .AddHours(seg.End.Hour)
            .AddMinutes(seg.End.Minute)
            .AddSeconds(seg.End.Second);

        return new ResolvedWorkSegment(start, end, seg.CapacityFactor);
    }

    /// <summary>
    /// Continuous non-working periods on <c>[rangeStart, rangeEnd)</c>, with working segments
    /// separated only by negligible gaps merged together.
    /// </summary>
    public IReadOnlyList<(DateTime Start, DateTime End)> GetNonWorkingPeriods(DateTime rangeStart, DateTime rangeEnd)
    {
        var results = new List<(DateTime Start, DateTime End)>();
        if (rangeEnd <= rangeStart) return results;

        var workingSegments = new List<(DateTime Start, DateTime End)>();
        // rangeEnd's own date is included so segments on the range's last partial day are clipped
        // in rather than missed.
        for (var day = rangeStart.Date; day <= rangeEnd.Date; day = day.AddDays(1))
        {
            var segments = GetResolvedSegments(day);
            foreach (var seg in segments)
            {
                if (seg.CapacityFactor <= 0) continue;
                var start = seg.Start < rangeStart ? rangeStart : seg.Start;
                var end = seg.End > rangeEnd ? rangeEnd : seg.End;
                if (end > start)
                    workingSegments.Add((start, end));
            }
        }

        if (workingSegments.Count == 0)
        {
            // With no working time at all, for example a Saturday-to-Sunday range in the default
            // calendar, the whole range is one period.
            results.Add((rangeStart, rangeEnd));
            return results;
        }

        workingSegments.Sort((a, b) => a.Start.CompareTo(b.Start));

        var merged = new List<(DateTime Start, DateTime End)>();
        var current = workingSegments[0];
        for (var i = 1; i < workingSegments.Count; i++)
        {
            var next = workingSegments[i];
            // Blocks separated by a negligible gap are joined, keeping the later end so that a
            // segment contained in the previous one cannot shorten it.
            if (WorkSegmentStitching.IsNegligibleGap(current.End, next.Start))
            {
                current = (current.Start, next.End > current.End ? next.End : current.End);
            }
            else
            {
                merged.Add(current);
                current = next;
            }
        }

        merged.Add(current);

        // Leading and trailing gaps are dropped when negligible. Interior gaps are kept as they
        // are, since the merge already absorbed the negligible ones.
        if (merged[0].Start > rangeStart &&
            !WorkSegmentStitching.IsNegligibleGap(rangeStart, merged[0].Start))
            results.Add((rangeStart, merged[0].Start));

        for (var i = 0; i < merged.Count - 1; i++)
        {
            var gapStart = merged[i].End;
            var gapEnd = merged[i + 1].Start;
            if (gapEnd > gapStart)
                results.Add((gapStart, gapEnd));
        }

        if (merged[^1].End < rangeEnd &&
            !WorkSegmentStitching.IsNegligibleGap(merged[^1].End, rangeEnd))
            results.Add((merged[^1].End, rangeEnd));

        return results;
    }

    /// <summary>
    /// Monday to Friday get 08:00–12:00 and 13:00–17:00 at full capacity. Weekend days get no
    /// pattern and so resolve to no segments. All five patterns share one segment list instance.
    /// </summary>
    private static WorkCalendar CreateDefault()
    {
        var cal = new WorkCalendar();
        var segs = new List<WorkSegment>
        {
            new() { Start = new LocalTime(8, 0), End = new LocalTime(12, 0), CapacityFactor = 1.0 },
            new() { Start = new LocalTime(13, 0), End = new LocalTime(17, 0), CapacityFactor = 1.0 }
        };
        foreach (DayOfWeek d in Enum.GetValues(typeof(DayOfWeek)))
        {
            if (d == DayOfWeek.Saturday || d == DayOfWeek.Sunday) continue;
            cal.WorkingDayPatterns.Add(new WorkingDayPattern { Day = d, Segments = segs });
        }

        return cal;
    }
}
