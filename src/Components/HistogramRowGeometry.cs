/*
 * Maps values onto a histogram row's chart area, inset 4px from the row's top and bottom.
 */
namespace SyncGantt.Components;

/// <summary>히스토그램 행 안의 차트 영역 세로 좌표 계산.</summary>
internal static class HistogramRowGeometry
{
    public static float ChartTop(float rowTop) => rowTop + 4f;

    public static float ChartHeight(float rowHeight) => rowHeight - 8f;

    public static float BaselineY(float rowTop, float rowHeight) =>
        ChartTop(rowTop) + ChartHeight(rowHeight);

    public static float ValueToY(double value, double yAxisMax, float rowTop, float rowHeight)
    {
        var baseline = BaselineY(rowTop, rowHeight);
        if (yAxisMax <= 0.0) return baseline;
        // E.g. row top 100, height 40, max 10 and value 5 give baseline 136 and y 120; a
        // non-positive max puts every value on the baseline.
        return baseline - (float)(value / yAxisMax) * ChartHeight(rowHeight);
    }
}
