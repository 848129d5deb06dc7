namespace SyncGantt.Models;

/// <summary>Vertical alignment of the progress bar within a task bar.</summary>
public enum ProgressBarAlignment
{
    Top,
    Middle,
    Bottom,
}
