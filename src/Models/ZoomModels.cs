/*
 * Holds a percentage zoom factor clamped to the GanttConstants minimum and maximum, raising
 * Changed only when the clamped value actually differs from the current one. Set, ZoomIn, ZoomOut
 * and Reset all go through the Percent setter and return the resulting value, which may differ
 * from the request after clamping. Dispose drops every Changed handler.
 */
namespace SyncGantt.Models;

public sealed class ZoomFactorChangedEventArgs : EventArgs
{
    public ZoomFactorChangedEventArgs(int zoomFactor) => ZoomFactor = zoomFactor;

    public int ZoomFactor { get; }
}

public sealed class ZoomFactorState : IDisposable
{
    private int _percent = GanttConstants.ZoomFactorDefault;

    public ZoomFactorState()
    {
    }

    public event Action<int>? Changed;

    public int Percent
    {
        get => _percent;
        private set
        {
            var clamped = Math.Clamp(value, GanttConstants.ZoomFactorMin, GanttConstants.ZoomFactorMax);
            if (_percent == clamped) return;
            _percent = clamped;
            Changed?.Invoke(_percent);
        }
    }

    /// <summary>
    /// Turns the percent into a multiplier; for example, 150 percent gives 1.5f.
    /// </summary>
    public float Scale => _percent / 100f;

    public int Set(int percent)
    {
        Percent = percent;
        return _percent;
    }

    public int ZoomIn(int step = GanttConstants.ZoomFactorStep)
    {
        Percent += step;
        return _percent;
    }

    public int ZoomOut(int step = GanttConstants.ZoomFactorStep)
    {
        Percent -= step;
        return _percent;
    }

    public int Reset()
    {
        Percent = GanttConstants.ZoomFactorDefault;
        return _percent;
    }

    public void Dispose() => Changed = null;
}

public record ZoomLevelInfo(
    ZoomLevel Level,
    TimeUnit Unit,
    int MinPixels,
    int MaxPixels,
    string BottomFormat,
    string? TopFormat,
    TimeSpan Duration
);
