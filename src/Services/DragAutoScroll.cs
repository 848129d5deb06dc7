namespace SyncGantt.Services;

/// <summary>
/// Pure functions for drag auto-scroll math.
/// </summary>
internal static class DragAutoScroll
{
    /// <summary>
    /// Computes the vertical auto-scroll delta, rejecting cursor positions above the body top.
    /// </summary>
    internal static int ComputeVerticalAutoScrollDelta(int cursorY, int bodyTop, int viewBottom, int edgeBand, int maxStep)
    {
        // A cursor above the body top is treated as not scrolling, so dragging over the header
        // never scrolls the rows upward.
        if (cursorY < bodyTop)
            return 0;

        return ComputeAutoScrollDelta(cursorY, bodyTop, viewBottom, edgeBand, maxStep);
    }

    /// <summary>
    /// Computes the auto-scroll delta for a drag cursor position relative to
    /// a viewport band. Returns positive values to scroll right/down, negative
    /// to scroll left/up, and 0 when the cursor is well inside the viewport.
    /// Scales linearly from 0 to maxStep across the edgeBand, ceiling to
    /// guarantee at least 1px movement at the very boundary.
    /// </summary>
    internal static int ComputeAutoScrollDelta(int cursorPos, int viewMin, int viewMax, int edgeBand, int maxStep)
    {
        // A zero or negative band or step turns auto-scroll off and avoids dividing by zero below.
        if (edgeBand <= 0 || maxStep <= 0)
            return 0;

        // An empty or inverted viewport never scrolls.
        if (viewMax - viewMin <= 0)
            return 0;

        // The near band is checked first, so in a viewport narrower than two bands the cursor
        // scrolls backward.
        if (cursorPos < viewMin + edgeBand)
        {
            // The overshoot is clamped to 1..edgeBand, so a cursor far outside the view still
            // gives at most maxStep. With edgeBand 20, maxStep 10 and the cursor 5px into the
            // band, the overshoot is 5 and the step is ceil(2.5) = -3.
            int overshoot = Math.Clamp(viewMin + edgeBand - cursorPos, 1, edgeBand);
            return -(int)Math.Ceiling((double)maxStep * overshoot / edgeBand);
        }

        if (cursorPos > viewMax - edgeBand)
        {
            // Same scaling toward the far edge. A cursor exactly at viewMax - edgeBand is not
            // inside this band, so it gets 0.
            int overshoot = Math.Clamp(cursorPos - (viewMax - edgeBand), 1, edgeBand);
            return (int)Math.Ceiling((double)maxStep * overshoot / edgeBand);
        }

        return 0;
    }
}
