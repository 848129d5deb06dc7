using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Shares one <see cref="IWorkCalendarService"/> per calendar id, with the default calendar's
/// service always at hand.
/// </summary>
public interface ICalendarServiceCache
{
    /// <summary>
    /// The service of the default calendar.
    /// </summary>
    WorkCalendarService DefaultService { get; }

    IWorkCalendarService GetOrCreate(WorkCalendar calendar);

    /// <summary>
    /// Finds the cached service of a calendar id without creating one.
    /// </summary>
    bool TryGet(string calendarId, out IWorkCalendarService service);

    /// <summary>
    /// Replaces the default calendar in place; resolvers created earlier keep returning its service.
    /// </summary>
    void UpdateDefault(WorkCalendar calendar);

    /// <summary>
    /// Pushes a changed calendar into its cached service.
    /// </summary>
    void Refresh(WorkCalendar calendar);

    Func<GanttTask, IWorkCalendarService> CreateResolver(ResourceCalendarMapService mapService);

    Func<Resource, IWorkCalendarService> CreateResourceResolver(ResourceCalendarMapService mapService);
}
