/*
 * Saves the canvas and intersects its clip with a rectangle, without antialiasing. Dispose
 * restores to that save count, dropping the clip and any later saves left open. As a ref struct it
 * lives only on the stack, typically in a using.
 */
using SkiaSharp;

namespace SyncGantt.Components.Skia;

/// <summary>Restores the canvas save count opened by its ClipRect.</summary>
internal readonly ref struct ClipScope
{
    private readonly SKCanvas _canvas;
    private readonly int _saveCount;

    public ClipScope(SKCanvas canvas, SKRect clipRect)
    {
        _canvas = canvas;
        _saveCount = canvas.Save();
        canvas.ClipRect(clipRect, SKClipOperation.Intersect, antialias: false);
    }

    public ClipScope(SKCanvas canvas, Rectangle viewport) : this(
        canvas,
        SKRect.Create(viewport.X, viewport.Y, viewport.Width, viewport.Height))
    {
    }

    public void Dispose()
    {
        _canvas.RestoreToCount(_saveCount);
    }
}
