namespace SyncGantt.Models;

/// <summary>Horizontal alignment of a caption inside its box.</summary>
public enum TaskCaptionHorizontalAlignment
{
    Left,
    Center,
    Right,
}
