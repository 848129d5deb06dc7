using SkiaSharp;
using SyncGantt.Components;
using SyncGantt.Controls;
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Tests.Support;

namespace SyncGantt.Tests;

public class AuxChartTests
{
    [Fact]
    public void EachRendererAndModeShowsItsDataUnderTheBarAndClicksGiveTheTime()
    {
        using var host = new ChartHost();
        var aux = host.ShowAux();
        var cut = host.Bar(1);
        var first = host.Chart.GetTasks().Single(t => t.Id == 1);
        var day = first.StartDate.Date;
        // Pumps messages and presents a frame before each read, so the tooltip reflects the
        // renderer and data just set. It is read at the middle of the cutting bar, which puts
        // every check at a time inside task 1.
        string Tip()
        {
            host.Pump();
            aux.PresentFrameNow();
            var x = (int)cut.MidX;
            return aux.ActiveRenderer!.GetTooltipText(x, 10, aux.CurrentSyncState, 0) ?? "";
        }

        host.Chart.SetAuxChartRenderer(new ResourceHistogramRenderer());
        Assert.StartsWith("Cutting line", Tip());
        host.Chart.SetAuxChartRenderer(new ResourceUsageGridRenderer(), AuxChartMode.ResourceUsageGrid);
        Assert.Contains("부하율", Tip());
        foreach (var task in host.Chart.GetTasks())
        {
            task.EffortHours = 8;
        }

        host.Chart.SetAuxChartRenderer(new SCurveRenderer(), AuxChartMode.SCurve);
        Assert.Contains("계획", Tip());

        host.Chart.SetAuxChartRenderer(new SubResourceHistogramRenderer(), AuxChartMode.SubResourceHistogram);
        host.Chart.LoadSubResourceUsage([new SubResource { Code = "CR", Name = "Crane", Capacity = 4 }],
            [new SubResourceUsagePoint { Time = day, SubResourceCode = "CR", Quantity = 3 }]);
        Assert.Contains("Crane: 사용 3 / 용량 4", Tip());

        host.Chart.SetAuxChartRenderer(new HumanResourceHistogramRenderer(), AuxChartMode.HumanResourceHistogram);
        host.Chart.LoadHumanResourceUsage([new HumanResource { Code = "WD", Name = "Welders", Capacity = 5 }],
            [new HumanResourceUsagePoint { Time = day, HumanResourceCode = "WD", Quantity = 2 }]);
        Assert.Contains("Welders: 투입 2", Tip());

        host.Chart.SetAuxChartRenderer(new InventoryTrendRenderer(), AuxChartMode.InventoryTrend);
        host.Chart.LoadInventoryTrend([new InventoryItem { ItemCode = "ST", ItemName = "Steel" }, new InventoryItem { ItemCode = "BL", ItemName = "Bolts" }],
            [new InventoryTrendPoint { Time = day, ItemCode = "ST", Quantity = 40 },
             new InventoryTrendPoint { Time = day, ItemCode = "BL", Quantity = 900 }]);
        Assert.Contains("Steel: 재고 40", Tip());
        Assert.Contains("Bolts: 재고 900", Tip());

        // A click on the legend's Steel row hides that series; a click on the chart reports the time under it.
        var legend = ChartHost.Field<Control>(ChartHost.Field<object>(ChartHost.Field<object>(host.Chart, "_auxHost"), "_legendPanel"), "_canvas");
        legend.Refresh();
        var steel = ChartHost.Field<List<(SKRect Rect, string Code)>>(legend.Parent, "_seriesHitRegions").Single(r => r.Code == "ST").Rect;
        // Down and up are both sent, a full click, before the hidden codes are checked.
        host.Mouse("MouseDown", ChartHost.Center(steel), target: legend);
        host.Mouse("MouseUp", ChartHost.Center(steel), target: legend);
        Assert.Equal(["ST"], host.Chart.GetAuxChartHiddenSeriesCodes(AuxChartMode.InventoryTrend));
        Assert.DoesNotContain("Steel", Tip());
        Assert.Contains("Bolts", Tip());

        AuxChartClickedEventArgs? clicked = null;
        host.Chart.AuxChartClicked += (_, e) => clicked = e;
        // The x is the bar's middle, so the reported time must fall within task 1's start and end.
        host.Mouse("MouseDown", new Point((int)cut.MidX, 20), target: ChartHost.Field<Control>(aux, "AuxCanvas"));
        Assert.Equal(AuxChartMode.InventoryTrend, clicked!.Mode);
        Assert.InRange(clicked.ClickedTime!.Value, first.StartDate, first.EndDate);
    }

    [Fact]
    public void StepSeriesCarriesLevelsForwardMergesEqualStepsAndFlagsOverload()
    {
        var day = new DateTime(2026, 12, 14);
        (DateTime, double) At(int hour, double v) => (day.AddHours(hour), v);
        // Value 1 from 07:00 carries into the window at 08:00. The 09:00 capacity of 2 also covers
        // 08:00-09:00, and nothing changes at 09:00, so 08-10 is one step. -2 at 12:00 shows as 0.
        // 3 over 2 and 6 over 5 are the overloads.
        var steps = StepSeriesBuilder.Build([At(7, 1), At(10, 3), At(12, -2), At(14, 6)], [At(9, 2), At(11, 5)], 99, day.AddHours(8), day.AddHours(16));
        Assert.Equal([(8, 10, 1d, 2d, false), (10, 11, 3d, 2d, true), (11, 12, 3d, 5d, false), (12, 14, 0d, 5d, false), (14, 16, 6d, 5d, true)],
            steps.Select(s => (s.PeriodStart.Hour, s.PeriodEnd.Hour, s.Value, s.Capacity, s.IsOverloaded)));
        // With no capacity points, the default of 99 covers the whole window.
        Assert.Equal([(8, 16, 1d, 99d)], StepSeriesBuilder.Build([At(7, 1)], [], 99, day.AddHours(8), day.AddHours(16)).Select(s => (s.PeriodStart.Hour, s.PeriodEnd.Hour, s.Value, s.Capacity)));
        // A window that starts where it ends yields no steps.
        Assert.Empty(StepSeriesBuilder.Build([At(7, 1)], [], 99, day.AddHours(8), day.AddHours(8)));

        var visibility = new AuxChartSeriesVisibility();
        Assert.True(visibility.Toggle(AuxChartMode.InventoryTrend, "ST"));
        Assert.True(visibility.SetHidden(AuxChartMode.InventoryTrend, "BL", true));
        Assert.False(visibility.Toggle(AuxChartMode.InventoryTrend, "ST"));
        Assert.True(visibility.SetHidden(AuxChartMode.InventoryTrend, "ST", true));
        // BL is not in the list, so it is the one code pruned.
        Assert.Equal(1, visibility.PruneMissing(AuxChartMode.InventoryTrend, ["ST"]));
        Assert.Equal(["ST"], visibility.HiddenCodes(AuxChartMode.InventoryTrend));
        Assert.Empty(visibility.HiddenCodes(AuxChartMode.SubResourceHistogram));
        // The plain resource histogram offers no per-series toggle.
        Assert.False(AuxChartSeriesVisibility.SupportsSeriesToggle(AuxChartMode.ResourceHistogram));
    }
}
