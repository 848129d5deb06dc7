namespace SyncGantt.Models;

/// <summary>Where a task caption is drawn relative to its bar.</summary>
public enum TaskCaptionPlacement
{
    /// <summary>
    /// Inside is value 0, so an unset placement reads as Inside.
    /// </summary>
    Inside,
    OutsideRight,
    OutsideLeft,
    None,
}
