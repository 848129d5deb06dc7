/*
 * Registers the core Gantt services as singletons, so each service provider holds one instance of
 * each. The calendar cache is built by a factory that wraps the same calendar service instance
 * resolved through IWorkCalendarService.
 */
using Microsoft.Extensions.DependencyInjection;

namespace SyncGantt.Services;

public static class GanttServiceRegistration
{
    public static IServiceCollection AddGanttCoreServices(this IServiceCollection services)
    {
        services.AddSingleton<IWorkCalendarService, WorkCalendarService>();
        // Register ICalendarServiceCache with a factory that wraps the registered WorkCalendarService
        services.AddSingleton<ICalendarServiceCache>(sp =>
        {
            // This cast requires IWorkCalendarService to resolve to WorkCalendarService; any other
            // registered implementation throws InvalidCastException.
            var calendarService = (WorkCalendarService)sp.GetRequiredService<IWorkCalendarService>();
            return new CalendarServiceCache(calendarService);
        });
        services.AddSingleton<ISchedulingService, SchedulingService>();
        services.AddSingleton<IDependencyService, DependencyService>();
        services.AddSingleton<ILaneCalculationService, LaneCalculationService>();
        services.AddSingleton<ITaskHierarchyService, TaskHierarchyService>();
        services.AddSingleton<ITaskRollupService, TaskRollupService>();
        return services;
    }
}
