namespace SyncGantt.Components;

/// <summary>Whether a campaign band segment starts a campaign or continues one.</summary>
internal enum CampaignBandKind
{
    /// <summary>
    /// Start is value 0, so an unset kind reads as Start.
    /// </summary>
    Start,
    Continue,
}
