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
        host.Mouse("MouseDown", ChartHost.Center(steel), target: legend);
        host.Mouse("MouseUp", ChartHost.Center(steel), target: legend);
        Assert.Equal(["ST"], host.Chart.GetAuxChartHiddenSeriesCodes(AuxChartMode.InventoryTrend));
        Assert.DoesNotContain("Steel", Tip());
        Assert.Contains("Bolts", Tip());

        AuxChartClickedEventArgs? clicked = null;
        host.Chart.AuxChartClicked += (_, e) => clicked = e;
        host.Mouse("MouseDown", new Point((int)cut.MidX, 20), target: ChartHost.Field<Control>(aux, "AuxCanvas"));
        Assert.Equal(AuxChartMode.InventoryTrend, clicked!.Mode);
        Assert.InRange(clicked.ClickedTime!.Value, first.StartDate, first.EndDate);
    }
}
