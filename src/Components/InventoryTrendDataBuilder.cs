/*
 * Turns per-item inventory trajectory points into one series per active item, sampled at each cell
 * of the timeline scale, and derives a Y-axis range shared by all series. Build filters the items
 * and gives each kept item a palette index equal to its position among active items. Filtered-out
 * items still advance that index, so an item's color does not shift when others are filtered.
 * BuildSeries walks the cells from the one that contains ViewStart up to ViewEnd. For each cell it
 * takes the level from ComputeBucketLevel and updates the series' extremes, and the axis helpers
 * then round those extremes outward.
 */
using SyncGantt.Models;
using SyncGantt.Models.Timeline;

namespace SyncGantt.Components;

/// <summary>
/// 아이템별 재고 추이 — 시점 궤적(InventoryTrendPoint)을 현재 타임스케일 셀에 잡아 시리즈로 만든다.
/// 셀 레벨은 셀 시작 시각의 "직전" 궤적점(carry-forward) — 요청 등 궤적이 없는 시점은 이전 레벨이 이어진다.
/// </summary>
internal static class InventoryTrendDataBuilder
{
    public static InventoryTrendData Build(
        IReadOnlyList<InventoryItem> items,
        IReadOnlyList<InventoryTrendPoint> points,
        ITimelineScale scale,
        IReadOnlyCollection<InventoryItemType>? enabledTypes = null,
        IReadOnlyCollection<string>? visibleItemCodes = null,
        IReadOnlyCollection<string>? hiddenCodes = null)
    {
        var output = new InventoryTrendData();
        int order = 0;
        foreach (var item in items.Where(i => i.IsActive))
        {
            // Filtered items still consume an index, so colors keep their positions.
            if (enabledTypes != null && !enabledTypes.Contains(item.ItemType)) { order++; continue; }
            if (visibleItemCodes != null && !visibleItemCodes.Contains(item.ItemCode)) { order++; continue; }
            // Hidden items still get a series, but it has no values and only the hidden flag set.
            var series = hiddenCodes != null && hiddenCodes.Contains(item.ItemCode)
                ? new InventoryTrendSeries { Item = item, IsLegendHidden = true }
                : BuildSeries(item, points, scale);
            series.ColorIndex = order;
            output.Series.Add(series);
            order++;
        }

        // 범례로 숨긴 아이템은 Y 범위 계산에서도 제외.
        double maxQ = 0;
        // Both bounds start at 0, so the axis always includes zero; if every series is positive,
        // YAxisMin stays 0.
        double minQ = 0;
        foreach (var s in output.Series)
        {
            if (s.IsLegendHidden) continue;
            if (s.MaxQuantity > maxQ) maxQ = s.MaxQuantity;
            if (s.MinQuantity < minQ) minQ = s.MinQuantity;
        }
        output.YAxisMax = CeilWithHeadroom(maxQ);
        // Example: minQ -3.2 gives -4, and exactly -3 also gives -4.
        output.YAxisMin = minQ < 0 ? FloorWithHeadroom(minQ) : 0; // 부족 깊이만큼 아래로 내려 그림
        return output;
    }

    private static InventoryTrendSeries BuildSeries(InventoryItem item, IReadOnlyList<InventoryTrendPoint> points,
        ITimelineScale scale)
    {
        var series = new InventoryTrendSeries { Item = item };
        // Filters and sorts the full point list once for each item, so the cost grows with items
        // times points.
        var pts = points.Where(p => p.ItemCode == item.ItemCode).OrderBy(p => p.Time).ToList();

        var cursor = scale.GetUnitStart(scale.ViewStart);
        var stop = scale.ViewEnd;
        bool first = true;
        while (cursor < stop)
        {
            var next = scale.GetUnitEndExclusive(cursor);
            // Stops if the scale returns a unit end that does not advance, which would otherwise
            // loop forever.
            if (next <= cursor) break;

            double level = ComputeBucketLevel(pts, cursor);
            var value = new InventoryTrendValue
            {
                PeriodStart = cursor,
                PeriodEnd = next,
                Quantity = level,
                IsViolation = level < 0,
            };
            // The first cell seeds both extremes, so they reflect real levels and not the default
            // of 0.
            if (first || level > series.MaxQuantity) series.MaxQuantity = level;
            if (first || level < series.MinQuantity) series.MinQuantity = level;
            if (value.IsViolation) series.HasViolation = true;
            first = false;
            series.Values.Add(value);
            cursor = next;
        }

        return series;
    }

    /// <summary>셀 시작 시각 이하의 마지막 궤적점 수량. 궤적점이 없으면 0.</summary>
    private static double ComputeBucketLevel(List<InventoryTrendPoint> pts, DateTime start)
    {
        double level = 0;
        // Example: points at 09:00 (5) and 12:00 (-2); a cell starting at 12:00 gets -2, one at
        // 11:00 gets 5, and one at 08:00 gets 0.
        for (int i = 0; i < pts.Count && pts[i].Time <= start; i++)
            level = pts[i].Quantity;
        return level;
    }

    private static double CeilWithHeadroom(double v)
    {
        // Example: 7.3 gives 8, exactly 8 gives 9, and 0 or below gives 1.
        if (v <= 0) return 1;
        double c = Math.Ceiling(v);
        if (c <= v) c += 1; // 정수 최대에서도 곡선 상단이 차트에 닿지 않도록 여유
        return c;
    }

    private static double FloorWithHeadroom(double v)
    {
        // Mirrors the ceiling rule: -2 gives -3.
        double f = Math.Floor(v);
        if (f >= v) f -= 1;
        return f;
    }
}
