using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Tests.Support;

namespace SyncGantt.Tests;

public class HighlightTests
{
    private static SKRect Column(float x, float height) => new(x - 1, 0, x + 2, height);

    [Fact]
    public void HighlightsAndGuidesAreDrawnWhereTheirTasksAndDatesAre()
    {
        using var host = new ChartHost();
        var tasks = host.Chart.GetTasks().ToDictionary(t => t.Id);
        var (assemble, cut) = (host.Bar(3), host.Bar(1));
        var lane = new Point(host.Canvas.Width - 20, (int)assemble.MidY);
        var plain = host.Snapshot().GetPixel(lane.X, lane.Y);

        host.Chart.ShowMovableResourceHighlight = true;
        host.Chart.MovableResourceResolver = _ => new HashSet<int> { 3 };
        Assert.True(host.Chart.PinMovableResourceHighlight([1]));
        Assert.NotEqual(plain, host.Snapshot().GetPixel(lane.X, lane.Y));
        host.Chart.ClearPinnedMovableResourceHighlight();
        Assert.Equal(plain, host.Snapshot().GetPixel(lane.X, lane.Y));

        float h = host.Canvas.Height;
        host.Chart.SetGuideLines([new GuideLine { Date = tasks[3].StartDate, Color = SKColors.Magenta, DashStyle = GuideLineDashStyle.Solid }]);
        Assert.True(ChartHost.Count(host.Snapshot(), Column(assemble.Left, h), Color.Magenta) > 100, "the guide line stands at its date");
        host.Chart.SetGuideLines([]);

        host.Chart.SetSelectionGuideLinesVisible(true);
        host.Click(ChartHost.Center(assemble));
        var shot = host.Snapshot();
        Assert.True(ChartHost.Count(shot, Column(assemble.Left, h), Color.FromArgb(0x16, 0xA3, 0x4A)) > 50, "start guide at the selected bar's start");
        Assert.True(ChartHost.Count(shot, Column(assemble.Right, h), Color.FromArgb(0xEA, 0x58, 0x0C)) > 50, "end guide at its end");
        host.Chart.SetSelectionGuideLinesVisible(false);

        tasks[1].CampaignId = tasks[2].CampaignId = "C1";
        host.Chart.SetCampaignHighlightSettings(new CampaignHighlightSettings { Enabled = true, SolidColor = SKColors.Lime });
        host.Chart.HighlightCampaign("C1");
        shot = host.Snapshot();
        Assert.True(ChartHost.Count(shot, SKRect.Inflate(cut, 6, 6), Color.Lime) > 20, "campaign band by its first task");
        Assert.Equal(0, ChartHost.Count(shot, SKRect.Inflate(assemble, 6, 6), Color.Lime));

        tasks[3].SplitGroupKey = tasks[6].SplitGroupKey = "S";
        host.Chart.SetSplitSetBorderSettings(new SplitSetBorderSettings { Enabled = true, Color = SKColors.Red });
        host.Chart.HighlightSplitSet("S");
        shot = host.Snapshot();
        Assert.True(ChartHost.Count(shot, SKRect.Inflate(assemble, 4, 4), Color.Red) > 20, "split-set border round its member");
        Assert.Equal(0, ChartHost.Count(shot, SKRect.Inflate(cut, 4, 4), Color.Red));

        tasks[5].StartDate = tasks[1].StartDate.AddHours(24);
        host.Chart.SetOverlapHighlightSettings(new OverlapHighlightSettings { Enabled = true, Color = SKColors.Blue });
        cut = host.Bar(1);
        var overlap = new SKRect(host.Bar(5).Left, cut.Top, cut.Right, cut.Bottom);
        Assert.True(ChartHost.Count(host.Snapshot(), overlap, Color.Blue) > 20, "overlap strip where the two bars overlap");
        Assert.Equal(0, ChartHost.Count(host.Snapshot(), new SKRect(cut.Left, cut.Top, overlap.Left - 1, cut.Bottom), Color.Blue));
    }
}
