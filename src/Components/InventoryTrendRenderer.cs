/*
 * Draws the inventory trend chart in an auxiliary panel that follows the Gantt's horizontal scale
 * and scroll. EnsureData builds the series lazily from the sync state and caches them until
 * InvalidateData is called. Render and GetTooltipText both read that cache, so the tooltip returns
 * null until a Render has filled it. Render draws the cell grid, a shortage band and zero line,
 * then each visible series as a polyline with markers on negative cells. Paints and the path are
 * fields reused across frames; ApplyTheme recolours them and Dispose releases them.
 */
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;

namespace SyncGantt.Components;

/// <summary>
/// 아이템별 재고 추이 선형 차트(Motion Inventory Trend) 렌더러. 좌우를 고르게 채우는 PixelsPerUnit와
/// 스크롤을 그대로 사용하고, 전용 인벤토리 값 축으로 Y를 그린다. 음수가 부족 위반.
/// </summary>
public sealed class InventoryTrendRenderer : IAuxChartRenderer, IDisposable, IAuxThemeClient
{
    private InventoryTrendData? _cachedData;
    /// <summary>
    /// Starts dirty so the first Render builds the data.
    /// </summary>
    private bool _dataDirty = true;

    /// <summary>
    /// The series line color is not themed here; Render sets it per series from the palette.
    /// </summary>
    void IAuxThemeClient.ApplyTheme(ChartColorTheme theme)
    {
        _violationBandPaint.Color = theme.HistogramOverload.WithAlpha(28);
        _violationMarkerPaint.Color = theme.HistogramOverload;
        _zeroLinePaint.Color = theme.HistogramOverload.WithAlpha(170);
        _gridLinePaint.Color = theme.HistogramGridLine;
        _verticalGridPaint.Color = theme.HistogramVerticalGrid;
    }

    public void Render(SKCanvas canvas, SKRect viewport, AuxChartSyncState syncState, int scrollY)
    {
        // With no scale or no items, nothing is drawn and the cache is not built.
        if (syncState.Scale is null || syncState.InventoryItems.Count == 0) return;

        EnsureData(syncState);
        if (_cachedData is null || _cachedData.Series.Count == 0) return;

        var scale = syncState.Scale;
        var ppu = AuxChartProjection.GetPixelsPerUnit(syncState);
        var scrollX = syncState.ScrollX;

        // 인벤토리 모드 Y축/곡선은 항상 재고 전용 값 스케일을 따른다.
        var yMin = _cachedData.YAxisMin;
        var yMax = _cachedData.YAxisMax;
        var valueScale = syncState.InventoryValueScale;
        // Build always gives a max of at least 1 and a min of at most 0, so this only guards odd
        // data.
        if (yMax - yMin <= 0) return;

        const float topPad = 6f;
        const float bottomPad = 6f;
        float chartBottom = viewport.Bottom - bottomPad;
        float chartTop = viewport.Top + topPad;
        float chartHeight = chartBottom - chartTop;
        if (chartHeight <= 0) return;

        var chartRect = new SKRect(viewport.Left, chartTop, viewport.Right, chartBottom);
        AuxChartGrid.DrawCellGrid(canvas, chartRect, syncState, _verticalGridPaint, _gridLinePaint);

        // Example, linear: yMin -4, yMax 10, value 0 gives a fraction of 4/14, so zeroY sits about
        // 29% of chartHeight above chartBottom.
        float YOf(double v) => chartBottom - (float)InventoryTrendScaling.Fraction(v, yMin, yMax, valueScale) * chartHeight;
        float XOf(DateTime d) => scale.DateToPixel(d, viewport.Left, ppu, scrollX);

        // 부족(0 미만) 영역 배경 밴드 + 0선.
        float zeroY = YOf(0);
        // The shortage band is drawn only when the axis extends below zero.
        if (yMin < 0 && zeroY < chartBottom)
            canvas.DrawRect(viewport.Left, zeroY, viewport.Width, chartBottom - zeroY, _violationBandPaint);
        // The zero line is always drawn: in warning color when negatives are in range, in grid
        // color otherwise.
        canvas.DrawLine(viewport.Left, zeroY, viewport.Right, zeroY, yMin < 0 ? _zeroLinePaint : _gridLinePaint);

        for (int s = 0; s < _cachedData.Series.Count; s++)
        {
            var series = _cachedData.Series[s];
            if (series.IsLegendHidden || series.Values.Count == 0) continue;
            // The shared line paint is recoloured for each series, so series must be drawn one
            // after another.
            _linePaint.Color = SubResourceSeriesPalette.ColorAt(series.ColorIndex);
            DrawSeriesLine(canvas, series, XOf, YOf);

            // 위반(0 미만) 구간에 작은 마커.
            foreach (var v in series.Values)
            {
                if (!v.IsViolation) continue;
                float x = XOf(v.PeriodStart);
                // Cells up to 4 px outside the viewport still get a marker, so circles of radius 3
                // at the edges appear partly.
                if (x < viewport.Left - 4 || x > viewport.Right + 4) continue;
                canvas.DrawCircle(x, YOf(v.Quantity), 3f, _violationMarkerPaint);
            }
        }
    }

    public int GetContentHeight(AuxChartSyncState syncState) => 0;

    public string? GetTooltipText(int x, int y, AuxChartSyncState syncState, int scrollY)
    {
        if (syncState.Scale is null || _cachedData is null || _cachedData.Series.Count == 0) return null;
        // Only x is used; y and scrollY do not affect the result.
        var date = AuxChartProjection.PixelToDate(x, syncState);

        DateTime? header = null;
        var lines = new List<string>();
        foreach (var series in _cachedData.Series)
        {
            if (series.IsLegendHidden) continue;
            var v = AuxChartProjection.FindColumnForDate(series.Values, date);
            if (v is null) continue;
            // The date header comes from the first visible series that has a cell for that date.
            header ??= v.PeriodStart;
            string flag = v.IsViolation ? " ⚠ 부족" : "";
            lines.Add($"{series.Item.ItemName}: 재고 {v.Quantity:0.##}{flag}");
        }

        if (lines.Count == 0) return null;
        // The weekday is formatted with the current culture.
        return (header.HasValue ? $"{header.Value:yyyy-MM-dd} ({header.Value:ddd})\n" : "") + string.Join("\n", lines);
    }

    public void InvalidateData()
    {
        _dataDirty = true;
        // Clearing the cache also makes GetTooltipText return null until the next Render.
        _cachedData = null;
    }

    public bool DrawsOwnNonWorkingBackground => false;

    /// <summary>
    /// Each point sits at its cell start, so a level change is drawn as a slope between cell
    /// starts; the last level is extended flat to the end of the last cell.
    /// </summary>
    private void DrawSeriesLine(SKCanvas canvas, InventoryTrendSeries series, Func<DateTime, float> X, Func<double, float> Y)
    {
        _linePath.Reset();
        bool started = false;
        InventoryTrendValue? last = null;
        foreach (var v in series.Values)
        {
            float x = X(v.PeriodStart), y = Y(v.Quantity);
            if (!started) { _linePath.MoveTo(x, y); started = true; } else _linePath.LineTo(x, y);
            last = v;
        }
        if (started && last is not null) _linePath.LineTo(X(last.PeriodEnd), Y(last.Quantity));
        if (started) canvas.DrawPath(_linePath, _linePaint);
    }

    private void EnsureData(AuxChartSyncState syncState)
    {
        if (!_dataDirty && _cachedData is not null) return;
        // Render checks Scale before calling this, so in practice the dirty flag is only cleared
        // after a rebuild.
        if (syncState.Scale is not null)
        {
            _cachedData = InventoryTrendDataBuilder.Build(
                syncState.InventoryItems,
                syncState.InventoryTrendPoints,
                syncState.Scale,
                syncState.InventoryEnabledItemTypes,
                syncState.VisibleInventoryItemCodes,
                syncState.SeriesVisibility.HiddenInventoryItemCodes);
        }
        _dataDirty = false;
    }

    private readonly SKPaint _linePaint = new() { Style = SKPaintStyle.Stroke, StrokeWidth = 2f, IsAntialias = true, StrokeJoin = SKStrokeJoin.Round, StrokeCap = SKStrokeCap.Round };
    private readonly SKPaint _violationBandPaint = new() { Color = SKColor.Parse("#C84342").WithAlpha(28), Style = SKPaintStyle.Fill, IsAntialias = true };
    private readonly SKPaint _violationMarkerPaint = new() { Color = SKColor.Parse("#C84342"), Style = SKPaintStyle.Fill, IsAntialias = true };
    private readonly SKPaint _zeroLinePaint = new() { Color = SKColor.Parse("#C84342").WithAlpha(170), Style = SKPaintStyle.Stroke, StrokeWidth = 1.2f, IsAntialias = true };
    private readonly SKPaint _gridLinePaint = new() { Color = SKColor.Parse("#F2F4F7"), Style = SKPaintStyle.Stroke, StrokeWidth = 0.5f };
    private readonly SKPaint _verticalGridPaint = new() { Color = SKColor.Parse("#F2F4F7"), Style = SKPaintStyle.Stroke, StrokeWidth = 0.5f };
    /// <summary>
    /// Reset and refilled for each series instead of being allocated per draw.
    /// </summary>
    private readonly SKPath _linePath = new();

    public void Dispose()
    {
        _linePaint.Dispose();
        _violationBandPaint.Dispose();
        _violationMarkerPaint.Dispose();
        _zeroLinePaint.Dispose();
        _gridLinePaint.Dispose();
        _verticalGridPaint.Dispose();
        _linePath.Dispose();
    }
}
