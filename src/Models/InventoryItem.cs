/*
 * Identifies one inventory item by code and name, with its type defaulting to Raw and the item
 * active by default.
 */
namespace SyncGantt.Models;

public sealed class InventoryItem
{
    public string ItemCode { get; set; } = string.Empty;
    public string ItemName { get; set; } = string.Empty;
    public InventoryItemType ItemType { get; set; } = InventoryItemType.Raw;
    public bool IsActive { get; set; } = true;
}
