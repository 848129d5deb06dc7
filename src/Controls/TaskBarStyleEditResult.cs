using Models = SyncGantt.Models;

namespace SyncGantt.Controls;

/// <summary>
/// TaskBar 樣式編輯結果：編輯後的樣式、選定的填色模式與各顏色覆寫，
/// 以及是否將樣式重設回全域設定。
/// </summary>
public sealed record TaskBarStyleEditResult(
    Models.TaskBarStyle Style,
    Models.BarFillMode? Mode,
    SkiaSharp.SKColor? BodyColor,
    SkiaSharp.SKColor? ProgressColor,
    SkiaSharp.SKColor? StripeColor,
    bool ResetStyleToGlobal = false);
