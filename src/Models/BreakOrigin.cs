namespace SyncGantt.Models;

/// <summary>
/// Where a work-window break comes from. Calendar holds the assigned work calendar's own rests;
/// Supplied holds breaks the host supplies outside (and layered with) the calendar.
/// </summary>
public enum BreakOrigin
{
    /// <summary>
    /// Supplied is value 0, so an unset origin reads as Supplied.
    /// </summary>
    Supplied,
    Calendar,
}
