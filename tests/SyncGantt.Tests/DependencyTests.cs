using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Tests.Support;

namespace SyncGantt.Tests;

public class DependencyTests
{
    private static TaskDependency? Link(ChartHost host, int pred, int succ) =>
        host.Chart.GetTaskById(succ).DependencyLinks.SingleOrDefault(l => l.PredecessorId == pred && l.SuccessorId == succ);

    [Fact]
    public void LinksAreDrawnBetweenBarsRetypedDeletedAndTheirViolationsShown()
    {
        using var host = new ChartHost();
        var chart = host.Chart;
        chart.ShowDependencyViolations = true;
        chart.UseBuiltInDeleteConfirmation = false;
        var created = new List<DependencyChangedEventArgs>();
        var conflicts = new List<DependencyConflictEventArgs>();
        chart.DependencyCreated += (_, e) => created.Add(e);
        chart.DependencyConflictsChanged += (_, e) => conflicts.Add(e);

        // Shift-drag from the A-102 weld to the A-100 inspection: a finish-to-start link the inspection (earlier) breaks.
        host.Gesture(ChartHost.Center(host.Bar(10)), ChartHost.Center(host.Bar(4)), Keys.Shift);
        var link = Link(host, 10, 4);
        Assert.NotNull(link);
        Assert.Equal(DependencyType.FS, link!.Type);
        Assert.Equal((10, 4), (Assert.Single(created).Link.PredecessorId, created[0].Link.SuccessorId));
        Assert.True(link.IsViolated);
        Assert.Contains(conflicts.Last().Result.Conflicts, c => c.Link.SuccessorId == 4);
        Assert.Contains(chart.DependencyViolationIcon, host.Renderer.TaskIconResolver!(chart.GetTaskById(4)));

        // The chain through 2 is 1→2→3→4: the weld's link into 4 is not walked from 2.
        chart.HighlightDependencyChain(2);
        Assert.Equal(new[] { (1, 2), (2, 3), (3, 4) }, host.Renderer.DependencyVisibleFilter!.OrderBy(k => k));
        chart.SetDependencyDisplayMode(DependencyDisplayMode.All);

        // Start-to-start the inspection may begin once the weld has begun: no violation, no icon.
        Assert.True(chart.ChangePrecedenceType(10, 4, DependencyType.SS));
        Assert.Equal(DependencyType.SS, Link(host, 10, 4)!.Type);
        Assert.False(Link(host, 10, 4)!.IsViolated);
        Assert.Null(host.Renderer.TaskIconResolver!(chart.GetTaskById(4)));

        // In link mode a plain drag links the bars.
        chart.SetLinkMode(true);
        host.Gesture(ChartHost.Center(host.Bar(5)), ChartHost.Center(host.Bar(8)));
        chart.SetLinkMode(false);
        Assert.NotNull(Link(host, 5, 8));

        // Clicking a link selects it and Delete removes it from both ends.
        host.Click(host.LinkAt(10, 4));
        host.Key(Keys.Delete);
        Assert.Null(Link(host, 10, 4));
        Assert.DoesNotContain(chart.GetTaskById(10).DependencyLinks, l => l.SuccessorId == 4);
        Assert.NotNull(chart.GetTaskById(4));
    }
}
