/*
 * Gives schedule code one calendar's time arithmetic. TaskScheduleCalculator ends tasks through
 * AddEffortHours or AddWorkingDuration, while task moves and drag previews place starts through
 * the MoveTo and Snap methods.
 */
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Working-time arithmetic over one <see cref="WorkCalendar"/>: working segments per date,
/// snapping, effort hours and working durations.
/// </summary>
public interface IWorkCalendarService
{
    WorkCalendar Calendar { get; }

    void SetCalendar(WorkCalendar calendar);

    CalendarExceptionType? GetDateType(DateTime date);

    IReadOnlyList<ResolvedWorkSegment> GetResolvedSegments(DateTime date);

    bool IsWorking(DateTime dt);

    DateTime SnapToNextWorking(DateTime dt);

    /// <summary>
    /// TaskMovementCoordinator calls this for a positive offset and MoveToPreviousWorking for a
    /// negative one.
    /// </summary>
    DateTime MoveToNextWorking(DateTime from, TimeSpan offset);

    DateTime MoveToPreviousWorking(DateTime from, TimeSpan offset);

    DateTime AddEffortHours(DateTime start, double effortHours);

    double GetEffortHoursBetween(DateTime start, DateTime end);

    DateTime AddWorkingDuration(DateTime start, TimeSpan workingDuration);

    TimeSpan GetWorkingDuration(DateTime start, DateTime end);

    IReadOnlyList<(DateTime Start, DateTime End)> GetNonWorkingPeriods(DateTime rangeStart, DateTime rangeEnd);
}
