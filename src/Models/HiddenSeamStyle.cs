namespace SyncGantt.Models;

using System.Drawing;

/// <summary>
/// Visual treatment for a hidden session boundary.
/// </summary>
/// <param name="Color">Seam line color.</param>
/// <param name="StrokeWidth">Seam line width in device pixels.</param>
/// <param name="IsDashed">Whether to use a dashed outline pattern.</param>
/// <param name="DashLength">Dash segment length in pixels (only when
/// <paramref name="IsDashed"/> is true).</param>
/// <param name="DashGap">Gap between dash segments in pixels (only when
/// <paramref name="IsDashed"/> is true).</param>
public record HiddenSeamStyle(
    Color Color,
    float StrokeWidth = 1f,
    bool IsDashed = false,
    float DashLength = 6f,
    float DashGap = 4f);
