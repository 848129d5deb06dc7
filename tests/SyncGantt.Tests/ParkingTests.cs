/*
 * Covers the unassigned-parking area, which holds a task taken off the chart together with its
 * original allocations until it is put back. The tests put a task back by dropping its card on a
 * resource row and through the panel's built-in context menu. A third test checks the order panel,
 * which shows the predecessors and successors of the clicked task.
 */
using SyncGantt.Controls;
using SyncGantt.Models.Events;
using SyncGantt.Tests.Support;
using static SyncGantt.Tests.Support.ChartHost;

namespace SyncGantt.Tests;

public class ParkingTests
{
    [Fact]
    public void ParkedTaskReturnsWhereItIsDroppedOnAResourceRow()
    {
        using var host = new ChartHost();
        host.Chart.ParkTaskToUnassigned(9);
        Assert.DoesNotContain(host.Chart.GetTasks(), t => t.Id == 9);
        // The parked entry records the allocations the task had before parking, here only resource
        // 1.
        var parked = host.Chart.UnassignedParking.Find(9)!;
        Assert.Equal(new[] { 1 }, parked.OriginalAllocations.Select(a => a.ResourceId));
        host.ParkedCard(9);

        // The card is dragged out of the panel and let go over the welding line's lane, Tuesday the 29th at 06:00,
        // grabbed at its left edge: it lands there, on that line, keeping its length.
        var length = parked.Task.EndDate - parked.Task.StartDate;
        var drop = host.At(new DateTime(2026, 12, 29, 6, 0, 0), rowOfTask: 2);
        // The drop position is passed in screen coordinates, so the canvas point is converted
        // first; with an X grab offset of 0 the new start is the time under the pointer.
        host.Chart.UnparkTaskFromUnassignedAtDropPosition(9, host.Canvas.PointToScreen(drop), new Point(0, 10));
        var back = host.Chart.GetTasks().Single(t => t.Id == 9);
        Assert.Equal(new DateTime(2026, 12, 29, 6, 0, 0), back.StartDate);
        Assert.Equal(length, back.EndDate - back.StartDate);
        // Dropped on task 2's row, the task gets resource 2 rather than its original resource 1
        // and is removed from parking.
        Assert.Contains(2, back.AssignedResourceIds);
        Assert.Null(host.Chart.UnassignedParking.Find(9));
    }

    [Fact]
    public void UnassignedPanelMenuRestoresATask()
    {
        using var host = new ChartHost();
        var requests = new List<ContextMenuRequestedEventArgs>();
        host.Chart.ContextMenuRequested += (_, e) => requests.Add(e);
        var surface = host.UnassignedChart.DragSurface;
        // A right-button press on the card in the panel's drag surface raises ContextMenuRequested
        // with the UnassignedTask kind and that task's id.
        host.Mouse("MouseDown", host.ParkedCard(30), MouseButtons.Right, target: surface);
        Assert.Equal((ContextMenuTargetKind.UnassignedTask, (int?)30), (requests.Single().Target, requests.Single().TaskId));

        // The built-in menu is read from a private field by reflection; its first item restores
        // the task, after which parking is empty.
        var menu = ChartHost.Field<ParkUnparkInteraction>(host.Chart, "_parkUnpark").BuiltInContextMenu!;
        Assert.True(menu.Visible);
        menu.Items[0].PerformClick();
        menu.Close();
        host.Pump();
        Assert.Contains(host.Chart.GetTasks(), t => t.Id == 30);
        Assert.Empty(host.Chart.UnassignedParking.Parked);
    }

    [Fact]
    public void OrderPanelShowsTheSelectedTasksChain()
    {
        using var host = new ChartHost();
        // Before anything is selected, the chain is either absent or empty.
        Assert.True(host.OrderChain?.IsEmpty ?? true);
        host.Click(Center(host.Bar(6)));
        var chain = host.OrderChain!;
        Assert.Equal(6, chain.SelectedTask!.Id);
        // Clicking task 6 fills the chain from its dependency links: one predecessor, task 5, and
        // the successors 7 and 8 in that order.
        Assert.Equal(new[] { 5 }, chain.Predecessors.Select(t => t.Id));
        Assert.Equal(new[] { 7, 8 }, chain.Successors.Select(t => t.Id));
    }
}
