/*
 * Carries one period's value, its capacity and an overload flag as an aux chart column.
 */
namespace SyncGantt.Models;

public sealed class AuxStepSegment : IAuxChartColumn
{
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public double Value { get; set; }
    public double Capacity { get; set; }
    public bool IsOverloaded { get; set; }
}
