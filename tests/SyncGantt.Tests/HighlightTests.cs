/*
 * Checks the chart's overlays by counting coloured pixels in snapshots near the bars involved. The
 * overlays are movable-resource lane highlights, guide lines at dates and at the selected bar's
 * ends, campaign bands, split-set borders and overlap strips. A second test calls the overlap
 * calculator and the movable-set combiner directly, with hour offsets worked by hand.
 */
using SkiaSharp;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Services;
using SyncGantt.Tests.Support;

namespace SyncGantt.Tests;

public class HighlightTests
{
    /// <summary>
    /// A three-pixel-wide strip covering the full height around x, used to count a vertical guide's
    /// pixels.
    /// </summary>
    private static SKRect Column(float x, float height) => new(x - 1, 0, x + 2, height);

    [Fact]
    public void HighlightsAndGuidesAreDrawnWhereTheirTasksAndDatesAre()
    {
        using var host = new ChartHost();
        var tasks = host.Chart.GetTasks().ToDictionary(t => t.Id);
        var (assemble, cut) = (host.Bar(3), host.Bar(1));
        // Samples near the right edge of the assembly lane, away from its bar.
        var lane = new Point(host.Canvas.Width - 20, (int)assemble.MidY);
        var plain = host.Snapshot().GetPixel(lane.X, lane.Y);

        host.Chart.ShowMovableResourceHighlight = true;
        host.Chart.MovableResourceResolver = _ => new HashSet<int> { 3 };
        // The resolver reports resource 3 as movable for any task, so pinning task 1 tints that
        // lane until it is cleared.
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
        // Selecting a bar draws a green guide at its start and an orange guide at its end.
        Assert.True(ChartHost.Count(shot, Column(assemble.Left, h), Color.FromArgb(0x16, 0xA3, 0x4A)) > 50, "start guide at the selected bar's start");
        Assert.True(ChartHost.Count(shot, Column(assemble.Right, h), Color.FromArgb(0xEA, 0x58, 0x0C)) > 50, "end guide at its end");
        host.Chart.SetSelectionGuideLinesVisible(false);

        tasks[1].CampaignId = tasks[2].CampaignId = "C1";
        host.Chart.SetCampaignHighlightSettings(new CampaignHighlightSettings { Enabled = true, SolidColor = SKColors.Lime });
        host.Chart.HighlightCampaign("C1");
        shot = host.Snapshot();
        // Tasks 1 and 2 share campaign C1, so a band surrounds the cut bar, while the assembly bar
        // is outside C1.
        Assert.True(ChartHost.Count(shot, SKRect.Inflate(cut, 6, 6), Color.Lime) > 20, "campaign band by its first task");
        Assert.Equal(0, ChartHost.Count(shot, SKRect.Inflate(assemble, 6, 6), Color.Lime));

        tasks[3].SplitGroupKey = tasks[6].SplitGroupKey = "S";
        host.Chart.SetSplitSetBorderSettings(new SplitSetBorderSettings { Enabled = true, Color = SKColors.Red });
        host.Chart.HighlightSplitSet("S");
        shot = host.Snapshot();
        // Split set "S" joins tasks 3 and 6, so a border surrounds task 3 and none surrounds task
        // 1.
        Assert.True(ChartHost.Count(shot, SKRect.Inflate(assemble, 4, 4), Color.Red) > 20, "split-set border round its member");
        Assert.Equal(0, ChartHost.Count(shot, SKRect.Inflate(cut, 4, 4), Color.Red));

        // Starting task 5 a day after task 1 makes it overlap task 1 in the same lane, and blue
        // appears only between task 5's left edge and task 1's right edge.
        tasks[5].StartDate = tasks[1].StartDate.AddHours(24);
        host.Chart.SetOverlapHighlightSettings(new OverlapHighlightSettings { Enabled = true, Color = SKColors.Blue });
        cut = host.Bar(1);
        var overlap = new SKRect(host.Bar(5).Left, cut.Top, cut.Right, cut.Bottom);
        Assert.True(ChartHost.Count(host.Snapshot(), overlap, Color.Blue) > 20, "overlap strip where the two bars overlap");
        Assert.Equal(0, ChartHost.Count(host.Snapshot(), new SKRect(cut.Left, cut.Top, overlap.Left - 1, cut.Bottom), Color.Blue));
    }

    [Fact]
    public void OverlapIsWhatExceedsTheRowQuantityAndMovableSetsCombineByMode()
    {
        GanttTask Bar(int id, int from, int to) => new() { Id = id, StartDate = DateTime.Today.AddHours(from), EndDate = DateTime.Today.AddHours(to) };
        var row = new List<GanttTask> { Bar(1, 0, 10), Bar(2, 5, 15), Bar(3, 10, 20), Bar(4, 30, 40), Bar(5, 35, 35) };
        var spans = new List<OverlapSpan>();
        var calculator = new RowOverlapIntervalCalculator();
        calculator.Compute(row, spans);
        // With one allowed bar, 1 and 2 overlap over 5-10, and 2 and 3 overlap over 10-15; 1
        // ending at 10 does not clash with 3 starting there. Each span covers all of a task's
        // overlapping time, so task 2 gets 5-15, while bar 4 and the zero-length bar 5 yield
        // nothing.
        Assert.Equal([(1, 5, 10), (2, 5, 15), (3, 10, 15)], spans.Select(s => (s.TaskId, (int)(s.Start - DateTime.Today).TotalHours, (int)(s.End - DateTime.Today).TotalHours)));
        calculator.Compute(row, spans, quantity: 2);
        // At most two bars run at any moment, so with quantity 2 nothing exceeds the row.
        Assert.Empty(spans);

        ISet<int>? any = null;
        ISet<int> ab = new HashSet<int> { 1, 2 }, bc = new HashSet<int> { 2, 3 };
        Assert.Equal([1, 2, 3], MovableResourceSetCombiner.Combine([ab, bc], MovableResourceSetCombineMode.Union)!.OrderBy(i => i));
        // A null set stands for any resource: it makes a union null, but an intersection skips it
        // and leaves {2}.
        Assert.Null(MovableResourceSetCombiner.Combine([ab, any], MovableResourceSetCombineMode.Union));
        Assert.Equal([2], MovableResourceSetCombiner.Combine([ab, any, bc], MovableResourceSetCombineMode.Intersect));
        // Intersecting no sets gives null.
        Assert.Null(MovableResourceSetCombiner.Combine([], MovableResourceSetCombineMode.Intersect));
        // Combine leaves its input sets unchanged.
        Assert.Equal([1, 2], ab.OrderBy(i => i));
    }
}
