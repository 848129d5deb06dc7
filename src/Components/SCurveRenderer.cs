/*
 * Draws the S-curve aux chart in this order: background, horizontal lines at 25/50/75%, a vertical
 * line per timeline unit, planned and actual cumulative curves with translucent fills, and a today
 * marker. Render builds data lazily through SCurveDataBuilder and caches it with a date-keyed
 * lookup used by the tooltip. The cache is rebuilt only after InvalidateData, so task or scale
 * changes appear only once that has been called. Paints and paths are allocated once, recoloured
 * by ApplyTheme, reused on every draw and released in Dispose.
 */
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;

namespace SyncGantt.Components;

/// <summary>
/// S-Curve(누적 진행률 곡선)의 데이터 구축 및 렌더링을 전담하는 렌더러.
///
/// 인터페이스: IAuxChartRenderer.
/// </summary>
public sealed class SCurveRenderer : IAuxChartRenderer, IDisposable, IAuxThemeClient {

    /// <summary>
    /// Fill colours are derived from the curve colours with fixed alpha 30 and 40, so a theme
    /// change keeps fills and lines matched.
    /// </summary>
    void IAuxThemeClient.ApplyTheme(ChartColorTheme theme) {
        _plannedLinePaint.Paint.Color = theme.SCurvePlanned;
        _todayLinePaint.Paint.Color = theme.Today;
        _actualLinePaint.Color = theme.SCurveActual;
        _gridLinePaint.Color = theme.HistogramGridLine;
        _verticalGridPaint.Color = theme.HistogramVerticalGrid;
        _backgroundPaint.Color = theme.HistogramBackground;
        _plannedFillPaint.Color = theme.SCurvePlanned.WithAlpha(30);
        _actualFillPaint.Color = theme.SCurveActual.WithAlpha(40);
    }

    // ── 렌더링용 SKPaint 사전 할당 ──────────────────────────────────
    private readonly OwnedDashedPaint _plannedLinePaint = new(new SKPaint {
        Color = SKColor.Parse("#3D6BFF"),
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 2f,
        IsAntialias = true,
    }, [8f, 4f]);

    /// <summary>
    /// Solid stroke, unlike the dashed planned and today lines.
    /// </summary>
    private readonly SKPaint _actualLinePaint = new() {
        Color = SKColor.Parse("#17A673"),
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 2.5f,
        IsAntialias = true,
    };

    private readonly OwnedDashedPaint _todayLinePaint = new(new SKPaint {
        Color = SKColor.Parse("#E5484D"),
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 1f,
        IsAntialias = true,
    }, [6f, 3f]);

    private readonly SKPaint _gridLinePaint = new() {
        Color = SKColor.Parse("#F2F4F7"),
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 0.5f,
    };

    private readonly SKPaint _verticalGridPaint = new() {
        Color = SKColor.Parse("#F2F4F7"),
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 0.5f,
    };

    private readonly SKPaint _backgroundPaint = new() {
        Color = SKColor.Parse("#FFFFFF"),
        Style = SKPaintStyle.Fill,
    };

    private readonly SKPaint _plannedFillPaint = new() {
        Color = SKColor.Parse("#3D6BFF").WithAlpha(30),
        Style = SKPaintStyle.Fill,
    };

    private readonly SKPaint _actualFillPaint = new() {
        Color = SKColor.Parse("#17A673").WithAlpha(40),
        Style = SKPaintStyle.Fill,
    };

    // ── 데이터 캐시 무효화 및 재계산 ──────────────────────────
    private bool _dataDirty = true;
    /// <summary>
    /// Null until the first build and again after InvalidateData.
    /// </summary>
    private SCurveData? _cachedData;
    /// <summary>
    /// Maps each point's calendar date to the point, for tooltip lookup.
    /// </summary>
    private Dictionary<DateTime, SCurvePoint>? _pointByDate;
    /// <summary>
    /// Reused across DrawCurve calls and reset at the start of each one.
    /// </summary>
    private readonly SKPath _linePath = new SKPath();
    private readonly SKPath _fillPath = new SKPath();

    // ── IAuxChartRenderer 구현 ─────────────────────────────────────────

    public void Render(SKCanvas canvas, SKRect viewport, AuxChartSyncState syncState, int scrollY) {
        // With no scale or no tasks nothing is drawn, not even the background.
        if (syncState.Scale == null || syncState.Tasks.Count == 0) {
            return;
        }

        EnsureData(syncState);
        // No points, for example when no task has effort, also leaves the viewport untouched.
        if (_cachedData == null || _cachedData.Points.Count == 0) {
            return;
        }

        const float paddingV = 8f;
        // Insets 8px top and bottom. 0% maps to chartArea.Bottom and 100% to chartArea.Top.
        var chartArea = new SKRect(viewport.Left, viewport.Top + paddingV, viewport.Right, viewport.Bottom - paddingV);

        // 배경 및 격자 드로잉
        canvas.DrawRect(viewport, _backgroundPaint);
        // Grid goes down before the curves so the curves overlay it. Planned is drawn before
        // actual, so actual sits on top.
        DrawHorizontalGrid(canvas, chartArea);
        DrawVerticalGrid(canvas, chartArea, syncState);

        // 계획(planned) 영역 및 선 드로잉
        DrawCurve(canvas, chartArea, syncState, _cachedData.Points, p => p.PlannedPercent,
            _plannedFillPaint, _plannedLinePaint.Paint);

        // 실제(actual) 영역 및 선 드로잉
        DrawCurve(canvas, chartArea, syncState, _cachedData.Points, p => p.ActualPercent,
            _actualFillPaint, _actualLinePaint);

        // 오늘 마커 라인 드로잉
        DrawTodayMarker(canvas, chartArea, syncState);
    }

    /// <summary>
    /// Zero height; scrollY is ignored by both Render and the tooltip.
    /// </summary>
    public int GetContentHeight(AuxChartSyncState syncState) => 0;

    public string? GetTooltipText(int x, int y, AuxChartSyncState syncState, int scrollY) {
        if (syncState.Scale == null || _cachedData == null || _cachedData.Points.Count == 0) {
            return null;
        }

        // Only the x position matters; y plays no part in the lookup.
        DateTime date = AuxChartProjection.PixelToDate(x, syncState);
        DateTime normalizedDate = date.Date;

        // Only days that match a point's date resolve. With units longer than a day, hovering
        // mid-unit returns null. Before the first Render the cache is empty, so the result is also
        // null.
        if (_pointByDate == null || !_pointByDate.TryGetValue(normalizedDate, out SCurvePoint? point)) {
            return null;
        }

        // A negative actual value means a future date and is shown as a dash.
        string actualStr = point.ActualPercent >= 0 ? $"{point.ActualPercent:F1}%" : "—";
        return $"{normalizedDate:yyyy-MM-dd} ({normalizedDate:ddd})\n" +
               $"계획: {point.PlannedPercent:F1}%\n" +
               $"실제: {actualStr}";
    }

    /// <summary>
    /// Rebuild is deferred to the next Render through EnsureData.
    /// </summary>
    public void InvalidateData() {
        _dataDirty = true;
        _cachedData = null;
        _pointByDate = null;
    }

    public bool DrawsOwnNonWorkingBackground => false;

    // ── 내부 데이터/캐시 로직 ──────────────────────────────────────────

    private void EnsureData(AuxChartSyncState syncState) {
        // A cache hit skips rebuilding.
        if (!_dataDirty && _cachedData != null) {
            return;
        }
        // Without a scale nothing is built. Because _cachedData stays null, the next call still
        // rebuilds despite the flag being cleared.
        if (syncState.Scale != null) {
            _cachedData = SCurveDataBuilder.Build(syncState.Tasks, syncState.Scale);
            // Units shorter than a day yield several points with the same date. Indexer assignment
            // keeps the last one instead of throwing.
            _pointByDate = new Dictionary<DateTime, SCurvePoint>(_cachedData.Points.Count);
            foreach (SCurvePoint p in _cachedData.Points) {
                _pointByDate[p.Date] = p;
            }
        }
        _dataDirty = false;
    }

    // ── 렌더링 전용 내부 로직 ────────────────────────────────────────

    private void DrawCurve(SKCanvas canvas, SKRect chartArea, AuxChartSyncState syncState,
        List<SCurvePoint> points,
        Func<SCurvePoint, double> valueSelector,
        SKPaint fillPaint,
        SKPaint linePaint) {
        ITimelineScale scale = syncState.Scale!;
        int scrollX = syncState.ScrollX;
        double pixelsPerUnit = AuxChartProjection.GetPixelsPerUnit(syncState);

        _linePath.Reset();
        _fillPath.Reset();
        SKPath path = _linePath;
        SKPath areaPath = _fillPath;
        // Becomes true once the first plotted point has opened both paths.
        bool first = false;

        foreach (SCurvePoint point in points) {
            double val = valueSelector(point);
            // Stops at the first negative value, which is the first future date for the actual
            // curve. Planned values are never negative.
            if (val < 0) {
                break;
            }

            float x = scale.DateToPixel(point.Date, chartArea.Left, pixelsPerUnit, scrollX);
            // Example: value 25 with a chart 100px tall and bottom at 200 gives y = 175.
            float y = chartArea.Bottom - (float)(val / 100.0) * chartArea.Height;

            if (!first) {
                path.MoveTo(x, y);
                // The fill starts on the baseline and rises to the first point, so the area can
                // close back along the bottom.
                areaPath.MoveTo(x, chartArea.Bottom);
                areaPath.LineTo(x, y);
                first = true;
            } else {
                path.LineTo(x, y);
                areaPath.LineTo(x, y);
            }
        }

        // Nothing is drawn if no point was plotted, for example the actual curve when the view
        // starts after today.
        if (first) {
            // 마지막 점에서 차트 하단으로 닫는 반투명 채우기 영역 그리기
            areaPath.LineTo(areaPath.LastPoint.X, chartArea.Bottom);
            areaPath.Close();
            // Fill before line so the line stays visible over it.
            canvas.DrawPath(areaPath, fillPaint);
            canvas.DrawPath(path, linePaint);
        }
    }

    private void DrawTodayMarker(SKCanvas canvas, SKRect chartArea, AuxChartSyncState syncState) {
        ITimelineScale scale = syncState.Scale!;
        DateTime today = DateTime.Today;
        // No marker when today falls outside the view's date range.
        if (today < scale.ViewStart || today > scale.ViewEnd) {
            return;
        }

        double pixelsPerUnit = AuxChartProjection.GetPixelsPerUnit(syncState);
        float x = scale.DateToPixel(today, chartArea.Left, pixelsPerUnit, syncState.ScrollX);
        // Also skipped when scrolling moves today's x outside the chart.
        if (x >= chartArea.Left && x <= chartArea.Right) {
            canvas.DrawLine(x, chartArea.Top, x, chartArea.Bottom, _todayLinePaint.Paint);
        }
    }

    private void DrawHorizontalGrid(SKCanvas canvas, SKRect chartArea) {
        // Only 25, 50 and 75 are drawn; 0% and 100% sit on the chart edges.
        for (int percent = 25; percent <= 75; percent += 25) {
            float y = chartArea.Bottom - (float)(percent / 100.0) * chartArea.Height;
            canvas.DrawLine(chartArea.Left, y, chartArea.Right, y, _gridLinePaint);
        }
    }

    private void DrawVerticalGrid(SKCanvas canvas, SKRect chartArea, AuxChartSyncState syncState) {
        ITimelineScale scale = syncState.Scale!;
        int scrollX = syncState.ScrollX;
        double pixelsPerUnit = AuxChartProjection.GetPixelsPerUnit(syncState);

        // Uses < ViewEnd, unlike the builder's <=, so a unit starting exactly at ViewEnd gets a
        // data point but no grid line.
        for (DateTime day = scale.GetUnitStart(scale.ViewStart); day < scale.ViewEnd; day = scale.GetUnitEndExclusive(day)) {
            float x = scale.DateToPixel(day, chartArea.Left, pixelsPerUnit, scrollX);
            if (x >= chartArea.Left && x <= chartArea.Right) {
                canvas.DrawLine(x, chartArea.Top, x, chartArea.Bottom, _verticalGridPaint);
            }
        }
    }

    /// <summary>
    /// Releases every paint and both paths this renderer allocated.
    /// </summary>
    public void Dispose() {
        _plannedLinePaint.Dispose();
        _actualLinePaint.Dispose();
        _todayLinePaint.Dispose();
        _gridLinePaint.Dispose();
        _verticalGridPaint.Dispose();
        _backgroundPaint.Dispose();
        _plannedFillPaint.Dispose();
        _actualFillPaint.Dispose();
        _linePath.Dispose();
        _fillPath.Dispose();
    }
}
