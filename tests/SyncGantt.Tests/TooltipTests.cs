/*
 * Drives a hosted chart and its grid with simulated mouse moves and checks which tooltip each
 * hover produces. The cases are task bars, violated dependency links, guide lines, hidden
 * non-working gaps in the header and resource rows in the grid. Private state such as the tooltip
 * control and the last shown text is read through ChartHost.Field. ChartHost.FindPoint scans the
 * canvas for a point that meets a hit-test condition.
 */
using SyncGantt.Controls;
using SyncGantt.Models;
using SyncGantt.Tests.Support;
using static SyncGantt.Tests.Support.ChartHost;

namespace SyncGantt.Tests;

public class TooltipTests
{
    [Fact]
    public void TaskBarAndViolatedLinkShowTheirTooltips()
    {
        using var host = new ChartHost();
        var tip = ChartHost.Field<GanttToolTip>(host.Tooltips, "_toolTip");
        var popup = Size.Empty;
        // Captures the size the popup event reports, so it can be compared with the text
        // measurement.
        tip.Popup += (_, e) => popup = e.ToolTipSize;
        host.MoveTo(Center(host.Bar(1)));
        Assert.Contains("A-100 Cut", host.Tooltips.CurrentTaskTooltipText);
        // The popup is sized for the text it shows.
        Assert.Equal(tip.MeasureText(host.Tooltips.CurrentTaskTooltipText), popup);

        // The weld is moved to start before the cut ends: its FS link is violated, and hovering the link says so.
        host.Chart.ShowDependencyViolations = true;
        // The test edits a clone and hands it to UpdateTask, which must return true for the change
        // to count.
        var weld = host.Chart.GetTasks().Single(t => t.Id == 2).Clone();
        weld.StartDate = weld.StartDate.AddDays(-2);
        weld.EndDate = weld.EndDate.AddDays(-2);
        Assert.True(host.Chart.UpdateTask(weld));
        host.MoveTo(host.LinkAt(1, 2));
        Assert.Equal(TooltipKind.DependencyViolation, host.Tooltips.VisibleKind);
        // The violation text names the successor task.
        Assert.StartsWith("FS 위반: A-100 Weld", ChartHost.Field<string>(host.Tooltips, "_lastTooltipText"));

        // Moving off every bar and line hides it again.
        host.MoveTo(host.FindPoint((x, y) => host.Renderer.GetTaskAt(x, y) == null && !host.Renderer.TryHitDependency(x, y, out _, out _)));
        Assert.Equal(TooltipKind.None, host.Tooltips.VisibleKind);
    }

    [Fact]
    public void GuideLineAndHiddenGapShowTheirTooltips()
    {
        using var host = new ChartHost();
        var freeze = new DateTime(2026, 12, 18, 12, 30, 0);
        host.Chart.SetGuideLines(new[] { new GuideLine { Date = freeze, Label = "Freeze" } });
        // At maps the guide-line time to a canvas point on task 1's row. The search stays within 2
        // px of that x and avoids bars and links, so only the guide line is hit.
        var line = host.At(freeze, rowOfTask: 1);
        host.MoveTo(host.FindPoint((x, y) => Math.Abs(x - line.X) <= 2 && host.Renderer.GetTaskAt(x, y) == null
            && !host.Renderer.TryHitDependency(x, y, out _, out _)));
        // The text is the label, a newline, then the time to the minute.
        Assert.Equal("Freeze\n2026-12-18 12:30", host.Tooltips.CurrentGuideLineTooltipText);

        // With non-working time hidden, the seam in the header tells what it hides: from the end of the
        // two-shift Saturday to Monday 06:00, 32 hours.
        host.Chart.SetZoom(ZoomLevel.Day);
        host.Chart.SetHideNonWorking(true);
        var header = new Rectangle(0, 0, host.Canvas.Width, host.Renderer.EffectiveHeaderHeight);
        // Searches header rows y = 2 to 4 for an x where the hidden gap that begins at the
        // Saturday 22:00 shift end is hit.
        var seam = host.FindPoint((x, y) => host.Renderer.TryHitHiddenGapAt(x, header, out var gap, out _, out _, out _)
            && gap.Start == new DateTime(2026, 12, 19, 22, 0, 0), top: 2, bottom: 4);
        host.MoveTo(seam);
        Assert.Equal(TooltipKind.HiddenGap, host.Tooltips.VisibleKind);
        // The expected text is the 32 hours written as 1 day, 8 hours and 0 minutes.
        Assert.Contains("1일 8시간 0분", ChartHost.Field<string>(host.Tooltips, "_lastTooltipText"));
    }

    [Fact]
    public void GridRowShowsItsResourceTooltip()
    {
        using var host = new ChartHost();
        var grid = host.Grid;
        var controller = ChartHost.Field<ResourceRowTooltipController>(host.Chart.GetGanttGridView(), "_tooltipController");
        var row = grid.GetRowDisplayRectangle(1, false);
        host.Mouse("MouseMove", new Point(row.Left + 20, row.Top + row.Height / 2), MouseButtons.None, target: grid);
        // Row index 1 shows resource id 2, the one named Welding line.
        Assert.Equal(2, controller.ShownResourceId);
        Assert.Contains("Welding line", controller.CurrentText);

        // A point two pixels above the grid's bottom hits no row, so the text clears.
        host.Mouse("MouseMove", new Point(row.Left + 20, grid.Height - 2), MouseButtons.None, target: grid);
        Assert.Null(controller.CurrentText);

        // With the name item turned off the tooltip leaves the name out.
        var settings = ResourceTooltipSettings.Default;
        settings.Items.Single(i => i.Order == 1).Visible = false;
        host.Chart.SetResourceTooltipSettings(settings);
        // Hovering the same row again rebuilds the text under the new settings.
        host.Mouse("MouseMove", new Point(row.Left + 20, row.Top + row.Height / 2), MouseButtons.None, target: grid);
        Assert.DoesNotContain("Welding line", controller.CurrentText);
    }
}
