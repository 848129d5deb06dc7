namespace SyncGantt.Controls;

/// <summary>
/// Which auxiliary chart is shown. The values are stored as raw integers,
/// so new modes append.
/// </summary>
public enum AuxChartMode
{
    /// <summary>
    /// ResourceHistogram is value 0, the mode an unset field gets.
    /// </summary>
    ResourceHistogram,
    SCurve,
    ResourceUsageGrid,
    SubResourceHistogram,
    HumanResourceHistogram,
    InventoryTrend,
}
