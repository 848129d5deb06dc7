namespace SyncGantt.Models;

public sealed class InventoryTrendData
{
    public List<InventoryTrendSeries> Series { get; set; } = [];
    /// <summary>
    /// Y-axis bottom value of the chart.
    /// </summary>
    public double YAxisMin { get; set; }
    /// <summary>
    /// Y-axis top value; paired with YAxisMin for all series.
    /// </summary>
    public double YAxisMax { get; set; }
}
