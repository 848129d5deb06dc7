/*
 * Maps each dependency-line state to a light-theme stroke color, width and optional dash pattern,
 * where a null dash means a solid line.
 */
using SkiaSharp;

namespace SyncGantt.Models;

public readonly record struct DepLineStateStyle(
    SKColor Color,
    float Width,
    float[]? Dash);

public static class DepLineStatePresets
{
    /// <summary>
    /// Only Violation is dashed, with the stroke alternating 4 units drawn and 3 units skipped.
    /// </summary>
    public static readonly Dictionary<DepLineState, DepLineStateStyle> Light = new()
    {
        [DepLineState.Default] = new(SKColor.Parse("#9AA0AC"), 1.25f, null),
        [DepLineState.Hover] = new(SKColor.Parse("#2A56E8"), 1.75f, null),
        [DepLineState.Selected] = new(SKColor.Parse("#1F43BE"), 1.75f, null),
        [DepLineState.Violation] = new(SKColor.Parse("#C84342"), 1.25f, new float[] { 4f, 3f })
    };
}
