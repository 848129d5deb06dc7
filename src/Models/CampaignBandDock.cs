using System.Text.Json.Serialization;

namespace SyncGantt.Models;

/// <summary>Where campaign bands sit relative to their owning resource row.</summary>
public enum CampaignBandDock
{
    /// <summary>
    /// Top is value 0, the default dock.
    /// </summary>
    Top,
    Bottom,
}
