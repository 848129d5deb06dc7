namespace SyncGantt.Models;

/// <summary>Value axis scale of the inventory trend chart.</summary>
public enum InventoryValueScale
{
    Linear,
    Log,
}
