using SkiaSharp;

namespace SyncGantt.Utils;

/// <summary>
/// SKColor helpers: blending, WCAG relative luminance and conversion to System.Drawing.
/// </summary>
internal static class SKColorExtensions
{
    /// <summary>
    /// Mixes <paramref name="color"/> toward <paramref name="target"/> on every channel, alpha
    /// included: amount 0 keeps the color, 1 gives the target.
    /// </summary>
    public static SKColor Blend(this SKColor color, SKColor target, float amount)
    {
        float t = Math.Clamp(amount, 0f, 1f);
        return new SKColor(
            Mix(color.Red, target.Red, t),
            Mix(color.Green, target.Green, t),
            Mix(color.Blue, target.Blue, t),
            Mix(color.Alpha, target.Alpha, t));
    }

    /// <summary>Relative luminance (WCAG 2), 0 for black to 1 for white; alpha is ignored.</summary>
    public static float RelativeLuminance(this SKColor color)
    {
        return 0.2126f * Linear(color.Red) + 0.7152f * Linear(color.Green) + 0.0722f * Linear(color.Blue);
    }

    public static Color ToSystemColor(this SKColor color)
    {
        return Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);
    }

    private static byte Mix(byte from, byte to, float t) => (byte)MathF.Round(from + (to - from) * t);

    private static float Linear(byte channel)
    {
        float c = channel / 255f;
        return c <= 0.03928f ? c / 12.92f : MathF.Pow((c + 0.055f) / 1.055f, 2.4f);
    }
}
