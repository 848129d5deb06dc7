namespace SyncGantt.Models.Events;

/// <summary>What changed in the calendars.</summary>
public enum CalendarChangeKind
{
    Registered,
    DefaultApplied,
    ResourceMapped,
    ResourceBreaksRefreshed,
}
