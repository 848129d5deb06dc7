namespace SyncGantt.Models;

/// <summary>
/// Default is value 0; Violation is the last member.
/// </summary>
public enum DepLineState
{
    Default,
    Hover,
    Selected,
    Violation
}
