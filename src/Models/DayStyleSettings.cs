using SkiaSharp;
using SyncGantt.Services;

namespace SyncGantt.Models;

/// <summary>
/// 날짜 유형별(주말·비근무일·휴일·공휴일) 팔레트 — 헤더 배경/글자색과 본문 배경.
/// </summary>
public class DayStyleSettings
{
    // --- 비근무일 (주말 + 달력상 전일 근무없음) ---

    public SKColor WeekendHeaderBg { get; set; } = SKColor.Parse("#FAFAFB");

    /// <summary>
    /// Weekend and non-working entries share the same default palette, so they look the same until
    /// one of them is changed.
    /// </summary>
    public SKColor WeekendHeaderText { get; set; } = SKColor.Parse("#9AA0AC");

    public SKColor WeekendBodyBg { get; set; } = SKColor.Parse("#FAFAFB");

    public SKColor NonWorkingHeaderBg { get; set; } = SKColor.Parse("#FAFAFB");

    public SKColor NonWorkingHeaderText { get; set; } = SKColor.Parse("#9AA0AC");

    public SKColor NonWorkingBodyBg { get; set; } = SKColor.Parse("#FAFAFB");

    // --- 달력 전용 휴일 ---

    public SKColor HolidayHeaderBg { get; set; } = SKColor.Parse("#F8F4EE");

    public SKColor HolidayHeaderText { get; set; } = SKColor.Parse("#8B6F4E");

    public SKColor HolidayBodyBg { get; set; } = SKColor.Parse("#F8F4EE");

    // --- 공휴일 ---

    public SKColor PublicHolidayHeaderBg { get; set; } = SKColor.Parse("#FEF7F7");

    public SKColor PublicHolidayHeaderText { get; set; } = SKColor.Parse("#B84646");

    public SKColor PublicHolidayBodyBg { get; set; } = SKColor.Parse("#FEF7F7");

    // --- 본문 배경 해소 ---

    /// <summary>
    /// 날짜의 본문 배경색. 달력에 유형이 있으면 그 유형의 팔레트를, 없으면 주말이면서 전일 비근무일 때
    /// 주말 배경을, 그 밖에는 비근무일 배경을 돌려준다.
    /// </summary>
    public SKColor ResolveBodyBg(IWorkCalendarService calSvc, DateTime day)
    {
        // An explicit date type on the calendar takes priority over the weekend check.
        var type = calSvc.GetDateType(day);
        if (type.HasValue)
            return GetBodyBg(type.Value);
        // A weekend day that still has working hours on the calendar gets the non-working
        // background, not the weekend one.
        if (IsWeekend(day) && WorkingDayClassifier.IsAllDayNonWorking(calSvc, day))
            return WeekendBodyBg;
        // A weekday without a date type also lands here, so the caller is expected to call this
        // only for days it already treats as non-working.
        return NonWorkingBodyBg;
    }

    /// <summary>
    /// Saturday and Sunday are fixed here and do not depend on culture or calendar settings.
    /// </summary>
    internal static bool IsWeekend(DateTime day) =>
        day.DayOfWeek is DayOfWeek.Sunday or DayOfWeek.Saturday;

    // --- 유형별 팔레트 조회 ---

    public SKColor GetHeaderBg(CalendarExceptionType type) => type switch
    {
        CalendarExceptionType.PublicHoliday => PublicHolidayHeaderBg,
        CalendarExceptionType.Holiday => HolidayHeaderBg,
        // NonWorking 및 기타 값
        _ => NonWorkingHeaderBg,
    };

    public SKColor GetHeaderText(CalendarExceptionType type) => type switch
    {
        CalendarExceptionType.PublicHoliday => PublicHolidayHeaderText,
        CalendarExceptionType.Holiday => HolidayHeaderText,
        // NonWorking 및 기타 값
        _ => NonWorkingHeaderText,
    };

    /// <summary>
    /// Keep the mapping in line with GetHeaderBg and GetHeaderText so that header and body stay
    /// consistent.
    /// </summary>
    public SKColor GetBodyBg(CalendarExceptionType type) => type switch
    {
        CalendarExceptionType.PublicHoliday => PublicHolidayBodyBg,
        CalendarExceptionType.Holiday => HolidayBodyBg,
        // NonWorking 및 기타 값
        _ => NonWorkingBodyBg,
    };
}
