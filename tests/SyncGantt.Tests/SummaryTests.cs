/*
 * Checks that a summary task follows its children, through a chart move, a bulk edit and a delete.
 * Its expand state can be toggled from the chart glyph and from the task tree grid's glyph, and
 * the canvas and grid rows follow it. A second test drives TaskHierarchyService and
 * TaskRollupService directly on a hand-built tree with self-parented, orphaned and cyclic tasks.
 */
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
        // Keyed by id so the assertions below can read tasks 20 to 23 and see each update made in
        // place.
        var tasks = host.Chart.GetTasks().ToDictionary(t => t.Id);
        var end = tasks[23].EndDate;
        Assert.True(host.Chart.MoveTask(tasks[23], MoveUnit.Day, 3));
        Assert.True(tasks[23].EndDate > end, "the last child moved later");
        // Summary 20 spans its children: its end tracks the moved last child 23, while its start
        // stays on the first child 21.
        Assert.Equal(tasks[23].EndDate, tasks[20].EndDate);
        Assert.Equal(tasks[21].StartDate, tasks[20].StartDate);

        // ExpandToggleBounds holds the chart glyph's rectangle per summary id, as the last paint
        // laid it out.
        host.Click(ChartHost.Center(host.Renderer.ExpandToggleBounds[20]));
        Assert.False(host.Chart.IsTaskExpanded(20));
        host.Pump();
        Assert.False(host.Renderer.TryGetTaskBounds(21, out _), "a collapsed summary hides its children's bars");

        host.Chart.EnableTaskTreeGridMode();
        var grid = host.Grid;
        var row = grid.Rows.Cast<DataGridViewRow>().Single(r => r.DataBoundItem == tasks[20]);
        Assert.DoesNotContain(grid.Rows.Cast<DataGridViewRow>(), r => r.DataBoundItem == tasks[21]);
        // The tree glyph is drawn inside the Name cell, so that column's index is found through
        // its bound property.
        var name = grid.Columns.Cast<DataGridViewColumn>().Single(c => c.DataPropertyName == "Name").Index;
        var cell = grid.GetCellDisplayRectangle(name, row.Index, false);
        // The glyph moves right with HierarchyDepth, so the cell rectangle alone does not locate
        // it.
        var glyph = TaskTreeGridLayout.GetGlyphBounds(cell, tasks[20].HierarchyDepth);
        // Sent to the grid, not the canvas; the point lies 4 pixels inside the glyph's corner.
        host.Mouse("MouseDown", new Point(glyph.X + 4, glyph.Y + 4), target: grid);
        host.Mouse("MouseUp", new Point(glyph.X + 4, glyph.Y + 4), target: grid);
        host.Pump();
        Assert.True(host.Chart.IsTaskExpanded(20));
        Assert.Contains(grid.Rows.Cast<DataGridViewRow>(), r => r.DataBoundItem == tasks[23]);
        Assert.True(host.Renderer.TryGetTaskBounds(23, out _));

        // Bulk edits and deletes roll the summary up as a move does.
        host.Chart.ApplyToTasks([23], t => (t.StartDate, t.EndDate) = (t.StartDate.AddDays(2), t.EndDate.AddDays(2)));
        Assert.Equal(tasks[23].EndDate, tasks[20].EndDate);
        host.Chart.DeleteTasksByIds([21]);
        // After 21 is deleted, the summary's start follows 22, now its earliest child.
        Assert.Equal(tasks[22].StartDate, tasks[20].StartDate);
    }

    [Fact]
    public void NestedSummariesRollUpDeepestFirstAndCollapseHidesEveryDescendant()
    {
        // Nesting comes from SubTasks; ParentId is set only for the loose tasks 5 to 8.
        GanttTask Task(int id, int? parent, int startDay, int endDay) =>
            new() { Id = id, Name = $"T{id}", ParentId = parent, StartDate = new DateTime(2026, 12, startDay), EndDate = new DateTime(2026, 12, endDay) };
        var leaf = Task(4, null, 3, 9);
        var inner = Task(2, null, 1, 2);
        inner.SubTasks.Add(Task(3, null, 1, 2));
        inner.SubTasks.Add(leaf);
        var top = Task(1, null, 5, 6);
        top.SubTasks.Add(inner);
        // Task 5 names itself as parent, 6 names an id that does not exist, and 7 and 8 name each
        // other.
        var tasks = new List<GanttTask> { top, Task(5, 5, 1, 2), Task(6, 99, 1, 2), Task(7, 8, 1, 2), Task(8, 7, 1, 2) };
        var hierarchy = new TaskHierarchyService();
        hierarchy.Flatten(tasks);
        hierarchy.RefreshHierarchyMetadata(tasks);
        // The top-level order is kept, and the nested tasks 2, 3 and 4 are placed after it.
        Assert.Equal([1, 5, 6, 7, 8, 2, 3, 4], tasks.Select(t => t.Id));
        // 7 and 8 both count as summaries because each names the other as parent, while the
        // self-parented 5 does not.
        Assert.Equal([true, false, false, true, true, true, false, false], tasks.Select(t => t.IsSummary));
        Assert.Equal([0, 1, 2], new[] { top, inner, leaf }.Select(t => t.HierarchyDepth));
        // The self-parented 5 and the orphaned 6 stay at depth 0.
        Assert.Equal([0, 0], new[] { tasks[1], tasks[2] }.Select(t => t.HierarchyDepth));

        new TaskRollupService().RollupAll(tasks);
        // Inner takes its children's span: 3 runs from day 1 to 2 and 4 from day 3 to 9, giving
        // day 1 to 9.
        Assert.Equal((new DateTime(2026, 12, 1), new DateTime(2026, 12, 9)), (inner.StartDate, inner.EndDate));
        // Top gets day 1 to 9, not inner's original day 1 to 2, which shows inner was rolled up
        // before top.
        Assert.Equal((new DateTime(2026, 12, 1), new DateTime(2026, 12, 9)), (top.StartDate, top.EndDate));

        // With nothing collapsed, each parent is followed by its descendants, so 2, 3 and 4 come
        // right after 1.
        Assert.Equal([1, 2, 3, 4, 5, 6, 7, 8], hierarchy.GetVisibleTasks(tasks, new HashSet<int>()).Select(t => t.Id));
        Assert.Equal([1, 2, 5, 6, 7, 8], hierarchy.GetVisibleTasks(tasks, new HashSet<int> { 2 }).Select(t => t.Id));
        // Collapsing 1 hides both levels beneath it, not only inner.
        Assert.Equal([1, 5, 6, 7, 8], hierarchy.GetVisibleTasks(tasks, new HashSet<int> { 1 }).Select(t => t.Id));
    }
}
