/*
 * Drives a live chart through the ChartHost test host with synthetic pointer gestures and key
 * presses, and also calls GanttKeyboardHandler on its own. The chart test checks that Escape
 * aborts a bar resize while the button is still down, that Delete removes the selected task or, in
 * break-edit mode, the selected work break, and that read-only mode makes Delete do nothing. The
 * handler test checks that a key raises a command only with its exact modifier set, that a host
 * can remap a key, and that read-only blocks edits but still allows navigation.
 */
using SyncGantt.Controls;
using SyncGantt.Models;
using SyncGantt.Services;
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
        // The resize handler is read from a private field by reflection so the test can watch
        // IsResizing between pointer events.
        var resize = ChartHost.Field<TaskResizeHandler>(host.Chart, "_taskResizeHandler");
        // Takes the latest-ending task on resource 3; its end date is saved first so the cancelled
        // resize can be compared against it.
        var last = tasks.Values.Where(t => t.AssignedResourceIds.Contains(3)).OrderBy(t => t.EndDate).Last();
        var (end, bar) = (last.EndDate, host.Bar(last.Id));
        // One pixel inside the bar's right edge, at its vertical middle, is where a resize grab
        // starts.
        var edge = new Point((int)bar.Right - 1, (int)bar.MidY);
        // With release: false the button stays down after the 40 px drag, so the resize is still
        // open when Escape arrives.
        host.Gesture(edge, new Point(edge.X + 40, edge.Y), release: false);
        Assert.True(resize.IsResizing, "the resize is under way");
        host.Key(Keys.Escape);
        Assert.False(resize.IsResizing);
        // This MouseUp comes after Escape ended the resize and must commit nothing: the end date
        // has to stay as saved.
        host.Mouse("MouseUp", new Point(edge.X + 40, edge.Y));
        Assert.Equal(end, last.EndDate);

        host.Chart.IsReadOnly = true;
        // Select-all followed by Delete would remove every task; with IsReadOnly set, the task
        // count must not change.
        host.Key(Keys.Control | Keys.A);
        host.Key(Keys.Delete);
        Assert.Equal(tasks.Count, host.Chart.GetTasks().Count());
        host.Chart.IsReadOnly = false;
        host.Click(ChartHost.Center(host.Bar(4)));
        host.Key(Keys.Delete);
        // Only task 4 is gone and the others keep their order, so Delete acts on the clicked
        // selection alone.
        Assert.Equal(tasks.Keys.Where(id => id != 4), host.Chart.GetTasks().Select(t => t.Id));

        host.Chart.IsBreakEditMode = true;
        // The break covers task 1's exact span, so a click on that bar in break-edit mode selects
        // the break; Delete then removes the break and task 1 remains.
        host.Chart.SetResourceBreaks(1, [new WorkBreak(tasks[1].StartDate, tasks[1].EndDate)]);
        host.Click(ChartHost.Center(host.Bar(1)));
        Assert.NotNull(host.Chart.SelectedBreak);
        host.Key(Keys.Delete);
        Assert.Empty(host.Chart.GetResourceBreaks(1));
        Assert.Contains(host.Chart.GetTasks(), t => t.Id == 1);
    }

    [Fact]
    public void KeysMapByExactModifiersHostsCanRemapAndReadOnlyLeavesOnlyNavigation()
    {
        var handler = new GanttKeyboardHandler();
        var seen = new List<KeyboardCommandType>();
        // Handled is set for every command except ClearSelection, so the Escape press is expected
        // to return false even though it raised a command.
        handler.CommandRequested += (_, e) => { seen.Add(e.Command); e.Handled = e.Command != KeyboardCommandType.ClearSelection; };
        Assert.True(handler.HandleKeyDown(new KeyEventArgs(Keys.Control | Keys.Right)));
        // Ctrl+Shift+Right is not treated as Ctrl+Right: it returns false and adds nothing to
        // seen.
        Assert.False(handler.HandleKeyDown(new KeyEventArgs(Keys.Control | Keys.Shift | Keys.Right)));
        Assert.False(handler.HandleKeyDown(new KeyEventArgs(Keys.Escape)));
        var back = new KeyEventArgs(Keys.Shift | Keys.Tab);
        // Shift+Tab is handled and also sets SuppressKeyPress on the event args.
        Assert.True(handler.HandleKeyDown(back) && back.SuppressKeyPress);
        // Only the second flag is true, and Ctrl+D then raises DeleteSelectedTask, so that flag is
        // the Ctrl switch of the remapped key.
        handler.SetKeyMapping(Keys.D, false, true, false, KeyboardCommandType.DeleteSelectedTask);
        handler.HandleKeyDown(new KeyEventArgs(Keys.Control | Keys.D));
        Assert.Equal([KeyboardCommandType.MoveTaskForwardByDay, KeyboardCommandType.ClearSelection, KeyboardCommandType.SelectPreviousDependencyTask, KeyboardCommandType.DeleteSelectedTask], seen);
        Assert.True(ReadOnlyInteractionPolicy.IsEditingCommand(KeyboardCommandType.MoveTaskForwardByMinute));
        Assert.False(ReadOnlyInteractionPolicy.IsEditingCommand(KeyboardCommandType.SelectAll));

        using var host = new ChartHost();
        var cut = host.Chart.GetTasks().Where(t => t.AssignedResourceIds.Contains(1)).OrderBy(t => t.EndDate).Last();
        var start = cut.StartDate;
        // In read-only mode Ctrl+Right, the move-forward-by-a-day key, leaves the start unchanged,
        // while plain Left still moves the selection off the task.
        host.Chart.IsReadOnly = true;
        host.Chart.SelectTaskById(cut.Id);
        host.Key(Keys.Control | Keys.Right);
        Assert.Equal(start, cut.StartDate);
        host.Key(Keys.Left);
        Assert.NotEqual([cut.Id], host.Chart.SelectionService.SelectedTaskIds);
        host.Chart.IsReadOnly = false;
        host.Chart.SelectTaskById(cut.Id);
        host.Key(Keys.Control | Keys.Right);
        Assert.True(cut.StartDate > start, "editing again once read-only is off");
    }
}
