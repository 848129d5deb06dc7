using SyncGantt.Components;
using SyncGantt.Models;

namespace SyncGantt.Components;

internal static class RowBarMetricsMath {
    // 행 높이가 극단적으로 낮아도 3px 미만 바로는 종료일 tick, 마일스톤, hit-test가 불안정해진다.
    internal const int MinBarHeight = 3;

    /// <summary>
    /// Resolves ordinary task bar geometry through the same shared layout math
    /// used by milestones and overlap interval Y-ranges.
    /// </summary>
    public static RowBarMetrics Resolve(int rowHeight) {
        int safeRowHeight = Math.Max(1, rowHeight);

        // Bar takes 26/44 of the row, rounded half away from zero; e.g. row 44 gives 26, row 30
        // gives 17.7 → 18.
        int naturalBarHeight = (int)Math.Round(
            safeRowHeight * 26.0 / 44.0, MidpointRounding.AwayFromZero);
        // Floor of MinBarHeight wins over the ratio, but the bar never exceeds the row; a 2px row
        // yields a 2px bar.
        int barHeight = Math.Min(safeRowHeight, Math.Max(MinBarHeight, naturalBarHeight));
        // Leftover height split evenly, odd remainder dropped; e.g. row 30, bar 18 gives margin 6.
        int barMargin = Math.Max(0, (safeRowHeight - barHeight) / 2);

        return new RowBarMetrics(barHeight, barMargin, MilestoneSizeFor(barHeight));
    }

    /// <summary>
    /// Milestone keeps the 18:26 ratio to bar height, so a 26px bar gives an 18px milestone.
    /// </summary>
    public static float MilestoneSizeFor(float barHeight) =>
        18f * barHeight / 26f;
}
