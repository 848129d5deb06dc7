using SkiaSharp;
using SyncGantt.Controls;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;

namespace SyncGantt.Components;

/// <summary>
/// Answers "what is under screen point (x, y)?" for taskbars, expand toggles and hidden gaps.
/// It only reads reference geometry recorded during the last render — hit testing never forms
/// a geometry baseline. Every result may be stale when the timeline/viewport changed after that
/// render; the caller decides when that is acceptable.
/// </summary>
internal sealed class ChartHitTester
{
    private readonly TaskBarHits _taskBars;

    public ChartHitTester(TaskBarHits taskBars) => _taskBars = taskBars;

    public bool TryHitTask(int x, int y, out int taskId)
        => TryHitTaskWithBounds(x, y, out taskId, out _);

    /// <summary>
    /// Hit-tests the expand toggles of the task bars laid out by the last render, so it sees
    /// exactly what was drawn without recomputing it.
    /// </summary>
    /// <remarks>
    /// Iterates from the last-drawn bar backwards so the topmost toggle wins when a toggle
    /// overlaps a bar drawn just before it. Nothing is probed when the last render recorded no
    /// representative toggles.
    /// </remarks>
    public bool TryHitExpandToggle(int x, int y, out int taskId)
    {
        // RepresentativeToggles only gates the scan; the hit itself is read from each bar's
        // HasToggle and ToggleRect.
        if (_taskBars.RepresentativeToggles.Count > 0)
        {
            for (int i = _taskBars.Bars.Count - 1; i >= 0; i--)
            {
                var bar = _taskBars.Bars[i];
                if (bar.HasToggle && bar.ToggleRect.Contains(x, y))
                {
                    taskId = bar.TaskId;
                    return true;
                }
            }
        }
        // -1 marks no hit, matching TryHitTaskWithBounds.
        taskId = -1;
        return false;
    }

    /// <summary>Bounds of a task's bar as drawn by the last render, or false if it has no bar.</summary>
    public bool TryGetTaskBounds(int taskId, out SKRect bounds)
        => _taskBars.TryGetValue(taskId, out bounds);

    /// <summary>
    /// Same drawn-bar hit test as <see cref="TryHitTask"/>, but also returns the hit bar's
    /// screen bounds so resize drags can anchor their initial tooltip to the task being dragged.
    /// </summary>
    public bool TryHitTaskWithBounds(int x, int y, out int taskId, out SKRect bounds)
    {
        // Iterate from the last drawn (topmost) bar backwards, stopping at the first hit.
        // When two bars are drawn on exactly the same rect, a plain forward first-hit would
        // resolve every click inside them to the EARLIER (lower) bar instead of the one the
        // user actually sees and clicks; the topmost is the right choice.
        for (int i = _taskBars.Bars.Count - 1; i >= 0; i--)
        {
            var bar = _taskBars.Bars[i];
            if (bar.Rect.Contains(x, y))
            {
                taskId = bar.TaskId;
                bounds = bar.Rect;
                return true;
            }
        }
        taskId = -1;
        bounds = default;
        return false;
    }

    /// <summary>Determines whether the screen position is on the left or right resize handle of a taskbar.</summary>
    public ResizeEdge GetResizeEdge(int x, int y, out int taskId)
    {
        if (!TryHitTaskWithBounds(x, y, out taskId, out var rect))
            return ResizeEdge.None;

        // The handle zone is 6 px inside each end, so a bar needs at least 12 px of width to keep
        // the two zones apart.
        const int handle = GanttConstants.ResizeEdgeZonePx;
        if (rect.Width < handle * 2)
        {
            // Too short for two separate handles: resize from whichever end was grabbed.
            float distToLeft = Math.Abs(x - rect.Left);
            float distToRight = Math.Abs(x - rect.Right);
            // The tie goes to Left, so a click exactly at the midpoint of a short bar resizes its
            // start.
            return distToLeft <= distToRight ? ResizeEdge.Left : ResizeEdge.Right;
        }

        // Left is tested first, so on a bar exactly 12 px wide the shared middle pixel resolves to
        // Left.
        if (x <= rect.Left + handle) return ResizeEdge.Left;
        if (x >= rect.Right - handle) return ResizeEdge.Right;
        // The point is on the bar but outside both handle zones, which reads as a move rather than
        // a resize.
        return ResizeEdge.None;
    }

    /// <summary>
    /// Whether the screen point sits on a hidden non-working gap boundary on the
    /// timeline. Only consulted when non-working time is hidden.
    /// </summary>
    /// <remarks>
    /// <para>For the fixed-width gap scale, hit-tests the drawn gap width that ends at the gap's
    /// boundary, with one pixel of slack on either side. For the legacy CollapsedWorking
    /// <see cref="HiddenGap"/> seam, hit-tests a small pixel window around the boundary
    /// instead.</para>
    /// </remarks>
    public bool TryHitHiddenGapAt(
        int screenX,
        System.Drawing.Rectangle viewport,
        ITimelineScale scale,
        int effectivePixelsPerUnit,
        int scrollX,
        bool hideNonWorking,
        out HiddenGap gap,
        out float hitLeft,
        out float hitRight,
        out bool isCollapsedSeam)
    {
        gap = default;
        hitLeft = hitRight = 0f;
        isCollapsedSeam = false;
        if (!hideNonWorking) return false;

        // Clamped to at least 1 so a zero or negative pixels-per-unit cannot reach DateToPixel.
        int effPpu = Math.Max(1, effectivePixelsPerUnit);
        // The fixed-width gap scale: each hidden interval is drawn as a gap of FixedGapPixels
        // ending at the interval's End; the click window is that drawn gap plus one pixel.
        if (scale is GappedCollapsedWorkingTimelineScale gappedHit)
        {
            var gaps = gappedHit.GetHiddenGaps();
            if (gaps.Count > 0)
            {
                // A negative FixedGapPixels is clamped to 0, which shrinks the window to the 1 px
                // slack on each side of the boundary.
                float gapPx = Math.Max(0, gappedHit.FixedGapPixels);
                foreach (var g in gaps)
                {
                    float boundaryX = scale.DateToPixel(g.End, viewport.X, effPpu, scrollX);
                    float gapLeft = boundaryX - gapPx;
                    // Gaps that lie wholly outside the viewport, with 4 px of slack, are skipped
                    // before the point test.
                    if (boundaryX < viewport.X - 4f || gapLeft > viewport.X + viewport.Width + 4f) continue;
                    // With FixedGapPixels of 10 and a boundary at x=200, clicks from 189 through
                    // 201 hit this gap.
                    if (screenX < gapLeft - 1f || screenX > boundaryX + 1f) continue;
                    gap = g;
                    hitLeft = gapLeft;
                    hitRight = boundaryX;
                    isCollapsedSeam = false;
                    return true;
                }
            }
        }

        // Legacy CollapsedWorking seam: only the few pixels around the gap boundary.
        if (scale is CollapsedWorkingTimelineScale cwHit)
        {
            var cwGaps = cwHit.GetHiddenGaps();
            if (cwGaps.Count > 0)
            {
                const float tol = 4f;
                foreach (var g in cwGaps)
                {
                    float boundaryX = scale.DateToPixel(g.End, viewport.X, effPpu, scrollX);
                    if (boundaryX < viewport.X - 8f || boundaryX > viewport.X + viewport.Width + 8f) continue;
                    // With a 4 px tolerance and a boundary at 300, clicks from 296 through 304
                    // hit; the first gap in list order wins.
                    if (Math.Abs(screenX - boundaryX) > tol) continue;
                    gap = g;
                    hitLeft = boundaryX - tol;
                    hitRight = boundaryX + tol;
                    isCollapsedSeam = true;
                    return true;
                }
            }
        }
        // Reached when the scale has no hidden gaps or the point misses every one of them.
        return false;
    }

    /// <summary>First drawn task bar under point (x, y), scanning last-drawn first — see
    /// <see cref="TryHitTaskWithBounds"/> for why the order is reversed rather than forward.</summary>
    public int? GetTaskAt(int x, int y)
        => TryHitTaskWithBounds(x, y, out var taskId, out _) ? taskId : (int?)null;

    /// <summary>
    /// Returns the IDs of tasks whose drawn bar overlaps <paramref name="rect"/>, using the
    /// visual bar rectangles recorded by the last render (so the selection matches what the
    /// user sees, including taskbar padding). No geometry recomputation happens here.
    /// </summary>
    public List<int> GetTaskIdsInRect(SKRect rect, RectSelectMode mode)
    {
        // Standardized lets a drag made in any direction select the same rect.
        var r = rect.Standardized;
        // A zero-width or zero-height rectangle, as from a click without a drag, selects nothing.
        if (r.Width <= 0 || r.Height <= 0) return new List<int>();

        var result = new List<int>();
        // A task can span several rows: rectangle selection must report that task once,
        // otherwise callers receive duplicate ids.
        var seen = _taskBars.HasTaskInSeveralRows ? new HashSet<int>() : null;
        foreach (var bar in _taskBars.Bars)
        {
            var barRect = bar.Rect;
            // Contain needs the whole bar inside the rectangle; otherwise the edges must overlap
            // strictly, so bars that only touch the rectangle are not picked.
            bool hit = mode == RectSelectMode.Contain
                ? r.Left <= barRect.Left && r.Right >= barRect.Right &&
                  r.Top <= barRect.Top && r.Bottom >= barRect.Bottom
                : r.Left < barRect.Right && r.Right > barRect.Left &&
                  r.Top < barRect.Bottom && r.Bottom > barRect.Top;
            if (hit && (seen == null || seen.Add(bar.TaskId)))
                result.Add(bar.TaskId);
        }
        return result;
    }
}
