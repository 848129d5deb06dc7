/*
 * Keeps a case-insensitive registry of work calendars keyed by calendar Id, plus a table from
 * resource Id to calendar Id, and answers which calendar a task or resource is scheduled on. A
 * lookup tries the resource's own CalendarId, then the mapping table, then the current default.
 * Any Id that was never registered falls back to the default instead of failing. Calendars must
 * therefore be registered before a mapping or CalendarId can resolve to them.
 */
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// 리소스 캘린더 매핑 서비스 구현
/// </summary>
public class ResourceCalendarMapService : IResourceCalendarMapService
{
    /// <summary>
    /// Replaced by SetDefaultCalendar; an earlier default stays registered under its Id.
    /// </summary>
    private WorkCalendar _default;
    private readonly Dictionary<string, WorkCalendar> _calendars = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Ids stored here are not checked against the registry; an unregistered one resolves to the
    /// default at lookup.
    /// </summary>
    private readonly Dictionary<int, string> _resourceToCalendarId = new();

    public ResourceCalendarMapService(WorkCalendar defaultCalendar)
    {
        _default = defaultCalendar;
        _calendars[defaultCalendar.Id] = defaultCalendar;
    }

    public void SetDefaultCalendar(WorkCalendar calendar)
    {
        _default = calendar;
        _calendars[calendar.Id] = calendar;
    }

    public void RegisterCalendar(WorkCalendar calendar)
    {
        _calendars[calendar.Id] = calendar;
    }

    public void MapResource(int resourceId, string calendarId)
    {
        _resourceToCalendarId[resourceId] = calendarId;
    }

    public void MapResource(Resource resource, string calendarId)
    {
        _resourceToCalendarId[resource.Id] = calendarId;
        // Also writes the Id onto the resource, so GetCalendarForResource finds it in its first
        // check.
        resource.CalendarId = calendarId;
    }

    public WorkCalendar GetCalendarForTask(GanttTask task)
    {
        // 작업에 할당된 리소스 중 첫 번째의 캘린더 사용
        var firstAllocation = task.ResourceAllocations.FirstOrDefault();
        // Only the first allocation counts. A task with no allocations, or whose first allocation
        // has no Resource, gets the default.
        if (firstAllocation?.Resource != null)
        {
            return GetCalendarForResource(firstAllocation.Resource);
        }

        return _default;
    }

    public WorkCalendar GetCalendarForResource(Resource resource)
    {
        // The resource's own CalendarId wins over the mapping table when both name registered
        // calendars.
        if (!string.IsNullOrWhiteSpace(resource.CalendarId) &&
            _calendars.TryGetValue(resource.CalendarId, out var byResource))
        {
            return byResource;
        }

        if (_resourceToCalendarId.TryGetValue(resource.Id, out var calId) &&
            _calendars.TryGetValue(calId, out var cal))
        {
            return cal;
        }

        return _default;
    }

    public WorkCalendar GetCalendarForResourceId(int resourceId)
    {
        if (_resourceToCalendarId.TryGetValue(resourceId, out var calId) &&
            _calendars.TryGetValue(calId, out var cal))
        {
            return cal;
        }

        return _default;
    }

    public IEnumerable<string> GetRegisteredCalendarIds()
    {
        return _calendars.Keys.OrderBy(k => k).ToList();
    }

    public IReadOnlyDictionary<int, string> GetResourceMappings()
    {
        return new Dictionary<int, string>(_resourceToCalendarId);
    }

    public bool TryGetCalendarById(string calendarId, out WorkCalendar calendar)
    {
        return _calendars.TryGetValue(calendarId, out calendar!);
    }

    /// <summary>
    /// 리소스 목록의 CalendarId를 기반으로 자동 매핑
    /// </summary>
    public void AutoMapResources(IEnumerable<Resource> resources)
    {
        foreach (var resource in resources)
        {
            if (!string.IsNullOrWhiteSpace(resource.CalendarId) && _calendars.ContainsKey(resource.CalendarId))
            {
                MapResource(resource.Id, resource.CalendarId);
            }
        }
    }
}
