using SyncGantt.Models;

namespace SyncGantt.Services
{
    /// <summary>
    /// Builds the distinct <see cref="IWorkCalendarService"/> set that should
    /// cover work intervals on a collapsed (resource-focused) canvas, so a
    /// calendar bound to a resource with no tasks still contributes its
    /// non-work intervals to the combined highlight.
    ///
    /// Calendars come from <see cref="ResourceCalendarMapService.GetCalendarForResource"/>
    /// and are shared through the cache, keyed by calendar id — never by
    /// display name, so two resources with the same name and different
    /// calendars stay correctly separated.
    /// </summary>
    internal static class CollapsedCalendarSetResolver
    {
        /// <summary>
        /// Walk the visible resources first (so a resource with zero tasks
        /// still contributes its calendar), then each task's first assigned
        /// resource as a fallback for any calendar that no visible resource
        /// covers. Returns a duplicate-free list, never empty — falls back to
        /// the cache's default service when nothing resolves.
        /// </summary>
        public static IReadOnlyList<IWorkCalendarService> Resolve(
            IEnumerable<Resource> resources,
            IEnumerable<GanttTask> tasks,
            ResourceCalendarMapService mapService,
            ICalendarServiceCache cache)
        {
            ArgumentNullException.ThrowIfNull(mapService);
            ArgumentNullException.ThrowIfNull(cache);

            // A null resources argument is treated as empty rather than throwing; only mapService
            // and cache are required.
            var resourceList = resources as IReadOnlyList<Resource> ?? resources?.ToList() ?? new List<Resource>();
            var result = new List<IWorkCalendarService>();
            var seen = new HashSet<IWorkCalendarService>();
            // Stays null when no non-null resource is given, which tells ResolveTaskCalendar to
            // skip the list lookup.
            Dictionary<int, Resource>? resourceById = null;
            foreach (var resource in resourceList)
            {
                if (resource == null)
                {
                    continue;
                }
                resourceById ??= new Dictionary<int, Resource>();
                // TryAdd keeps the first resource seen for a duplicate id, matching the order the
                // caller supplied.
                resourceById.TryAdd(resource.Id, resource);
                AppendIfNew(cache.GetOrCreate(mapService.GetCalendarForResource(resource)));
            }
            // Task calendars are appended after all resource calendars, so the result order is
            // resources first, then tasks' extra calendars.
            foreach (var task in tasks ?? Array.Empty<GanttTask>())
            {
                if (task == null)
                {
                    continue;
                }
                AppendIfNew(ResolveTaskCalendar(task, mapService, cache, resourceById));
            }
            // Only reachable when both inputs are empty or all null; a task without allocations
            // already contributes the default service.
            if (result.Count == 0)
            {
                result.Add(cache.DefaultService);
            }
            return result;

            void AppendIfNew(IWorkCalendarService svc)
            {
                // Deduplicates by service instance; this equals dedupe by calendar id because the
                // cache hands out one service per id.
                if (seen.Add(svc))
                {
                    result.Add(svc);
                }
            }
        }

        /// <summary>
        /// Resolve the working calendar for a task from its first assigned
        /// resource. Prefers the loaded <see cref="ResourceAllocation.Resource"/>
        /// when it is set; otherwise looks up <c>allocation.ResourceId</c>
        /// in the caller-supplied resource list; finally falls back to an
        /// id-keyed lookup. A task without any allocation gets the cache's
        /// default service.
        /// </summary>
        private static IWorkCalendarService ResolveTaskCalendar(
            GanttTask task,
            ResourceCalendarMapService mapService,
            ICalendarServiceCache cache,
            Dictionary<int, Resource>? resourcesById)
        {
            // Only the first allocation decides the calendar; other assigned resources are
            // ignored.
            var firstAllocation = task.ResourceAllocations.FirstOrDefault();
            if (firstAllocation == null)
            {
                return cache.DefaultService;
            }
            if (firstAllocation.Resource is { } loaded)
            {
                return cache.GetOrCreate(mapService.GetCalendarForResource(loaded));
            }
            if (resourcesById != null && resourcesById.TryGetValue(firstAllocation.ResourceId, out var resource))
            {
                return cache.GetOrCreate(mapService.GetCalendarForResource(resource));
            }

            // Last resort for an allocation whose resource is neither loaded nor in the visible
            // list.
            return cache.GetOrCreate(mapService.GetCalendarForResourceId(firstAllocation.ResourceId));
        }
    }
}
