using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Registers work calendars and maps resources (and through them tasks) to their calendar.
/// </summary>
public interface IResourceCalendarMapService
{
    void SetDefaultCalendar(WorkCalendar calendar);

    void RegisterCalendar(WorkCalendar calendar);

    void MapResource(int resourceId, string calendarId);

    void MapResource(Resource resource, string calendarId);

    WorkCalendar GetCalendarForTask(GanttTask task);

    WorkCalendar GetCalendarForResource(Resource resource);

    WorkCalendar GetCalendarForResourceId(int resourceId);

    IEnumerable<string> GetRegisteredCalendarIds();

    IReadOnlyDictionary<int, string> GetResourceMappings();

    bool TryGetCalendarById(string calendarId, out WorkCalendar calendar);

    void AutoMapResources(IEnumerable<Resource> resources);
}
