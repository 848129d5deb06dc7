using SkiaSharp;

namespace SyncGantt.Components.Skia;

/// <summary>Reusable stepped path scratch for one owned dashed paint, clipped horizontally.</summary>
internal sealed class SteppedDashLineBuilder : IDisposable
{
    private readonly SKPath _path = new();
    private float _clipLeft;
    private float _clipRight;
    private bool _pathStarted;
    private float _runLength;
    private float _pathStartLength;
    private float? _currentY;

    /// <summary>
    /// Sets the visible x range and starts a new run.
    /// </summary>
    public void Reset(float clipLeft, float clipRight)
    {
        _clipLeft = clipLeft;
        _clipRight = clipRight;
        ResetRun();
    }

    // Call in ascending adjacency order; only segments within the horizontal clip are added to the path.
    public void AddSegment(float left, float right, float y)
    {
        // A segment counts as visible when it touches the clip range, including its edges.
        bool withinX = right >= _clipLeft && left <= _clipRight;
        // A change in y adds a vertical riser at the new segment's left edge.
        if (_currentY is float previousY && y != previousY)
        {
            if (withinX)
            {
                if (!_pathStarted) StartPath(left, previousY);
                _path.LineTo(left, y);
            }
            // Length is counted even for hidden parts, so dashes continue at the right phase after
            // clipped stretches.
            _runLength += Math.Abs(y - previousY);
        }

        if (withinX)
        {
            if (!_pathStarted) StartPath(left, y);
            _path.LineTo(right, y);
        }
        // Assumes right is at least left; an inverted segment would shorten the counted length.
        _runLength += right - left;
        _currentY = y;
    }

    public void EndRunAndDraw(SKCanvas canvas, OwnedDashedPaint paint, ReadOnlySpan<float> pattern)
    {
        // Applies the phase before drawing so the visible part continues the pattern of the full
        // run.
        if (!TryEndRun(out SKPath path, out float dashPhase)) return;
        paint.SetDash(pattern, dashPhase);
        canvas.DrawPath(path, paint.Paint);
    }

    /// <summary>
    /// Returns the current nonempty visible run and clears scratch state. DashPhase is the retained
    /// visible run's cumulative distance from the original run start.
    /// </summary>
    public bool TryEndRun(out SKPath path, out float dashPhase)
    {
        path = _path;
        // For example, if 30 units of the run are clipped off before the path starts, the phase is
        // 30.
        dashPhase = _pathStartLength;
        bool hadPath = _pathStarted;
        // The returned path is the shared scratch path; it stays valid only until the next
        // StartPath rewinds it.
        ResetRun();
        return hadPath;
    }

    private void StartPath(float x, float y)
    {
        _path.Rewind();
        // Records how far the run had already gone when the visible path began.
        _pathStartLength = _runLength;
        _path.MoveTo(x, y);
        _pathStarted = true;
    }

    private void ResetRun()
    {
        _pathStarted = false;
        _runLength = 0;
        _pathStartLength = 0;
        _currentY = null;
    }

    public void Dispose() => _path.Dispose();
}
