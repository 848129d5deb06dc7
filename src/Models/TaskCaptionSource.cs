namespace SyncGantt.Models;

/// <summary>Task field shown by a caption or tooltip item; the names are also the template tokens ({Name} ...).</summary>
public enum TaskCaptionSource
{
    Name,
    Status,
    Progress,
    StartDate,
    EndDate,
    Duration,
    Priority,
    Description,
    EffortHours,
    Mode,
    WorkingDuration,
}
