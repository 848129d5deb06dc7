namespace SyncGantt.Models;

/// <summary>Vertical alignment of a caption inside its box.</summary>
public enum TaskCaptionVerticalAlignment
{
    Top,
    Center,
    Bottom,
}
