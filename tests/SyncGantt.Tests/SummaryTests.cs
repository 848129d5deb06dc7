using SyncGantt.Models;
using SyncGantt.Services;
using SyncGantt.Tests.Support;

namespace SyncGantt.Tests;

public class SummaryTests
{
    [Fact]
    public void SummaryRollsUpItsChildAndCollapsesFromTheChartGlyphAndTheGridGlyph()
    {
        using var host = new ChartHost();
        var tasks = host.Chart.GetTasks().ToDictionary(t => t.Id);
        var end = tasks[23].EndDate;
        Assert.True(host.Chart.MoveTask(tasks[23], MoveUnit.Day, 3));
        Assert.True(tasks[23].EndDate > end, "the last child moved later");
        Assert.Equal(tasks[23].EndDate, tasks[20].EndDate);
        Assert.Equal(tasks[21].StartDate, tasks[20].StartDate);

        host.Click(ChartHost.Center(host.Renderer.ExpandToggleBounds[20]));
        Assert.False(host.Chart.IsTaskExpanded(20));
        host.Pump();
        Assert.False(host.Renderer.TryGetTaskBounds(21, out _), "a collapsed summary hides its children's bars");

        host.Chart.EnableTaskTreeGridMode();
        var grid = host.Grid;
        var row = grid.Rows.Cast<DataGridViewRow>().Single(r => r.DataBoundItem == tasks[20]);
        Assert.DoesNotContain(grid.Rows.Cast<DataGridViewRow>(), r => r.DataBoundItem == tasks[21]);
        var name = grid.Columns.Cast<DataGridViewColumn>().Single(c => c.DataPropertyName == "Name").Index;
        var cell = grid.GetCellDisplayRectangle(name, row.Index, false);
        var glyph = TaskTreeGridLayout.GetGlyphBounds(cell, tasks[20].HierarchyDepth);
        host.Mouse("MouseDown", new Point(glyph.X + 4, glyph.Y + 4), target: grid);
        host.Mouse("MouseUp", new Point(glyph.X + 4, glyph.Y + 4), target: grid);
        host.Pump();
        Assert.True(host.Chart.IsTaskExpanded(20));
        Assert.Contains(grid.Rows.Cast<DataGridViewRow>(), r => r.DataBoundItem == tasks[23]);
        Assert.True(host.Renderer.TryGetTaskBounds(23, out _));
    }
}
