using SyncGantt.Components;
using SyncGantt.Services;
using SkiaSharp;
using System.Collections.Generic;

namespace SyncGantt.Controls;

/// <summary>
/// Manages scroll synchronization between the task grid, Gantt chart, and scrollbars.
/// Extracted from GanttGridViewControl to reduce file size and improve maintainability.
/// </summary>
internal sealed class ScrollSyncManager
{
    /// <summary>
    /// Every programmatic path sets this flag around its work so the Scroll events it raises are
    /// not processed a second time.
    /// </summary>
    private bool _isScrollSyncing; // Prevents circular sync (grid->scrollbar) and (scrollbar->grid)
    private readonly VScrollBar _verticalScrollBar;
    private readonly HScrollBar _leftHScrollBar;
    private readonly HScrollBar _rightHScrollBar;
    private readonly GanttChartRenderer _renderer;
    public bool VScrollNeeded { get; private set; }
    private readonly Func<GanttGridViewControl> _taskGridViewProvider;
    private readonly Action<bool> _invalidateGantt;
    private readonly Func<List<RowLayoutInfo>?> _rowLayoutsCacheProvider;
    private readonly Func<int> _canvasHeightProvider;
    private readonly Func<int> _resourceCountProvider;
    private readonly Func<bool> _hScrollNeededProvider;

    public ScrollSyncManager(
        VScrollBar verticalScrollBar,
        HScrollBar leftHScrollBar,
        HScrollBar rightHScrollBar,
        GanttChartRenderer renderer,
        Func<GanttGridViewControl> taskGridViewProvider,
        Action<bool> invalidateGantt,
        Func<List<RowLayoutInfo>?> rowLayoutsCacheProvider,
        Func<int> canvasHeightProvider,
        Func<int> resourceCountProvider,
        Func<bool> hScrollNeededProvider)
    {
        _verticalScrollBar = verticalScrollBar;
        _leftHScrollBar = leftHScrollBar;
        _rightHScrollBar = rightHScrollBar;
        _renderer = renderer;
        _taskGridViewProvider = taskGridViewProvider;
        _invalidateGantt = invalidateGantt;
        _rowLayoutsCacheProvider = rowLayoutsCacheProvider;
        _canvasHeightProvider = canvasHeightProvider;
        _resourceCountProvider = resourceCountProvider;
        _hScrollNeededProvider = hScrollNeededProvider;
    }

    public void SetupScrollSynchronization()
    {
        var grid = _taskGridViewProvider();
        grid.Scroll += TaskGridView_Scroll;
        _verticalScrollBar.Scroll += VerticalScrollBar_Scroll;
        _leftHScrollBar.Scroll += LeftHScrollBar_Scroll;
        _rightHScrollBar.Scroll += RightHScrollBar_Scroll;
    }

    /// <summary>How many times <see cref="UpdateScrollBars"/> ran.</summary>
    internal int UpdateScrollBarsCount { get; private set; }

    public void UpdateScrollBars(int canvasHeight, Action updateRightHScrollBar)
    {
        UpdateScrollBarsCount++;

        // Re-apply the current vertical value through the row-aligned core.
        ApplyVerticalScroll(_verticalScrollBar.Value, syncGrid: true);

        var bodyHeight = Math.Max(1, canvasHeight - _renderer.EffectiveHeaderHeight);
        var rowLayouts = ActiveRowLayouts();
        var totalContentHeight = TotalContentHeight(rowLayouts);
        VScrollNeeded = totalContentHeight > bodyHeight;
        _verticalScrollBar.Visible = VScrollNeeded;
        // The left horizontal scrollbar is always hidden; only the right one pans the body.
        _leftHScrollBar.Visible = false;
        updateRightHScrollBar();
    }

    /// <summary>
    /// Directly sets both scrollbar positions to their minimum without going through
    /// ApplyHorizontalScroll, resets the renderer offsets to 0 and moves the grid to
    /// its first row.
    /// </summary>
    public void ResetToStart()
    {
        // Values are set directly with no clamp, which assumes Minimum is 0 to match the renderer
        // offsets.
        _rightHScrollBar.Value = _rightHScrollBar.Minimum;
        _renderer.ScrollX = 0;
        _verticalScrollBar.Value = _verticalScrollBar.Minimum;
        _renderer.ScrollY = 0;
        _taskGridViewProvider().TrySetFirstDisplayedVisibleRow(0);
    }

    public void SyncScrollFromGrid(int rowIndex)
    {
        if (_isScrollSyncing)
            return;

        _isScrollSyncing = true;
        try
        {
            // Move the row-aligned vertical scroll to the given row's top and
            // redraw the body. HScroll left untouched.
            var rowLayouts = ActiveRowLayouts();
            ApplyVerticalScroll(
                VerticalScrollSnapMath.RowTopAt(rowIndex, RowHeightPx, rowLayouts),
                syncGrid: true);
            _invalidateGantt(false);
        }
        finally
        {
            _isScrollSyncing = false;
        }
    }

    /// <summary>
    /// Scroll the horizontal (time-axis) scrollbar so the given date is centered
    /// in the viewport.
    /// </summary>
    public void ScrollToDate(DateTime date, int canvasWidth)
    {
        ScrollToDate(date, canvasWidth, Models.Timeline.TimelineScrollAlignment.Center, 0);
    }

    public void ScrollToDate(
        DateTime date,
        int canvasWidth,
        Models.Timeline.TimelineScrollAlignment alignment,
        int gapAsNoOfTimeUnits)
    {
        // A zero width means the canvas is not laid out yet, so there is no viewport to align in.
        if (canvasWidth == 0)
            return;

        var targetUnit = _renderer.DateTimeToUnits(date);
        var targetScrollX = Models.Timeline.TimelineViewportMath.ScrollXForAlignedUnit(
            targetUnit,
            _renderer.EffectivePixelsPerUnit,
            canvasWidth,
            alignment,
            gapAsNoOfTimeUnits);

        ApplyHorizontalScroll(targetScrollX);
    }

    /// <summary>
    /// Jump the horizontal timeline so <paramref name="start"/> is the visible range's
    /// START, without moving the Plan period.
    /// </summary>
    public void SetVisibleRangeStart(DateTime start, int canvasWidth)
    {
        // "Visible 시작일" lands at the viewport's LEFT edge.
        ScrollToDate(start, canvasWidth, Models.Timeline.TimelineScrollAlignment.Left, 0);
    }

    public void ScrollToPixel(int targetScrollX)
    {
        ApplyHorizontalScroll(targetScrollX);
    }

    private void ApplyHorizontalScroll(int targetScrollX)
    {
        if (!_hScrollNeededProvider())
        {
            _renderer.ScrollX = 0;
            _rightHScrollBar.Value = _rightHScrollBar.Minimum;
            _invalidateGantt(false);
            return;
        }

        // WinForms stops a user's scroll at Maximum - LargeChange + 1. Example: Maximum 999 and
        // LargeChange 200 give 800.
        var maxBeforeOverflow = _rightHScrollBar.Maximum - _rightHScrollBar.LargeChange + 1;
        targetScrollX = Math.Max(_rightHScrollBar.Minimum, Math.Min(maxBeforeOverflow, targetScrollX));

        // Only poke the control's Value when it actually needs to move.
        if (_rightHScrollBar.Value != targetScrollX)
            _rightHScrollBar.Value = targetScrollX;
        _renderer.ScrollX = targetScrollX;
        _invalidateGantt(false);
    }

    /// <summary>
    /// Pan the chart to the given scroll offsets, clamped to the scrollbar ranges.
    /// The horizontal offset is applied only when horizontal scrolling is needed,
    /// the vertical one only while the vertical scrollbar is visible.
    /// </summary>
    public void PanTo(int targetScrollX, int targetScrollY)
    {
        if (_hScrollNeededProvider())
        {
            var maxHBeforeOverflow = _rightHScrollBar.Maximum - _rightHScrollBar.LargeChange + 1;
            var clampedX = Math.Max(_rightHScrollBar.Minimum, Math.Min(maxHBeforeOverflow, targetScrollX));
            if (_rightHScrollBar.Value != clampedX)
                _rightHScrollBar.Value = clampedX;
            _renderer.ScrollX = clampedX;
        }

        // Visible stands in for "vertical scroll needed", as set in UpdateScrollBars.
        if (_verticalScrollBar.Visible)
        {
            ApplyVerticalScroll(targetScrollY, syncGrid: true);
        }

        _invalidateGantt(false);
    }

    public void HandleMouseWheelScroll(int delta)
    {
        // One row per wheel notch, through the row-aligned core.
        var top = _verticalScrollBar.Value;
        // Each 120-unit wheel delta is one notch and moves one row; wheeling down (negative delta)
        // moves the top row forward. Deltas under 120 round to zero rows.
        if (ScrollByRows(-(delta / 120)) != top)
            _invalidateGantt(false);
    }

    /// <summary>
    /// Pan the timeline vertically by an arbitrary pixel delta — the Gantt area
    /// edge auto-scroll. Same row-aligned core + clamp + grid sync as the wheel, so
    /// the chart stays aligned to the left grid. Returns true when the offset
    /// actually moved.
    /// </summary>
    public bool AutoScrollVerticalBy(int deltaPx)
    {
        if (deltaPx == 0)
            return false;
        // Nothing can be scrolled while the vertical scrollbar is hidden.
        if (!_verticalScrollBar.Visible)
            return false;
        // Re-entrancy guard: ignore the request while another sync is in flight.
        if (_isScrollSyncing)
            return false;

        _isScrollSyncing = true;
        try
        {
            // At least one row per auto-scroll tick in the direction of the delta.
            var rowStep = deltaPx / RowHeightPx;
            if (rowStep == 0)
                rowStep = Math.Sign(deltaPx);

            var before = _verticalScrollBar.Value;
            return ScrollByRows(rowStep) != before;
        }
        finally
        {
            _isScrollSyncing = false;
        }
    }

    /// <summary>
    /// Pan the BODY horizontally by a pixel delta, bound directly to the right
    /// scrollbar + renderer rather than through ApplyHorizontalScroll.
    /// Returns true when the scrollbar moved.
    /// </summary>
    public bool AutoScrollHorizontalBy(int deltaPx)
    {
        if (deltaPx == 0) return false;
        if (!_rightHScrollBar.Visible) return false;
        var maxScroll = Math.Max(
            _rightHScrollBar.Minimum,
            _rightHScrollBar.Maximum - _rightHScrollBar.LargeChange + 1);
        // Unlike ApplyHorizontalScroll, this does not invalidate; the caller is expected to
        // redraw.
        var target = Math.Clamp(_rightHScrollBar.Value + deltaPx, _rightHScrollBar.Minimum, maxScroll);
        if (target == _rightHScrollBar.Value) return false;
        _rightHScrollBar.Value = target;
        _renderer.ScrollX = target;
        return true;
    }

    /// <summary>
    /// Move the vertical scroll by <paramref name="rowStep"/> rows from the current
    /// top row, through the row-aligned core.
    /// </summary>
    private int ScrollByRows(int rowStep)
    {
        var rowLayouts = ActiveRowLayouts();
        var rowHeight = RowHeightPx;
        var currentTopRow = VerticalScrollSnapMath.RowIndexAt(_verticalScrollBar.Value, rowHeight, rowLayouts);
        // Only the lower bound is clamped here; ApplyVerticalScroll caps the upper end at the
        // maximum.
        var targetTopRow = Math.Max(0, currentTopRow + rowStep);
        return ApplyVerticalScroll(
            VerticalScrollSnapMath.RowTopAt(targetTopRow, rowHeight, rowLayouts));
    }

    /// <summary>
    /// THE single vertical scroll core — the
    /// "왼쪽 그리드(Resources/Tasks)와 오른쪽 간트가 무조건 row-aligned offset에서
    /// 시작해야 하고, 그리드가 없으면 오른쪽 간트도 같은 scrollY에서 시작해야 한다".
    ///
    /// Mechanics:
    /// 1. The scrollbar range is configured from the body height and the
    ///    row-aligned maximum (SmallChange = one row pitch, LargeChange = body height).
    /// 2. <paramref name="requestedScrollY"/> is snapped to a row boundary
    ///    (<see cref="VerticalScrollSnapMath.SnapToRowTop"/>), clamped to the
    ///    maximum, assigned to the scrollbar, then propagated to the grid's first
    ///    displayed row (when <paramref name="syncGrid"/>) and the renderer's ScrollY.
    /// </summary>
    internal int ApplyVerticalScroll(int requestedScrollY, bool syncGrid = true)
    {
        var rowLayouts = ActiveRowLayouts();
        var rowHeight = RowHeightPx;
        var bodyHeight = BodyHeight();
        var totalContentHeight = TotalContentHeight(rowLayouts);
        var maximum = VerticalScrollSnapMath.MaxScrollY(totalContentHeight, bodyHeight, rowHeight, rowLayouts);
        // The range is rebuilt on every call so a layout change is reflected before the value is
        // clamped.
        ConfigureVerticalRange(bodyHeight, maximum);

        var snapped = VerticalScrollSnapMath.SnapToRowTop(requestedScrollY, rowHeight, rowLayouts);
        // Snapping happens before clamping, so the clamped maximum must itself be row-aligned for
        // both sides to stay paired.
        var targetValue = Math.Clamp(snapped, 0, maximum);
        if (_verticalScrollBar.Value != targetValue)
            _verticalScrollBar.Value = targetValue;

        if (syncGrid)
        {
            var topRow = VerticalScrollSnapMath.RowIndexAt(targetValue, rowHeight, rowLayouts);
            _taskGridViewProvider().TrySetFirstDisplayedVisibleRow(topRow);
        }
        // Unconditional push: the renderer never relies on the scrollbar echo.
        _renderer.ScrollY = targetValue;

        return targetValue;
    }

    /// <summary>
    /// The visible top row, read from the vertical scrollbar's value.
    /// </summary>
    internal int CurrentTopRowIndex() =>
        VerticalScrollSnapMath.RowIndexAt(
            _verticalScrollBar.Value,
            RowHeightPx,
            ActiveRowLayouts());

    /// <summary>
    /// Re-pair the two sides to an authoritative row: re-snap the scrollbar
    /// value to the row-aligned top of <paramref name="topRowIndex"/>
    /// and re-propagate to grid and chart.
    /// </summary>
    internal void ResyncVerticalToRow(int topRowIndex)
    {
        if (_isScrollSyncing)
            return;

        _isScrollSyncing = true;
        try
        {
            ApplyVerticalScroll(
                VerticalScrollSnapMath.RowTopAt(topRowIndex, RowHeightPx, ActiveRowLayouts()),
                syncGrid: true);
        }
        finally
        {
            _isScrollSyncing = false;
        }
    }

    /// <summary>
    /// Re-apply the current vertical scrollbar value to both the chart and the
    /// left grid against the CURRENT row layout. Returns true when the chart's
    /// ScrollY changed; false when nothing moved or another sync is in flight.
    /// </summary>
    internal bool ResyncGridToChart()
    {
        if (_isScrollSyncing)
            return false;

        _isScrollSyncing = true;
        try
        {
            // Compared against the renderer, not the scrollbar, because the scrollbar may already
            // hold the value while the renderer lags.
            var before = _renderer.ScrollY;
            // Re-snap the scrollbar value to the CURRENT layout's row grid, then
            // re-apply BOTH sides to it — this also pulls the left grid to the same row.
            var resultingValue = ApplyVerticalScroll(_verticalScrollBar.Value, syncGrid: true);
            // Report progress whenever the chart's own scroll origin moved.
            return resultingValue != before;
        }
        finally
        {
            _isScrollSyncing = false;
        }
    }

    /// <summary>
    /// True while a programmatic grid↔chart scroll-sync is in flight.
    /// </summary>
    public bool IsScrollSyncing => _isScrollSyncing;

    /// <summary>
    /// Matches the WinForms reachable maximum and stays at or above zero when content fits.
    /// </summary>
    internal int MaxScrollY => Math.Max(0, _verticalScrollBar.Maximum - _verticalScrollBar.LargeChange + 1);

    private void TaskGridView_Scroll(object? sender, ScrollEventArgs e)
    {
        if (_isScrollSyncing || e.ScrollOrientation != ScrollOrientation.VerticalScroll)
            return;

        _isScrollSyncing = true;
        try
        {
            // A negative ordinal means the grid has no displayed row, and the scroll is ignored.
            var firstRow = _taskGridViewProvider().FirstDisplayedVisibleRowOrdinal;
            if (firstRow >= 0)
            {
                // Recompute the scrollbar value from the row-aligned offset.
                // syncGrid: false — we are handling the grid's Scroll event; routing
                // back to the grid would re-enter its scroll handling. The core still
                // pushes the row-top offset onto the renderer unconditionally.
                var rowLayouts = ActiveRowLayouts();
                ApplyVerticalScroll(VerticalScrollSnapMath.RowTopAt(firstRow, RowHeightPx, rowLayouts), syncGrid: false);
                _invalidateGantt(false);
            }
        }
        finally
        {
            _isScrollSyncing = false;
        }
    }

    private void VerticalScrollBar_Scroll(object? sender, ScrollEventArgs e)
    {
        if (_isScrollSyncing)
            return;

        _isScrollSyncing = true;
        try
        {
            // Snap the new value to a row top and propagate to both sides.
            ApplyVerticalScroll(e.NewValue, syncGrid: true);
            _invalidateGantt(false);
        }
        finally
        {
            _isScrollSyncing = false;
        }
    }

    private void LeftHScrollBar_Scroll(object? sender, ScrollEventArgs e)
    {
        // This app uses only one horizontal scrollbar (_rightHScrollBar); the Gantt body pans
        // left and right directly with it, so this separate scrollbar is unused — no handling.
    }

    private void RightHScrollBar_Scroll(object? sender, ScrollEventArgs e)
    {
        // Takes NewValue directly because WinForms keeps it inside the scrollbar's reachable
        // range.
        _renderer.ScrollX = e.NewValue;
        _invalidateGantt(false);
    }

    // Row top from the cached row layouts, not the latest grid UI state.
    internal int GetRowTopFromCache(int rowIndex) =>
        VerticalScrollSnapMath.RowTopAt(rowIndex, RowHeightPx, _rowLayoutsCacheProvider());

    // GetRowIndexFromScrollY accepts the caller's scrollY.
    internal int GetRowIndexFromScrollY(int scrollY) =>
        VerticalScrollSnapMath.RowIndexAt(scrollY, RowHeightPx, _rowLayoutsCacheProvider());

    private int GetCanvasHeight() => _canvasHeightProvider();
    /// <summary>
    /// Floors the row height at 1 so the row-index math never divides by zero.
    /// </summary>
    private int RowHeightPx => Math.Max(1, _renderer.RowHeight);
    /// <summary>
    /// The inner floor covers a zero-height canvas before layout; the outer one keeps the body at
    /// least 1 px under a tall header.
    /// </summary>
    private int BodyHeight() => Math.Max(1, Math.Max(1, GetCanvasHeight()) - _renderer.EffectiveHeaderHeight);

    /// <summary>The live body row layout, or null when no row layout exists —
    /// callers then use the row-index scrollY fallback.</summary>
    private List<RowLayoutInfo>? ActiveRowLayouts()
    {
        var layouts = _rowLayoutsCacheProvider();
        // An empty list is treated like null so callers use the uniform row-height fallback.
        return layouts is { Count: > 0 } ? layouts : null;
    }

    /// <summary>Total body content height from the row layout, or the grid display row
    /// count (falling back to the resource count) times the row height when there is
    /// no live layout.</summary>
    private int TotalContentHeight(List<RowLayoutInfo>? rowLayouts)
    {
        if (rowLayouts != null)
            return _renderer.GetTotalContentHeight(rowLayouts);

        var gridRowCount = _taskGridViewProvider().GetDisplayRowCount();
        // A negative count means the grid cannot report display rows, so the resource count is
        // used instead.
        if (gridRowCount < 0)
            gridRowCount = _resourceCountProvider();
        return Math.Max(0, gridRowCount) * RowHeightPx;
    }

    // Vertical scrollbar range, pushed in by the row-aligned core (ApplyVerticalScroll).
    private void ConfigureVerticalRange(int bodyHeight, int maxScrollY)
    {
        var largeChange = Math.Max(1, bodyHeight);
        _verticalScrollBar.Minimum = 0;
        // Encodes WinForms' Maximum - LargeChange + 1 rule in reverse so the reachable top is
        // exactly maxScrollY.
        _verticalScrollBar.Maximum = Math.Max(0, maxScrollY + largeChange - 1);
        _verticalScrollBar.LargeChange = largeChange;
        _verticalScrollBar.SmallChange = RowHeightPx;
    }

}
