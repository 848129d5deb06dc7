/*
 * Maps a drop cursor on the auxiliary chart to new task dates that keep the task's original
 * duration.
 */
using System.Drawing;
using SyncGantt.Components;
using SyncGantt.Models;

namespace SyncGantt.Services;

internal static class ParkDropGeometry
{
    public static (DateTime start, DateTime end) ComputeParkDropDates(
        Point cursorClientInAux,
        Point anchor,
        AuxChartSyncState auxState,
        DateTime originalStart,
        DateTime originalEnd)
    {
        int cursorXInAux = cursorClientInAux.X;
        // Subtracting the anchor X keeps the grab offset, so the task start lands at the mapped
        // date; if mapping fails the original dates return unchanged.
        if (AuxChartProjection.TryPixelToDate(cursorXInAux - anchor.X, auxState) is not { } newStart)
            return (originalStart, originalEnd);

        TimeSpan duration = originalEnd - originalStart;
        DateTime newEnd = newStart + duration;

        return (newStart, newEnd);
    }
}
