using SyncGantt.Models;
using SyncGantt.Models.Timeline;

namespace SyncGantt.Components;

/// <summary>
/// 라인형 SubResource 표시기 데이터 빌더.
/// 활성 HR(IsActive)만 순서대로 행으로 만들고, 각 행에
/// 해당 HR의 usage 포인트와 capacity 포인트를 합쳐 AuxStepSegment 목록을 만든다.
/// 사용자가 숨긴 HR은 행으로 포함하되(IsLegendHidden=true)
/// Y축 상한 계산에서 제외한다.
/// 모든 행은 같은 SharedYAxisMax를 공유한다.
/// </summary>
internal static class HumanResourceHistogramDataBuilder
{
    public static HumanResourceHistogramData Build(
        IReadOnlyList<HumanResource> humanResources,
        IReadOnlyList<HumanResourceUsagePoint> usages,
        ITimelineScale scale)
        => Build(humanResources, usages, [], scale);

    /// <param name="humanResources">원본 전체 HR 목록(비활성 포함)</param>
    /// <param name="usages">HR 사용량 포인트(시간 벡터형)</param>
    /// <param name="capacities">HR 정원 포인트</param>
    /// <param name="scale">타임라인 스케일</param>
    /// <param name="visibleCodes">표시를 허용하는 코드 집합. null이면 활성 전부.</param>
    /// <param name="hiddenCodes">사용자가 명시적으로 숨김 처리한 코드</param>
    public static HumanResourceHistogramData Build(
        IReadOnlyList<HumanResource> humanResources,
        IReadOnlyList<HumanResourceUsagePoint> usages,
        IReadOnlyList<HumanResourceCapacityPoint> capacities,
        ITimelineScale scale,
        IReadOnlyCollection<string>? visibleCodes = null,
        IReadOnlyCollection<string>? hiddenCodes = null)
    {
        var data = new HumanResourceHistogramData();

        // 활성 HR 목록 순서대로 색상 인덱스를 부여 (범례·계열 안정).
        var index = 0;
        // The colour index advances for every active HR, even one filtered out by visibleCodes, so
        // a series keeps the same colour whichever codes are shown.
        foreach (var hr in humanResources.Where(h => h.IsActive))
        {
            if (visibleCodes is null || visibleCodes.Contains(hr.Code))
            {
                // A hidden row carries no segments and a MaxUsage of zero, yet it still takes a
                // colour slot so the legend can list it.
                var row = hiddenCodes is not null && hiddenCodes.Contains(hr.Code)
                    ? new HumanResourceHistogramRow
                    {
                        HumanResource = hr,
                        IsLegendHidden = true,
                    }
                    : BuildRow(hr, usages, capacities, scale);
                row.ColorIndex = index;
                data.Rows.Add(row);
            }
            index++;
        }

        // 공유 Y축 상한: 모든 가시 행의 사용량·고정량·정원 중 최대값.
        var max = 0d;
        // Hidden rows are skipped, so hiding the tallest series rescales every other series to
        // fill the height.
        foreach (var row in data.Rows)
        {
            // 숨겨진 행은 스케일에 포함하지 않는다.
            if (row.IsLegendHidden)
                continue;

            max = Math.Max(max, row.MaxUsage);
            max = Math.Max(max, row.HumanResource.FixedQuantity);
            foreach (var segment in row.Segments)
                max = Math.Max(max, segment.Capacity);
        }

        // Ceiling 적용 후 최대값과 정확히 같지 않도록 +1.
        var ceiling = Math.Ceiling(max);
        // This keeps the top value off the upper edge. A max of 3.4 gives a ceiling of 4, and a
        // max of exactly 4 gives 5.
        if (ceiling <= max)
            ceiling += 1;

        // With no visible data the max stays 0, and a floor of 1 keeps the Y projection from
        // dividing by zero.
        data.SharedYAxisMax = Math.Max(1d, ceiling);
        return data;
    }

    private static HumanResourceHistogramRow BuildRow(
        HumanResource hr,
        IReadOnlyList<HumanResourceUsagePoint> usages,
        IReadOnlyList<HumanResourceCapacityPoint> capacities,
        ITimelineScale scale)
    {
        var row = new HumanResourceHistogramRow { HumanResource = hr };

        // 스텝 구간은 가시 범위 시작 칸(TimeUnit 단위)부터 전개한다.
        var viewStart = scale.GetUnitStart(scale.ViewStart);

        var myUsages = usages
            .Where(p => p.HumanResourceCode == hr.Code)
            .Select(p => (p.Time, p.Quantity));

        var myCapacities = capacities
            .Where(c => c.HumanResourceCode == hr.Code)
            .Select(c => (c.Time, c.Quantity));

        // hr.Capacity is passed as the default capacity for periods with no capacity point of
        // their own.
        row.Segments = StepSeriesBuilder.Build(myUsages, myCapacities, hr.Capacity, viewStart, scale.ViewEnd);

        foreach (var segment in row.Segments)
        {
            if (segment.Value > row.MaxUsage)
                row.MaxUsage = segment.Value;
        }

        return row;
    }
}
