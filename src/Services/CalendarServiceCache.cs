/*
 * Keeps one WorkCalendarService per calendar id, with a default service seeded at construction and
 * always returned for the default calendar. GetOrCreate serves the default, then a cached entry,
 * and otherwise creates and stores a new service. The resolver factories send each task or
 * resource through the mapping service into GetOrCreate. UpdateDefault and Refresh give existing
 * services the new calendar through SetCalendar instead of replacing them, except where Refresh
 * finds an old id still pointing at the default.
 */
using SyncGantt.Models;

namespace SyncGantt.Services
{
    /// <summary>
    /// <see cref="ICalendarServiceCache"/>
    /// </summary>
    /// <param name="defaultService"></param>
    public class CalendarServiceCache: ICalendarServiceCache
    {
        private WorkCalendarService _defaultService;
        /// <summary>
        /// Ids that differ only in letter case share one entry. This matches the case-insensitive
        /// comparisons in IsDefaultCalendar and Refresh.
        /// </summary>
        private readonly Dictionary<string, WorkCalendarService> _cache =
            new(StringComparer.OrdinalIgnoreCase);
        public CalendarServiceCache(WorkCalendarService defaultService)
        {
            _defaultService = defaultService;
            // Seeding the default here lets TryGet find it by id before GetOrCreate has ever run.
            _cache[defaultService.Calendar.Id] = defaultService;
        }
        /// <summary>
        /// <see cref="ICalendarServiceCache.DefaultService"/> 
        /// </summary>
        public WorkCalendarService DefaultService => _defaultService;
        public IWorkCalendarService GetOrCreate(WorkCalendar calendar)
        {
            // Checked before the dictionary, so the default calendar's current id resolves to the
            // default even if another service was stored under that id.
            if (IsDefaultCalendar(calendar))
            {
                return _defaultService;
            }
            if (_cache.TryGetValue(calendar.Id, out var svc))
            {
                return svc;
            }
            var created = new WorkCalendarService(calendar);
            _cache[calendar.Id] = created;
            return created;
        }
        /// <summary>
        /// <see cref="ICalendarServiceCache.TryGet"/>
        /// </summary>
        /// <param name="calendarId"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        public bool TryGet(string calendarId, out IWorkCalendarService service)
        {
            if (_cache.TryGetValue(calendarId, out var concrete))
            {
                service = concrete;
                return true;
            }
            // On a miss the out value is null, so callers must check the return value.
            service = null!;
            return false;
        }
        /// <summary>
        /// <see cref="ICalendarServiceCache.UpdateDefault"/>
        /// </summary>
        /// <param name="calendar"></param>
        public void UpdateDefault(WorkCalendar calendar)
        {
            _defaultService.SetCalendar(calendar);
            // Any entry under the default's previous id is left in place and still points to the
            // default.
            _cache[calendar.Id] = _defaultService;
        }
        /// <summary>
        /// <see cref="ICalendarServiceCache.Refresh"/>
        /// </summary>
        /// <param name="calendar"></param>
        public void Refresh(WorkCalendar calendar)
        {
            ArgumentNullException.ThrowIfNull(calendar);
            if (string.Equals(calendar.Id, _defaultService.Calendar.Id, StringComparison.OrdinalIgnoreCase))
            {
                _defaultService.SetCalendar(calendar);
                _cache[calendar.Id] = _defaultService;
                return;
            }
            if (_cache.TryGetValue(calendar.Id, out var cached))
            {
                // Example: the default holds calendar A, and UpdateDefault moves it to B. The
                // entry for A still points to the default, so refreshing A gives A its own new
                // service.
                if (cached == _defaultService)
                {
                    // Cached default is stale; replace with a fresh service.
                    _cache[calendar.Id] = new WorkCalendarService(calendar);
                    return;
                }

                cached.SetCalendar(calendar);
                return;
            }
            _cache[calendar.Id] = new WorkCalendarService(calendar);
        }
        private bool IsDefaultCalendar(WorkCalendar calendar)
        {
            // The reference check is a quick match. The id comparison catches a different instance
            // of the default calendar.
            return ReferenceEquals(calendar, _defaultService.Calendar) ||
                   string.Equals(calendar.Id, _defaultService.Calendar.Id, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// <see cref="ICalendarServiceCache.CreateResolver"/>
        /// </summary>
        /// <param name="mapService"></param>
        /// <returns></returns>
        public Func<GanttTask, IWorkCalendarService> CreateResolver(ResourceCalendarMapService mapService) =>
            task =>
            {
                // The calendar is mapped again on every call, so the mapping in effect at call
                // time decides which cached service is returned.
                var resolvedCalendar = mapService.GetCalendarForTask(task);
                return GetOrCreate(resolvedCalendar);
            };
        public Func<Resource, IWorkCalendarService> CreateResourceResolver(ResourceCalendarMapService mapService) =>
            resource =>
            {
                var resolvedCalendar = mapService.GetCalendarForResource(resource);
                return GetOrCreate(resolvedCalendar);
            };
    }
}
