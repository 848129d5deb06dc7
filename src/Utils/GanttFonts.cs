using System.Drawing.Text;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace SyncGantt.Utils;

/// <summary>
/// The bundled Pretendard faces (Regular, Medium, SemiBold; see <see cref="EmbeddedResources"/>) as Skia
/// typefaces and GDI fonts. When a face is not embedded, the default typeface (Skia) or the generic
/// sans-serif family (GDI) is used instead. Every call returns a new object the caller may dispose.
/// </summary>
internal static class GanttFonts
{
    /// <summary>Family name of the bundled faces.</summary>
    public const string FamilyName = "Pretendard";

    private static readonly Lazy<byte[]?> RegularData = new(() => EmbeddedResources.ReadBytes(EmbeddedResources.FontRegular));
    private static readonly Lazy<byte[]?> MediumData = new(() => EmbeddedResources.ReadBytes(EmbeddedResources.FontMedium));
    private static readonly Lazy<byte[]?> SemiBoldData = new(() => EmbeddedResources.ReadBytes(EmbeddedResources.FontSemiBold));
    private static readonly Lazy<PrivateFontCollection?> GdiCollection = new(LoadGdiCollection);

    public static SKTypeface CreateDefault() => Create(SKFontStyleWeight.Normal);

    public static SKTypeface CreateMedium() => Create(SKFontStyleWeight.Medium);

    public static SKTypeface CreateSemiBold() => Create(SKFontStyleWeight.SemiBold);

    /// <summary>The heaviest bundled face (SemiBold) stands for bold.</summary>
    public static SKTypeface CreateBold() => Create(SKFontStyleWeight.Bold);

    /// <summary>
    /// A typeface for a family and style. No family, or "Pretendard", gives the bundled face nearest
    /// the weight; another family comes from the system and falls back to the bundled face when missing.
    /// </summary>
    public static SKTypeface Resolve(string? family, SKFontStyle style)
    {
        if (!string.IsNullOrWhiteSpace(family) && !family!.Equals(FamilyName, StringComparison.OrdinalIgnoreCase))
        {
            var system = SKTypeface.FromFamilyName(family, style);
            if (system != null && system.FamilyName.Equals(family, StringComparison.OrdinalIgnoreCase))
                return system;
            system?.Dispose();
        }

        return Create((SKFontStyleWeight)style.Weight, style.Slant);
    }

    /// <summary>A GDI font of the bundled family, sized in pixels.</summary>
    public static Font CreateGdiFontPx(float px, SKFontStyleWeight weight, bool italic) =>
        CreateGdi(px, GraphicsUnit.Pixel, weight, italic);

    /// <summary>A GDI font sized in points; Bold gives the SemiBold face.</summary>
    public static Font CreateGdiFont(float pt, FontStyle style) =>
        CreateGdi(pt, GraphicsUnit.Point,
            style.HasFlag(FontStyle.Bold) ? SKFontStyleWeight.SemiBold : SKFontStyleWeight.Normal,
            style.HasFlag(FontStyle.Italic));

    /// <summary>A GDI font of the Medium face, sized in points.</summary>
    public static Font CreateGdiMediumFont(float pt) =>
        CreateGdi(pt, GraphicsUnit.Point, SKFontStyleWeight.Medium, italic: false);

    /// <summary>
    /// The bold counterpart of a font, same size and unit: the SemiBold face for a bundled font,
    /// else the same family in bold.
    /// </summary>
    public static Font CreateGdiBoldVariant(Font baseFont)
    {
        if (baseFont.FontFamily.Name.StartsWith(FamilyName, StringComparison.OrdinalIgnoreCase) && GdiCollection.Value != null)
            return CreateGdi(baseFont.Size, baseFont.Unit, SKFontStyleWeight.SemiBold, baseFont.Italic);
        return new Font(baseFont, baseFont.Style | FontStyle.Bold);
    }

    private static SKTypeface Create(SKFontStyleWeight weight, SKFontStyleSlant slant = SKFontStyleSlant.Upright)
    {
        var data = FaceData(weight);
        if (data != null)
        {
            var typeface = SKTypeface.FromData(SKData.CreateCopy(data));
            if (typeface != null) return typeface;
        }

        return SKTypeface.FromFamilyName(null, new SKFontStyle(weight, SKFontStyleWidth.Normal, slant)) ?? SKTypeface.Default;
    }

    /// <summary>The bundled face nearest the weight, or null when it is not embedded.</summary>
    private static byte[]? FaceData(SKFontStyleWeight weight) =>
        (int)weight >= (int)SKFontStyleWeight.SemiBold ? SemiBoldData.Value
        : (int)weight >= (int)SKFontStyleWeight.Medium ? MediumData.Value
        : RegularData.Value;

    private static Font CreateGdi(float size, GraphicsUnit unit, SKFontStyleWeight weight, bool italic)
    {
        size = Math.Max(1f, size);
        var family = GdiFamily(weight, out bool exactFace);
        var style = italic ? FontStyle.Italic : FontStyle.Regular;
        // Without a separate SemiBold family, GDI's own bold stands in.
        if (!exactFace && (int)weight >= (int)SKFontStyleWeight.SemiBold) style |= FontStyle.Bold;
        family ??= FontFamily.GenericSansSerif;
        if (!family.IsStyleAvailable(style)) style &= ~FontStyle.Italic;
        if (!family.IsStyleAvailable(style)) style = FontStyle.Regular;
        var font = new Font(family, size, style, unit);
        try
        {
            _ = font.Height;
            return font;
        }
        catch (ArgumentException)
        {
            // libgdiplus (Mono) lists a private family but cannot draw with it: the generic family stands in.
            font.Dispose();
            return new Font(FontFamily.GenericSansSerif, size, style, unit);
        }
    }

    /// <summary>
    /// The bundled GDI family for the weight, or null when the fonts are not embedded. GDI may list the
    /// faces as "Pretendard Medium" and "Pretendard SemiBold" or all under "Pretendard";
    /// <paramref name="exactFace"/> tells whether the weight's own family was found.
    /// </summary>
    private static FontFamily? GdiFamily(SKFontStyleWeight weight, out bool exactFace)
    {
        exactFace = false;
        var families = GdiCollection.Value?.Families;
        if (families is not { Length: > 0 }) return null;
        string name = (int)weight >= (int)SKFontStyleWeight.SemiBold ? FamilyName + " SemiBold"
            : (int)weight >= (int)SKFontStyleWeight.Medium ? FamilyName + " Medium" : FamilyName;
        var exact = families.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        exactFace = exact != null;
        return exact
            ?? families.FirstOrDefault(f => f.Name.Equals(FamilyName, StringComparison.OrdinalIgnoreCase))
            ?? families[0];
    }

    private static PrivateFontCollection? LoadGdiCollection()
    {
        PrivateFontCollection? collection = null;
        try
        {
            foreach (var data in new[] { RegularData.Value, MediumData.Value, SemiBoldData.Value })
            {
                if (data == null) continue;
                collection ??= new PrivateFontCollection();
                // GDI+ reads the font memory for as long as the collection lives, so it is never freed.
                IntPtr memory = Marshal.AllocCoTaskMem(data.Length);
                Marshal.Copy(data, 0, memory, data.Length);
                collection.AddMemoryFont(memory, data.Length);
            }
            return collection is { Families.Length: > 0 } ? collection : null;
        }
        catch
        {
            // A font GDI+ cannot load leaves the generic family in use.
            return null;
        }
    }
}
