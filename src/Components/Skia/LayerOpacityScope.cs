/*
 * Opens a layer that is composited back once at the given alpha, so overlapping parts drawn inside
 * do not compound their transparency; Dispose restores it.
 */
using SkiaSharp;

namespace SyncGantt.Components.Skia;

/// <summary>Applies full-task opacity through a temporary layer so stacked parts are not double-blended.</summary>
internal readonly ref struct LayerOpacityScope
{
    private readonly SKCanvas _canvas;
    private readonly int _saveCount;

    public LayerOpacityScope(SKCanvas canvas, SKRect bounds, float opacity)
    {
        _canvas = canvas;
        if (float.IsNaN(opacity) || opacity >= 1f)
        {
            // -1 marks that no layer was opened, for NaN or an opacity of 1 or more.
            _saveCount = -1;
            return;
        }

        // Negative opacity clamps to 0; 0.5 maps to 128.
        byte alpha = (byte)Math.Round(Math.Max(opacity, 0) * 255);
        using var paint = new SKPaint { Color = SKColors.White.WithAlpha(alpha) };
        _saveCount = canvas.SaveLayer(bounds, paint);
    }

    public void Dispose()
    {
        if (_saveCount >= 0) _canvas.RestoreToCount(_saveCount);
    }
}
