using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SyncGantt.Components;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

/// <summary>
/// Left-side legend panel for the auxiliary chart.
///
/// Renders one row per resource with each resource's legend name and a baseline separator line,
/// vertically aligned with the right-side <see cref="AuxChartPanel"/> histogram rows. In S-curve mode
/// the same vertical band draws Y-axis percentage labels instead.
/// </summary>
internal sealed class AuxLegendPanel : UserControl
{
    private readonly SKControl _canvas;
    private readonly SKPaint _textPaint = new()
    {
        Color = SKColor.Parse("#1A1D23"),
        TextSize = 12,
        IsAntialias = true,
        Typeface = GanttFonts.CreateDefault()
    };
    private readonly SKPaint _subTextPaint = new()
    {
        Color = SKColor.Parse("#8A909B"),
        TextSize = 9,
        IsAntialias = true,
        Typeface = GanttFonts.CreateDefault()
    };
    private SKTypeface? _ownedTextTypeface;
    private SKTypeface? _ownedSubTypeface;

    internal void ApplyTheme(ChartColorTheme theme)
    {
        _gridLinePaint.Color = theme.HeaderGridColor;
        _headerPaint.Color = theme.HeaderColor;
        _baselinePaint.Color = theme.HistogramBaseline;
        _plannedLegendPaint.Paint.Color = theme.SCurvePlanned;
        _actualLegendPaint.Color = theme.SCurveActual;
        _canvas?.Invalidate();
    }

    internal void ApplyFont(in ResolvedFontStyle resolved)
    {
        // While no custom typeface is held, a built-in default needs no work. Once one is held, a
        // switch back to the default must still run so the owned typeface gets replaced.
        if (resolved.IsBuiltInDefault && _ownedTextTypeface == null) return;
        var bodyStyle = GanttTypography.WithRole(in resolved, GanttTypographyRole.Body);
        _textPaint.SwapOwnedTypeface(ref _ownedTextTypeface, in bodyStyle);
        _textPaint.TextSize = bodyStyle.Size;
        // Only the body text takes the resolved colour; the small text keeps its current colour.
        _textPaint.Color = resolved.Color ?? SKColor.Parse("#1A1D23");
        var smallStyle = GanttTypography.WithRole(in resolved, GanttTypographyRole.Small);
        _subTextPaint.SwapOwnedTypeface(ref _ownedSubTypeface, in smallStyle);
        _subTextPaint.TextSize = smallStyle.Size;
        _canvas?.Invalidate();
    }
    private readonly SKPaint _gridLinePaint = new()
    {
        Color = SKColor.Parse("#F2F4F7"),
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 0.5f,
    };
    private readonly SKPaint _headerPaint = new()
    {
        Color = SKColor.Parse("#FFFFFF"),
        Style = SKPaintStyle.Fill
    };
    private readonly SKPaint _baselinePaint = new()
    {
        Color = SKColor.Parse("#F2F4F7"),
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 1f,
        IsAntialias = false
    };
    // Dashed swatch for the planned curve.
    private readonly OwnedDashedPaint _plannedLegendPaint = new(
        new SKPaint
        {
            Color = SKColor.Parse("#3D6BFF"),
            StrokeWidth = 2f,
            Style = SKPaintStyle.Stroke,
        },
        new[] { 6f, 3f });
    private readonly SKPaint _actualLegendPaint = new()
    {
        Color = SKColor.Parse("#17A673"),
        StrokeWidth = 2.5f,
        Style = SKPaintStyle.Stroke,
    };
    private readonly SKPaint _swatchPaint = new()
    {
        StrokeWidth = 2.5f,
        Style = SKPaintStyle.Stroke,
        IsAntialias = true
    };
    private readonly SKPaint _strikeoutPaint = new()
    {
        StrokeWidth = 1,
        Style = SKPaintStyle.Stroke
    };

    // Gap between a Y-axis tick and its label.
    private const float TickLabelGap = 2f;

    private AuxChartSyncState? _syncState;
    private int _scrollY;
    private List<Resource>? _activeResourcesCache;

    // Aggregated once per bucket key per mode (IsAuxViewModelFreshAndAggregatesOncePerBucket).
    private SubResourceHistogramData? _subResourceData;
    private HumanResourceHistogramData? _humanResourceData;
    private ResourceHistogramData? _resourceHistogramData;
    private InventoryTrendData? _inventoryData;

    private AuxChartMode _chartMode = AuxChartMode.ResourceHistogram;
    private AuxChartBucketKey? _bucketKey;

    /// <summary>
    /// Current zoom scale, applied as a canvas transform in <see cref="RenderFrame"/> and used to
    /// map mouse positions back to logical coordinates.
    /// </summary>
    private float _scaleFactor = 1f;

    /// <summary>
    /// S-curve legend "today" labels — recomputed once per bucket key in
    /// <see cref="RecomputeSCurveLegendLabels"/> so OnPaintSurface never walks the task list
    /// (IsAuxViewModelFreshAndAggregatesOncePerBucket).
    /// </summary>
    private string _todayPlannedLabel = "";
    private string _todayActualLabel = "";

    /// <summary>When true (live legend panel only), rows respond to left-mouse clicks.</summary>
    internal bool SeriesToggleEnabled { get; set; } = true;

    /// <summary>Clickable series rows from the last paint: logical rect → series code.</summary>
    private readonly List<(SKRect Rect, string Code)> _seriesHitRegions = new();
    internal IReadOnlyList<(SKRect Rect, string Code)> SeriesHitRegions => _seriesHitRegions;

    // Left inset of the series swatch.
    private const float SeriesSwatchLeft = 8f;
    // Right end of the series swatch.
    private const float SeriesSwatchRight = 26f;
    // Left inset of the series name text.
    private const float SeriesNameLeft = 30f;

    /// <summary>
    /// Vertical step between series rows.
    /// </summary>
    private const float SeriesEntryPitch = 16f;
    private const float SeriesColumnRightGutter = 34f;
    private const float SeriesMinColumnWidth = 48f;
    private const byte HiddenSwatchAlpha = 80;
    private const byte HiddenTextAlpha = 120;

    private readonly struct SeriesLegendLayout
    {
        private readonly float _top;
        private readonly float _columnWidth;
        private readonly int _rowsPerColumn;
        private readonly int _columnCount;
        public float NameBudget { get; }

        private SeriesLegendLayout(
            float top,
            float columnWidth,
            int rowsPerColumn,
            int columnCount,
            float nameBudget)
        {
            _top = top;
            _columnWidth = columnWidth;
            _rowsPerColumn = rowsPerColumn;
            _columnCount = columnCount;
            NameBudget = nameBudget;
        }

        /// <summary>
        /// Worked example with height 100 and pad 6 (top 6, bottom 94), width 200 and 12 series.
        /// The legend starts at 18, rows = (94 - 18) / 16 = 4 whole steps + 1 = 5. Available width
        /// is 200 - 34 - 8 = 158, so at most 158 / 48 = 3 columns fit. Three are needed (12 / 5
        /// rounded up), so columnWidth ≈ 52.7 and NameBudget ≈ 26.7.
        /// </summary>
        public static SeriesLegendLayout Create(int count, int width, float chartTop, float chartBottom)
        {
            var top = chartTop + 12f;
            // The + 1 counts the entry placed at the top itself, so the last row of a column sits
            // no lower than chartBottom. Max(1, ...) keeps at least one row when the band is
            // shorter than one pitch.
            var rowsPerColumn = Math.Max(
                1,
                (int)((chartBottom - top) / SeriesEntryPitch) + 1);
            var available = width - SeriesColumnRightGutter - SeriesSwatchLeft;
            var requiredColumns = (int)Math.Ceiling(count / (double)rowsPerColumn);
            var maxColumnsByWidth = Math.Max(1, (int)(available / SeriesMinColumnWidth));
            // With count 0, requiredColumns is 0; the outer Max still yields one column, so the
            // layout stays valid.
            var columnCount = Math.Max(1, Math.Min(requiredColumns, maxColumnsByWidth));

            // With one column, the whole panel width is used and NameBudget is 0, which tells
            // DrawSeriesEntry to draw names untruncated.
            if (columnCount == 1)
            {
                return new SeriesLegendLayout(top, width, rowsPerColumn, 1, 0f);
            }

            var columnWidth = available / columnCount;
            // The budget runs from the name's left edge to the column's right edge, minus a 4px
            // gap. The + SeriesSwatchLeft cancels the swatch inset subtracted in `available`.
            var nameBudget = columnWidth - SeriesNameLeft + SeriesSwatchLeft - 4f;
            return new SeriesLegendLayout(top, columnWidth, rowsPerColumn, columnCount, nameBudget);
        }

        public float RightLimit(float columnLeft, int panelWidth)
            => _columnCount == 1
                ? panelWidth
                : Math.Min(columnLeft + _columnWidth, panelWidth);

        /// <summary>
        /// Fills column by column: with 5 rows per column, index 7 goes to column 1, row 2. Once an
        /// index overflows the last column, every later index does too, which is why callers break
        /// on the first false.
        /// </summary>
        public bool TryPlace(int index, out float columnLeft, out float legendY)
        {
            // Entries past columnCount * rowsPerColumn are never drawn and get no hit region.
            var column = index / _rowsPerColumn;
            if (column >= _columnCount)
            {
                columnLeft = legendY = 0f;
                return false;
            }

            columnLeft = column * _columnWidth;
            legendY = _top + (index % _rowsPerColumn) * SeriesEntryPitch;
            return true;
        }
    }

    /// <summary>
    /// Fires when the left panel requests a visibility toggle for a series code.
    /// Invoked on the UI thread from <see cref="HandleLegendClick"/> and the mouse handlers.
    /// </summary>
    internal event Action<AuxChartMode, string>? SeriesToggleRequested;

    /// <summary>
    /// Test entry point for series toggle clicks. Returns false when the location does not
    /// intersect a registered row.
    /// </summary>
    internal bool HandleLegendClick(Point deviceLocation)
    {
        if (!SeriesToggleEnabled) return false;
        var code = FindSeriesCodeAt(deviceLocation);

        if (code is null) return false;
        SeriesToggleRequested?.Invoke(_chartMode, code);
        return true;
    }

    private string? FindSeriesCodeAt(Point deviceLocation)
    {
        var logicalX = deviceLocation.X.ToLogicalPosition(_scaleFactor);
        var logicalY = deviceLocation.Y.ToLogicalPosition(_scaleFactor);

        foreach (var (rect, code) in _seriesHitRegions)
        {
            if (rect.Contains(logicalX, logicalY))
                return code;
        }
        return null;
    }

    public AuxLegendPanel()
    {
        _canvas = new SKControl
        {
            Dock = DockStyle.Fill,
            AccessibleName = "보조차트 범례",
            AccessibleDescription = "현재 보조차트 유형에 따른 리소스명 또는 Y축 퍼센트 라벨",
            AccessibleRole = AccessibleRole.StaticText
        };
        _canvas.PaintSurface += OnPaintSurface;
        _canvas.MouseDown += OnCanvasMouseDown;
        _canvas.MouseUp += OnCanvasMouseUp;
        _canvas.MouseMove += OnCanvasMouseMove;
        Controls.Add(_canvas);
        BackColor = Color.White;
        AccessibleName = "보조차트 범례 패널";
        AccessibleRole = AccessibleRole.Grouping;
    }

    public AuxChartMode ChartMode
    {
        get => _chartMode;
        set
        {
            if (_chartMode == value) return;
            _chartMode = value;
            // A different mode means a different aggregated model — force re-aggregation on the
            // next InvalidatePanel even if no data changed.
            _bucketKey = null;
            _canvas.Invalidate();
        }
    }

    /// <summary>
    /// Clamps through <see cref="ZoomFactorScaleMath.Normalize"/>; avoids a second repaint when
    /// the value is unchanged.
    /// </summary>
    internal float ScaleFactor
    {
        get => _scaleFactor;
        set
        {
            var normalized = ZoomFactorScaleMath.Normalize(value);
            // The value is compared after normalising, so two inputs that clamp to the same scale
            // cause no repaint.
            if (_scaleFactor == normalized) return;
            _scaleFactor = normalized;
            _canvas.Invalidate();
        }
    }

    /// <summary>
    /// Counts aggregation passes for deterministic caching assertions: one per
    /// <see cref="InvalidatePanel"/> call whose bucket key changed.
    /// </summary>
    internal int AggregationCount { get; private set; }

    /// <summary>
    /// _syncState is assigned before Reaggregate because RecomputeSCurveLegendLabels reads the
    /// field, not the parameter.
    /// </summary>
    public void InvalidatePanel(AuxChartSyncState syncState, int scrollY = 0, bool forceFull = false)
    {
        _syncState = syncState;
        _scrollY = scrollY;

        // A legend-only pass (scroll, selection, repaint) must not walk every aggregation input:
        // re-aggregate only when the bucket key says the mode/counts/date bounds/unit changed.
        var key = AuxChartBucketKey.From(syncState);
        // forceFull re-aggregates even when the key is unchanged.
        if (forceFull || _bucketKey != key)
        {
            _bucketKey = key;
            Reaggregate(syncState);
        }

        _canvas.Invalidate();
    }

    private void Reaggregate(AuxChartSyncState syncState)
    {
        // forceFull passes are counted as well as key changes.
        AggregationCount++;

        // All models are cleared first, so a model built for a previous mode cannot be drawn in
        // the current one.
        _subResourceData = null;
        _humanResourceData = null;
        _resourceHistogramData = null;
        _inventoryData = null;
        _todayPlannedLabel = _todayActualLabel = "";

        // The resource list is built before the Scale check, so resource rows still list names
        // without a scale (their labels fall back to capacity).
        _activeResourcesCache = syncState.Resources
            .Where(r => r.IsActive && (syncState.VisibleResourceIds is null
                                       || syncState.VisibleResourceIds.Contains(r.Id)))
            .ToList();

        // Without a scale no model is built and the S-curve labels stay empty.
        if (syncState.Scale is null) return;

        switch (_chartMode)
        {
            case AuxChartMode.SubResourceHistogram:
                _subResourceData = SubResourceHistogramDataBuilder.Build(
                    syncState.SubResources,
                    syncState.SubResourceUsages,
                    syncState.Scale,
                    syncState.VisibleSubResourceCodes,
                    syncState.SeriesVisibility.HiddenSubResourceCodes);
                break;
            case AuxChartMode.HumanResourceHistogram:
                _humanResourceData = HumanResourceHistogramDataBuilder.Build(
                    syncState.HumanResources,
                    syncState.HumanResourceUsages,
                    syncState.HumanResourceCapacities,
                    syncState.Scale,
                    syncState.VisibleHumanResourceCodes,
                    syncState.SeriesVisibility.HiddenHumanResourceCodes);
                break;
            case AuxChartMode.InventoryTrend:
                _inventoryData = InventoryTrendDataBuilder.Build(
                    syncState.InventoryItems,
                    syncState.InventoryTrendPoints,
                    syncState.Scale,
                    syncState.InventoryEnabledItemTypes,
                    syncState.VisibleInventoryItemCodes,
                    syncState.SeriesVisibility.HiddenInventoryItemCodes);
                break;
            case AuxChartMode.SCurve:
                RecomputeSCurveLegendLabels();
                break;
            default:
                _resourceHistogramData = ResourceHistogramDataBuilder.Build(syncState);
                break;
        }
    }

    /// <summary>
    /// Aggregate effort-weighted planned % and actual % at today's date into
    /// <see cref="_todayPlannedLabel"/>/<see cref="_todayActualLabel"/>. Invoked only on a
    /// bucket-key re-aggregation.
    /// </summary>
    private void RecomputeSCurveLegendLabels()
    {
        _todayPlannedLabel = "";
        _todayActualLabel = "";
        // No tasks leaves both labels empty, so the S-curve entries show their names without a
        // percentage.
        if (_syncState == null || _syncState.Tasks.Count == 0) return;
            double totalEffort = 0d, plannedAtToday = 0d, earnedAtToday = 0d;
            var today = DateTime.Today;
            foreach (var t in _syncState.Tasks)
            {
                // Tasks with zero or negative effort add nothing to either total.
                if (t.EffortHours <= 0) continue;
                totalEffort += t.EffortHours;
                // A one-day floor keeps zero-length or reversed tasks from dividing by zero or
                // going negative. Such tasks count as fully planned from one day after start.
                var duration = Math.Max(1d, (t.EndDate - t.StartDate).TotalDays);
                // Example: a 20h task, 10 days long, checked 4 days after its start, plans 0.4 ×
                // 20 = 8h. Before its start it plans 0h, and after its end 20h.
                var plannedFraction = Math.Clamp((today - t.StartDate).TotalDays / duration, 0d, 1d);
                plannedAtToday += t.EffortHours * plannedFraction;
                // Progress is read as a percentage, so 50 earns half of the task's effort.
                earnedAtToday += t.EffortHours * t.Progress / 100.0;
            }
            if (totalEffort <= 0)
                return;
            // The leading space separates the percentage from the caption it is appended to. F0
            // rounds to whole percent.
            _todayPlannedLabel = $" {plannedAtToday / totalEffort * 100.0:F0}%";
            _todayActualLabel = $" {earnedAtToday / totalEffort * 100.0:F0}%";
    }

    private void OnCanvasMouseDown(object? sender, MouseEventArgs e)
    {
        // Only a left press starts a toggle gesture. Any other button clears a pending press.
        _pressedSeriesCode = e.Button == MouseButtons.Left
            ? FindSeriesCodeAt(e.Location)
            : null;
    }

    private void OnCanvasMouseUp(object? sender, MouseEventArgs e)
    {
        var pressed = _pressedSeriesCode;
        // The pending press is cleared before any check, so an ignored release cannot leave a
        // stale code for the next one.
        _pressedSeriesCode = null;

        if (e.Button != MouseButtons.Left || pressed is null) return;

        // Require the release to remain over the same registered interactive row. A drag across
        // a different row, a drag away, or a drag to an empty area is a no-op.
        var releaseCode = FindSeriesCodeAt(e.Location);
        if (!string.Equals(releaseCode, pressed, StringComparison.Ordinal)) return;

        // HandleLegendClick looks up the row again and checks SeriesToggleEnabled, so a disabled
        // panel ignores even a matching press and release.
        HandleLegendClick(e.Location);
    }

    private void OnCanvasMouseMove(object? sender, MouseEventArgs e)
    {
        var onRow = SeriesToggleEnabled && FindSeriesCodeAt(e.Location) is not null;
        var next = onRow ? Cursors.Hand : Cursors.Default;
        // The cursor is set only when it changes, not on every mouse move.
        if (_canvas.Cursor != next) _canvas.Cursor = next;
    }

    private string? _pressedSeriesCode;

    private void OnPaintSurface(object? sender, SKPaintSurfaceEventArgs e)
    {
        RenderFrame(e.Surface.Canvas, e.Info.Width, e.Info.Height);
    }

    /// <summary>
    /// Test entry point for deterministic off-screen rendering without WinForms paint-message
    /// timing issues.
    /// </summary>
    internal void RenderFrame(SKCanvas canvas, int deviceWidth, int deviceHeight)
    {
        // Hit regions are rebuilt on every paint. Clearing first means a mode with no series rows,
        // or an early return, leaves nothing clickable from the previous frame.
        _seriesHitRegions.Clear();
        // The clear runs before the scale transform, so the whole device surface is painted white.
        canvas.Clear(SKColors.White);

        // Layout works in logical pixels; the zoom is applied as a canvas transform.
        var width = deviceWidth.ToLogicalLength(_scaleFactor);
        var height = deviceHeight.ToLogicalLength(_scaleFactor);
        var save = canvas.Save();
        // The hit regions are recorded in these logical coordinates. FindSeriesCodeAt converts
        // mouse positions with the same _scaleFactor.
        if (_scaleFactor != 1f) canvas.Scale(_scaleFactor, _scaleFactor);
        try
        {
            if (_chartMode == AuxChartMode.SCurve)
            {
                DrawSCurveLegend(canvas, width, height);
                return;
            }

            if (_chartMode == AuxChartMode.SubResourceHistogram)
            {
                DrawSubResourceLegend(canvas, width, height);
                return;
            }

            if (_chartMode == AuxChartMode.HumanResourceHistogram)
            {
                DrawHumanResourceLegend(canvas, width, height);
                return;
            }

            if (_chartMode == AuxChartMode.InventoryTrend)
            {
                DrawInventoryTrendLegend(canvas, width, height);
                return;
            }

            if (_syncState == null || _activeResourcesCache == null || _activeResourcesCache.Count == 0)
                return;
            DrawResourceRowsLegend(canvas, width, height);
        }
        finally
        {
            // RestoreToCount in finally undoes the scale even when a mode branch returns early.
            canvas.RestoreToCount(save);
        }
    }

    /// <summary>
    /// Draws one fixed-height legend row per active resource, aligned with
    /// <see cref="AuxChartPanel"/>'s rows (height 44). Right straight
    /// separator only — no left border and no bottom-right step.
    /// </summary>
    internal void DrawResourceRowsLegend(SKCanvas canvas, int width, int height)
    {
        var res = _activeResourcesCache;
        if (res is null) return;
        const int rowH = GanttConstants.AuxChartRowHeight;
        // Cached per model build.
        var histogramRows = _resourceHistogramData?.ResourceRows;
        for (var i = 0; i < res.Count; i++)
        {
            var r = res[i];
            // Rows are laid out top-down, shifted by the chart's scroll so they line up with the
            // right panel's rows.
            var y = i * rowH - _scrollY;
            // Rows only move down as i grows, so the first row past the bottom ends the loop. Rows
            // fully above the top are skipped.
            if (y > height) break;
            if (y + rowH < 0) continue;

            // Even rows get the header fill, giving alternating bands.
            if (i % 2 == 0) canvas.DrawRect(0, y, width, rowH, _headerPaint);

            // The + 4 lowers the text baseline so the body text sits roughly centred in the row.
            var textY = y + (rowH / 2f) + 4;
            canvas.DrawText(r.Name, 8, textY, _textPaint);

            // Y-axis labels aligned to the right panel's Y-axis ticks (limit/middle/zero), not column values.
            // Falls back to row capacity only while the aggregated model is absent (no scale / no data).
            var yMaxValue = histogramRows != null && i < histogramRows.Count ? histogramRows[i].YAxisMax : r.Capacity;
            if (yMaxValue > 0)
            {
                // A zero or negative maximum draws neither the top nor the middle label; the
                // baseline and its "0h" label are still drawn.
                DrawRowYAxisLabel(canvas, width, yMaxValue, yMaxValue, y, rowH, belowTick: true);
                DrawRowYAxisLabel(canvas, width, yMaxValue / 2.0, yMaxValue, y, rowH);
            }
            var yZero = HistogramRowGeometry.BaselineY(y, rowH);
            canvas.DrawLine(0, yZero, width, yZero, _baselinePaint);
            DrawZeroLabel(canvas, width, yZero);

            // Horizontal divider between rows for distinct cell separation.
            canvas.DrawLine(0, y + rowH, width, y + rowH, _gridLinePaint);
        }

        // The half-pixel offset keeps the right separator inside the panel's last pixel column.
        canvas.DrawLine(width - 0.5f, 0, width - 0.5f, height, _gridLinePaint);
    }

    /// <summary>
    /// Draws a Y-axis tick label at its mapped vertical position down the row's right edge.
    /// <paramref name="belowTick"/> places the text just under the tick instead of above it — used
    /// for the row Y-axis maximum, which sits at the row's top and would otherwise
    /// draw into the row above.
    /// </summary>
    private void DrawRowYAxisLabel(SKCanvas canvas, int width, double value, double yMax, float rowTop, float rowHeight, bool belowTick = false)
    {
        var y = HistogramRowGeometry.ValueToY(value, yMax, rowTop, rowHeight);
        var label = $"{value:0}h";
        var labelW = _subTextPaint.MeasureText(label);
        // The + 3 puts the baseline a little below the tick, so small text sits roughly centred on
        // it.
        var textY = y + 3;
        if (belowTick)
        {
            var bounds = default(SKRect);
            _subTextPaint.MeasureText(label, ref bounds);
            // bounds.Top is negative (the glyph rises above the baseline), so this puts the
            // glyph's top 2px below the tick.
            textY = y + 2 - bounds.Top;
        }
        canvas.DrawText(label, width - labelW - 4, textY, _subTextPaint);
    }

    /// <summary>
    /// Zero Y-axis label drawn just above the row's zero histogram baseline.
    /// </summary>
    private void DrawZeroLabel(SKCanvas canvas, int width, float baselineY)
    {
        var labelW = _subTextPaint.MeasureText("0h");
        canvas.DrawText("0h", width - labelW - 4, baselineY - 2, _subTextPaint);
    }

    /// <summary>
    /// Sub-resource legend: Y-axis tick labels (zero, middle, maximum) of the chart's shared axis,
    /// plus one color swatch per sub-resource series in the same order the chart uses.
    /// </summary>
    private void DrawSubResourceLegend(SKCanvas canvas, int width, int height)
    {
        var data = _subResourceData;
        if (data is null || data.Rows.Count == 0) return;

        // A zero or negative shared maximum falls back to 1 so the label positions never divide by
        // zero.
        var yMax = data.SharedYAxisMax > 0 ? data.SharedYAxisMax : 1.0;
        const float pad = 6f;
        var top = pad;
        var bottom = height - pad;
        var chartH = bottom - top;

        void DrawYLabel(double v)
        {
            var y = bottom - (float)(v / yMax) * chartH;
            var text = $"{v:0}";
            var w = _subTextPaint.MeasureText(text);
            canvas.DrawText(text, width - w - 6, y + 3, _subTextPaint);
        }

        DrawYLabel(0);
        // Math.Round rounds halves to even, so yMax 5 gives a middle label of 2 and yMax 1 gives
        // 0. A middle of 0, or one equal to the maximum, is skipped so labels do not overlap.
        var mid = Math.Round(yMax / 2.0);
        if (mid > 0 && mid < yMax)
            DrawYLabel(mid);
        DrawYLabel(yMax);

        var layout = SeriesLegendLayout.Create(data.Rows.Count, width, top, bottom);
        for (var i = 0; i < data.Rows.Count; i++)
        {
            if (!layout.TryPlace(i, out var columnLeft, out var legendY)) break;
            var row = data.Rows[i];
            DrawSeriesEntry(
                canvas,
                columnLeft,
                legendY,
                layout.RightLimit(columnLeft, width),
                layout.NameBudget,
                row.SubResource.Code,
                row.SubResource.Name,
                row.ColorIndex,
                row.IsLegendHidden);
        }

        canvas.DrawLine(width - 0.5f, 0, width - 0.5f, height, _gridLinePaint);
    }

    /// <summary>
    /// One clickable series row at its layout position: color swatch, then the name, truncated
    /// with an ellipsis when a column budget applies. Registers its hit rectangle for
    /// series-toggle clicks. Hidden series dim the swatch/text, strike the name through and keep
    /// the row enabled for restore.
    /// </summary>
    private void DrawSeriesEntry(
        SKCanvas canvas,
        float columnLeft,
        float legendY,
        float rightLimit,
        float nameBudget,
        string code,
        string name,
        int colorIndex,
        bool isHidden)
    {
        var swatchRowLeft = columnLeft + SeriesSwatchLeft;
        var textLeft = columnLeft + SeriesNameLeft;
        var color = SubResourceSeriesPalette.ColorAt(colorIndex);
        // _swatchPaint is shared by all entries, so its colour is set fresh on each call.
        _swatchPaint.Color = isHidden ? color.WithAlpha(HiddenSwatchAlpha) : color;
        canvas.DrawLine(swatchRowLeft, legendY, columnLeft + SeriesSwatchRight, legendY, _swatchPaint);

        var name2 = nameBudget > 0
            ? TaskCaptionRenderer.FitTextToWidth(name, nameBudget, _subTextPaint, CaptionOverflowMode.Ellipsis)
            : name;
        var nameWidth = _subTextPaint.MeasureText(name2);
        // _subTextPaint is shared with every other label. The colour is saved here and restored
        // below after dimming, so later text is not dimmed.
        var textColor = _subTextPaint.Color;
        if (isHidden) _subTextPaint.Color = textColor.WithAlpha(HiddenTextAlpha);
        canvas.DrawText(name2, textLeft, legendY + 4, _subTextPaint);

        if (isHidden)
        {
            // The strike line takes the already dimmed text colour.
            _strikeoutPaint.Color = _subTextPaint.Color;
            var snapped = CrispLineMath.TrySnap(
                legendY + 1f,
                _strikeoutPaint.StrokeWidth,
                out var strikeY);
            // Antialiasing stays off only when the line could be snapped to whole pixels;
            // otherwise it is left on to smooth a fractional position.
            _strikeoutPaint.IsAntialias = !snapped;
            canvas.DrawLine(textLeft, strikeY, textLeft + nameWidth, strikeY, _strikeoutPaint);
            _subTextPaint.Color = textColor;
        }

        // The width is measured after truncation, so the click area ends at the visible text. It
        // is capped at the column edge so it cannot reach into the next column.
        var clickRight = Math.Min(textLeft + nameWidth + 4f, rightLimit);
        // The rectangle is 16px tall, the same as SeriesEntryPitch, so rows in one column touch
        // but do not overlap. FindSeriesCodeAt returns the first match.
        var hit = new SKRect(swatchRowLeft - 2, legendY - 8, clickRight, legendY + 8);
        _seriesHitRegions.Add((hit, code));
    }

    /// <summary>
    /// Human-resource legend: Y-axis tick labels plus one color swatch and truncated
    /// human-resource name per series, in the same order the chart uses.
    /// </summary>
    private void DrawHumanResourceLegend(SKCanvas canvas, int width, int height)
    {
        var data = _humanResourceData;
        if (data is null || data.Rows.Count == 0) return;

        var yMax = data.SharedYAxisMax > 0 ? data.SharedYAxisMax : 1.0;
        const float pad = 6f;
        var top = pad;
        var bottom = height - pad;
        var chartH = bottom - top;

        void DrawYLabel(double v)
        {
            var y = bottom - (float)(v / yMax) * chartH;
            var text = $"{v:0}";
            var w = _subTextPaint.MeasureText(text);
            canvas.DrawText(text, width - w - 6, y + 3, _subTextPaint);
        }

        DrawYLabel(0);
        var mid = Math.Round(yMax / 2.0);
        if (mid > 0 && mid < yMax)
            DrawYLabel(mid);
        DrawYLabel(yMax);

        var layout = SeriesLegendLayout.Create(data.Rows.Count, width, top, bottom);
        for (var i = 0; i < data.Rows.Count; i++)
        {
            if (!layout.TryPlace(i, out var columnLeft, out var legendY)) break;
            var row = data.Rows[i];
            DrawSeriesEntry(
                canvas,
                columnLeft,
                legendY,
                layout.RightLimit(columnLeft, width),
                layout.NameBudget,
                row.HumanResource.Code,
                row.HumanResource.Name,
                row.ColorIndex,
                row.IsLegendHidden);
        }

        canvas.DrawLine(width - 0.5f, 0, width - 0.5f, height, _gridLinePaint);
    }

    /// <summary>
    /// Inventory Trend legend: one entry per inventory series. Y-axis tick labels follow the active
    /// inventory value scale, positioned by the chart's shared Y-axis limits via
    /// <see cref="InventoryTrendScaling.Fraction"/>, so right/left labels agree on value and
    /// position.
    /// </summary>
    private void DrawInventoryTrendLegend(SKCanvas canvas, int width, int height)
    {
        var data = _inventoryData;
        if (data is null || data.Series.Count == 0) return;
        var yMin = data.YAxisMin;
        var yMax = data.YAxisMax;
        // An empty or inverted value range has no usable scale, so nothing is drawn, not even
        // series entries.
        if (yMax - yMin <= 0) return;
        var valueScale = _syncState?.InventoryValueScale ?? InventoryValueScale.Linear;

        const float pad = 6f;
        var top = pad;
        var bottom = height - pad;
        var chartH = bottom - top;

        void DrawYLabel(double v)
        {
            var fraction = InventoryTrendScaling.Fraction(v, yMin, yMax, valueScale);
            var y = bottom - (float)fraction * chartH;
            var text = $"{v:0.#}";
            var w = _subTextPaint.MeasureText(text);
            canvas.DrawText(text, width - w - 6, y + 3, _subTextPaint);
        }
        DrawYLabel(yMax);
        // A zero label is added only when the range crosses zero.
        if (yMin < 0 && yMax > 0) DrawYLabel(0);
        DrawYLabel(yMin);
        if (valueScale == InventoryValueScale.Log)
        {
            // On the log scale, labels are added at 10, 100, ... strictly below yMax, placed
            // through the same Fraction mapping as the chart.
            for (var decade = 10.0; decade < yMax; decade *= 10.0)
            {
                DrawYLabel(decade);
            }
        }

        // Draw series entries: swatch then text. Hidden series render dimmed and stay clickable.
        var layout = SeriesLegendLayout.Create(data.Series.Count, width, top, bottom);
        for (var i = 0; i < data.Series.Count; i++)
        {
            if (!layout.TryPlace(i, out var columnLeft, out var legendY)) break;
            var series = data.Series[i];
            DrawSeriesEntry(
                canvas,
                columnLeft,
                legendY,
                layout.RightLimit(columnLeft, width),
                layout.NameBudget,
                series.Item.ItemCode,
                series.Item.ItemName,
                series.ColorIndex,
                series.IsLegendHidden);
        }

        canvas.DrawLine(width - 0.5f, 0, width - 0.5f, height, _gridLinePaint);
    }

    /// <summary>
    /// Draws the S-curve mode legend: 0-100% Y-axis labels, then "계획" (dashed planned swatch) and
    /// "실제" (solid green swatch) entries, each followed by today's percentage.
    /// </summary>
    private void DrawSCurveLegend(SKCanvas canvas, int width, int height)
    {
        // Match RenderSCurve plot band exactly: top=pad(8), bottom=height-pad(8), so totalH=height-16.
        const float pad = 8f;
        var w = width;
        var h = height - pad * 2;

        // Draw 0-100% Y-axis labels at 25% intervals, matching the chart curve's proportional plot band.
        for (var pct = 0; pct <= 100; pct += 25)
        {
            var y = pad + h - (float)(pct / 100.0) * h;
            var label = $"{pct}%";
            var labelW = _subTextPaint.MeasureText(label);
            canvas.DrawText(label, w - labelW - 6, y + 3, _subTextPaint);
        }

        // The second entry sits one SeriesEntryPitch lower. Its text offset of 20 is that pitch
        // plus the usual + 4 baseline drop.
        var legendY = pad + 12;
        canvas.DrawLine(8, legendY, 28, legendY, _plannedLegendPaint.Paint);
        canvas.DrawText("계획" + _todayPlannedLabel, 32, legendY + 4, _subTextPaint);

        canvas.DrawLine(8, legendY + SeriesEntryPitch, 28, legendY + SeriesEntryPitch, _actualLegendPaint);
        canvas.DrawText("실제" + _todayActualLabel, 32, legendY + 20, _subTextPaint);

        // h + pad * 2 equals height, so the separator spans the full panel.
        canvas.DrawLine(w - 0.5f, 0, w - 0.5f, h + pad * 2, _gridLinePaint);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _canvas.Dispose();
            _textPaint.Dispose();
            _subTextPaint.Dispose();
            _ownedTextTypeface?.Dispose();
            _ownedSubTypeface?.Dispose();
            _gridLinePaint.Dispose();
            _headerPaint.Dispose();
            _baselinePaint.Dispose();
            _plannedLegendPaint.Dispose();
            _actualLegendPaint.Dispose();
            _swatchPaint.Dispose();
            _strikeoutPaint.Dispose();
        }
        base.Dispose(disposing);
    }
}
