using SyncGantt.Controls;

namespace SyncGantt.Tests.Support;

/// <summary>Context menu, lens, break-edit and panel access for the tests of those parts.</summary>
internal sealed partial class ChartHost
{
    /// <summary>The canvas point at <paramref name="time"/> on the time scale as drawn (hidden non-working time left out) in the lane of the task <paramref name="rowOfTask"/>.</summary>
    public Point At(DateTime time, int rowOfTask)
    {
        var bar = Bar(rowOfTask);
        return new Point((int)Math.Ceiling(Renderer.CurrentScale.DateTimeToUnitPosition(time) * Renderer.EffectivePixelsPerUnit - Renderer.ScrollX), (int)bar.MidY);
    }

    /// <summary>A point in the lane of task <paramref name="rowOfTask"/>, at noon three days after the day the last task of that lane ends (clear of its links).</summary>
    public Point FreeSpotAfter(int rowOfTask, out DateTime time)
    {
        var resource = Chart.GetTasks().Single(t => t.Id == rowOfTask).AssignedResourceIds.First();
        var lastEnd = Chart.GetTasks().Where(t => t.AssignedResourceIds.Contains(resource)).Max(t => t.EndDate);
        time = lastEnd.Date.AddDays(3).AddHours(12);
        return At(time, rowOfTask);
    }

    /// <summary>The first canvas point, scanning the body in 2-pixel steps, that <paramref name="match"/> accepts.</summary>
    public Point FindPoint(Func<int, int, bool> match, int? top = null, int? bottom = null)
    {
        Pump();
        for (int y = top ?? Renderer.EffectiveHeaderHeight; y < (bottom ?? Canvas.Height); y += 2)
        {
            for (int x = 0; x < Canvas.Width; x += 2)
            {
                if (match(x, y)) return new Point(x, y);
            }
        }

        throw new InvalidOperationException("no point on the canvas matches");
    }

    /// <summary>Runs the message loop until <paramref name="done"/> holds or half a second has passed.</summary>
    public bool WaitFor(Func<bool> done)
    {
        var until = DateTime.UtcNow.AddMilliseconds(500);
        while (!done() && DateTime.UtcNow < until)
        {
            System.Threading.Thread.Sleep(5);
            Application.DoEvents();
        }

        Pump();
        return done();
    }

    internal SyncGantt.Services.Lens.LensPreviewController Lens => Field<SyncGantt.Services.Lens.LensPreviewController>(Chart, "_lensController");

    internal SyncGantt.Components.LensPreviewRenderer LensRenderer => Field<SyncGantt.Components.LensPreviewRenderer>(Chart, "_lensRenderer");

    /// <summary>The working calendar the chart now schedules resource <paramref name="resourceId"/> by.</summary>
    internal SyncGantt.Services.IWorkCalendarService ResourceCalendar(int resourceId, out string calendarId)
    {
        var resource = Chart.GetResources().Single(r => r.Id == resourceId);
        var calendar = Field<SyncGantt.Services.ResourceCalendarMapService>(Chart, "_mapService").GetCalendarForResource(resource);
        calendarId = calendar.Id;
        return Field<SyncGantt.Services.ICalendarServiceCache>(Chart, "_calendarCache").GetOrCreate(calendar);
    }

    /// <summary>The chart of the unassigned panel, painted.</summary>
    internal AuxChartControl UnassignedChart
    {
        get
        {
            var chart = Field<UnassignedGanttHost>(Chart, "_unassignedHost").ChartControl!;
            chart.DragSurface.Refresh();
            Pump();
            return chart;
        }
    }

    /// <summary>The client point, on the unassigned panel's canvas, at the middle of a parked task's card.</summary>
    internal Point ParkedCard(int taskId)
    {
        var chart = UnassignedChart;
        var renderer = (SyncGantt.Components.UnassignedTasksRenderer)chart.ActiveRenderer!;
        Assert.True(renderer.TryGetTaskBarClientRect(taskId, chart.LogicalViewport, chart.CurrentSyncState, chart.CurrentScrollY, out var card), $"task {taskId} has no card");
        return new Point((int)card.MidX, (int)card.MidY);
    }

    /// <summary>The chain the order panel under the chart shows, after it has painted.</summary>
    internal SyncGantt.Models.OrderGanttChain? OrderChain
    {
        get
        {
            var chart = Field<OrderGanttHost>(Chart, "_orderHost").ChartControl!;
            chart.DragSurface.Refresh();
            Pump();
            return ((SyncGantt.Components.DependencyPathStripRenderer)chart.ActiveRenderer!).CurrentChain;
        }
    }

    internal GanttTooltipManager Tooltips => Field<GanttTooltipManager>(Chart, "_tooltipManager");

    internal GanttContextMenuManager Menus => Field<GanttContextMenuManager>(Chart, "_contextMenuManager");

    /// <summary>
    /// Right-clicks the canvas as WinForms delivers it, which opens the chart's task menu, then clicks
    /// the menu item held in the manager's field <paramref name="item"/> and closes the menu.
    /// </summary>
    public void MenuCommand(Point at, string item) => MenuCommand(at, () => Field<ToolStripMenuItem>(Menus, item));

    public void MenuCommand(Point at, Func<ToolStripItem> item)
    {
        Mouse("MouseMove", at, MouseButtons.None);
        Mouse("MouseDown", at, MouseButtons.Right);
        Mouse("MouseUp", at, MouseButtons.Right);
        item().PerformClick();
        Menus.TaskMenu.Close();
        Pump();
    }
}
