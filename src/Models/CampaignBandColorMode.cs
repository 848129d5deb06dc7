using System.Text.Json.Serialization;

namespace SyncGantt.Models;

/// <summary>How campaign continuity bands are colored.</summary>
public enum CampaignBandColorMode
{
    /// <summary>
    /// Solid is value 0, so an unset mode uses one color.
    /// </summary>
    Solid,
    PerCampaign,
}
