namespace SyncGantt.Models;

public sealed class HumanResourceHistogramData
{
    public List<HumanResourceHistogramRow> Rows { get; set; } = [];
    /// <summary>The one Y-axis ceiling shared by every row's plot area.</summary>
    public double SharedYAxisMax { get; set; }
}
