namespace SyncGantt.Models;

/// <summary>How a task's end and effort are recalculated: Manual not at all, EffortBased from the effort hours, FixedDuration and FixedWorking from the working duration.</summary>
public enum SchedulingMode
{
    Manual,
    EffortBased,
    FixedDuration,
    FixedWorking,
}
