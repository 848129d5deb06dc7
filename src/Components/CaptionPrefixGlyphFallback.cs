/*
 * Picks a typeface for a caption prefix that the caption font cannot draw. It tries the caption
 * typeface first, then a bundled font created on first need, then a system match found per
 * character. System lookups are cached as hits or misses, and Dispose releases the bundled font
 * and every matched typeface.
 */
using SkiaSharp;
using SyncGantt.Utils;

namespace SyncGantt.Components;

/// <summary>ช่วง prefix ของ caption ที่ต้องวาดด้วย typeface สำรอง</summary>
internal readonly record struct CaptionPrefixRun(int Length, SKTypeface? Typeface)
{
    /// <summary>
    /// default gives Length 0 and a null Typeface, so HasFallback is false and callers draw the
    /// prefix with the caption font.
    /// </summary>
    public static CaptionPrefixRun None => default;
    public bool HasFallback => Typeface is not null && Length > 0;
}

/// <summary>
/// หา typeface สำรองสำหรับ prefix ของ caption เมื่อฟอนต์ caption ไม่มี glyph
/// ลำดับ: ฟอนต์ caption → ฟอนต์ bundled → system fallback (MatchCharacter)
/// </summary>
internal sealed class CaptionPrefixGlyphFallback : IDisposable
{
    /// <summary>
    /// Cache of MatchCharacter results keyed by code point; the typefaces are owned here and
    /// released in Dispose.
    /// </summary>
    private readonly Dictionary<int, SKTypeface> _systemMatches = [];
    /// <summary>
    /// Code points with no system match, kept so MatchCharacter is not called again for them.
    /// </summary>
    private readonly HashSet<int> _systemMisses = [];
    private SKTypeface? _bundled;
    private bool _disposed;

    /// <summary>คืนช่วง prefix พร้อม typeface สำรอง หรือ None ถ้าไม่ต้องใช้/หาไม่ได้</summary>
    public CaptionPrefixRun Resolve(SKTypeface captionTypeface, string prefix)
    {
        if (_disposed || string.IsNullOrEmpty(prefix))
            return CaptionPrefixRun.None;

        if (HasGlyphs(captionTypeface, prefix))
            return CaptionPrefixRun.None;

        // Created once and reused until Dispose, which also resets it to null.
        _bundled ??= GanttFonts.CreateMedium();
        if (HasGlyphs(_bundled, prefix))
            return new CaptionPrefixRun(prefix.Length, _bundled);

        foreach (var ch in prefix)
        {
            if (char.IsWhiteSpace(ch)) continue;
            EnsureSystemMatch(ch);
            // A system typeface is used only if it covers the whole prefix, not just the character
            // that found it, so a prefix mixing two scripts can still end in None.
            if (_systemMatches.TryGetValue(ch, out var typeface) && HasGlyphs(typeface, prefix))
                return new CaptionPrefixRun(prefix.Length, typeface);
        }

        return CaptionPrefixRun.None;
    }

    private static bool HasGlyphs(SKTypeface typeface, string text)
    {
        foreach (var ch in text)
        {
            if (char.IsWhiteSpace(ch)) continue;
            // GetGlyph returns 0 when the glyph is missing, so a single missing non-space
            // character rejects the typeface.
            if (typeface.GetGlyph(ch) == 0)
                return false;
        }

        return true;
    }

    private void EnsureSystemMatch(int codepoint)
    {
        if (_systemMatches.ContainsKey(codepoint) || _systemMisses.Contains(codepoint))
            return;

        SKTypeface? match = null;
        // An exception here is treated like a null result and recorded as a miss.
        try { match = SKFontManager.Default.MatchCharacter(codepoint); }
        catch (Exception) { /* headless / no font manager */ }

        if (match is null)
        {
            _systemMisses.Add(codepoint);
            return;
        }

        _systemMatches[codepoint] = match;
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _bundled?.Dispose();
        _bundled = null;
        foreach (var typeface in _systemMatches.Values)
            typeface.Dispose();
        _systemMatches.Clear();
    }
}
