using SyncGantt.Models;

namespace SyncGantt.Components;

/// <summary>
/// 재고 전용 값 축 스케일링. 재고 값 차수(수만~수조)와 다운라인 Util%(0~120)의
/// 정밀도 요구가 충돌하므로 per-view 값 축 스케일과 분리되어 있다.
///
/// Log 스케일이 요구하는 +1/-1 오프셋은 단순 factor 배율이 아니라 호출자가 이 함수로 범위를 투영해
/// 직접 계산한다.
/// </summary>
internal static class InventoryTrendScaling
{
    /// <summary>value를 yMin~yMax 값 폭에서 [0,1] 분수로 만든다 —
    /// (Project(v)-Project(yMin))/(Project(yMax)-Project(yMin)).</summary>
    public static double Fraction(double value, double yMin, double yMax, InventoryValueScale scale)
    {
        double min = Project(yMin, scale);
        double range = Project(yMax, scale) - min;
        // A degenerate range maps every value to the bottom, giving 0.
        if (range <= 0) return 0;
        return (Project(value, scale) - min) / range;
    }

    private static double Project(double v, InventoryValueScale scale)
        => scale == InventoryValueScale.Log ? Math.Sign(v) * Math.Log10(1 + Math.Abs(v)) : v;
}
