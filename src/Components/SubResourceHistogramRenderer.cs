/*
 * Draws a utilisation histogram for each sub-resource in an auxiliary chart that shares the Gantt
 * timeline's scale and horizontal scroll. Render calls EnsureData, which builds
 * SubResourceHistogramData from the sync state and caches it until InvalidateData clears it. It
 * then draws the cell grid, a translucent area for each visible row with a red overlay on
 * overloaded segments, and finally each row's dashed capacity line and stepped outline. All rows
 * share one Y-axis maximum. GetTooltipText reads the same cache and does not build it, so it
 * returns null until Render has run.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;

namespace SyncGantt.Components
{
    /// <summary>
    /// 서브리소스 가동률 히스토그램 렌더러.
    /// </summary>
    public sealed class SubResourceHistogramRenderer : IAuxChartRenderer, IDisposable, IAuxThemeClient
    {
        void IAuxThemeClient.ApplyTheme(ChartColorTheme theme)
        {
            // Alpha 120 keeps the overload overlay translucent so the series area beneath it stays
            // visible, matching the field's initial colour.
            _overflowPaint.Color = theme.HistogramOverload.WithAlpha(120);
            _gridLinePaint.Color = theme.HistogramGridLine;
            _verticalGridPaint.Color = theme.HistogramVerticalGrid;
        }
        #region Paint

        private readonly SKPaint _areaPaint = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true };
        /// <summary>
        /// Wraps the 1.5px stroke paint built in the constructor with dash intervals 5 and 3;
        /// Render sets its colour per row through Paint.
        /// </summary>
        private readonly OwnedDashedPaint _capacityPaint;
        private readonly SKPaint _linePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke, StrokeWidth = 2f, IsAntialias = true,
            StrokeJoin = SKStrokeJoin.Round, StrokeCap = SKStrokeCap.Round
        };
        private readonly SKPaint _overflowPaint = new SKPaint
        {
            Color = SKColor.Parse("#C84342").WithAlpha(120), Style = SKPaintStyle.Fill, IsAntialias = true
        };
        private readonly SKPaint _gridLinePaint = new SKPaint
        {
            Color = SKColor.Parse("#F2F4F7"), Style = SKPaintStyle.Stroke, StrokeWidth = 0.5f
        };
        private readonly SKPaint _verticalGridPaint = new SKPaint
        {
            Color = SKColor.Parse("#F2F4F7"), Style = SKPaintStyle.Stroke, StrokeWidth = 0.5f
        };

        #endregion

        #region Cache

        private SubResourceHistogramData? _cachedData;
        /// <summary>
        /// Starts true so the first Render builds the cache; InvalidateData sets it again when the
        /// data changes.
        /// </summary>
        private bool _dataDirty = true;

        #endregion

        public SubResourceHistogramRenderer()
        {
            var dashPaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke, StrokeWidth = 1.5f, IsAntialias = true
            };
            _capacityPaint = new OwnedDashedPaint(dashPaint, [5f, 3f]);
        }

        #region IAuxChartRenderer

        public void Render(SKCanvas canvas, SKRect viewport, AuxChartSyncState syncState, int scrollY)
        {
            // Returns before EnsureData, so no cache is built without a scale or sub-resources.
            if (syncState.Scale == null || syncState.SubResources.Count == 0) return;
            EnsureData(syncState);
            if (_cachedData is null || _cachedData.Rows.Count == 0) return;

            var scale = syncState.Scale;
            var ppu = AuxChartProjection.GetPixelsPerUnit(syncState);
            var scrollX = syncState.ScrollX;
            var yMax = _cachedData.SharedYAxisMax;
            // A non-positive shared maximum would make Y divide by zero or flip the axis.
            if (yMax <= 0) return;

            const float topPad = GanttConstants.SubResourceChartPadding;
            var chartTop = viewport.Top + topPad;
            var chartBottom = viewport.Bottom - topPad;
            var chartHeight = chartBottom - chartTop;

            // Maps a value to a pixel row, growing upward: with yMax 10, chartTop 10 and
            // chartBottom 110 (height 100), a value of 5 gives 110 - 0.5 × 100 = 60. Values above
            // yMax land above chartTop.
            float Y(double y) => chartBottom - (float)(y / yMax) * chartHeight;
            float X(DateTime t) => scale.DateToPixel(t, viewport.Left, ppu, scrollX);
            // Height is negative when the viewport is shorter than twice the padding, and nothing
            // is drawn then.
            if (chartHeight <= 0) return;

            AuxChartGrid.DrawCellGrid(canvas,
                new SKRect(viewport.Left, chartTop, viewport.Right, chartBottom),
                syncState, _verticalGridPaint, _gridLinePaint);
            canvas.DrawLine(viewport.Left, chartBottom, viewport.Right, chartBottom, _gridLinePaint);

            // 면적 레이어 (전체 행): 기본색 40 알파 + 초과분 오버레이
            for (var r = 0; r < _cachedData.Rows.Count; r++)
            {
                var row = _cachedData.Rows[r];
                if (row.IsLegendHidden) continue;
                var c = SubResourceSeriesPalette.ColorAt(row.ColorIndex);
                _areaPaint.Color = c.WithAlpha(40);
                var yCap = Y(row.SubResource.Capacity);
                foreach (var seg in row.Segments)
                {
                    var x0 = X(seg.PeriodStart);
                    var x1 = X(seg.PeriodEnd);
                    // Segments lying wholly outside the viewport, or with no positive usage, would
                    // produce an empty or invisible area.
                    if (x1 < viewport.Left || x0 > viewport.Right || seg.Value <= 0) continue;
                    var yVal = Y(seg.Value);
                    canvas.DrawRect(x0, yVal, x1 - x0, chartBottom - yVal, _areaPaint);
                    // For an overloaded segment the value sits above capacity, so yVal is smaller
                    // than yCap, and the overlay fills only the part between the capacity line and
                    // the value.
                    if (seg.IsOverloaded)
                        canvas.DrawRect(x0, yVal, x1 - x0, yCap - yVal, _overflowPaint);
                }
            }

            // 용량선 + step 실선 (전체 행)
            for (var r = 0; r < _cachedData.Rows.Count; r++)
            {
                var row = _cachedData.Rows[r];
                if (row.IsLegendHidden) continue;
                var c = SubResourceSeriesPalette.ColorAt(row.ColorIndex);

                // 자원별 용량 점선
                var cap = row.SubResource.Capacity;
                // A capacity of zero or less draws no dashed line for the row.
                if (cap > 0)
                {
                    _capacityPaint.Paint.Color = c.WithAlpha(220);
                    var yCap = Y(cap);
                    canvas.DrawLine(viewport.Left, yCap, viewport.Right, yCap, _capacityPaint.Paint);
                }

                _linePaint.Color = c;
                // Holds the previous segment's level so a vertical riser joins consecutive steps
                // at the new segment's left edge; it restarts for each row, so no riser starts a
                // row.
                float? prevY = null;
                foreach (var seg in row.Segments)
                {
                    var x0 = X(seg.PeriodStart);
                    var x1 = X(seg.PeriodEnd);
                    var yVal = Y(seg.Value);
                    if (x1 >= viewport.Left && x0 <= viewport.Right)
                    {
                        if (prevY is { } prev)
                            canvas.DrawLine(x0, prev, x0, yVal, _linePaint);
                        canvas.DrawLine(x0, yVal, x1, yVal, _linePaint);
                    }
                    // Updated even for culled segments, so the first visible segment's riser
                    // starts from the correct previous level.
                    prevY = yVal;
                }
            }
        }

        public int GetContentHeight(AuxChartSyncState syncState) => 0;
        #endregion

        #region 툴팁

        public string? GetTooltipText(int x, int y, AuxChartSyncState syncState, int scrollY)
        {
            // Uses only what Render cached, without rebuilding.
            if (syncState.Scale == null || _cachedData is null || _cachedData.Rows.Count == 0) return null;
            var t = AuxChartProjection.PixelToDate(x, syncState);
            var parts = new List<string>();
            foreach (var row in _cachedData.Rows)
            {
                if (row.IsLegendHidden) continue;
                var seg = AuxChartProjection.FindColumnForDate(row.Segments, t);
                if (seg is null) continue;
                // Rows with no segment found for the hovered time are left out; usage and capacity
                // print without decimals.
                parts.Add($"{row.SubResource.Name}: 사용 {seg.Value:0} / 용량 {row.SubResource.Capacity:0}");
            }
            if (parts.Count == 0) return null;
            // The first line is the hovered time, followed by one line for each visible row.
            return $"{t:yyyy-MM-dd (ddd) HH:mm}\n{string.Join("\n", parts)}";
        }
        #endregion

        #region 캐시

        /// <summary>캐시된 데이터를 무효화한다(데이터 변경 시).</summary>
        public void InvalidateData() { _dataDirty = true; _cachedData = null; }

        public bool DrawsOwnNonWorkingBackground => false;

        private void EnsureData(AuxChartSyncState syncState)
        {
            // Reuses the cache when it is present and not marked dirty.
            if (!_dataDirty && _cachedData != null) return;
            if (syncState.Scale != null)
                _cachedData = SubResourceHistogramDataBuilder.Build(
                    syncState.SubResources,
                    syncState.SubResourceUsages,
                    syncState.Scale,
                    syncState.VisibleSubResourceCodes,
                    syncState.SeriesVisibility.HiddenSubResourceCodes);
            // Cleared after building, so later frames reuse the cache until InvalidateData.
            _dataDirty = false;
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Releases all six paints, including the dashed capacity paint; the renderer must not draw
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            _areaPaint.Dispose();
            _linePaint.Dispose();
            _capacityPaint.Dispose();
            _overflowPaint.Dispose();
            _gridLinePaint.Dispose();
            _verticalGridPaint.Dispose();
        }
        #endregion
    }

    /// <summary>서브리소스 시리즈 팔레트.</summary>
    internal static class SubResourceSeriesPalette
    {
        /// <summary>
        /// Built once from the constant hex list and shared, so row colour indexes map to the same
        /// colours everywhere.
        /// </summary>
        private static readonly HexPalette Palette = new(GanttConstants.SubResourceSeriesColorsHex);
        public static SKColor ColorAt(int index) => Palette.ColorAt(index);
    }
}
