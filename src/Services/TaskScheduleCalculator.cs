using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// The end-date rules per <see cref="SchedulingMode"/>, shared by
/// <see cref="SchedulingService.Recalculate"/>, schedule propagation and the drag preview, so a
/// preview shows the dates a commit will give.
/// </summary>
public static class TaskScheduleCalculator
{
    /// <summary>
    /// End of a task starting at <paramref name="start"/>. Manual keeps its wall-clock
    /// <paramref name="duration"/>, and a zero duration (a milestone) ends where it starts;
    /// EffortBased walks <paramref name="effortHours"/> through the calendar, every other mode
    /// walks <paramref name="workingDuration"/>.
    /// </summary>
    public static DateTime ComputeEndDate(
        SchedulingMode mode,
        DateTime start,
        TimeSpan duration,
        double effortHours,
        TimeSpan workingDuration,
        IWorkCalendarService calendar)
    {
        if (mode == SchedulingMode.Manual || duration == TimeSpan.Zero)
            return start + duration;

        return mode == SchedulingMode.EffortBased
            ? calendar.AddEffortHours(start, effortHours)
            : calendar.AddWorkingDuration(start, workingDuration);
    }

    /// <summary>
    /// Span a task dragged to <paramref name="rawStart"/> gets on commit: a Manual task (or any
    /// task without a calendar) keeps its original span; other modes snap the start to working
    /// time and take their end from <see cref="ComputeEndDate"/>.
    /// </summary>
    public static (DateTime Start, DateTime End) ComputePreview(
        SchedulingMode mode,
        DateTime rawStart,
        DateTime originalStart,
        DateTime originalEnd,
        double effortHours,
        TimeSpan workingDuration,
        IWorkCalendarService? calendar)
    {
        var duration = originalEnd - originalStart;
        if (mode == SchedulingMode.Manual || calendar == null)
            return (rawStart, rawStart + duration);

        var start = calendar.SnapToNextWorking(rawStart);
        return (start, ComputeEndDate(mode, start, duration, effortHours, workingDuration, calendar));
    }

    /// <summary>
    /// Span of a Manual task that follows the calendar: it starts at <paramref name="rawStart"/>
    /// and ends after <paramref name="workingDuration"/> of working time on
    /// <paramref name="calendar"/> (wall-clock time when there is no calendar).
    /// </summary>
    public static (DateTime Start, DateTime End) ComputeCalendarFollowingPreview(
        DateTime rawStart,
        TimeSpan workingDuration,
        IWorkCalendarService? calendar)
    {
        if (calendar == null)
            return (rawStart, rawStart + workingDuration);

        return (rawStart, calendar.AddWorkingDuration(rawStart, workingDuration));
    }
}
