using SyncGantt.Services;

namespace SyncGantt.Models.Timeline;

/// <summary>
/// Pure helpers behind the collapsed-day width zoom: the pattern-union span of
/// a weekday, and the width magnification that folds only the non-working hours.
/// Kept free of Timeline and rendering state so the algorithm is unit-testable.
/// </summary>
internal static class CollapsedDayWidthMath
{
    public const double HoursPerDay = 24d;

    /// <summary>
    /// The largest positive-capacity pattern span (union, in hours) any one
    /// weekday has across the calendars. Reads only authored WorkingDayPatterns —
    /// never exceptions — so the span is identical whether the day is reached 1:1
    /// or folded, and a calendar-dialog draft preview expands the moment the user
    /// widens a window hour.
    /// </summary>
    public static double MaxPatternHoursPerDay(IEnumerable<IWorkCalendarService> calendars)
    {
        // Materialised once because the sequence is enumerated seven times, once per weekday.
        var resolved = calendars as IReadOnlyCollection<IWorkCalendarService> ?? calendars.ToList();
        var scratch = new List<(long Start, long End)>();
        var maximum = 0d;
        foreach (var day in Enum.GetValues<DayOfWeek>())
        {
            scratch.Clear();
            CollectPatternSegments(resolved, day, scratch);
            // Example: segments 08:00–12:00 and 11:00–17:00 union to 9 hours, not 10.
            var hours = UnionTicks(scratch) / (double)TimeSpan.TicksPerHour;
            if (hours > maximum) maximum = hours;
        }
        return maximum;
    }

    /// <summary>
    /// The width magnification for a folded day: <c>24 / visibleHoursPerDay</c>,
    /// or <c>1</c> at the 1:1 extreme (a full pattern-union day, within the span
    /// coalesce/clip gap tolerance) and whenever no working span is defined.
    /// </summary>
    public static double DayWidthFactor(double visibleHoursPerDay)
    {
        // Written as a negated comparison so NaN, zero and negative spans all fall back to 1.
        if (!(visibleHoursPerDay > 0d)) return 1d;
        // A span within the gap tolerance of 24 hours counts as a full day, avoiding a factor just
        // above 1. The 1e-9 absorbs floating-point error in TotalHours.
        if (HoursPerDay - visibleHoursPerDay <=
            GanttConstants.NegligibleGapThreshold.TotalHours + 1e-9)
        {
            return 1d;
        }

        // Example: 8 visible hours gives a factor of 3, so each working hour is drawn three times
        // as wide.
        return HoursPerDay / visibleHoursPerDay;
    }

    /// <summary>
    /// Pattern segments for one weekday across all calendars, clipped to the
    /// civil day. A pattern that wraps midnight is not authorable (Start is
    /// strictly before End), so no cross-boundary handling is needed.
    /// </summary>
    private static void CollectPatternSegments(
        IEnumerable<IWorkCalendarService> calendars,
        DayOfWeek day,
        List<(long Start, long End)> into)
    {
        foreach (var calendar in calendars)
        {
            var patterns = calendar.Calendar?.WorkingDayPatterns;
            if (patterns is null) continue;

            foreach (var pattern in patterns)
            {
                if (pattern.Day != day) continue;
                foreach (var segment in pattern.Segments)
                {
                    // Zero-capacity segments are excluded from the span, as if no work were
                    // scheduled then.
                    if (segment.CapacityFactor <= 0d) continue;
                    var start = segment.Start.TickOfDay;
                    var end = segment.End.TickOfDay;
                    // Segments with an end not after their start are dropped, including an end of
                    // 00:00, whose TickOfDay is 0.
                    if (end > start) into.Add((start, end));
                }
            }
        }
    }

    /// <summary>Total ticks covered by the union of the given (mutable) segments.</summary>
    private static long UnionTicks(List<(long Start, long End)> segments)
    {
        if (segments.Count == 0) return 0L;

        // The merge below requires ascending start order; the caller's list is sorted in place.
        segments.Sort(static (a, b) => a.Start.CompareTo(b.Start));

        var total = 0L;
        var (runStart, runEnd) = segments[0];
        for (var index = 1; index < segments.Count; index++)
        {
            var (start, end) = segments[index];
            // Touching segments, where start equals runEnd, merge into one run, which adds the
            // same total.
            if (start <= runEnd)
            {
                if (end > runEnd) runEnd = end;
            }
            else
            {
                total += runEnd - runStart;
                runStart = start;
                runEnd = end;
            }
        }

        // The last open run is added here because the loop only closes a run when a gap follows
        // it.
        return total + (runEnd - runStart);
    }
}
