/*
 * Fills a vertical bar one device pixel wide by mapping logical coordinates to device space with
 * the canvas's total matrix, then drawing under an identity matrix.
 */
using SkiaSharp;

namespace SyncGantt.Components.Skia;

/// <summary>
/// Draws one physical device pixel column from logical coordinates using the canvas' total transform.
/// </summary>
internal static class DevicePixelLine
{
    public static void FillVertical(SKCanvas canvas, float logicalX, float top, float bottom, SKPaint fillPaint,
        bool endsAtX = false, bool keepInsideClip = false)
    {
        SKMatrix transform = canvas.TotalMatrix;
        // Only the scale and translation terms of the matrix are applied; skew and rotation are
        // ignored.
        float deviceTop = top * transform.ScaleY + transform.TransY;
        float deviceBottom = bottom * transform.ScaleY + transform.TransY;
        if (deviceBottom <= deviceTop) return;

        float deviceX = logicalX * transform.ScaleX + transform.TransX;
        // endsAtX picks the pixel left of a boundary: deviceX 10.0 gives 9 instead of 10, while
        // 10.4 gives 10 either way.
        float alignedX = endsAtX ? MathF.Ceiling(deviceX) - 1 : MathF.Floor(deviceX);
        if (keepInsideClip)
        {
            SKRectI clip = canvas.DeviceClipBounds;
            if (clip.IsEmpty) return;
            // Right is exclusive, so clamping to Right−1 keeps the column on a drawable pixel.
            alignedX = Math.Clamp(alignedX, clip.Left, clip.Right - 1);
        }

        canvas.Save();
        canvas.ResetMatrix();
        canvas.DrawRect(SKRect.Create(alignedX, deviceTop, width: 1, height: deviceBottom - deviceTop), fillPaint);
        canvas.Restore();
    }
}
