using System.Runtime.InteropServices;
using SkiaSharp;

namespace SyncGantt.Components.Skia;

/// <summary>
/// Shifts whole RGBA row spans inside a bitmap.
/// </summary>
internal static class BitmapVerticalShift
{
    /// <summary>
    /// Moves rows within [top, bottom) by dy rows, positive dy downward; the range is clamped to
    /// the bitmap before any bytes move.
    /// </summary>
    internal static void ShiftRows(SKBitmap bitmap, int top, int bottom, int dy)
    {
        if (dy == 0) return;

        int clampedTop = Math.Max(0, top);
        int clampedBottom = Math.Min(bitmap.Height, bottom);
        // Only rows that stay inside the range after the shift take part, so a shift as large as
        // the range does nothing.
        int overlapRows = clampedBottom - clampedTop - Math.Abs(dy);
        if (overlapRows <= 0) return;

        int rowBytes = bitmap.RowBytes;
        Span<byte> span = GetWritableSpan(bitmap);
        // Skips the copy when the pixel buffer is shorter than the clamped range, instead of
        // slicing past its end.
        if (span.Length < clampedBottom * rowBytes) return;

        int destinationRow = dy > 0 ? clampedTop + dy : clampedTop;
        int sourceRow = dy > 0 ? clampedTop : clampedTop - dy;
        // Whole rows are copied as one block of RowBytes each, so row padding moves along with the
        // pixels.
        int byteCount = overlapRows * rowBytes;
        span.Slice(sourceRow * rowBytes, byteCount)
            .CopyTo(span.Slice(destinationRow * rowBytes, byteCount));
    }

    private static Span<byte> GetWritableSpan(SKBitmap bitmap)
    {
        // The span wraps the bitmap's own pixel memory, so the rows are written in place.
        return bitmap.GetPixelSpan();
    }
}
