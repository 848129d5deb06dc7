/*
 * Builds the data for the sub-resource stepped line chart. It makes one row per active
 * sub-resource that passes the visible-code filter. Rows hidden in the legend keep their
 * sub-resource but get no segments and are left out of the axis maximum. The shared Y-axis maximum
 * is taken from the visible rows' peak usage and capacity, then snapped upward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;

namespace SyncGantt.Components
{
    /// <summary>
    /// 子リソース空き時間折れ線グラフ用データの構築（階段状）。
    /// </summary>
    internal static class SubResourceHistogramDataBuilder
    {
        public static SubResourceHistogramData Build(
            IReadOnlyList<SubResource> subResources,
            IReadOnlyList<SubResourceUsagePoint> usages,
            ITimelineScale scale,
            IReadOnlyCollection<string>? visibleCodes = null,
            IReadOnlyCollection<string>? hiddenCodes = null)
        {
            SubResourceHistogramData data = new SubResourceHistogramData();

            // ColorIndex は全アクティブ子リソースの通し番号（表示フィルタで除外された分も数える）。
            int fullIndex = 0;
            // Rows follow the order of subResources.
            foreach (SubResource sub in subResources.Where(s => s.IsActive))
            {
                // Filtered-out entries still advance the counter, so a sub-resource keeps its
                // colour index whatever the filter.
                if (visibleCodes != null && !visibleCodes.Contains(sub.Code))
                {
                    fullIndex++;
                    continue;
                }

                SubResourceHistogramRow row;
                // Hidden rows skip segment building; only their legend entry remains.
                if (hiddenCodes != null && hiddenCodes.Contains(sub.Code))
                {
                    row = new SubResourceHistogramRow
                    {
                        SubResource = sub,
                        IsLegendHidden = true,
                    };
                }
                else
                {
                    row = BuildRow(sub, usages, scale);
                }

                row.ColorIndex = fullIndex;
                data.Rows.Add(row);
                fullIndex++;
            }

            double rawMax = 0d;
            foreach (SubResourceHistogramRow row in data.Rows)
            {
                if (row.IsLegendHidden)
                {
                    continue;
                }

                // Capacity is included so the capacity line stays inside the chart even when usage
                // is lower.
                rawMax = Math.Max(rawMax, Math.Max(row.MaxUsage, row.SubResource.Capacity));
            }

            // snap 後の max が raw より大きくなるようにする
            // （raw max が整数ならさらに 1 増やす）
            double snapped = Math.Ceiling(rawMax);
            // Examples: rawMax 4.2 snaps to 5, rawMax 4 becomes 5, and rawMax 0 becomes 1, leaving
            // headroom above the tallest value.
            if (snapped <= rawMax)
            {
                snapped += 1d;
            }

            data.SharedYAxisMax = Math.Max(1d, snapped);
            return data;
        }

        private static SubResourceHistogramRow BuildRow(
            SubResource sub,
            IReadOnlyList<SubResourceUsagePoint> usages,
            ITimelineScale scale)
        {
            SubResourceHistogramRow row = new SubResourceHistogramRow
            {
                SubResource = sub,
            };

            // The range starts at the beginning of the unit that contains ViewStart, so the first
            // step lines up with a unit boundary. It ends at ViewEnd.
            DateTime rangeStart = scale.GetUnitStart(scale.ViewStart);
            // With no capacity points, the sub-resource's constant capacity applies to every
            // segment and drives IsOverloaded.
            row.Segments = StepSeriesBuilder.Build(
                usages.Where(p => p.SubResourceCode == sub.Code)
                    .Select(p => (p.Time, p.Quantity)),
                capacityPoints: null,
                scalarCapacity: sub.Capacity,
                rangeStart,
                scale.ViewEnd);

            // Peak usage is read from the segment values, which are already clamped to 0 or more.
            foreach (AuxStepSegment segment in row.Segments)
            {
                if (segment.Value > row.MaxUsage)
                {
                    row.MaxUsage = segment.Value;
                }
            }

            return row;
        }
    }
}
