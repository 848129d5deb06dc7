namespace SyncGantt.Models;

/// <summary>A column of an aux chart that covers one time period.</summary>
public interface IAuxChartColumn
{
    DateTime PeriodStart { get; }
    DateTime PeriodEnd { get; }
}
