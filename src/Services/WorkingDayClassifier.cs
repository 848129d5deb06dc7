namespace SyncGantt.Services;

/// <summary>
/// Whole-day non-working classifier: decides which dates count as off-calendar.
/// </summary>
internal static class WorkingDayClassifier
{
    /// <summary>
    /// True when the calendar yields no working segments on <paramref name="day"/>'s whole
    /// day (no segments at all, or only segments with zero capacity).
    /// </summary>
    public static bool IsAllDayNonWorking(IWorkCalendarService calendar, DateTime day)
    {
        // Passes the date part only, which is also the cache key.
        var segments = calendar.GetResolvedSegments(day.Date);
        return segments.Count == 0 || segments.All(s => s.CapacityFactor <= 0);
    }

    /// <summary>
    /// A day is off only when ALL given calendars agree it is non-working; an empty set of
    /// calendars yields <c>false</c>.
    /// </summary>
    public static bool IsAllDayNonWorking(IEnumerable<IWorkCalendarService> calendars, DateTime day)
    {
        var any = false;
        foreach (var calendar in calendars)
        {
            any = true;
            // Stops at the first calendar that has working time, since one working calendar is
            // enough to make the day count as working.
            if (!IsAllDayNonWorking(calendar, day)) return false;
        }
        // Stays false when no calendars were given.
        return any;
    }
}
