/*
 * Turns sparse value and capacity samples into step segments that cover rangeStart to rangeEnd.
 * Boundaries are rangeStart plus every sample time strictly inside the range. It sweeps those in
 * order, carrying the last value and capacity seen at or before each boundary. It merges a segment
 * into the previous one when both value and capacity match. Example: values 3 at 0h, 3 at 2h and 5
 * at 4h over 0h–6h give segments 0h–4h = 3 and 4h–6h = 5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyncGantt.Models;

namespace SyncGantt.Components
{
    /// <summary>
    /// 点列 (datetime, value) からステップ線セグメント [(periodStart, periodEnd, value, capacity)] を作る共通ビルダ。
    /// <para>
    /// capacity は定数（<c>scalarCapacity</c>）と、時刻ごとの容量点列（<c>(datetime, capacity)</c>）の双方を受ける。
    /// 容量点列がある場合は各境界までの直近値を採用し、無い場合は定数を使う。
    /// </para>
    /// </summary>
    internal static class StepSeriesBuilder
    {
        public static List<AuxStepSegment> Build(
            IEnumerable<(DateTime dateTime, double value)> valuePoints,
            IEnumerable<(DateTime dateTime, double capacity)> capacityPoints,
            double scalarCapacity,
            DateTime rangeStart,
            DateTime rangeEnd)
        {
            List<AuxStepSegment> result = new List<AuxStepSegment>();
            // An empty or reversed range yields no segments.
            if (rangeEnd <= rangeStart)
            {
                return result;
            }

            // 値点と容量点を別々に時刻でソート
            List<(DateTime dateTime, double value)> valueList = valuePoints
                .OrderBy(p => p.dateTime)
                .ToList();
            // A null capacity sequence is treated as no capacity points.
            List<(DateTime dateTime, double capacity)> capacityList = (capacityPoints ?? Enumerable.Empty<(DateTime dateTime, double capacity)>())
                .OrderBy(p => p.dateTime)
                .ToList();

            // The SortedSet both orders the boundaries and merges samples that share a timestamp.
            SortedSet<DateTime> boundaries = new SortedSet<DateTime> { rangeStart };
            foreach ((DateTime dateTime, _) in valueList)
            {
                // Points at or before rangeStart add no boundary but still set the opening value
                // through the sweep below.
                if (dateTime > rangeStart && dateTime < rangeEnd)
                {
                    boundaries.Add(dateTime);
                }
            }

            foreach ((DateTime dateTime, _) in capacityList)
            {
                if (dateTime > rangeStart && dateTime < rangeEnd)
                {
                    boundaries.Add(dateTime);
                }
            }

            int vi = 0;
            int ci = 0;
            // Before the first value sample, the value is 0.
            double currentValue = 0d;
            // Before the first capacity sample, the earliest sample's capacity applies;
            // scalarCapacity is used only when there are no capacity points.
            double currentCapacity = capacityList.Count > 0 ? capacityList[0].capacity : scalarCapacity;

            List<DateTime> boundaryList = boundaries.ToList();
            for (int bi = 0; bi < boundaryList.Count; bi++)
            {
                DateTime segStart = boundaryList[bi];
                // The last segment always ends at rangeEnd.
                DateTime segEnd = bi + 1 < boundaryList.Count ? boundaryList[bi + 1] : rangeEnd;

                // Consumes every sample up to segStart. OrderBy is stable, so among equal times
                // the last one in input order wins.
                while (vi < valueList.Count && valueList[vi].dateTime <= segStart)
                {
                    currentValue = valueList[vi].value;
                    vi++;
                }

                while (ci < capacityList.Count && capacityList[ci].dateTime <= segStart)
                {
                    currentCapacity = capacityList[ci].capacity;
                    ci++;
                }

                // Negative values are clamped to 0 before comparison and storage.
                double value = Math.Max(0d, currentValue);
                if (result.Count > 0)
                {
                    AuxStepSegment previous = result[result.Count - 1];
                    // Equals is used so two NaN values also compare as equal for merging.
                    if (previous.Value.Equals(value)
                        && previous.Capacity.Equals(currentCapacity))
                    {
                        previous.PeriodEnd = segEnd;
                        continue;
                    }
                }

                // A capacity of 0 or less never marks a segment as overloaded.
                result.Add(new AuxStepSegment
                {
                    PeriodStart = segStart,
                    PeriodEnd = segEnd,
                    Value = value,
                    Capacity = currentCapacity,
                    IsOverloaded = currentCapacity > 0 && value > currentCapacity,
                });
            }

            return result;
        }
    }
}
