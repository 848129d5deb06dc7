/*
 * Drives the chart's right-click menus by invoking named menu items at chart points. It checks
 * that the add, edit, park, delete, preset, move-mode and style commands change the task list, the
 * resource allocations and the chart settings. The Dialogs provider answers every dialog with
 * fixed choices, so each command's outcome is known in advance. The last test cancels
 * ContextMenuRequested to suppress the built-in menu, and the right-click still selects the task.
 */
using SyncGantt.Controls;
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Services;
using SyncGantt.Tests.Support;
using static SyncGantt.Tests.Support.ChartHost;

namespace SyncGantt.Tests;

public class ContextMenuTests
{
    /// <summary>The host's dialogs: the edit renames the task; the style dialogs hand back fixed choices.</summary>
    private sealed class Dialogs : IGanttDialogProvider
    {
        /// <summary>
        /// Returning true accepts the edit, and the test then finds the clone's new name and
        /// resource on task 7 in the chart.
        /// </summary>
        public bool EditTask(IWin32Window owner, GanttTask taskClone, IReadOnlyList<Resource> resources)
        {
            taskClone.Name = "Edited";
            // Single throws unless exactly one offered resource has Id 5, so resource 5 must be in
            // the list passed in.
            taskClone.AssignResource(resources.Single(r => r.Id == 5));
            return true;
        }

        public void ManagePresets(IWin32Window owner, TaskPresetService presetService) =>
            presetService.Presets.Add(new TaskPreset { PresetName = "Rush", Name = "Rush job", EffortHours = 4, Mode = SchedulingMode.EffortBased });

        public TaskBarStyleEditResult EditTaskBarStyle(IWin32Window owner, TaskBarStyleEditContext context) =>
            new(context.Style, BarFillMode.Full, SkiaSharp.SKColors.Orange, null, null);

        public DependencyLinkStyle EditDependencyLinkStyle(IWin32Window owner, DependencyLinkStyle current) =>
            new() { StrokeWidth = 3 };

        /// <summary>
        /// Returning false declines the colour-rule edit.
        /// </summary>
        public bool EditColorRules(IWin32Window owner, SyncGantt.Services.CellColoringSystem.ColorRuleManager manager) => false;
    }

    [Fact]
    public void MenuAddsEditsParksAndDeletesTasks()
    {
        using var host = new ChartHost();
        host.Chart.DialogProvider = new Dialogs();
        // With the built-in confirmation off, delete commands run without a prompt and
        // TaskDeleting is their only gate.
        host.Chart.UseBuiltInDeleteConfirmation = false;
        var requests = new List<ContextMenuRequestedEventArgs>();
        host.Chart.ContextMenuRequested += (_, e) => requests.Add(e);

        // Empty space in the cutting line's lane: the new task starts at the hour clicked, on that line.
        var empty = host.FreeSpotAfter(1, out var noon);
        host.MenuCommand(empty, "_addMenuItem");
        Assert.Equal(ContextMenuTargetKind.Empty, requests[0].Target);
        var added = host.Chart.GetTasks().Single(t => t.Id == 31);
        Assert.Equal(noon, added.StartDate);
        // The new task is assigned only to resource 1, the lane that was clicked.
        Assert.Equal(new[] { 1 }, added.AssignedResourceIds);

        host.ShowAux();
        host.MenuCommand(Center(host.Bar(7)), "_editMenuItem");
        Assert.Equal((ContextMenuTargetKind.Task, (int?)7), (requests[1].Target, requests[1].TaskId));
        var edited = host.Chart.GetTasks().Single(t => t.Id == 7);
        Assert.Equal("Edited", edited.Name);
        // The histogram's allocations move with the edit: the maintenance crew has the task once, the assembly line not at all.
        Assert.Same(edited, Assert.Single(host.Chart.GetResources().Single(r => r.Id == 5).Allocations, a => a.TaskId == 7).Task);
        Assert.DoesNotContain(host.Chart.GetResources().Single(r => r.Id == 3).Allocations, a => a.TaskId == 7);

        host.MenuCommand(Center(host.Bar(11)), "_parkMenuItem");
        Assert.Contains(host.Chart.UnassignedParking.Parked, p => p.Task.Id == 11);
        // Parking moves the task into the unassigned parking list and out of the chart's tasks.
        Assert.DoesNotContain(host.Chart.GetTasks(), t => t.Id == 11);

        var deleting = new List<int>();
        // Both deletes raise the event in order, but the handler cancels task 9, so only task 10
        // is removed.
        host.Chart.TaskDeleting += (_, e) => { deleting.Add(e.TaskId); e.Cancel = e.TaskId == 9; };
        host.MenuCommand(Center(host.Bar(9)), "_deleteMenuItem");
        host.MenuCommand(Center(host.Bar(10)), "_deleteMenuItem");
        Assert.Equal(new[] { 9, 10 }, deleting);
        Assert.Contains(host.Chart.GetTasks(), t => t.Id == 9);
        Assert.DoesNotContain(host.Chart.GetTasks(), t => t.Id == 10);
    }

    [Fact]
    public void MenuSetsPresetsMoveModeAndStyles()
    {
        using var host = new ChartHost();
        host.Chart.DialogProvider = new Dialogs();
        var empty = host.FreeSpotAfter(1, out var noon);

        // The preset manager adds a preset; the next opening of the menu offers it.
        ToolStripItemCollection Presets() => ChartHost.Field<ToolStripMenuItem>(host.Menus, "_addWithPresetMenuItem").DropDownItems;
        // The submenu's last item opens the preset manager; on the next opening, item 0 is the
        // Rush preset it added.
        host.MenuCommand(empty, () => Presets()[Presets().Count - 1]);
        host.MenuCommand(empty, () => Presets()[0]);
        var rush = host.Chart.GetTasks().Single(t => t.Id == 31);
        // Four effort hours from noon on the cutting line's two-shift calendar end at 16:00.
        Assert.Equal(("Rush job", noon, noon.AddHours(4)), (rush.Name, rush.StartDate, rush.EndDate));

        host.MenuCommand(Center(host.Bar(7)), "_autoModeMenuItem");
        Assert.Equal(TaskMoveMode.Auto, host.Chart.TaskMoveMode);
        Assert.True(ChartHost.Field<ToolStripMenuItem>(host.Menus, "_autoModeMenuItem").Checked);
        // The two mode items track the setting, so choosing Auto unchecks Manual.
        Assert.False(ChartHost.Field<ToolStripMenuItem>(host.Menus, "_manualModeMenuItem").Checked);

        host.MenuCommand(Center(host.Bar(7)), "_taskBarStyleMenuItem");
        var styled = host.Chart.GetTasks().Single(t => t.Id == 7);
        Assert.Equal((BarFillMode?)BarFillMode.Full, styled.BarFillModeOverride);
        Assert.Equal(SkiaSharp.SKColors.Orange, styled.BarColor);
        // Only the bar the menu opened on takes the colour; task 6 keeps none.
        Assert.Null(host.Chart.GetTasks().Single(t => t.Id == 6).BarColor);

        host.MenuCommand(Center(host.Bar(7)), "_depLinkStyleMenuItem");
        // The style returned by the dialog replaces the chart's link style; only its stroke width
        // of 3 is checked.
        Assert.Equal(3f, host.Chart.DependencyLinkStyle.StrokeWidth);
    }

    [Fact]
    public void HostReplacesTheMenuThroughContextMenuRequested()
    {
        using var host = new ChartHost();
        host.Mouse("MouseDown", Center(host.Bar(1)), MouseButtons.Right);
        Assert.True(host.Menus.TaskMenu.Visible);
        host.Menus.TaskMenu.Close();

        // Setting Cancel in the handler suppresses the built-in menu on the next right-click.
        host.Chart.ContextMenuRequested += (_, e) => e.Cancel = true;
        host.Mouse("MouseDown", Center(host.Bar(7)), MouseButtons.Right);
        host.Pump();
        Assert.False(host.Menus.TaskMenu.Visible);
        // The right-click still selects the task the host's own menu acts on.
        Assert.Equal(new[] { 7 }, host.Chart.SelectionService.SelectedTaskIds);
    }
}
