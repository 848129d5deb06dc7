namespace SyncGantt.Models;

/// <summary>Resource property shown by a resource grid column.</summary>
public enum ResourceGridField
{
    Name,
    Code,
    Department,
    DivisionCode,
    DivisionName,
    Quantity,
    DisplayOrder,
    Capacity,
    StartDate,
    EndDate,
}
