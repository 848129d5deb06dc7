namespace SyncGantt.Components;

/// <summary>
/// Pixel-grid math for rasterizing stroked outlines as CRISP, not smooth.
/// <para>A stroke of odd integral width must be centred on a half-integer coordinate; an even
/// width on a whole pixel. <see cref="TrySnap"/> computes that position.</para>
/// </summary>
internal static class CrispLineMath
{
    /// <summary>Stroke widths this close to an integer count as integral.</summary>
    private const float IntegralTolerance = 0.001f;

    /// <summary>
    /// Snaps <paramref name="value"/> to the pixel-grid position that keeps a stroke of width
    /// <paramref name="strokeWidth"/> crisp. Returns false (leaving <paramref name="snapped"/>
    /// equal to <paramref name="value"/>) for strokes that must stay anti-aliased — hairlines
    /// (width &lt; 1) and non-integral widths such as 1.5px.
    /// </summary>
    public static bool TrySnap(float value, float strokeWidth, out float snapped)
    {
        snapped = value;
        // The negated test also sends NaN down the anti-aliased path.
        if (!(strokeWidth >= 1f)) return false;
        float rounded = MathF.Round(strokeWidth);
        if (MathF.Abs(strokeWidth - rounded) > IntegralTolerance) return false;
        // Even width: the centre sits on a whole pixel. Odd width: the centre sits on a
        // pixel's (.5) centre so the stroke covers whole pixels.
        snapped = ((int)rounded & 1) == 1
            ? MathF.Floor(value) + 0.5f
            : MathF.Round(value);
        return true;
    }
}
