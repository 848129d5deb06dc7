/*
 * Holds changeable display settings for summary bars, with colors, a bar height taken from the
 * shared constants and on/off switches for each bar part.
 */
using SkiaSharp;

namespace SyncGantt.Models;

public sealed class SummaryBarStyle
{
    public SKColor BarColor { get; set; } = SKColor.Parse("#2A2F38");
    public SKColor ProgressColor { get; set; } = SKColor.Parse("#3D6BFF");
    public float BarHeight { get; set; } = GanttConstants.SummaryBarHeight;
    public bool ShowEndCaps { get; set; } = true;
    public bool ShowProgress { get; set; } = true;
    public bool ShowCaption { get; set; } = true;
    public bool ShowExpandToggle { get; set; } = true;

    /// <summary>
    /// Each read builds a new instance, so changing it never affects other users of Default.
    /// </summary>
    public static SummaryBarStyle Default => new();

    /// <summary>
    /// Copies every property by hand, so any property added later must be listed here or the copy
    /// keeps its default.
    /// </summary>
    public SummaryBarStyle Clone() => new()
    {
        BarColor = BarColor,
        ProgressColor = ProgressColor,
        BarHeight = BarHeight,
        ShowEndCaps = ShowEndCaps,
        ShowProgress = ShowProgress,
        ShowCaption = ShowCaption,
        ShowExpandToggle = ShowExpandToggle
    };
}
