/*
 * One item's plotted inventory line: its period values, quantity range and palette index, plus
 * flags for a violation and a hidden legend entry.
 */
namespace SyncGantt.Models;

public sealed class InventoryTrendSeries
{
    public InventoryItem Item { get; set; } = null!;
    public List<InventoryTrendValue> Values { get; set; } = [];
    public double MinQuantity { get; set; }
    public double MaxQuantity { get; set; }
    /// <summary>Stable palette position of the series.</summary>
    public int ColorIndex { get; set; }
    public bool HasViolation { get; set; }
    public bool IsLegendHidden { get; set; }
}
