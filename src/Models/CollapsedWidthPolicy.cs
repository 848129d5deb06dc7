namespace SyncGantt.Models;

/// <summary>How a non-working-day header tier yields width as working time outgrows pixels.</summary>
public enum CollapsedWidthPolicy
{
    /// <summary>Day-width invariant: the collapsed cap rides with working-hour growth.</summary>
    KeepDayWidth,

    /// <summary>Working-hour-width invariant: the collapsed cap shrinks so a working hour stays pixel-proportional.</summary>
    KeepWorkingHourWidth,
}
