/*
 * Builds a break-edit label from a start and end time. Both times are cut to whole minutes, and
 * dates appear only when the two fall on different days. The duration text is appended only when
 * the span is positive.
 */
using System.Globalization;

namespace SyncGantt.Utils;

/// <summary>
/// 브레이크 편집 라벨 문자열: [날짜 ]시간(분 단위, 초 이하 절단) ~ [날짜 ]시간 · 기간.
/// 시작과 끝이 같은 날이면 날짜를 생략한다.
/// </summary>
internal static class BreakEditLabelText
{
    public static string Format(DateTime start, DateTime end)
    {
        // Truncating first keeps seconds out of both the same-day check and the span; e.g.
        // 09:15:40 to 11:45:10 becomes "09:15 ~ 11:45 · 2시간 30분".
        start = ToMinute(start);
        end = ToMinute(end);

        bool sameDay = start.Date == end.Date;
        string startTextSegment = sameDay ? Time(start) : Day(start) + " " + Time(start);
        string endTextSegment = sameDay ? Time(end) : Day(end) + " " + Time(end);

        TimeSpan span = end - start;
        // An end at or before the start yields just the range, with no duration part.
        return span > TimeSpan.Zero
            ? $"{startTextSegment} ~ {endTextSegment} · {Duration(span)}"
            : $"{startTextSegment} ~ {endTextSegment}";
    }

    /// <summary>기간 표기 — 일·시간 또는 시간·분 단위.</summary>
    public static string Duration(TimeSpan span)
    {
        if (span <= TimeSpan.Zero)
        {
            return "0분";
        }

        int days = span.Days;
        int hours = span.Hours;
        int minutes = span.Minutes;
        // With a day or more, minutes are dropped: 1 day 3 h 20 min gives "1일 3시간".
        if (days > 0)
        {
            return hours > 0 ? $"{days}일 {hours}시간" : $"{days}일";
        }

        if (hours > 0)
        {
            return minutes > 0 ? $"{hours}시간 {minutes}분" : $"{hours}시간";
        }

        return $"{minutes}분";
    }

    /// <summary>
    /// Kind is carried over, so only the seconds and smaller parts change.
    /// </summary>
    private static DateTime ToMinute(DateTime t) =>
        new(t.Year, t.Month, t.Day, t.Hour, t.Minute, 0, t.Kind);

    private static string Time(DateTime t) => t.ToString("HH:mm", CultureInfo.InvariantCulture);

    private static string Day(DateTime t) => t.ToString("MM-dd", CultureInfo.InvariantCulture);
}
