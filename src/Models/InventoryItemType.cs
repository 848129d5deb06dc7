namespace SyncGantt.Models;

/// <summary>Kind of an inventory item.</summary>
public enum InventoryItemType
{
    Raw,
}
