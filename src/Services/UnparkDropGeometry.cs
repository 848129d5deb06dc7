using System.Drawing;

namespace SyncGantt.Services;

internal static class UnparkDropGeometry
{
    /// <summary>
    /// 마우스 커서(본문 로컬)로부터 복귀 날짜 [Start, End]를 계산.
    /// Start = 커서 X에 해당하는 날짜, End = Start + 원본 Duration.
    /// </summary>
    public static (DateTime Start, DateTime End) ComputeUnparkDropDates(
        Point cursorClientInMain,
        Point anchor,
        int mainScrollX,
        int effectivePixelsPerUnit,
        Func<double, DateTime>? unitsToDateTime,
        DateTime originalStart,
        DateTime originalEnd)
    {
        // Without a converter or with a zero scale, the original dates are returned unchanged.
        if (unitsToDateTime is null || effectivePixelsPerUnit < 1)
            return (originalStart, originalEnd);

        // Cursor x relative to the anchor, plus horizontal scroll, converted to timeline units.
        double logicalX = (cursorClientInMain.X - anchor.X + mainScrollX) / (double)effectivePixelsPerUnit;
        var start = unitsToDateTime(logicalX);
        var duration = originalEnd - originalStart;
        // The end keeps the original duration, so a 3-day task stays 3 days.
        return (start, start + duration);
    }
}
