using NodaTime;
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// 리소스 분류 휴식을 반영한 파생 작업 캘린더 생성기입니다 (v1.31).
///
/// 파생 캘린더(<see cref="WorkCalendar.Id"/> = 파생 리소스의 CalendarId)는 휴식 구간만큼
/// 작업 가능 시간이 차감되며, 이로 인해 "일 내 나머지 시간으로 이월 후 그 다음 날로"
/// 넘어가는 결과가 자연스럽게 발생합니다. 유효한 휴식이 하나도 없으면 기본 캘린더와 같은
/// 주간 패턴·예외를 가진 파생 캘린더를 반환합니다.
/// </summary>
public static class ResourceBreakCalendarBuilder
{
    /// <summary>
    /// 기준 달력에 휴식을 일자별 예외(<see cref="CalendarExceptionType.NonWorking"/> +
    /// <see cref="CalendarException.IsWorkingOverride"/>)로 덮어쓴 파생 달력 인스턴스를 만듭니다.
    /// </summary>
    /// <remarks>
    /// 휴식이 닿는 날짜마다 기준 달력의 해당 일자 작업 구간(GetResolvedSegments)에서 휴식을 차감하고,
    /// 남은 구간을 시각(TimeOfDay) 기준 WorkSegment로 바꿔 한 개의 일자 범위 예외(StartDate=EndDate)로 내보냅니다.
    /// 기준 달력에서 작업 구간이 없는 날(휴무 등)은 건드리지 않으며, 휴식이 어느 구간과도 겹치지 않는 날도
    /// 예외를 추가하지 않습니다. 파생 예외는 기준 달력의 예외 앞에 놓입니다.
    /// </remarks>
    public static WorkCalendar Build(WorkCalendar baseCalendar, string derivedId, IEnumerable<WorkBreak>? breaks)
    {
        ArgumentNullException.ThrowIfNull(baseCalendar);
        if (string.IsNullOrWhiteSpace(derivedId))
            throw new ArgumentException("파생 캘린더 Id는 비어 있을 수 없습니다.", nameof(derivedId));

        // Breaks with End at or before Start are dropped here, so zero-length or inverted breaks
        // never produce an exception; a null sequence behaves like an empty one.
        var validBreaks = (breaks == null ? null : breaks.Where(b => b.End > b.Start).ToList())
                          ?? new List<WorkBreak>();

        var derivedExceptions = new List<CalendarException>();
        if (validBreaks.Count > 0)
        {
            // Segments are resolved against the base calendar, so its own exceptions (holidays,
            // overrides) decide the working hours before breaks are subtracted.
            var service = new WorkCalendarService(baseCalendar);

            // 휴식이 닿는 모든 날짜마다 해당 일자를 하나의 범위 예외로 덮어씁니다.
            foreach (var day in CollectAffectedDates(validBreaks))
            {
                var segments = service.GetResolvedSegments(day);
                if (segments.Count == 0)
                {
                    // 휴무일처럼 원본 달력의 다른 예외가 우선인 날 — 예외를 추가하지 않음
                    // (리소스 근무시간은 휴무 결과를 무시할 수 없음)
                    continue;
                }

                var dayBreaks = ClampBreaksToDay(validBreaks, day);
                if (dayBreaks.Count == 0)
                {
                    continue;
                }

                // changed stays false when no break overlaps a segment, which keeps days touched
                // only outside working hours free of redundant exceptions.
                var afterSegments = SubtractBreaks(segments, dayBreaks, out var changed);

                if (!changed)
                {
                    // 휴식이 이 날 어느 구간과도 겹치지 않음 → 예외 불필요
                    continue;
                }

                // Only the time of day is kept, so a remaining segment ending exactly at the next
                // midnight would map to 00:00 of the same day.
                var overrideSegments = afterSegments.Select(r => new WorkSegment
                {
                    Start = LocalTime.FromTicksSinceMidnight(r.Start.TimeOfDay.Ticks),
                    End = LocalTime.FromTicksSinceMidnight(r.End.TimeOfDay.Ticks),
                    CapacityFactor = r.CapacityFactor
                }).ToList();

                var date = LocalDate.FromDateTime(day);
                // A NonWorking type with IsWorkingOverride set replaces the whole day's pattern
                // with the remaining segments; an empty list is still written when breaks cover
                // every working segment.
                derivedExceptions.Add(new CalendarException
                {
                    Name = null,
                    Type = CalendarExceptionType.NonWorking,
                    StartDate = date,
                    EndDate = date,
                    IsWorkingOverride = true,
                    OverrideSegments = overrideSegments
                });
            }
        }

        // Derived exceptions go first so that, where lookup takes the first matching exception,
        // the per-day break override wins over base exceptions on the same date.
        return new WorkCalendar
        {
            Id = derivedId,
            Name = baseCalendar.Name,
            TimeZoneId = baseCalendar.TimeZoneId,
            // 기본 달력의 주간 패턴·기존 예외(입력 순서 유지)
            WorkingDayPatterns = new List<WorkingDayPattern>(baseCalendar.WorkingDayPatterns),
            Exceptions = derivedExceptions.Concat(baseCalendar.Exceptions).ToList()
        };
    }

    /// <summary>각 휴식이 닿는 모든 날짜(시작일 ~ 종료일, 자정 경계를 넘는 휴식 포함)를 자정 기준 DateTime으로 정렬해 돌려줍니다.</summary>
    private static IEnumerable<DateTime> CollectAffectedDates(IEnumerable<WorkBreak> breaks)
    {
        var set = new SortedSet<DateTime>();
        foreach (var b in breaks)
        {
            var firstDay = b.Start.Date;
            // 종료가 자정(정각)이면 그 날짜에는 구간이 없으므로 전날까지, 그렇지 않으면 종료 당일까지 포함
            var lastDay = b.End.TimeOfDay == TimeSpan.Zero ? b.End.Date.AddDays(-1) : b.End.Date;
            for (var d = firstDay; d <= lastDay; d = d.AddDays(1))
            {
                set.Add(d);
            }
        }
        return set;
    }

    /// <summary>휴식을 해당 일자의 자정 경계로 잘라(클램프) 당일 내 차감 구간으로 만듭니다. 시작기준으로 정렬해 돌려줍니다.</summary>
    private static List<(DateTime Start, DateTime End)> ClampBreaksToDay(IEnumerable<WorkBreak> breaks, DateTime date)
    {
        var dayStart = date;
        var dayEnd = date.AddDays(1);
        var list = new List<(DateTime Start, DateTime End)>();
        foreach (var b in breaks)
        {
            // A break crossing midnight is cut to [date, date+1), so each day subtracts only its
            // own part.
            var start = b.Start < dayStart ? dayStart : b.Start;
            var end = b.End > dayEnd ? dayEnd : b.End;
            if (end > start)
            {
                list.Add((start, end));
            }
        }
        // Sorting by start lets SubtractBreaks walk the cursor forward once per segment;
        // overlapping breaks are still handled because the cursor only moves forward.
        list.Sort((a, b) => a.Start.CompareTo(b.Start));
        return list;
    }

    /// <summary>기준 달력의 해당 일자 작업 구간(시작·끝 순)에서 당일 휴식 구간을 차감하고, 남는 구간들을 돌려줍니다. 하나라도 변경(빈 구간 포함)됐으면 changed=true.</summary>
    private static List<ResolvedWorkSegment> SubtractBreaks(
        IReadOnlyList<ResolvedWorkSegment> baseSegs,
        List<(DateTime Start, DateTime End)> dayBreaks,
        out bool changed)
    {
        changed = false;
        var result = new List<ResolvedWorkSegment>();

        foreach (var bs in baseSegs)
        {
            var cursor = bs.Start;
            foreach (var (bk, be) in dayBreaks)
            {
                // 원본 구간과 휴식이 겹치지 않으면 건너뜀
                if (be <= cursor || bk >= bs.End)
                {
                    continue;
                }

                changed = true;
                var clampedStart = bk < bs.Start ? bs.Start : bk;
                // Example: segment 09:00–12:00 with break 10:00–10:30 emits 09:00–10:00, moves the
                // cursor to 10:30, then the tail 10:30–12:00 is added after the loop.
                if (clampedStart > cursor)
                {
                    result.Add(new ResolvedWorkSegment(cursor, clampedStart, bs.CapacityFactor));
                }

                var clampedEnd = be > bs.End ? bs.End : be;
                // Guards against a break nested inside an earlier, longer one moving the cursor
                // backwards.
                if (clampedEnd > cursor)
                {
                    cursor = clampedEnd;
                }
            }

            if (cursor < bs.End)
            {
                result.Add(new ResolvedWorkSegment(cursor, bs.End, bs.CapacityFactor));
            }
        }

        return result;
    }
}
