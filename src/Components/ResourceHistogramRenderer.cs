/*
 * Draws one bar histogram row per resource. Each time column shows allocated hours as a bar, hours
 * above capacity in a separate color, selected hours overlaid on top, and capacity as a dashed
 * stepped line. EnsureData builds row data lazily from the sync state and caches it until
 * InvalidateData marks it dirty. Render and GetContentHeight trigger the build, while
 * GetTooltipText only reads the cache. For each visible row, Render paints background, non-working
 * shading, grid, bars, baseline, capacity line and bottom grid line in that order, so later layers
 * cover earlier ones.
 */
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Utils;

namespace SyncGantt.Components;

/// <summary>리소스 히스토그램 렌더러.</summary>
public sealed class ResourceHistogramRenderer : IAuxChartRenderer, IDisposable, IAuxThemeClient
{
    /// <summary>
    /// Typeface created by ApplyFont for bar labels; null while the built-in default is in use, and
    /// released in Dispose.
    /// </summary>
    private SKTypeface? _ownedBarTextTypeface;

    /// <summary>
    /// Recolors the shared paints in place so the next Render picks them up. Day styles change the
    /// non-working shading, so its cached background is invalidated. The bar label color is left to
    /// ApplyFont.
    /// </summary>
    void IAuxThemeClient.ApplyTheme(ChartColorTheme theme)
    {
        _barPaint.Color = theme.HistogramBar;
        _overloadBarPaint.Color = theme.HistogramOverload;
        _selectedBarPaint.Color = theme.HistogramSelectedBar;
        _capacityLinePaint.Paint.Color = theme.HistogramCapacityLine;
        _gridLinePaint.Color = theme.HistogramGridLine;
        _verticalGridPaint.Color = theme.HistogramVerticalGrid;
        _baselineLinePaint.Color = theme.HistogramBaseline;
        _rowAltPaint.Color = theme.RowAlt;
        _dayStyles = theme.DayStyles;
        _nonWorkingBackground.InvalidateCache();
    }

    /// <summary>
    /// Returns early when the built-in default is requested and no custom typeface was ever
    /// applied, which keeps the typeface created at construction. Otherwise the typeface for the
    /// Small role is swapped through the owned field so Dispose can release it. A font without a
    /// color falls back to the construction-time dark text color.
    /// </summary>
    internal void ApplyFont(in ResolvedFontStyle resolved)
    {
        if (resolved.IsBuiltInDefault && _ownedBarTextTypeface is null) return;
        var fontStyle = GanttTypography.WithRole(in resolved, GanttTypographyRole.Small);
        _barTextPaint.SwapOwnedTypeface(ref _ownedBarTextTypeface, in fontStyle);
        _barTextPaint.TextSize = fontStyle.Size;
        _barTextPaint.Color = resolved.Color ?? SKColor.Parse("#1A1D23");
    }

    private readonly SKPaint _barPaint = new() { Color = SKColor.Parse("#3D6BFF"), Style = SKPaintStyle.Fill, IsAntialias = true };
    private readonly SKPaint _overloadBarPaint = new() { Color = SKColor.Parse("#C84342"), Style = SKPaintStyle.Fill, IsAntialias = true };
    private readonly SKPaint _selectedBarPaint = new() { Color = SKColor.Parse("#D97706"), Style = SKPaintStyle.Fill, IsAntialias = true };
    // 용량선: 같은 값으로 이어지는 열 구간을 모아 한 번에 그린다. 용량 0 열에서는 구간을 끊는다.
    private readonly SteppedDashLineBuilder _capacityStepLine = new();
    /// <summary>
    /// Dashed stroke built in the constructor from a plain stroke paint and CapacityDashPattern;
    /// the same pattern is also handed to the step line builder each time a run is drawn.
    /// </summary>
    private readonly OwnedDashedPaint _capacityLinePaint;
    private static readonly float[] CapacityDashPattern = [6f, 3f];
    private readonly SKPaint _gridLinePaint = new() { Color = SKColor.Parse("#F2F4F7"), Style = SKPaintStyle.Stroke, StrokeWidth = 0.5f };
    private readonly SKPaint _verticalGridPaint = new() { Color = SKColor.Parse("#F2F4F7"), Style = SKPaintStyle.Stroke, StrokeWidth = 0.5f };
    private readonly SKPaint _baselineLinePaint = new() { Color = SKColor.Parse("#F2F4F7"), Style = SKPaintStyle.Stroke, StrokeWidth = 1f, IsAntialias = false };
    private readonly SKPaint _rowAltPaint = new() { Color = SKColor.Parse("#F6F7F9"), Style = SKPaintStyle.Fill };
    private readonly SKPaint _barTextPaint = new() { Color = SKColor.Parse("#1A1D23"), TextSize = GanttConstants.HistogramBarTextSize, IsAntialias = true, Typeface = GanttFonts.CreateDefault(), TextAlign = SKTextAlign.Center };
    /// <summary>
    /// Rows shared by Render, GetContentHeight and GetTooltipText; null until the first build with
    /// a scale, and again after InvalidateData.
    /// </summary>
    private ResourceHistogramData? _cachedData;
    /// <summary>
    /// Starts true so the first Render or GetContentHeight builds the data.
    /// </summary>
    private bool _dataDirty = true;
    /// <summary>
    /// Holds per-row selected hours; resynced against the cached data before each render and
    /// tooltip, and reset whenever the data is invalidated.
    /// </summary>
    private readonly AuxSelectionOverlay _selection = new();
    private readonly AuxNonWorkingBackgroundRenderer _nonWorkingBackground = new();
    private DayStyleSettings _dayStyles = new();

    public ResourceHistogramRenderer()
    {
        var capacity = new SKPaint
        {
            Color = SKColor.Parse("#C48412"),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1.5f,
            IsAntialias = true
        };
        _capacityLinePaint = new OwnedDashedPaint(capacity, CapacityDashPattern);
    }

    public void Render(SKCanvas canvas, SKRect viewport, AuxChartSyncState syncState, int scrollY)
    {
        // Without a scale or resources nothing is drawn; EnsureData can still leave the cache
        // empty, hence the second check.
        if (syncState.Scale == null || syncState.Resources.Count == 0) return;
        EnsureData(syncState);
        if (_cachedData == null || _cachedData.ResourceRows.Count == 0) return;
        _selection.Sync(_cachedData, syncState);

        // GetContentHeight and GetTooltipText use the same 44-pixel pitch, so all three must
        // change together or hit-testing stops matching the drawing.
        int rowHeight = 44;
        int scrollX = syncState.ScrollX;

        // The visible column range is taken from the first row and reused for every row, which
        // requires all rows to share the same column boundaries.
        var visible = AuxChartProjection.VisibleColumnRange(_cachedData.ResourceRows[0].Columns,
            viewport.Left, viewport.Right, syncState);

        for (int i = 0; i < _cachedData.ResourceRows.Count; i++)
        {
            var row = _cachedData.ResourceRows[i];
            // Rows stack down from viewport.Top and shift up by scrollY; e.g. row 3 with scrollY
            // 100 starts at Top + 132 - 100 = Top + 32.
            float rowTop = viewport.Top + i * rowHeight - scrollY;
            float rowBottom = rowTop + rowHeight;
            // Only rows wholly above or below the viewport are skipped; a row touching an edge is
            // still drawn.
            if (rowBottom < viewport.Top || rowTop > viewport.Bottom) continue;

            var rowRect = new SKRect(viewport.Left, rowTop, viewport.Right, rowBottom);
            // Even-indexed rows get the alternate fill, and odd rows keep the canvas background.
            if (i % 2 == 0) canvas.DrawRect(rowRect, _rowAltPaint);
            // Non-working shading uses the row resource's own calendar, so each row shades its own
            // days off.
            _nonWorkingBackground.Draw(canvas, rowRect, syncState, _dayStyles, syncState.CalendarFor(row.Resource));
            DrawCellGrid(canvas, rowRect, syncState);

            DrawBarsForRow(canvas, rowRect, row, syncState, scrollX, visible, _selection.HoursFor(row));

            // 히스토그램 기준(0) 기준선으로 막대의 시작점을 뚜렷하게 구분
            float baselineY = HistogramRowGeometry.BaselineY(rowTop, rowHeight);
            canvas.DrawLine(viewport.Left, baselineY, viewport.Right, baselineY, _baselineLinePaint);

            // Drawn after the bars and baseline so the dashed line stays visible on top of them.
            DrawCapacityLine(canvas, rowRect, row, syncState, scrollX, visible);
            canvas.DrawLine(viewport.Left, rowBottom, viewport.Right, rowBottom, _gridLinePaint);
        }
    }

    /// <summary>
    /// Builds the data if needed so the scroll height is known before the first Render; with no
    /// rows the height is 0.
    /// </summary>
    public int GetContentHeight(AuxChartSyncState syncState)
    {
        EnsureData(syncState);
        return (_cachedData?.ResourceRows.Count ?? 0) * 44;
    }

    /// <summary>
    /// Returns null until Render or GetContentHeight has built the data. The row comes from integer
    /// division, e.g. y 30 with scrollY 60 gives 90 / 44 = row 2. The column is the one containing
    /// the date under x.
    /// </summary>
    public string? GetTooltipText(int x, int y, AuxChartSyncState syncState, int scrollY)
    {
        if (syncState.Scale == null || _cachedData == null || _cachedData.ResourceRows.Count == 0) return null;
        int rowHeight = 44;
        int rowIndex = (y + scrollY) / rowHeight;
        if (rowIndex < 0 || rowIndex >= _cachedData.ResourceRows.Count) return null;

        var row = _cachedData.ResourceRows[rowIndex];
        DateTime date = AuxChartProjection.PixelToDate(x, syncState);
        int ci = AuxChartProjection.FindColumnIndexForDate(row.Columns, date);
        if (ci < 0) return null;

        var col = row.Columns[ci];
        // Percentage load, 0 when capacity is 0 to avoid dividing by zero; e.g. 12 h on 8 h
        // capacity gives 150.
        double loadRatio = col.Capacity > 0 ? (col.TotalAllocatedHours / col.Capacity) * 100 : 0;
        string period = AuxChartProjection.FormatPeriodHeader(col.PeriodStart, col.PeriodEnd);
        // Resyncs the selection so the appended selection line reflects the current state even if
        // no Render ran since it changed.
        _selection.Sync(_cachedData, syncState);
        return $"{row.Resource.Name}\n{period}\n할당: {col.TotalAllocatedHours:F1}h / 용량: {col.Capacity:0.#}h ({loadRatio:F0}%)"
               + _selection.TooltipLine(row, ci, col);
    }

    public void InvalidateData()
    {
        _dataDirty = true;
        _cachedData = null;
        _selection.Reset();
        _nonWorkingBackground.InvalidateCache();
    }

    /// <summary>렌더러가 비근무일 배경을 직접 그린다.</summary>
    public bool DrawsOwnNonWorkingBackground => true;

    /// <summary>
    /// Rebuilds only when dirty or when nothing is cached. Without a scale the cache stays null
    /// while the flag is cleared, and the null cache makes the next call try again.
    /// </summary>
    private void EnsureData(AuxChartSyncState syncState)
    {
        if (!_dataDirty && _cachedData != null) return;
        if (syncState.Scale != null)
            _cachedData = ResourceHistogramDataBuilder.Build(syncState);
        _dataDirty = false;
    }

    private void DrawBarsForRow(SKCanvas canvas, SKRect rowRect, ResourceHistogramRow row,
        AuxChartSyncState syncState, int scrollX, (int first, int end) visible, double[] selectedHours)
    {
        var scale = syncState.Scale!;
        double ppu = AuxChartProjection.GetPixelsPerUnit(syncState);

        // Maps a date to x within this row from the scale, pixels per unit and horizontal scroll.
        float X(DateTime v) => scale.DateToPixel(v, rowRect.Left, ppu, scrollX);

        double maxValue = row.YAxisMax;
        // A non-positive axis maximum leaves no way to map hours to heights, so the row gets no
        // bars or labels.
        if (maxValue <= 0) return;
        float baselineY = HistogramRowGeometry.BaselineY(rowRect.Top, rowRect.Height);

        for (int ci = visible.first; ci < visible.end; ci++)
        {
            var col = row.Columns[ci];
            float barTop = HistogramRowGeometry.ValueToY(col.TotalAllocatedHours, maxValue, rowRect.Top, rowRect.Height);
            // 초과 상태이고 용량이 있을 때만 용량 위쪽을 적색 초과분으로 그린다.
            float? overloadTop = col.IsOverloaded && col.Capacity > 0
                ? HistogramRowGeometry.ValueToY(col.Capacity, maxValue, rowRect.Top, rowRect.Height)
                : null;

            // 선택 구간 막대는 정상/초과 막대 위에 덧그린다.
            double selHours = AuxSelectionOverlay.SelectedHours(selectedHours, ci, col);
            float? selectedTop = selHours > 0
                ? HistogramRowGeometry.ValueToY(selHours, maxValue, rowRect.Top, rowRect.Height)
                : null;

            // 분리 작업일(비근무일 건너뜀) 막대: OccupiedRuns(실제 가동 구간)마다 별도 히스토그램 막대로
            // 그린다. 비근무일 사이는 빈 구간으로 남아 연속 막대처럼 붙지 않는다.
            // 숫자(할당시간)는 첫 구간부터 마지막 구간까지의 폭 가운데에 1회만 표시한다.
            var runs = col.OccupiedRuns;
            // These span from the first run's start to the last run's end, gaps included, and give
            // the width the label must fit into.
            float firstLeft, lastRight;
            if (runs == null || runs.Count == 0)
            {
                // Without occupied runs the bar covers the whole column period.
                firstLeft = X(col.PeriodStart);
                lastRight = X(col.PeriodEnd);
                DrawBarSpan(canvas, firstLeft, lastRight, baselineY, barTop, overloadTop, selectedTop);
            }
            else
            {
                firstLeft = X(runs[0].Start);
                lastRight = X(runs[runs.Count - 1].End);
                foreach (var run in runs)
                    DrawBarSpan(canvas, X(run.Start), X(run.End), baselineY, barTop, overloadTop, selectedTop);
            }

            // 숫자(할당시간): 폭이 좁아 글자가 잘릴 것 같으면 생략한다.
            if (col.TotalAllocatedHours > 0)
            {
                // Format 0.# drops a zero decimal, e.g. 8.0 gives "8h" and 7.46 gives "7.5h".
                string text = $"{col.TotalAllocatedHours:0.#}h";
                float totalWidth = lastRight - firstLeft;
                // The label is centered over the whole run span with its baseline 2 pixels above
                // the bar top.
                if (_barTextPaint.MeasureText(text) <= totalWidth)
                    canvas.DrawText(text, firstLeft + totalWidth / 2f, barTop - 2, _barTextPaint);
            }
        }
    }

    /// <summary>가동 구간 하나의 막대(데이터 값 막대 + 초과분 + 선택 오버레이)를 그린다.</summary>
    private void DrawBarSpan(SKCanvas canvas, float left, float right, float baseline, float barTop,
        float? normalTop, float? selectedTop)
    {
        // At least 1 pixel wide so very short runs stay visible.
        float width = Math.Max(right - left, 1f);
        // normalTop is the capacity height. The normal color fills from the baseline up to
        // capacity, and the overload color fills from capacity up to the bar top. E.g. 12 h
        // allocated on 8 h capacity paints 0–8 h normal and 8–12 h overload.
        if (normalTop.HasValue)
        {
            canvas.DrawRect(left, normalTop.Value, width, baseline - normalTop.Value, _barPaint);
            canvas.DrawRect(left, barTop, width, normalTop.Value - barTop, _overloadBarPaint);
        }
        else
        {
            canvas.DrawRect(left, barTop, width, baseline - barTop, _barPaint);
        }

        // The selection is painted last, from the baseline up, so it covers the lower part of the
        // bar.
        if (selectedTop.HasValue)
            canvas.DrawRect(left, selectedTop.Value, width, baseline - selectedTop.Value, _selectedBarPaint);
    }

    private void DrawCapacityLine(SKCanvas canvas, SKRect rowRect, ResourceHistogramRow row,
        AuxChartSyncState syncState, int scrollX, (int first, int end) visible)
    {
        float YFromVal(double v) => HistogramRowGeometry.ValueToY(v, row.YAxisMax, rowRect.Top, rowRect.Height);
        // Without a positive axis maximum there is no y mapping, so no line is drawn.
        if (row.YAxisMax <= 0) return;

        var scale = syncState.Scale!;
        double ppu = AuxChartProjection.GetPixelsPerUnit(syncState);

        // 보이는 첫 열의 직전 열부터 순회한다.
        int firstPath = Math.Max(0, visible.first - 1);
        // Resetting per row keeps segments from the previous row from joining this row's line.
        _capacityStepLine.Reset(rowRect.Left, rowRect.Right);
        for (int ci = firstPath; ci < visible.end; ci++)
        {
            var col = row.Columns[ci];
            if (col.Capacity <= 0)
            {
                // 용량 0 열은 경로를 끊는다.
                _capacityStepLine.EndRunAndDraw(canvas, _capacityLinePaint, CapacityDashPattern);
                continue;
            }

            float left = scale.DateToPixel(col.PeriodStart, rowRect.Left, ppu, scrollX);
            float right = scale.DateToPixel(col.PeriodEnd, rowRect.Left, ppu, scrollX);
            // Each column adds a horizontal segment at its capacity height, in column order, to
            // the current run.
            _capacityStepLine.AddSegment(left, right, YFromVal(col.Capacity));
        }

        // Flushes the last run, which no zero-capacity column closed.
        _capacityStepLine.EndRunAndDraw(canvas, _capacityLinePaint, CapacityDashPattern);
    }

    private void DrawCellGrid(SKCanvas canvas, SKRect rowRect, AuxChartSyncState syncState)
    {
        AuxChartGrid.DrawCellGrid(canvas, rowRect, syncState, _verticalGridPaint, _gridLinePaint);
    }

    /// <summary>
    /// Releases every paint, the step line builder and the background renderer, then any typeface
    /// ApplyFont created.
    /// </summary>
    public void Dispose()
    {
        _barPaint.Dispose();
        _overloadBarPaint.Dispose();
        _selectedBarPaint.Dispose();
        _capacityLinePaint.Dispose();
        _capacityStepLine.Dispose();
        _gridLinePaint.Dispose();
        _verticalGridPaint.Dispose();
        _baselineLinePaint.Dispose();
        _rowAltPaint.Dispose();
        _barTextPaint.Dispose();
        _nonWorkingBackground.Dispose();
        _ownedBarTextTypeface?.Dispose();
    }
}
