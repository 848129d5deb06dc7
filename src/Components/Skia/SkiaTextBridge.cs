/*
 * Draws and measures text with Skia for GDI+ callers. Each draw renders into a reusable
 * premultiplied GDI+ bitmap whose locked pixels back a Skia surface, then copies that region onto
 * the caller's Graphics. Fonts arrive as a GDI+ Font or a resolved style and are reduced to a
 * family, weight and italic key. Each key is resolved once through GanttFonts into a cached
 * typeface. One SKPaint is reconfigured before every measure or draw, so calls on one instance
 * must not run concurrently. Dispose releases the paint, the bitmap and every cached typeface.
 */
using System.Drawing.Imaging;
using SkiaSharp;
using SyncGantt.Utils;
using FaceKey = (string Family, int Weight, bool Italic);

namespace SyncGantt.Components.Skia;

/// <summary>
/// Bridges DataGridView's GDI+ Graphics/Font contract to Skia text without exposing SK types to callers.
/// Font/typeface resolution remains in GanttFonts; this type owns only text preparation and blending.
/// </summary>
internal sealed class SkiaTextBridge : IDisposable
{
    /// <summary>
    /// Family names are read under the English (United States) locale, so the prefix checks below
    /// see the same name whatever the system language.
    /// </summary>
    private const int EnglishUnitedStatesLcid = 1033;
    /// <summary>
    /// Horizontal skew used to slant glyphs when italic was requested but the resolved typeface is
    /// upright.
    /// </summary>
    private const float SyntheticItalicSkew = -0.25f;

    private readonly SKPaint _paint = new()
    {
        IsAntialias = true,
        SubpixelText = true
    };
    /// <summary>
    /// Resolved typefaces keyed by family, weight and italic; entries live until Dispose.
    /// </summary>
    private readonly Dictionary<FaceKey, SKTypeface> _typefaces = new();
    /// <summary>
    /// Scratch bitmap shared by every Draw call; it only grows.
    /// </summary>
    private Bitmap _gdiBitmap;
    private bool _disposed;

    /// <summary>
    /// Compatibility adapter for call sites that hold a GDI+ Font.
    /// </summary>
    public void DrawText(
        Graphics graphics,
        string text,
        Rectangle bounds,
        Font gdiFont,
        Color color,
        ContentAlignment alignment = ContentAlignment.MiddleLeft,
        bool ellipsis = true)
    {
        // Converts the Font to a face key and a pixel size, then joins the shared Draw path.
        Draw(graphics, text, bounds, FaceKeyFor(gdiFont), SizeInPixels(gdiFont), color, alignment, ellipsis);
    }

    public void DrawText(
        Graphics graphics,
        string text,
        Rectangle bounds,
        in ResolvedFontStyle style,
        float textSizePx,
        Color color,
        ContentAlignment alignment = ContentAlignment.MiddleLeft,
        bool ellipsis = true)
    {
        Draw(graphics, text, bounds, FaceKeyFor(style), textSizePx, color, alignment, ellipsis);
    }

    /// <summary>
    /// Height uses the paint's FontSpacing per line.
    /// </summary>
    public SizeF MeasureText(string text, Font gdiFont)
    {
        return Measure(text, FaceKeyFor(gdiFont), SizeInPixels(gdiFont));
    }

    public SizeF MeasureText(string text, in ResolvedFontStyle style, float textSizePx)
    {
        return Measure(text, FaceKeyFor(style), textSizePx);
    }

    /// <summary>
    /// The weight is read from the resolved typeface, so it reports what was actually found, which
    /// may differ from the weight requested.
    /// </summary>
    internal (string Family, int Weight) ResolveFace(Font gdiFont)
    {
        FaceKey key = FaceKeyFor(gdiFont);
        return (key.Family, GetTypeface(key).FontWeight);
    }

    internal int CachedTypefaceCount => _typefaces.Count;

    internal static int GdiTextMargin(Font font)
    {
        // One sixth of the font's line height, rounded up: Height 16 gives 3.
        return (int)MathF.Ceiling(font.Height / 6f);
    }

    internal static ContentAlignment ToContentAlignment(
        DataGridViewContentAlignment alignment,
        bool rightToLeft)
    {
        // NotSet becomes MiddleLeft; other values are cast directly because the two enums share
        // the same numeric values.
        var result = alignment == DataGridViewContentAlignment.NotSet
            ? ContentAlignment.MiddleLeft
            : (ContentAlignment)alignment;
        if (!rightToLeft) return result;

        // Right-to-left mirrors left and right; centered values pass through unchanged.
        return result switch
        {
            ContentAlignment.TopLeft => ContentAlignment.TopRight,
            ContentAlignment.MiddleLeft => ContentAlignment.MiddleRight,
            ContentAlignment.BottomLeft => ContentAlignment.BottomRight,
            ContentAlignment.TopRight => ContentAlignment.TopLeft,
            ContentAlignment.MiddleRight => ContentAlignment.MiddleLeft,
            ContentAlignment.BottomRight => ContentAlignment.BottomLeft,
            _ => result
        };
    }

    private static FaceKey FaceKeyFor(Font gdiFont)
    {
        string family = gdiFont.FontFamily.GetName(EnglishUnitedStatesLcid);
        if (string.IsNullOrWhiteSpace(family)) family = gdiFont.FontFamily.Name;
        // A family name carrying a SemiBold or Medium suffix maps to the base family at that
        // weight, 600 or 500.
        string skFamily = family;
        int weight = (int)SKFontStyleWeight.Normal;
        if (family.StartsWith("Pretendard", StringComparison.OrdinalIgnoreCase))
        {
            skFamily = "Pretendard";
            if (family.Equals("Pretendard SemiBold", StringComparison.OrdinalIgnoreCase))
                weight = (int)SKFontStyleWeight.SemiBold;
            else if (family.Equals("Pretendard Medium", StringComparison.OrdinalIgnoreCase))
                weight = (int)SKFontStyleWeight.Medium;
        }

        // Bold overrides any weight taken from the name and uses SemiBold, not Bold.
        if (gdiFont.Bold) weight = (int)SKFontStyleWeight.SemiBold;
        return new FaceKey(skFamily, weight, gdiFont.Italic);
    }

    private static FaceKey FaceKeyFor(in ResolvedFontStyle style)
    {
        // A blank family falls back to the default family, and a null weight falls back to Normal.
        return new FaceKey(
            string.IsNullOrWhiteSpace(style.Family) ? "Pretendard" : style.Family,
            (int)(style.Weight ?? SKFontStyleWeight.Normal),
            style.Italic);
    }

    private SKTypeface GetTypeface(FaceKey key)
    {
        if (_typefaces.TryGetValue(key, out SKTypeface typeface)) return typeface;

        using var style = new SKFontStyle(
            (SKFontStyleWeight)key.Weight,
            SKFontStyleWidth.Normal,
            key.Italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);
        // Whatever GanttFonts returns is cached under this key, so each key resolves once per
        // instance.
        var resolved = GanttFonts.Resolve(key.Family, style);
        _typefaces[key] = resolved;
        return resolved;
    }

    private static float SizeInPixels(Font gdiFont)
    {
        // Non-pixel units convert through points at 96 pixels per inch: 9 pt becomes 12 px.
        return gdiFont.Unit == GraphicsUnit.Pixel
            ? gdiFont.Size
            : gdiFont.SizeInPoints * (96f / 72f);
    }

    private void ConfigurePaint(FaceKey key, float textSizePx, SKColor color)
    {
        SKTypeface typeface = GetTypeface(key);
        _paint.Typeface = typeface;
        _paint.TextSize = textSizePx;
        _paint.Color = color;
        // Use actual italic when available; synthetic skew only covers a declared family without such a face.
        _paint.TextSkewX = key.Italic && !typeface.IsItalic ? SyntheticItalicSkew : 0;
    }

    private SizeF Measure(string text, FaceKey key, float textSizePx)
    {
        // Color has no effect on the measured size.
        ConfigurePaint(key, textSizePx, SKColors.Black);
        SKSize size = SkiaTextLayout.Measure(_paint, text);
        return new SizeF(size.Width, size.Height);
    }

    private void Draw(
        Graphics graphics,
        string text,
        Rectangle bounds,
        FaceKey key,
        float textSizePx,
        Color color,
        ContentAlignment alignment,
        bool ellipsis)
    {
        // Empty text or an empty target draws nothing, and so does any call after Dispose.
        if (_disposed || string.IsNullOrEmpty(text) || bounds.Width <= 0 || bounds.Height <= 0) return;

        // The bitmap can be larger than bounds, so only its top-left region of bounds size is
        // used.
        EnsureBuffer(bounds.Width, bounds.Height);
        ConfigurePaint(key, textSizePx, new SKColor(color.R, color.G, color.B, color.A));

        // Reusable scratch bitmap only; callers choose the Graphics destination and origin.
        var clean = new Rectangle(0, 0, bounds.Width, bounds.Height);
        // Format32bppPArgb holds premultiplied BGRA pixels, the layout the Skia surface below
        // declares, so Skia draws straight into the locked memory using its stride.
        BitmapData data = _gdiBitmap.LockBits(clean, ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
        try
        {
            using var surface = SKSurface.Create(new SKImageInfo(
                bounds.Width,
                bounds.Height,
                SKColorType.Bgra8888,
                SKAlphaType.Premul), data.Scan0, data.Stride);
            SKCanvas canvas = surface.Canvas;
            // The region may still hold pixels from an earlier draw, so it is cleared first.
            canvas.Clear(SKColors.Transparent);
            SkiaTextLayout.Draw(
                canvas,
                _paint,
                text,
                new SKRect(0, 0, bounds.Width, bounds.Height),
                alignment,
                ellipsis);
            // Flushing before unlocking ensures all drawing has reached the bitmap memory.
            canvas.Flush();
        }
        finally
        {
            // UnlockBits runs even if drawing throws, so the bitmap is not left locked.
            _gdiBitmap.UnlockBits(data);
        }

        // Copies the region at 1:1 scale into bounds on the caller's Graphics, blended by its
        // alpha.
        graphics.DrawImage(_gdiBitmap, bounds, clean, GraphicsUnit.Pixel);
    }

    private void EnsureBuffer(int width, int height)
    {
        if (_gdiBitmap is not null && _gdiBitmap.Width >= width && _gdiBitmap.Height >= height)
            return;

        // Each dimension grows to the larger of the old and requested size: a 100×20 buffer asked
        // for 50×40 becomes 100×40.
        int targetWidth = Math.Max(width, _gdiBitmap?.Width ?? 0);
        int targetHeight = Math.Max(height, _gdiBitmap?.Height ?? 0);
        _gdiBitmap?.Dispose();
        _gdiBitmap = new Bitmap(targetWidth, targetHeight, PixelFormat.Format32bppPArgb);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _paint.Dispose();
        _gdiBitmap?.Dispose();
        // Cached typefaces are disposed along with the bridge.
        foreach (SKTypeface typeface in _typefaces.Values) typeface.Dispose();
        _typefaces.Clear();
    }
}
