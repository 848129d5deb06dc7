/*
 * Drives the Gantt chart through a test host that holds the chart, its grid and renderer, takes
 * snapshots, pumps messages and replays mouse input. Painting is checked by comparing pixels
 * between snapshots as features are switched off. Zoom and scroll are checked by reading renderer
 * state back after each step. Private fields are read by name where no public accessor exists. Row
 * height is shared by the whole process, so the scrolling test restores it in a finally block.
 */
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Tests.Support;

namespace SyncGantt.Tests;

public class ViewTests
{
    /// <summary>Showing the chart, beyond ShowChartTests: the header has two rows of labels; the today line, links and non-working shading are painted.</summary>
    [Fact]
    public void ChartPaintsTwoHeaderRowsTodayLineLinksAndNonWorkingTime()
    {
        using var host = new ChartHost();
        var chart = host.Chart;
        // The range starts a day before now so the today line falls inside the view.
        chart.FitDateRangeIntoView(DateTime.Now.AddDays(-1), chart.GetTasks().Max(t => t.EndDate));
        chart.SetZoom(ZoomLevel.Day);
        var shot = host.Snapshot();
        var width = host.Canvas.Width;
        // Counts distinct colours in a 16-pixel band across the full width from top; more than
        // three is taken as labels rather than bare background and grid lines.
        int Inks(int top) => Enumerable.Range(0, width).SelectMany(x => Enumerable.Range(top, 16).Select(y => shot.GetPixel(x, y).ToArgb())).Distinct().Count();
        Assert.True(Inks(4) > 3 && Inks(28) > 3, "both header rows carry labels");

        // In Day zoom the today line goes with a dot on today's header column.
        chart.SetTodayLineVisible(false);
        // Only the header band is compared, so the change must come from the header marker itself.
        Assert.True(ChartHost.Differ(shot, host.Snapshot(), new SKRect(0, 0, width, host.Renderer.EffectiveHeaderHeight)) > 0, "the today dot");
        chart.SetTodayLineVisible(true);
        var body = new SKRect(0, host.Renderer.EffectiveHeaderHeight, width, host.Canvas.Height);
        // Features are hidden one after another and never restored, and each snapshot is compared
        // with the one before, so each switch must change the body by itself.
        foreach (var hide in new Action[] { () => chart.SetTodayLineVisible(false), () => chart.SetDependencyLinksVisible(false), () => chart.SetNonWorkingBackgroundVisible(false) })
        {
            hide();
            var next = host.Snapshot();
            Assert.True(ChartHost.Differ(shot, next, body) > 0);
            shot = next;
        }
    }

    [Fact]
    public void TimeScaleZoomsByWheelStepsLevelAndFit()
    {
        using var host = new ChartHost();
        var chart = host.Chart;
        var ppu = chart.GetPixelsPerUnit();

        // Scroll offset plus x, divided by pixels per unit, gives units from the renderer's
        // origin, which are then turned into a time.
        DateTime TimeAt(Point p) => host.Renderer.UnitsToDateTime((host.Renderer.ScrollX + p.X) / (double)host.Renderer.EffectivePixelsPerUnit);
        var at = ChartHost.Center(host.Bar(2));
        var underMouse = TimeAt(at);
        // Replacing ActiveModifiers with a delegate lets the wheel handler see Control without a
        // real keyboard.
        chart.ActiveModifiers = () => Keys.Control;
        host.Mouse("MouseWheel", at, MouseButtons.None, delta: 120);
        host.Pump();
        Assert.True(chart.GetPixelsPerUnit() > ppu, "Ctrl+wheel up widens the unit");
        var stillUnder = TimeAt(at);
        // Up to two hours of drift is accepted for the anchor time.
        Assert.True(Math.Abs((stillUnder - underMouse).TotalHours) < 2, $"the time under the mouse stays put: {underMouse} -> {stillUnder}");

        // From a view that shows all content (no horizontal scroll bar), the step that brings the bar back keeps the anchor too.
        var right = new Point(host.Canvas.Width * 3 / 4, at.Y);
        while (ChartHost.Field<bool>(chart, "_hScrollNeeded")) host.Mouse("MouseWheel", right, MouseButtons.None, delta: -120);
        while (!ChartHost.Field<bool>(chart, "_hScrollNeeded"))
        {
            var before = TimeAt(right);
            host.Mouse("MouseWheel", right, MouseButtons.None, delta: 120);
            var bar = ChartHost.Field<HScrollBar>(chart, "RightHScrollBar");
            // When the anchor cannot stay put, the view must be scrolled to the end: a WinForms
            // scroll bar's far end is Maximum - LargeChange + 1.
            Assert.True(Math.Abs((TimeAt(right) - before).TotalHours) < 2 || host.Renderer.ScrollX == bar.Maximum - bar.LargeChange + 1,
                $"zooming in from a fitting view keeps the time under the mouse, as far as the content reaches: {before} -> {TimeAt(right)}, scroll {host.Renderer.ScrollX}");
        }

        var wider = chart.GetPixelsPerUnit();
        // ZoomOutStep and ZoomInStep return the new pixels-per-unit, which must then match
        // GetPixelsPerUnit.
        var narrower = chart.ZoomOutStep();
        Assert.True(narrower < wider);
        var px = chart.ZoomInStep();
        Assert.True(px > narrower);
        Assert.Equal(px, chart.GetPixelsPerUnit());

        chart.SetZoom(ZoomLevel.Hour);
        Assert.Equal(ZoomLevel.Hour, host.Renderer.ZoomState.CurrentLevel);
        var hourDay = DayWidth(host);
        chart.SetZoom(ZoomLevel.Day);
        Assert.True(DayWidth(host) < hourDay, "a coarser level draws a day narrower");

        // One pixel's worth of time is the visible span divided by the canvas width; the start
        // must be within it of 14 Dec and the end must reach 30 Dec less it.
        Assert.True(chart.FitDateRangeIntoView(new DateTime(2026, 12, 14), new DateTime(2026, 12, 30)));
        var range = chart.GetVisibleDateRange();
        var pixel = TimeSpan.FromTicks((range.End - range.Start).Ticks / host.Canvas.Width);
        Assert.InRange(new DateTime(2026, 12, 14) - range.Start, -pixel, pixel);
        Assert.True(range.End >= new DateTime(2026, 12, 30) - pixel, $"{range.Start} - {range.End}");
    }

    /// <summary>
    /// One calendar day in pixels at the current zoom: the units between two midnights times pixels
    /// per unit.
    /// </summary>
    private static double DayWidth(ChartHost host) =>
        (host.Renderer.DateTimeToUnits(new DateTime(2026, 12, 16)) - host.Renderer.DateTimeToUnits(new DateTime(2026, 12, 15))) * host.Renderer.EffectivePixelsPerUnit;

    [Fact]
    public void DisplayZoomFactorScalesChartAndGridRowsAlike()
    {
        using var host = new ChartHost();
        var chart = host.Chart;
        var grid = host.Grid;
        // The grid row height before any zoom factor is the baseline for the 150% check.
        var gridRow = grid.Rows[0].Height;

        chart.SetZoomFactor(150);
        host.Pump();
        Assert.Equal(150, chart.ZoomFactor);
        // Grid rows scale by the same factor and are rounded, so a baseline of 22 would become 33.
        Assert.Equal((int)Math.Round(gridRow * 1.5), grid.Rows[0].Height);

        // Ctrl+Shift+wheel changes the display zoom factor rather than the time scale; one notch
        // down takes 150 to 140.
        chart.ActiveModifiers = () => Keys.Control | Keys.Shift;
        host.Mouse("MouseWheel", new Point(200, 200), MouseButtons.None, delta: -120);
        Assert.Equal(140, chart.ZoomFactor);
        // A value above the range is clamped to 300.
        chart.SetZoomFactor(1000);
        Assert.Equal(300, chart.ZoomFactor);
    }

    [Fact]
    public void ScrollsToDatesAndTasksAndKeepsGridRowsAligned()
    {
        using var host = new ChartHost();
        var chart = host.Chart;
        chart.SetZoom(ZoomLevel.Hour);
        host.Pump();

        chart.ScrollToDate(new DateTime(2026, 12, 28, 12, 0, 0));
        host.Pump();
        var range = chart.GetVisibleDateRange();
        Assert.True(range.Start < new DateTime(2026, 12, 28, 12, 0, 0) && range.End > new DateTime(2026, 12, 28, 12, 0, 0), $"{range.Start} - {range.End}");
        // After scrolling to late December in Hour zoom, task 1 lies outside the view.
        Assert.False(chart.IsTaskInView(1));

        Assert.True(chart.EnsureTaskVisible(1));
        host.Pump();
        Assert.True(chart.IsTaskInView(1));

        // Shift+wheel down scrolls the time axis right; in panning mode dragging left does the same by the distance dragged.
        var x = host.Renderer.ScrollX;
        chart.ActiveModifiers = () => Keys.Shift;
        host.Mouse("MouseWheel", new Point(300, 300), MouseButtons.None, delta: -120);
        Assert.True(host.Renderer.ScrollX > x);
        x = host.Renderer.ScrollX;
        chart.SetPanningMode(true);
        // The drag runs from x 600 to 500, 100 px left, and must move ScrollX by exactly 100.
        host.Gesture(new Point(600, 300), new Point(500, 300));
        chart.SetPanningMode(false);
        Assert.Equal(x + 100, host.Renderer.ScrollX);

        // Tall rows need the vertical scroll: two wheel notches move chart and grid down two rows together.
        chart.SetRowHeight(300);
        try
        {
            host.Pump();
            // -240 is two wheel notches of 120.
            host.Mouse("MouseWheel", new Point(300, 300), MouseButtons.None, delta: -240);
            host.Pump();
            Assert.Equal(2, chart.GetGanttGridView().FirstDisplayedScrollingRowIndex);
            // Hit-testing just below the column header finds the grid row actually drawn at the
            // top, as a check separate from the property.
            Assert.Equal(2, host.Grid.HitTest(1, host.Grid.ColumnHeadersHeight + 1).RowIndex);
            // The chart's vertical offset is rows times row height, so two rows give 2 *
            // RowHeight.
            Assert.Equal(2 * host.Renderer.RowHeight, host.Renderer.ScrollY);

            // Opening the task tree with a task selected scrolls the grid to its row, and the chart with it.
            chart.SelectTask(chart.GetTasks().Single(t => t.Id == 12));
            chart.EnableTaskTreeGridMode();
            host.Pump();
            var top = host.Grid.HitTest(1, host.Grid.ColumnHeadersHeight + 1).RowIndex;
            // Whatever row ends on top, the grid's first displayed row and the chart's ScrollY
            // divided by row height must both equal it.
            Assert.Equal((top, top * host.Renderer.RowHeight), (chart.GetGanttGridView().FirstDisplayedScrollingRowIndex, host.Renderer.ScrollY));
        }
        finally
        {
            // The row height is process-wide (GanttConstants.RowHeight): later charts must start from the default.
            chart.SetRowHeight(GanttConstants.DefaultRowHeight);
        }
    }
}
