using SyncGantt.Models;

namespace SyncGantt.Components;

/// <summary>
/// 행 내부에서 바가 차지하는 영역. render와 overlap interval 계산이 공유한다.
/// </summary>
internal readonly record struct RowBarSlot(
    float OffsetInRow,       // Y-offset inside the row, top of the bar
    float BarHeight,         // bar vertical size
    float LaneHeight         // overlap lane height
) {
    /// <summary>
    /// Offset top of every bar; LaneHeight subtracts twice this padding from the row.
    /// </summary>
    public const float RowInnerPadding = 2f;

    // 행 내부 padding은 표준 행 기준.
    public static RowBarSlot Standard(int rowHeight) {
        // Clamp keeps zero or negative row heights from producing a non-positive lane.
        int safeRowHeight = Math.Max(1, rowHeight);
        RowBarMetrics metrics = RowBarMetricsMath.Resolve(safeRowHeight);
        return new RowBarSlot(
            RowInnerPadding + metrics.BarMargin,
            metrics.BarHeight,
            Math.Max(1f, safeRowHeight - 4f));
    }
}
