namespace SyncGantt.Models;

/// <summary>How a task selection changed.</summary>
public enum SelectionChangeType
{
    Single,
    Clear,
    Toggle,
    Range,
    SelectAll,
}
