using SkiaSharp;

namespace SyncGantt.Components.Skia;

/// <summary>
/// Restores a canvas save count opened by its constructor and translates by the pattern anchor.
/// </summary>
internal readonly ref struct PatternAnchorScope
{
    private readonly SKCanvas _canvas;
    private readonly int _saveCount;
    private readonly SKPoint _anchor;

    /// <summary>
    /// Translates by the anchor inside a saved state, so shader patterns line up with the anchor;
    /// Dispose undoes both.
    /// </summary>
    public PatternAnchorScope(SKCanvas canvas, SKPoint anchor)
    {
        ArgumentNullException.ThrowIfNull(canvas);
        _canvas = canvas;
        _anchor = anchor;
        _saveCount = canvas.Save();
        canvas.Translate(anchor.X, anchor.Y);
    }

    /// <summary>
    /// Maps a rect given before the translation into the anchored space, so it lands where it was.
    /// </summary>
    public SKRect Localize(SKRect rect)
    {
        rect.Offset(-_anchor.X, -_anchor.Y);
        return rect;
    }

    public void Dispose()
    {
        _canvas.RestoreToCount(_saveCount);
    }
}
