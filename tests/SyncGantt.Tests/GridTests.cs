/*
 * Drives the grid's header filters through their popups with simulated mouse input, checking both
 * the rows left and the lanes the chart still draws. It then covers clearing filters from the
 * header menu, the view's resource filter, and sorting by header click, which reorders the chart
 * lanes. It also checks that editing a colour rule repaints a cell and that tree mode lists the
 * tasks.
 */
using SyncGantt.Controls;
using SyncGantt.Models;
using SyncGantt.Services.CellColoringSystem;
using SyncGantt.Tests.Support;

namespace SyncGantt.Tests;

public class GridTests
{
    [Fact]
    public void HeaderFiltersSortAndColourRulesActOnTheResourceRowsAndTheTreeModeListsTasks()
    {
        using var host = new ChartHost();
        var grid = host.Grid;
        // A popup opens only after the full down, up and click sequence on the header's filter
        // button, followed by a pump.
        FilterPopupControl Popup(int column)
        {
            host.Mouse("MouseDown", host.Header(column, l => l.ButtonBounds), target: grid);
            host.Mouse("MouseUp", host.Header(column, l => l.ButtonBounds), target: grid);
            host.Mouse("MouseClick", host.Header(column, l => l.ButtonBounds), target: grid);
            host.Pump();
            return host.Form.Controls.OfType<FilterPopupControl>().Single();
        }

        var list = ChartHost.Field<CheckedListBox>(Popup(1), "filterCheckedListBox");
        list.SetItemChecked(list.Items.Cast<object>().ToList().FindIndex(i => i.ToString() == "Quality"), false);
        Assert.True(host.WaitFor(() => host.GridRows().Length == 4), string.Join(",", host.GridRows()));
        // Unchecking Quality removes its row, and the chart then has no bounds for task 4.
        Assert.False(host.Renderer.TryGetTaskBounds(4, out _), "the chart drops the filtered-out lane");

        var popup = Popup(0);
        var condition = ChartHost.Field<ComboBox>(popup, "conditionComboBox");
        condition.SelectedIndex = Enumerable.Range(0, condition.Items.Count).First(i => condition.Items[i].ToString() == "끝");
        var value = ChartHost.Field<TextBox>(popup, "searchValueTextBox");
        // OnEnter is raised before the text changes, as when the user focuses the box.
        ChartHost.Invoke(value, "OnEnter", EventArgs.Empty);
        value.Text = "line";
        // Rows update after the text change rather than at once, so the check waits for them.
        Assert.True(host.WaitFor(() => host.GridRows().Length == 3), string.Join(",", host.GridRows()));
        Assert.Equal(["Cutting line", "Welding line", "Assembly line"], host.GridRows());

        // A right click on a header opens its menu, whose item clears every filter.
        host.Mouse("MouseClick", host.Header(0, l => l.TitleBounds), MouseButtons.Right, target: grid);
        var menu = grid.Columns[0].HeaderCell.ContextMenuStrip!;
        Assert.True(menu.Visible);
        // The first item of the header menu clears every filter, bringing back all five rows.
        menu.Items[0].PerformClick();
        Assert.Equal(5, host.GridRows().Length);
        // A first filter that matches no row leaves no bar on the chart.
        popup = Popup(0);
        popup.SetInitialFocus();
        ChartHost.Field<TextBox>(popup, "searchValueTextBox").Text = "zzz";
        Assert.True(host.WaitFor(() => host.GridRows().Length == 0), string.Join(",", host.GridRows()));
        host.Pump();
        Assert.DoesNotContain(host.Chart.GetTasks(), t => host.Renderer.TryGetTaskBounds(t.Id, out _));
        host.Chart.GetGanttGridView().ClearAllFilters();
        var view = host.Chart.GetGanttGridView();
        view.ApplyResourceFilter([2, 1]);
        Assert.Equal((true, "리소스 필터 활성"), (view.HasResourceFilter, view.GetResourceFilterStatus()));
        // The ids are returned sorted even though they were applied as 2, 1.
        Assert.Equal([1, 2], view.GetActiveResourceFilter());
        view.RemoveResourceFilter();
        Assert.Empty(view.GetActiveResourceFilter());

        host.Mouse("MouseClick", host.Header(0, l => l.TitleBounds), target: grid);
        host.Pump();
        // A left click on the title sorts the rows by name, ascending.
        Assert.Equal(["Assembly line", "Cutting line", "Maintenance crew", "QC inspector", "Welding line"], host.GridRows());
        Assert.True(host.Bar(3).Top < host.Bar(1).Top, "the chart lanes follow the sorted rows");

        var rule = host.Chart.GetGanttGridView().ColorRuleManager.CreateRule();
        var repainted = false;
        grid.Invalidated += (_, _) => repainted = true;
        (rule.ColumnName, rule.Operator, rule.Value, rule.BackgroundColor) = ("Department", ComparisonOperator.Equals, "Quality", Color.Khaki);
        // Setting properties on a rule already held by the manager repaints the grid without a
        // separate apply call.
        Assert.True(repainted, "a rule edited through the rule list repaints the grid");
        var shot = host.Snapshot(grid);
        var qc = grid.GetCellDisplayRectangle(1, 3, false);
        var cut = grid.GetCellDisplayRectangle(1, 1, false);
        // In sorted order row 3 is QC inspector, whose department cell takes khaki, while Cutting
        // line in row 1 does not.
        Assert.Equal(Color.Khaki.ToArgb(), shot.GetPixel(qc.Right - 4, qc.Top + 4).ToArgb());
        Assert.NotEqual(Color.Khaki.ToArgb(), shot.GetPixel(cut.Right - 4, cut.Top + 4).ToArgb());

        host.Chart.EnableTaskTreeGridMode();
        // Both sides are sorted before comparing, so the row order in tree mode does not matter.
        Assert.Equal(host.Chart.GetTasks().Select(t => t.Name).OrderBy(n => n), host.GridRows().OrderBy(n => n));
    }
}
