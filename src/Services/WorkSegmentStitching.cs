using System;
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Shared rule deciding when the gap between two working segments is small enough to be
/// treated as continuous.
/// </summary>
internal static class WorkSegmentStitching
{
    internal static bool IsNegligibleGap(DateTime previousEnd, DateTime nextStart)
    {
        var gap = nextStart - previousEnd;
        // Overlapping or touching segments always count as continuous.
        if (gap <= TimeSpan.Zero) return true;
        if (gap < GanttConstants.NegligibleGapThreshold) return true;
        // A gap equal to the threshold counts only when the next segment begins exactly at
        // midnight.
        return gap <= GanttConstants.NegligibleGapThreshold && nextStart == nextStart.Date;
    }
}
