/*
 * A used quantity of one human resource, matched by its code, at a point in time.
 */
namespace SyncGantt.Models;

public sealed class HumanResourceUsagePoint
{
    public string HumanResourceCode { get; set; } = string.Empty;
    public DateTime Time { get; set; }
    public double Quantity { get; set; }
}
