using SyncGantt.Models;
using SyncGantt.Tests.Support;

namespace SyncGantt.Tests;

public class ViewTests
{
    [Fact]
    public void TimeScaleZoomsByWheelStepsLevelAndFit()
    {
        using var host = new ChartHost();
        var chart = host.Chart;
        var ppu = chart.GetPixelsPerUnit();

        var at = ChartHost.Center(host.Bar(2));
        var underMouse = host.Renderer.UnitsToDateTime((host.Renderer.ScrollX + at.X) / (double)host.Renderer.EffectivePixelsPerUnit);
        chart.ActiveModifiers = () => Keys.Control;
        host.Mouse("MouseWheel", at, MouseButtons.None, delta: 120);
        host.Pump();
        Assert.True(chart.GetPixelsPerUnit() > ppu, "Ctrl+wheel up widens the unit");
        var stillUnder = host.Renderer.UnitsToDateTime((host.Renderer.ScrollX + at.X) / (double)host.Renderer.EffectivePixelsPerUnit);
        Assert.True(Math.Abs((stillUnder - underMouse).TotalHours) < 2, $"the time under the mouse stays put: {underMouse} -> {stillUnder}");

        chart.ActiveModifiers = () => Keys.None;
        var wider = chart.GetPixelsPerUnit();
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

        Assert.True(chart.FitDateRangeIntoView(new DateTime(2026, 12, 14), new DateTime(2026, 12, 30)));
        var range = chart.GetVisibleDateRange();
        var pixel = TimeSpan.FromTicks((range.End - range.Start).Ticks / host.Canvas.Width);
        Assert.InRange(new DateTime(2026, 12, 14) - range.Start, -pixel, pixel);
        Assert.True(range.End >= new DateTime(2026, 12, 30) - pixel, $"{range.Start} - {range.End}");
    }

    private static double DayWidth(ChartHost host) =>
        (host.Renderer.DateTimeToUnits(new DateTime(2026, 12, 16)) - host.Renderer.DateTimeToUnits(new DateTime(2026, 12, 15))) * host.Renderer.EffectivePixelsPerUnit;

    [Fact]
    public void DisplayZoomFactorScalesChartAndGridRowsAlike()
    {
        using var host = new ChartHost();
        var chart = host.Chart;
        var grid = ChartHost.Field<DataGridView>(chart.GetGanttGridView(), "dataGridView1");
        var gridRow = grid.Rows[0].Height;
        var bar = host.Bar(1);

        chart.SetZoomFactor(150);
        host.Pump();
        Assert.Equal(150, chart.ZoomFactor);
        Assert.Equal((int)Math.Round(gridRow * 1.5), grid.Rows[0].Height);

        chart.ActiveModifiers = () => Keys.Control | Keys.Shift;
        host.Mouse("MouseWheel", new Point(200, 200), MouseButtons.None, delta: -120);
        Assert.Equal(140, chart.ZoomFactor);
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
        Assert.False(chart.IsTaskInView(1));

        Assert.True(chart.EnsureTaskVisible(1));
        host.Pump();
        Assert.True(chart.IsTaskInView(1));

        chart.SetRowHeight(300);
        host.Pump();
        var grid = chart.GetGanttGridView();
        chart.ActiveModifiers = () => Keys.None;
        host.Mouse("MouseWheel", new Point(300, 300), MouseButtons.None, delta: -240);
        host.Pump();
        Assert.Equal(2, grid.FirstDisplayedScrollingRowIndex);
        Assert.Equal(2 * host.Renderer.RowHeight, host.Renderer.ScrollY);
    }
}
