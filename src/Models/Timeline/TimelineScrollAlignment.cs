namespace SyncGantt.Models.Timeline;

/// <summary>Where a date lands in the viewport when scrolled to.</summary>
public enum TimelineScrollAlignment
{
    Left,
    Center,
    Right,
}
