/*
 * Collapsed working-time scale with no spacer between intervals, built from one calendar or
 * several.
 */
using SyncGantt.Services;

namespace SyncGantt.Models.Timeline;

public sealed class CollapsedWorkingTimelineScale : CollapsedTimelineScaleBase
{
    public CollapsedWorkingTimelineScale(IWorkCalendarService calendar)
        : base(calendar)
    {
    }

    public CollapsedWorkingTimelineScale(IEnumerable<IWorkCalendarService> calendars)
        : base(calendars)
    {
    }
}
