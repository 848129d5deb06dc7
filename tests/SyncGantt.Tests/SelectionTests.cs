/*
 * Checks that selection stays in step between the chart and its grid. The first test covers click,
 * Ctrl+click toggling, a rubber-band sweep, both grid modes (resource rows and task tree) and
 * Ctrl+click on a grid row. The second walks the rows with arrow keys and Tab, then tests
 * select-all and Escape.
 */
using System.Reflection;
using SyncGantt.Models;
using SyncGantt.Tests.Support;

namespace SyncGantt.Tests;

public class SelectionTests
{
    /// <summary>
    /// Ids are sorted so the checks do not depend on selection order.
    /// </summary>
    private static int[] Selected(ChartHost host) => host.Chart.GetSelectedTaskIds().OrderBy(id => id).ToArray();

    /// <summary>
    /// Grid rows are bound to resources in the default view and to tasks in task-tree mode, so the
    /// id comes from whichever item is bound.
    /// </summary>
    private static int[] GridSelection(ChartHost host) =>
        host.Chart.GetGanttGridView().SelectedRows.Cast<DataGridViewRow>()
            .Select(r => r.DataBoundItem is Resource res ? res.Id : ((GanttTask)r.DataBoundItem).Id).OrderBy(id => id).ToArray();

    [Fact]
    public void ClickModifierClickAndRubberBandSelectAndSyncTheGrid()
    {
        using var host = new ChartHost();
        var events = new List<TaskSelectionChangedEventArgs>();
        host.Chart.TaskSelectionChanged += (_, e) => events.Add(e);

        host.Click(ChartHost.Center(host.Bar(1)));
        Assert.Equal(new[] { 1 }, Selected(host));
        Assert.Equal(new[] { 1 }, GridSelection(host));
        // The first click raises exactly one selection event, and it holds task 1.
        Assert.Contains(1, Assert.Single(events).SelectedTaskIds);

        // Overriding ActiveModifiers makes the chart see Ctrl on each click without a real
        // keyboard.
        host.Chart.ActiveModifiers = () => Keys.Control;
        host.Click(ChartHost.Center(host.Bar(3)));
        Assert.Equal(new[] { 1, 3 }, Selected(host));
        // Ctrl+click on a bar that is already selected takes it out of the selection.
        host.Click(ChartHost.Center(host.Bar(1)));
        Assert.Equal(new[] { 3 }, Selected(host));
        Assert.Equal(new[] { 3 }, GridSelection(host));

        // A sweep from the empty space under the welding row's first bar up into its second catches both.
        var weld = host.Bar(2);
        var weld2 = host.Bar(6);
        host.Gesture(new Point((int)weld.MidX, (int)weld.Bottom + 2), new Point((int)weld2.MidX, (int)weld2.MidY));
        Assert.Equal(new[] { 2, 6 }, Selected(host));
        // Both swept tasks lie on one resource row, so the grid selects that single row, resource
        // 2.
        Assert.Equal(new[] { 2 }, GridSelection(host));

        // In the task tree the grid holds tasks: a chart selection selects their rows and a row picked in the grid selects its task.
        host.Chart.EnableTaskTreeGridMode();
        host.Pump();
        // After the switch the grid selection is rebuilt from the same task ids.
        Assert.Equal(new[] { 2, 6 }, GridSelection(host));
        var grid = host.Chart.GetGanttGridView();
        grid.InnerDataGridView.ClearSelection();
        grid.Rows.Cast<DataGridViewRow>().Single(r => ((GanttTask)r.DataBoundItem).Id == 7).Selected = true;
        host.Pump();
        Assert.Equal(new[] { 7 }, Selected(host));

        // Ctrl+click on task 3's row adds it; Ctrl is held in the X keyboard state that Mono's WinForms reads.
        var keyboard = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11")!.GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        // The key state table is read by reflection from that keyboard object.
        var keys = ChartHost.Field<byte[]>(keyboard, "key_state_table");
        var row3 = grid.InnerDataGridView.GetRowDisplayRectangle(grid.Rows.Cast<DataGridViewRow>().Single(r => ((GanttTask)r.DataBoundItem).Id == 3).Index, false);
        // Ctrl is set just before the press and cleared right after, so only this one click sees
        // it.
        keys[(int)Keys.ControlKey] = 0x80;
        host.Mouse("MouseDown", new Point(row3.Left + 20, row3.Top + row3.Height / 2), target: grid.InnerDataGridView);
        keys[(int)Keys.ControlKey] = 0;
        Assert.Equal(new[] { 3, 7 }, Selected(host));
        Assert.Equal(new[] { 3, 7 }, GridSelection(host));
    }

    [Fact]
    public void KeyboardWalksRowsAndSelectsAll()
    {
        using var host = new ChartHost();
        host.Chart.SelectTaskById(1);

        // Right and Left step along task 1's row to task 5 and back, Down moves to task 2, and Tab
        // then selects task 3.
        host.Key(Keys.Right);
        Assert.Equal(new[] { 5 }, Selected(host));
        host.Key(Keys.Left);
        Assert.Equal(new[] { 1 }, Selected(host));
        host.Key(Keys.Down);
        Assert.Equal(new[] { 2 }, Selected(host));
        host.Key(Keys.Tab);
        Assert.Equal(new[] { 3 }, Selected(host));

        host.Key(Keys.Control | Keys.A);
        // Ctrl+A selects every task and Escape then clears the whole selection.
        Assert.Equal(host.Chart.GetTasks().Count(), host.Chart.SelectedTaskCount);
        host.Key(Keys.Escape);
        Assert.Empty(Selected(host));
    }
}
