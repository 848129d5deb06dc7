/*
 * Describes a dated guide line's color, stroke and label, with GetDashPattern turning the dash
 * style into an interval array.
 */
namespace SyncGantt.Models;

using SkiaSharp;

/// <summary>
/// Represents a vertical guide line in the editor, drawn across the chart's full height.
/// </summary>
public sealed class GuideLine
{
    public SKColor Color { get; set; } = SKColor.Parse("#3D6BFF");
    public GuideLineDashStyle DashStyle { get; set; } = GuideLineDashStyle.Dashed;
    public float StrokeWidth { get; set; } = 1f;
    public DateTime Date { get; set; }
    public string? Label { get; set; }
    public GuideLineLabelSide LabelSide { get; set; }
    public float DashLength { get; set; } = GanttConstants.GuideLineDashLength;
    public float DashGap { get; set; } = GanttConstants.GuideLineDashGap;

    /// <summary>
    /// Intervals alternate drawn and skipped lengths. Dashed gives dash then gap, and DashDot adds
    /// a 1-unit dot and a second gap. Dotted uses fixed 2-unit marks with the configured gap, and
    /// any other style returns null.
    /// </summary>
    public float[]? GetDashPattern() => DashStyle switch
    {
        GuideLineDashStyle.Dashed => new[] { DashLength, DashGap },
        GuideLineDashStyle.DashDot => new[] { DashLength, DashGap, 1f, DashGap },
        GuideLineDashStyle.Dotted => new[] { 2f, DashGap },
        _ => null
    };
}
