using SkiaSharp;

namespace SyncGantt.Models;

/// <summary>
/// 캠페인 강조의 표시·배치·색상 설정.
/// 컬러 모드가 단일색이면 <c>SolidColor</c>를 쓴다.
/// </summary>
public sealed class CampaignHighlightSettings
{
    /// <summary>
    /// Highlighting is off by default.
    /// </summary>
    public bool Enabled { get; set; } = false;

    /// <summary>
    /// Used only when ColorMode selects a single colour.
    /// </summary>
    public SKColor SolidColor { get; set; } = SKColor.Parse("#8EB7D2");

    public CampaignBandDock Dock { get; set; }

    public CampaignBandColorMode ColorMode { get; set; }

    public static CampaignHighlightSettings Default => new();

    /// <summary>
    /// This is a shallow copy. Every member is a value type or an enum, so the copy is independent.
    /// </summary>
    public CampaignHighlightSettings Clone() => (CampaignHighlightSettings)MemberwiseClone();
}
