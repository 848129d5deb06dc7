namespace SyncGantt.Services;

/// <summary>
/// Registers work calendars and maps resources (and through them tasks) to their calendar.
/// </summary>
public interface IResourceCalendarMapService
{
}
