/*
 * Carries zoom results (level and pixels per unit) and scroll results (offsets plus the time span
 * now visible) to listeners after the view changes.
 */
namespace SyncGantt.Models.Events;

/// <summary>줌 변경 후 발생.</summary>
public sealed class ZoomChangedEventArgs : EventArgs
{
    public required ZoomLevel Level { get; init; }

    public required int PixelsPerUnit { get; init; }
}

/// <summary>뷰포트(스크롤) 변경 후 발생.</summary>
public sealed class ViewportChangedEventArgs : EventArgs
{
    public required int ScrollX { get; init; }

    public required int ScrollY { get; init; }

    public required DateTime VisibleStart { get; init; }

    public required DateTime VisibleEnd { get; init; }
}
