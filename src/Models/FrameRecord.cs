namespace SyncGantt.Services;

/// <summary>Render timings of one frame, in milliseconds, kept by <see cref="FrameProfiler"/>.</summary>
public struct FrameRecord
{
    /// <summary>Session time at the start of the frame.</summary>
    public long Timestamp { get; set; }
    public double TotalMs { get; set; }
    public double BaseLayerMs { get; set; }
    public double HeaderMs { get; set; }
    public double TasksMs { get; set; }
    public double OverlayMs { get; set; }

    /// <summary>The base layer was rebuilt in full this frame.</summary>
    public bool BaseLayerRebuilt { get; set; }

    /// <summary>The base layer was updated incrementally this frame.</summary>
    public bool BaseLayerIncremental { get; set; }
}
