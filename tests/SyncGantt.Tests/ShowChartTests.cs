using SyncGantt.Tests.Support;

namespace SyncGantt.Tests;

public class ShowChartTests
{
    [Fact]
    public void SampleSnapshotShowsResourcesBarsAndLinks()
    {
        using var host = new ChartHost();

        Assert.Equal(5, host.Chart.GetResources().Count());
        Assert.Equal(5, host.Grid.Rows.Count);
        var cut = host.Bar(1);
        var weld = host.Bar(2);
        Assert.True(weld.Top > cut.Top, "the welding line's bar lies in the row under the cutting line's");
        Assert.True(weld.Left >= cut.Right - 1, "the successor starts where its predecessor ends");
        Assert.Equal(30, Assert.Single(host.Chart.UnassignedParking.Parked).Task.Id);
    }
}
