namespace SyncGantt.Models.Timeline;

/// <summary>
/// Result of fitting a time range into a pixel viewport.
/// </summary>
public readonly record struct FitRangeResult(
    ZoomLevel Level, int PixelsPerUnit, double SpanPixels, bool Fits);
