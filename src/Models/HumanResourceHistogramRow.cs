namespace SyncGantt.Models;

public sealed class HumanResourceHistogramRow
{
    public HumanResource HumanResource { get; set; } = null!;
    /// <summary>
    /// Step segments of this row's usage over time.
    /// </summary>
    public List<AuxStepSegment> Segments { get; set; } = [];
    public double MaxUsage { get; set; }
    /// <summary>Stable palette index of the row.</summary>
    public int ColorIndex { get; set; }
    /// <summary>Per-row legend visibility.</summary>
    public bool IsLegendHidden { get; set; }
}
