/*
 * Draws every human-resource row's step histogram overlaid in one shared lane. EnsureData rebuilds
 * the cached rows through HumanResourceHistogramDataBuilder only after InvalidateData marks them
 * dirty. Render then draws the grid, a fill pass of usage areas and overload overlays for all
 * visible rows, and a line pass of dashed capacity steps, fixed-quantity lines and solid usage
 * steps. GetTooltipText reads the same cache, and Dispose releases every paint this class creates.
 */
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;

namespace SyncGantt.Components;

/// <summary>
/// 사람(HR) SubResource 히스토그램 렌더러 — 라인형 표시기.
/// 모든 HR 계열을 같은 영역에 겹쳐 그린다.
/// 스텝 라인(점선=정원, 실선=사용량) + 사용량 면적(alpha)과
/// 과투입 오버레이, 고정량 기준선을 쓴다.
/// </summary>
public sealed class HumanResourceHistogramRenderer : IAuxChartRenderer, IAuxThemeClient
{
    /// <summary>
    /// Only the overload and grid paints follow the theme; series colors are picked per row from
    /// the palette on each render.
    /// </summary>
    void IAuxThemeClient.ApplyTheme(ChartColorTheme theme)
    {
        _overflowPaint.Color = theme.HistogramOverload.WithAlpha(120);
        _gridLinePaint.Color = theme.HistogramGridLine;
        _verticalGridPaint.Color = theme.HistogramVerticalGrid;
    }
    private readonly SKPaint _areaPaint = new()
    {
        Style = SKPaintStyle.Fill,
        IsAntialias = true,
    };

    private readonly SKPaint _linePaint = new()
    {
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 2f,
        IsAntialias = true,
        StrokeJoin = SKStrokeJoin.Round,
        StrokeCap = SKStrokeCap.Round,
    };

    /// <summary>
    /// The same dash pattern is also passed to the step-line builder whenever it flushes a run, so
    /// every capacity run dashes alike.
    /// </summary>
    private readonly OwnedDashedPaint _capacityPaint;
    private static readonly float[] CapacityDashPattern = [5f, 3f];

    private readonly OwnedDashedPaint _fixedPaint;

    // 정원 스텝 라인 구간을 누적했다가 한 번에 그리는 빌더.
    private readonly SteppedDashLineBuilder _capacityStepLine = new();

    private readonly SKPaint _overflowPaint = new()
    {
        Color = SKColor.Parse("#C84342").WithAlpha(120),
        Style = SKPaintStyle.Fill,
        IsAntialias = true,
    };

    private readonly SKPaint _gridLinePaint = new()
    {
        Color = SKColor.Parse("#F2F4F7"),
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 0.5f,
    };

    // 세로(시간축) 격자선 — 테마에서 가로선과 따로 색을 정한다.
    private readonly SKPaint _verticalGridPaint = new()
    {
        Color = SKColor.Parse("#F2F4F7"),
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 0.5f,
    };

    /// <summary>
    /// Built lazily by EnsureData and reused across renders until InvalidateData clears it.
    /// </summary>
    private HumanResourceHistogramData? _cachedData;
    private bool _dataDirty = true;

    public HumanResourceHistogramRenderer()
    {
        var capacityStroke = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1.5f,
            IsAntialias = true,
        };

        _capacityPaint = new OwnedDashedPaint(capacityStroke, CapacityDashPattern);

        var fixedStroke = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1.5f,
            IsAntialias = true,
        };

        // The fixed-quantity line uses a shorter dash than capacity (2/3 versus 5/3) so the two
        // dashed lines stay distinguishable in the same color.
        _fixedPaint = new OwnedDashedPaint(fixedStroke, [2f, 3f]);
    }

    public void Render(SKCanvas canvas, SKRect viewport, AuxChartSyncState syncState, int scrollY)
    {
        // Returning here also skips EnsureData, so the cache is left as it was.
        if (syncState.Scale is null || syncState.HumanResources.Count == 0)
            return;

        EnsureData(syncState);

        if (_cachedData is null || _cachedData.Rows.Count == 0)
            return;

        var scale = syncState.Scale;
        var ppu = AuxChartProjection.GetPixelsPerUnit(syncState);
        var scrollX = syncState.ScrollX;

        // 공유 Y축 상한 — 데이터 빌더가 산출한 SharedYAxisMax만 쓴다(행별 계산 금지).
        var yMax = _cachedData.SharedYAxisMax;
        // The builder floors SharedYAxisMax at 1, so this mainly protects the division inside Y.
        if (yMax <= 0)
            return;

        const float pad = 6;
        var chartTop = viewport.Top + pad;
        var chartBottom = viewport.Bottom - pad;
        var chartHeight = chartBottom - chartTop;

        // Linear map with 0 at chartBottom and yMax at chartTop. Example: viewport 0..100 gives
        // top 6, bottom 94, height 88; with yMax 4, value 2 maps to 94 - 44 = 50.
        float Y(double value) => chartBottom - (float)(value / yMax) * chartHeight;

        float X(DateTime dt) => scale.DateToPixel(dt, viewport.Left, ppu, scrollX);

        // A viewport 12 px tall or less leaves no drawable height after padding.
        if (chartHeight <= 0)
            return;

        // 세로(시간축)·가로 격자선과 바닥선.
        AuxChartGrid.DrawCellGrid(canvas, new SKRect(viewport.Left, chartTop, viewport.Right, chartBottom),
            syncState, _verticalGridPaint, _gridLinePaint);
        canvas.DrawLine(viewport.Left, chartBottom, viewport.Right, chartBottom, _gridLinePaint);

        // 1단계: 모든 행의 사용량 면적과 과투입 오버레이를 먼저 그린다(채움 단계).
        for (var r = 0; r < _cachedData.Rows.Count; r++)
        {
            var row = _cachedData.Rows[r];
            if (row.IsLegendHidden)
                continue; // 숨김 행은 그리지 않는다

            var color = SubResourceSeriesPalette.ColorAt(row.ColorIndex);

            // The low alpha lets overlapping rows' areas show through each other.
            _areaPaint.Color = color.WithAlpha(40);

            foreach (var segment in row.Segments)
            {
                var px = X(segment.PeriodStart);
                var pxEnd = X(segment.PeriodEnd);

                // Segments wholly outside the viewport are skipped, but partly visible ones are
                // drawn at full width and clipped by the canvas.
                if (pxEnd < viewport.Left || px > viewport.Right)
                    continue;

                if (segment.Value <= 0)
                    continue;

                var barTop = Y(segment.Value);
                canvas.DrawRect(px, barTop, pxEnd - px, chartBottom - barTop, _areaPaint);

                // 과투입 오버레이: 사용량 > 정원인 구간만 정원~사용량 사이를 빨강으로 그림
                if (segment.IsOverloaded)
                {
                    var capTop = Y(segment.Capacity);
                    // Usage sits higher on screen than capacity when overloaded, so capTop -
                    // barTop is positive. Example: yMax 4, capacity 2, usage 3 gives barTop 28,
                    // capTop 50 and a 22 px red band.
                    canvas.DrawRect(px, barTop, pxEnd - px, capTop - barTop, _overflowPaint);
                }
            }
        }

        // 2단계: 스텝 라인(점선=정원, 실선=사용량)을 모든 행의 채움 위에 그린다(선 단계).
        for (var r = 0; r < _cachedData.Rows.Count; r++)
        {
            // This second loop runs only after all fills are done, so no row's area can cover
            // another row's lines.
            var row = _cachedData.Rows[r];
            if (row.IsLegendHidden)
                continue;

            var color = SubResourceSeriesPalette.ColorAt(row.ColorIndex);

            _capacityPaint.Paint.Color = color.WithAlpha(220);

            // 정원 스텝 라인: 구간을 누적했다가 한 번에 그리고, 정원 0 구간에서는 선을 끊는다.
            _capacityStepLine.Reset(viewport.Left, viewport.Right);

            foreach (var segment in row.Segments)
            {
                var segmentTop = Y(segment.Capacity);
                // Zero or negative capacity ends the current dashed run instead of drawing a line
                // along the bottom.
                if (segment.Capacity <= 0)
                {
                    // 정원 0: 선을 끊는다(점선 없음).
                    _capacityStepLine.EndRunAndDraw(canvas, _capacityPaint, CapacityDashPattern);
                    continue;
                }

                _capacityStepLine.AddSegment(
                    X(segment.PeriodStart), X(segment.PeriodEnd), segmentTop);

            }

            // Flushes the last run, which otherwise would never be drawn.
            _capacityStepLine.EndRunAndDraw(canvas, _capacityPaint, CapacityDashPattern);

            // HR의 고정 투입량(FixedQuantity) 기준선.
            var fixedQuantity = row.HumanResource.FixedQuantity;
            // Drawn across the whole viewport width, since the fixed quantity does not vary over
            // time.
            if (fixedQuantity > 0)
            {
                _fixedPaint.Paint.Color = color.WithAlpha(160);

                // 구간을 나누지 않는다 — 화면 전체 폭에 걸쳐 그린다.
                var fy = Y(fixedQuantity);
                canvas.DrawLine(viewport.Left, fy, viewport.Right, fy, _fixedPaint.Paint);
            }

            _linePaint.Color = color;

            // Holds the previous segment's level so each segment starts with a vertical riser from
            // it; the first segment gets no riser.
            float? prevY = null;
            foreach (var segment in row.Segments)
            {
                var px = X(segment.PeriodStart);
                var pxEnd = X(segment.PeriodEnd);
                var stepY = Y(segment.Value);

                if (pxEnd >= viewport.Left && px <= viewport.Right)
                {
                    if (prevY is not null)
                        canvas.DrawLine(px, prevY.Value, px, stepY, _linePaint);

                    canvas.DrawLine(px, stepY, pxEnd, stepY, _linePaint);
                }

                // Updated even for off-screen segments, so the first visible segment still rises
                // from its hidden predecessor's level.
                prevY = stepY;
            }
        }

    }

    public int GetContentHeight(AuxChartSyncState syncState) => 0;

    public string? GetTooltipText(int x, int y, AuxChartSyncState syncState, int scrollY)
    {
        // Reads the cache without calling EnsureData, so no tooltip appears until Render has built
        // data.
        if (syncState.Scale is null || _cachedData is null || _cachedData.Rows.Count == 0)
            return null;

        var date = AuxChartProjection.PixelToDate(x, syncState);

        var lines = new System.Collections.Generic.List<string>();

        foreach (var row in _cachedData.Rows)
        {
            if (row.IsLegendHidden)
                continue; // 숨김 행: 툴팁에서 제외

            // Hidden rows and rows with no segment at that date add no line.
            var segment = AuxChartProjection.FindColumnForDate(row.Segments, date);

            if (segment is not null)
                lines.Add($"{row.HumanResource.Name}: 투입 {segment.Value:0} / 가용 {segment.Capacity:0}");
        }

        if (lines.Count == 0)
            return null;

        return $"{date:yyyy-MM-dd (ddd) HH:mm}\n" + string.Join("\n", lines);
    }

    public void InvalidateData()
    {
        // Clearing both fields makes the next Render rebuild from the current sync state.
        _dataDirty = true;
        _cachedData = null;
    }

    public bool DrawsOwnNonWorkingBackground => false;

    private void EnsureData(AuxChartSyncState syncState)
    {
        if (!_dataDirty && _cachedData is not null)
            return;

        if (syncState.Scale is not null)
        {
            // Hidden codes come from series visibility, so hidden rows stay in the list but are
            // excluded from drawing, the Y scale and tooltips.
            _cachedData = HumanResourceHistogramDataBuilder.Build(
                syncState.HumanResources,
                syncState.HumanResourceUsages,
                syncState.HumanResourceCapacities,
                syncState.Scale,
                syncState.VisibleHumanResourceCodes,
                syncState.SeriesVisibility.HiddenHumanResourceCodes);
        }

        // Cleared even when no scale was available; Render returns before this point in that case
        // anyway.
        _dataDirty = false;
    }

    /// <summary>
    /// Releases every paint, the dashed-paint wrappers and the step-line builder.
    /// </summary>
    public void Dispose()
    {
        _areaPaint.Dispose();
        _linePaint.Dispose();
        _capacityPaint.Dispose();
        _capacityStepLine.Dispose();
        _fixedPaint.Dispose();
        _overflowPaint.Dispose();
        _gridLinePaint.Dispose();
        _verticalGridPaint.Dispose();
    }
}
