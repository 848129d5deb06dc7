namespace SyncGantt.Models;

/// <summary>
/// Snapping options of a task drag.
/// </summary>
public sealed class DragSnapSettings
{
    /// <summary>Whether a dragged bar snaps to the end of a predecessor near it.</summary>
    public bool SnapToPredecessor { get; set; }

    /// <summary>Snap distance in pixels. Zero or less turns predecessor snapping off.</summary>
    public int SnapThresholdPixels { get; set; } = 10;

    /// <summary>Whether the dragged bar preview snaps to the row under the pointer.</summary>
    public bool SnapToRow { get; set; }

    /// <summary>A copy of this instance.</summary>
    public DragSnapSettings Clone()
    {
        return (DragSnapSettings)this.MemberwiseClone();
    }
}
