/*
 * Paints coloured vertical strips for non-working time across a viewport, using strips built by
 * NonWorkingStripBuilder. Render rebuilds the strip cache only when the view range, scroll, unit
 * size, zoom level, calendar instance or calendar content version has changed, or when the cache
 * is empty. Each strip is then clipped to the viewport's horizontal bounds and drawn at full
 * viewport height. InvalidateCache forces the next Render to rebuild.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Services;

namespace SyncGantt.Components;

/// <summary>
/// 비근무 구간 배경을 그린다. viewport의 X/Y 좌표를 기준으로 canvas에 그림.
/// </summary>
internal sealed class WorkingBackgroundRenderer : IDisposable
{
    private IWorkCalendarService _calendarService;
    private readonly SKPaint _bgPaint;
    private readonly SKPaint _hatchPaint;

    /// <summary>
    /// Pixel-space strips from the last build, reused while the cache key fields below still match.
    /// </summary>
    private readonly List<NonWorkingStripBuilder.Strip> _bgStripCache;
    private DateTime _cacheViewStart;
    private DateTime _cacheViewEnd;
    private int _cacheScrollX;
    private int _cachePixelsPerUnit;
    private ZoomLevel _cacheLevel;
    private IWorkCalendarService _cacheCal;
    /// <summary>
    /// The content version lets edits made inside the same calendar object trigger a rebuild.
    /// </summary>
    private int _cacheCalVersion;

    public WorkingBackgroundRenderer(IWorkCalendarService calendarService)
    {
        _calendarService = calendarService;
        _bgPaint = new SKPaint { Style = SKPaintStyle.Fill };
        _hatchPaint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 1.0f, IsAntialias = true };

        _bgStripCache = new List<NonWorkingStripBuilder.Strip>();
    }

    /// <summary>
    /// 지정된 뷰포트에 비근무 구간 배경을 렌더링한다.
    /// </summary>
    public void Render(SKCanvas canvas, Rectangle viewport, DateTime viewStart, DateTime viewEnd, int scrollX, int pixelsPerUnit, ITimelineScale scale, ZoomLevel level, DayStyleSettings dayStyles, IWorkCalendarService calendarServiceOverride = null)
    {
        // An override calendar takes precedence for this call, and switching between it and the
        // default calendar counts as a key change.
        IWorkCalendarService svc = calendarServiceOverride ?? _calendarService;
        int version = WorkCalendarService.ContentVersionOf(svc);

        // dayStyles and scale are not compared, so after a change to those alone, only an empty
        // cache or InvalidateCache causes a rebuild.
        if (_bgStripCache.Count == 0 || _cacheViewStart != viewStart || _cacheViewEnd != viewEnd ||
            _cacheScrollX != scrollX || _cachePixelsPerUnit != pixelsPerUnit || _cacheLevel != level ||
            !ReferenceEquals(_cacheCal, svc) || _cacheCalVersion != version)
        {
            RebuildCache(viewStart, viewEnd, scrollX, pixelsPerUnit, scale, level, dayStyles, svc);
            _cacheViewStart = viewStart;
            _cacheViewEnd = viewEnd;
            _cacheScrollX = scrollX;
            _cachePixelsPerUnit = pixelsPerUnit;
            _cacheLevel = level;
            _cacheCal = svc;
            _cacheCalVersion = version;
        }

        foreach (var (x, w, color) in _bgStripCache)
        {
            // For example, a strip at x = 90 with w = 30 in a viewport spanning 100 to 200 draws
            // 20 pixels starting at 100.
            float left = Math.Max(viewport.X, x);
            float right = Math.Min(x + w, viewport.X + viewport.Width);
            float drawW = right - left;

            if (drawW <= 0) continue;

            _bgPaint.Color = color;
            canvas.DrawRect(SKRect.Create(left, viewport.Y, drawW, viewport.Height), _bgPaint);
        }
    }

    private void RebuildCache(DateTime viewStart, DateTime viewEnd, int scrollX, int pixelsPerUnit, ITimelineScale scale, ZoomLevel level, DayStyleSettings dayStyles, IWorkCalendarService calSvc)
    {
        // 비근무 밴드 스트립 재계산
        NonWorkingStripBuilder.Build(_bgStripCache, viewStart, viewEnd, scrollX, pixelsPerUnit, scale, level, dayStyles, calSvc);
    }

    public void InvalidateCache()
    {
        // Emptying the list makes the next Render rebuild, because an empty cache is always
        // treated as stale.
        _bgStripCache!.Clear();
    }

    public void Dispose()
    {
        _bgPaint.Dispose();
        _hatchPaint.Dispose();
    }
}
