/*
 * One period's inventory quantity between PeriodStart and PeriodEnd, with a violation flag,
 * exposed as an auxiliary chart column.
 */
namespace SyncGantt.Models;

public sealed class InventoryTrendValue : IAuxChartColumn
{
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public double Quantity { get; set; }
    public bool IsViolation { get; set; }
}
