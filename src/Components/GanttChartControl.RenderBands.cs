/*
 * Holds two vertical pixel bands and tests whether a span overlaps either of them.
 */
using System;

namespace SyncGantt.Components;

internal readonly record struct RenderBandSet(int Top1, int Bottom1, int Top2, int Bottom2)
{
    public int MaxBottom => Math.Max(Bottom1, Bottom2);

    public bool Intersects(float top, float bottom)
    {
        // A band whose bottom is not below its top is empty. Edges are exclusive, so a span that
        // only touches a band does not intersect it.
        return
            (Bottom1 > Top1 && bottom > Top1 && top < Bottom1) ||
            (Bottom2 > Top2 && bottom > Top2 && top < Bottom2);
    }
}
