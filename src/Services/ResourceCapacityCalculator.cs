using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// 리소스 캘린더로부터 일 단위 용량 포인트를 만드는 순수 헬퍼 (v0.6)
/// </summary>
public static class ResourceCapacityCalculator
{
    /// <summary>
    /// 요청 기간을 하루 단위로 순회하며 각 날짜의 작업 가능 시간을 용량 포인트로 생성합니다.
    /// 이전 값과 같으면 중복 포인트를 만들지 않습니다.
    /// </summary>
    public static List<ResourceCapacityPoint> BuildDailyCapacityPoints(
        IWorkCalendarService calendar,
        int resourceId,
        DateTime fromDate,
        DateTime toDate)
    {
        ArgumentNullException.ThrowIfNull(calendar);

        var points = new List<ResourceCapacityPoint>();
        var day = fromDate.Date;
        var end = toDate.Date;
        double? previous = null;
        int iterations = 0;

        // The loop stops after 366 days even when toDate is later, so long ranges are cut to about
        // a year; a fromDate after toDate yields no points.
        while (day <= end && iterations++ < GanttConstants.MaxCalendarDays)
        {
            // Capacity is the working hours between this midnight and the next as resolved by the
            // calendar.
            var capacityHours = calendar.GetWorkingDuration(day, day.AddDays(1)).TotalHours;
            // Points mark only changes: five 8-hour days then a 0-hour day give two points, at day
            // 1 and day 6; consumers must carry each value forward.
            if (previous == null || Math.Abs(capacityHours - previous.Value) > GanttConstants.NumericEpsilon)
            {
                points.Add(new ResourceCapacityPoint
                {
                    ResourceId = resourceId,
                    Time = day,
                    Capacity = capacityHours
                });
            }

            previous = capacityHours;
            day = day.AddDays(1);
        }

        return points;
    }

    /// <summary>
    /// 여러 리소스에 대한 용량 포인트를 생성합니다.
    /// </summary>
    public static List<ResourceCapacityPoint> BuildDailyCapacityPoints(
        IWorkCalendarService calendar,
        IEnumerable<int> resourceIds,
        DateTime fromDate,
        DateTime toDate)
    {
        ArgumentNullException.ThrowIfNull(resourceIds);

        var points = new List<ResourceCapacityPoint>();
        foreach (var id in resourceIds)
        {
            // All resources share the same calendar, so every id gets identical capacity values.
            points.AddRange(BuildDailyCapacityPoints(calendar, id, fromDate, toDate));
        }

        return points;
    }
}
