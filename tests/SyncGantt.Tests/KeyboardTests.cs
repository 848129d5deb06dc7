using SyncGantt.Controls;
using SyncGantt.Models;
using SyncGantt.Tests.Support;

namespace SyncGantt.Tests;

public class KeyboardTests
{
    [Fact]
    public void EscCancelsAResizeDeleteRemovesTheTaskOrBreakAndReadOnlyBlocksIt()
    {
        using var host = new ChartHost();
        host.Chart.UseBuiltInDeleteConfirmation = false;
        var tasks = host.Chart.GetTasks().ToDictionary(t => t.Id);
        var resize = ChartHost.Field<TaskResizeHandler>(host.Chart, "_taskResizeHandler");
        var last = tasks.Values.Where(t => t.AssignedResourceIds.Contains(3)).OrderBy(t => t.EndDate).Last();
        var (end, bar) = (last.EndDate, host.Bar(last.Id));
        var edge = new Point((int)bar.Right - 1, (int)bar.MidY);
        host.Gesture(edge, new Point(edge.X + 40, edge.Y), release: false);
        Assert.True(resize.IsResizing, "the resize is under way");
        host.Key(Keys.Escape);
        Assert.False(resize.IsResizing);
        host.Mouse("MouseUp", new Point(edge.X + 40, edge.Y));
        Assert.Equal(end, last.EndDate);

        host.Chart.IsReadOnly = true;
        host.Key(Keys.Control | Keys.A);
        host.Key(Keys.Delete);
        Assert.Equal(tasks.Count, host.Chart.GetTasks().Count());
        host.Chart.IsReadOnly = false;
        host.Click(ChartHost.Center(host.Bar(4)));
        host.Key(Keys.Delete);
        Assert.Equal(tasks.Keys.Where(id => id != 4), host.Chart.GetTasks().Select(t => t.Id));

        host.Chart.IsBreakEditMode = true;
        host.Chart.SetResourceBreaks(1, [new WorkBreak(tasks[1].StartDate, tasks[1].EndDate)]);
        host.Click(ChartHost.Center(host.Bar(1)));
        Assert.NotNull(host.Chart.SelectedBreak);
        host.Key(Keys.Delete);
        Assert.Empty(host.Chart.GetResourceBreaks(1));
        Assert.Contains(host.Chart.GetTasks(), t => t.Id == 1);
    }
}
