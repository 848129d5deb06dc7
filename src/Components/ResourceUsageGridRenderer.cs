/*
 * Draws resource load as a heatmap: one row per resource and one rounded cell per visible time
 * column, colored by allocated hours divided by capacity. EnsureData builds rows from the sync
 * state on demand and caches them until InvalidateData. Render and GetContentHeight trigger the
 * build, while GetTooltipText only reads the cache. The selection overlay is resynced before
 * drawing and before tooltips, and selected cells get an inset border. Theme colors and fonts
 * replace fields and paints in place.
 */
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Utils;

namespace SyncGantt.Components;

/// <summary>자원 사용 그리드 렌더러. 히트맵 스타일.</summary>
public sealed class ResourceUsageGridRenderer : IAuxChartRenderer, IDisposable, IAuxThemeClient
{
    /// <summary>
    /// Typefaces created by ApplyFont for the white and dark cell labels; null until a non-default
    /// font is applied, and released in Dispose.
    /// </summary>
    private SKTypeface? _ownedCellTypeface, _ownedDarkTypeface;

    /// <summary>
    /// Both label paints take the Body role, but only the dark paint takes the font color, so
    /// labels on strong heatmap colors stay white. It returns early when the default is requested
    /// and no custom typeface exists.
    /// </summary>
    internal void ApplyFont(in ResolvedFontStyle resolved)
    {
        if (resolved.IsBuiltInDefault && _ownedCellTypeface is null) return;
        var cellStyle = GanttTypography.WithRole(in resolved, GanttTypographyRole.Body);
        _cellTextPaint.SwapOwnedTypeface(ref _ownedCellTypeface, in cellStyle);
        _cellTextPaint.TextSize = cellStyle.Size;
        _darkTextPaint.SwapOwnedTypeface(ref _ownedDarkTypeface, in cellStyle);
        _darkTextPaint.TextSize = cellStyle.Size;
        _darkTextPaint.Color = resolved.Color ?? SKColor.Parse("#37474F");
    }
    private readonly SKPaint _cellTextPaint = new() { Color = SKColors.White, TextSize = GanttConstants.UsageGridTextSize, IsAntialias = true, TextAlign = SKTextAlign.Center, Typeface = GanttFonts.CreateDefault() };
    private readonly SKPaint _darkTextPaint = new() { Color = SKColor.Parse("#37474F"), TextSize = GanttConstants.UsageGridTextSize, IsAntialias = true, TextAlign = SKTextAlign.Center, Typeface = GanttFonts.CreateDefault() };
    private readonly SKPaint _heatmapPaint = new() { Style = SKPaintStyle.Fill, IsAntialias = true };
    private readonly SKPaint _emptyCellPaint = new() { Color = SKColor.Parse("#F5F5F5"), Style = SKPaintStyle.Fill, IsAntialias = true };
    /// <summary>
    /// Opaque row background painted before the cells, so the gaps between padded cells show white.
    /// </summary>
    private readonly SKPaint _whiteBgPaint = new() { Color = SKColors.White, Style = SKPaintStyle.Fill };
    private readonly SKPaint _selectedCellBorderPaint = new() { Color = SKColor.Parse("#16191F"), Style = SKPaintStyle.Stroke, StrokeWidth = GanttConstants.UsageGridSelectedBorderWidth, IsAntialias = true };

    // 히트맵 색상 (테마 반영)
    private SKColor ColorIdle = SKColor.Parse("#F5F5F5");
    private SKColor ColorLow = SKColor.Parse("#81C784");
    private SKColor ColorMedLow = SKColor.Parse("#4CAF50");
    private SKColor ColorMedium = SKColor.Parse("#FDD835");
    private SKColor ColorHigh = SKColor.Parse("#FFA726");
    private SKColor ColorFull = SKColor.Parse("#EF5350");
    private SKColor ColorOver = SKColor.Parse("#C62828");

    /// <summary>
    /// The idle theme color feeds both the empty-cell paint and the bottom of the gradient, so
    /// empty cells and zero-load cells match.
    /// </summary>
    void IAuxThemeClient.ApplyTheme(ChartColorTheme theme)
    {
        _emptyCellPaint.Color = theme.UsageGridIdle;
        _selectedCellBorderPaint.Color = theme.UsageGridSelectedBorder;
        ColorIdle = theme.UsageGridIdle;
        ColorLow = theme.UsageGridLow;
        ColorMedLow = theme.UsageGridMedLow;
        ColorMedium = theme.UsageGridMedium;
        ColorHigh = theme.UsageGridHigh;
        ColorFull = theme.UsageGridFull;
        ColorOver = theme.UsageGridOver;
    }
    private ResourceHistogramData? _cachedData;
    private bool _dataDirty = true;
    private readonly AuxSelectionOverlay _selection = new();

    public void Render(SKCanvas canvas, SKRect viewport, AuxChartSyncState syncState, int scrollY)
    {
        if (syncState.Scale == null || syncState.Resources.Count == 0) return;
        EnsureData(syncState);
        if (_cachedData == null || _cachedData.ResourceRows.Count == 0) return;
        _selection.Sync(_cachedData, syncState);

        // Same pitch as GetContentHeight and GetTooltipText, keeping hit-testing aligned with the
        // drawing.
        int rowHeight = GanttConstants.AuxChartRowHeight;
        int scrollX = syncState.ScrollX;
        var scale = syncState.Scale;
        double ppu = AuxChartProjection.GetPixelsPerUnit(syncState);

        // Range from the first row is reused for all rows, which requires shared column
        // boundaries.
        var visible = AuxChartProjection.VisibleColumnRange(_cachedData.ResourceRows[0].Columns,
            viewport.Left, viewport.Right, syncState);
        int ci0 = visible.First, ci1 = visible.End;

        for (int ridx = 0; ridx < _cachedData.ResourceRows.Count; ridx++)
        {
            var row = _cachedData.ResourceRows[ridx];
            float rowTop = viewport.Top + ridx * rowHeight - scrollY;
            float rowBottom = rowTop + rowHeight;
            if (rowBottom < viewport.Top || rowTop > viewport.Bottom) continue;

            canvas.DrawRect(new SKRect(viewport.Left, rowTop, viewport.Right, rowBottom), _whiteBgPaint);

            // Selected hours for this row, fetched once and indexed per column below.
            var sel = _selection.HoursFor(row);
            for (int ci = ci0; ci < ci1; ci++)
            {
                var col = row.Columns[ci];
                float colLeft = scale.DateToPixel(col.PeriodStart, viewport.Left, ppu, scrollX);
                float colRight = scale.DateToPixel(col.PeriodEnd, viewport.Left, ppu, scrollX);
                float cellPad = 1;
                // Cells are inset 1 pixel on each side, leaving a 2-pixel gap between neighbours.
                var cellRect = new SKRect(colLeft + cellPad, rowTop + cellPad, colRight - cellPad, rowBottom - cellPad);

                float rr = 3; // 히트맵 셀은 둥근 모서리.
                double cap = col.Capacity;
                // Cells with no allocation or no capacity get the empty color; otherwise the ratio
                // picks a gradient color, e.g. 6 h on 8 h capacity gives 0.75.
                if (col.TotalAllocatedHours > 0 && cap > 0)
                {
                    double ratio = col.TotalAllocatedHours / cap;
                    _heatmapPaint.Color = GetHeatmapColor(ratio);
                    canvas.DrawRoundRect(cellRect, rr, rr, _heatmapPaint);
                }
                else
                {
                    canvas.DrawRoundRect(cellRect, rr, rr, _emptyCellPaint);
                }

                // 선택 셀 테두리.
                if (AuxSelectionOverlay.SelectedHours(sel, ci, col) > 0)
                {
                    float strokeW = _selectedCellBorderPaint.StrokeWidth;
                    // Insetting by half the stroke keeps the border inside the cell. The radius
                    // shrinks by the same half to follow the 3-pixel corners. Cells smaller than
                    // the stroke get no border.
                    var borderRect = InsetForStroke(cellRect, strokeW);
                    if (borderRect.Width > 0 && borderRect.Height > 0)
                    {
                        float borderRadius = Math.Max(0f, rr - strokeW / 2f);
                        canvas.DrawRoundRect(borderRect, borderRadius, borderRadius, _selectedCellBorderPaint);
                    }
                }

                // 숫자(h): 부하율 50% 이상(진한 배경)은 흰색, 그 밖은 어두운색 글씨로 그린다.
                // 폭이 모자라 글자가 칸을 넘길 것 같으면 생략한다.
                if (col.TotalAllocatedHours > 0)
                {
                    // Ten hours or more show no decimal, e.g. 12.4 gives "12h"; smaller values
                    // keep one, e.g. 7.46 gives "7.5h".
                    string label = col.TotalAllocatedHours >= 10
                        ? $"{col.TotalAllocatedHours:F0}h"
                        : $"{col.TotalAllocatedHours:F1}h";
                    double ratio = cap > 0 ? col.TotalAllocatedHours / cap : 0;
                    // White text from 50% load upward and dark text below; zero capacity counts as
                    // 0% and gets dark text.
                    var bg = ratio >= 0.5 ? _cellTextPaint : _darkTextPaint;
                    // Centered on the unpadded column with the baseline 4 pixels below the row
                    // middle; skipped when wider than the padded cell.
                    if (bg.MeasureText(label) <= cellRect.Width)
                        canvas.DrawText(label, (colLeft + colRight) / 2f, (rowTop + rowBottom) / 2f + 4, bg);
                }
            }
        }
    }

    public int GetContentHeight(AuxChartSyncState syncState)
    {
        EnsureData(syncState);
        return (_cachedData?.ResourceRows.Count ?? 0) * GanttConstants.AuxChartRowHeight;
    }

    /// <summary>
    /// Unlike Render, it does not build data and returns null until the data exists. The row is (y
    /// + scrollY) divided by the row pitch, and the column contains the date under x.
    /// </summary>
    public string? GetTooltipText(int x, int y, AuxChartSyncState syncState, int scrollY)
    {
        if (syncState.Scale == null || _cachedData == null || _cachedData.ResourceRows.Count == 0) return null;
        int rowHeight = GanttConstants.AuxChartRowHeight;
        int rowIndex = (y + scrollY) / rowHeight;
        if (rowIndex < 0 || rowIndex >= _cachedData.ResourceRows.Count) return null;

        var row = _cachedData.ResourceRows[rowIndex];
        DateTime date = AuxChartProjection.PixelToDate(x, syncState);
        int ci = AuxChartProjection.FindColumnIndexForDate(row.Columns, date);
        if (ci < 0) return null;

        var col = row.Columns[ci];
        double loadRatio = col.Capacity > 0 ? (col.TotalAllocatedHours / col.Capacity) * 100 : 0;
        string period = AuxChartProjection.FormatPeriodHeader(col.PeriodStart, col.PeriodEnd);
        _selection.Sync(_cachedData, syncState);

        return $"{row.Resource.Name}\n{period}\n할당: {col.TotalAllocatedHours:F1}h / 용량: {col.Capacity:0.#}h\n"
               + $"부하율: {loadRatio:F0}%"
               + _selection.TooltipLine(row, ci, col);
    }

    public void InvalidateData()
    {
        _dataDirty = true;
        _cachedData = null;
        _selection.Reset();
    }

    public bool DrawsOwnNonWorkingBackground => false;

    /// <summary>
    /// Rebuilds only when dirty or empty. Without a scale the flag is cleared but the null cache
    /// makes the next call retry.
    /// </summary>
    private void EnsureData(AuxChartSyncState syncState)
    {
        if (!_dataDirty && _cachedData != null) return;
        if (syncState.Scale != null)
            _cachedData = ResourceHistogramDataBuilder.Build(syncState);
        _dataDirty = false;
    }

    /// <summary>셀 사각형을 스트로크 폭의 절반만큼 안쪽으로 줄여 스트로크가 셀 영역 안에 그려지도록 한다.</summary>
    internal static SKRect InsetForStroke(SKRect rect, float strokeWidth)
    {
        // E.g. a 2-pixel stroke insets 1 pixel per side, turning a 40 by 20 cell into 38 by 18;
        // cells narrower than the stroke come out with non-positive size, which Render checks.
        float inset = strokeWidth / 2f;
        return new SKRect(rect.Left + inset, rect.Top + inset, rect.Right - inset, rect.Bottom - inset);
    }

    /// <summary>
    /// Piecewise linear gradient with stops at 0, 0.3, 0.5, 0.7, 0.9, 1.0 and 1.5, where t is the
    /// fraction across the current band. E.g. 0.8 lands halfway from Medium to High and 1.2 lands
    /// 40% from Full to Over. Anything above 1.5 is solid Over.
    /// </summary>
    private SKColor GetHeatmapColor(double ratio)
    {
        if (ratio <= 0) return ColorIdle;
        if (ratio <= 0.3) return Lerp(ColorIdle, ColorLow, (float)(ratio / 0.3));
        if (ratio <= 0.5) return Lerp(ColorLow, ColorMedLow, (float)((ratio - 0.3) / 0.2));
        if (ratio <= 0.7) return Lerp(ColorMedLow, ColorMedium, (float)((ratio - 0.5) / 0.2));
        if (ratio <= 0.9) return Lerp(ColorMedium, ColorHigh, (float)((ratio - 0.7) / 0.2));
        if (ratio <= 1.0) return Lerp(ColorHigh, ColorFull, (float)((ratio - 0.9) / 0.1));
        if (ratio <= 1.5) return Lerp(ColorFull, ColorOver, (float)((ratio - 1.0) / 0.5));
        return ColorOver;
    }

    /// <summary>
    /// Blends each channel linearly with t clamped to 0..1 so results stay in byte range; no alpha
    /// is passed, so the result is opaque.
    /// </summary>
    private static SKColor Lerp(SKColor a, SKColor b, float t)
    {
        t = Math.Clamp(t, 0f, 1f);
        return new SKColor(
            (byte)(a.Red + (b.Red - a.Red) * t),
            (byte)(a.Green + (b.Green - a.Green) * t),
            (byte)(a.Blue + (b.Blue - a.Blue) * t));
    }

    /// <summary>
    /// Releases all paints, then any typefaces ApplyFont created.
    /// </summary>
    public void Dispose()
    {
        _cellTextPaint.Dispose();
        _darkTextPaint.Dispose();
        _heatmapPaint.Dispose();
        _emptyCellPaint.Dispose();
        _whiteBgPaint.Dispose();
        _selectedCellBorderPaint.Dispose();
        _ownedCellTypeface?.Dispose();
        _ownedDarkTypeface?.Dispose();
    }
}
