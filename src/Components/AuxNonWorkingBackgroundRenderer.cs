using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Services;

namespace SyncGantt.Components;

/// <summary>
/// 보조차트 canvas 영역에 뷰-로컬 비업무 배경을 렌더링한다.
/// </summary>
internal sealed class AuxNonWorkingBackgroundRenderer : IDisposable
{
    private readonly SKPaint _bgPaint = new() { Style = SKPaintStyle.Fill };
    private readonly Dictionary<IWorkCalendarService, List<NonWorkingStripBuilder.Strip>> _stripsByCalendar = new();
    private TimelineSignature _signature;

    /// <summary>
    /// 대상 영역에 지정 달력 기준 비업무 배경을 그린다.
    /// </summary>
    /// <param name="canvas"> 출력 캔버스. </param>
    /// <param name="band"> 캔버스 로컬 좌표계의 대상 영역. </param>
    /// <param name="syncState"> 공유 시간축 상태. </param>
    /// <param name="dayStyles"> 날짜별 스타일 설정. </param>
    /// <param name="calendarOverride"> 사용할 달력. null이면 이 차트 기본 달력. </param>
    public void Draw(SKCanvas canvas, SKRect band, AuxChartSyncState syncState, DayStyleSettings dayStyles,
        IWorkCalendarService? calendarOverride = null)
    {
        ITimelineScale scale = syncState.Scale;
        IWorkCalendarService calendar = calendarOverride ?? syncState.CalendarService;

        // A missing scale or calendar, or an empty band, draws nothing.
        if (scale == null || calendar == null || band.Width <= 0f || band.Height <= 0f)
        {
            return;
        }

        foreach ((float stripX, float stripWidth, SKColor color) in GetStrips(syncState, scale, dayStyles, calendar))
        {
            // Strips are clipped to the band horizontally; a strip lying wholly outside yields
            // right <= left and is skipped.
            float left = Math.Max(band.Left, stripX);
            float right = Math.Min(stripX + stripWidth, band.Right);

            if (right <= left)
            {
                continue;
            }

            _bgPaint.Color = color;
            canvas.DrawRect(left, band.Top, right - left, band.Height, _bgPaint);
        }
    }

    /// <summary>
    /// 달력 변경 등으로 캐시를 무효화한다.
    /// </summary>
    public void InvalidateCache()
    {
        // Needed when a calendar's content changes without the timeline signature changing, since
        // the signature alone would keep stale strips.
        _stripsByCalendar.Clear();
    }

    /// <summary>
    /// 달력별 스트립 목록을 반환한다. 표시 시간 범위·확대/이동·배율·달력이 바뀌면 갱신된다.
    /// </summary>
    private List<NonWorkingStripBuilder.Strip> GetStrips(AuxChartSyncState syncState, ITimelineScale scale,
        DayStyleSettings dayStyles, IWorkCalendarService calendar)
    {
        // The signature captures everything that moves strips on screen; any change to view range,
        // scroll, pixels per unit or zoom discards strips for every calendar, not just this one.
        TimelineSignature signature = new TimelineSignature(
            syncState.ViewStart,
            syncState.ViewEnd,
            syncState.ScrollX,
            AuxChartProjection.GetPixelsPerUnit(syncState),
            syncState.ZoomLevel);

        if (_signature != signature)
        {
            _stripsByCalendar.Clear();
            _signature = signature;
        }

        // Strips are cached per calendar so rows with different calendars share one signature but
        // keep separate strip lists.
        if (_stripsByCalendar.TryGetValue(calendar, out List<NonWorkingStripBuilder.Strip>? cached))
        {
            return cached;
        }

        List<NonWorkingStripBuilder.Strip> strips = new List<NonWorkingStripBuilder.Strip>();
        // The builder takes an exclusive end, so the last visible unit is extended to its end;
        // passing ViewEnd directly would drop the final unit's strip.
        DateTime viewEndExclusive = scale.GetUnitEndExclusive(syncState.ViewEnd);

        NonWorkingStripBuilder.Build(
            strips,
            syncState.ViewStart,
            viewEndExclusive,
            syncState.ScrollX,
            signature.PixelsPerUnit,
            scale,
            syncState.ZoomLevel,
            dayStyles,
            calendar);

        _stripsByCalendar[calendar] = strips;
        return strips;
    }

    public void Dispose()
    {
        _bgPaint.Dispose();
    }

    /// <summary>
    /// 스트립 캐시 무효화 판정용 시간축 상태 서명.
    /// </summary>
    private readonly record struct TimelineSignature(
        DateTime ViewStart,
        DateTime ViewEnd,
        int ScrollX,
        double PixelsPerUnit,
        ZoomLevel Level);
}
