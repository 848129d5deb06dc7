/*
 * Checks the lens preview, a popup for bars too narrow to read: hovering a bar no wider than
 * TriggerThresholdPx opens it, and a click inside it selects the task under the pointer. It closes
 * on Escape, on a click outside it, when the feature is switched off, or after AutoCloseMs. The
 * tests poll the lens state with WaitFor because opening follows a hover delay, and a false result
 * means the state never changed during the wait.
 */
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Services.Lens;
using SyncGantt.Tests.Support;
using static SyncGantt.Tests.Support.ChartHost;

namespace SyncGantt.Tests;

public class LensTests
{
    /// <summary>Opens at once, stays until the mouse leaves, and takes bars up to 12 px wide as dense.</summary>
    private static LensPreviewSettings Lens => new() { HoverDelayMs = 1, AutoCloseMs = 0, TriggerThresholdPx = 12 };

    /// <summary>Hovers the narrow bar of the one-day inspection (task 4) until the lens shows it.</summary>
    private static void OpenOverInspection(ChartHost host)
    {
        host.MoveTo(Center(host.Bar(4)));
        Assert.True(host.WaitFor(() => host.Lens.State == LensPreviewState.Visible), "the lens opens over a bar no wider than its trigger width");
        Assert.Contains(4, host.Lens.VisibleTaskIds);
    }

    [Fact]
    public void LensOverADenseBarDrillsInToItsTask()
    {
        using var host = new ChartHost();
        host.Chart.SetLensPreviewSettings(Lens);
        // These two checks fix the sample layout: task 4's bar fits the 12 px trigger width and
        // task 1's is wider, so they serve as the dense and the wide example.
        Assert.True(host.Bar(4).Width <= Lens.TriggerThresholdPx);
        Assert.True(host.Bar(1).Width > Lens.TriggerThresholdPx);
        host.MoveTo(Center(host.Bar(1)));
        Assert.False(host.WaitFor(() => host.Lens.State != LensPreviewState.Idle), "a wide bar opens no lens");

        OpenOverInspection(host);
        var popup = host.Lens.PopupRect;
        // Scans from the top of the window for a point inside the popup that the lens renderer
        // hit-tests to task 4, so the click lands on the magnified bar rather than on the chart
        // underneath.
        var inPopup = host.FindPoint((x, y) => popup.Contains(x, y) && host.LensRenderer.TryHitTaskInPopup(new SKPoint(x, y), out var id) && id == 4, top: 0);
        host.Mouse("MouseDown", inPopup);
        host.Mouse("MouseUp", inPopup);
        // Pump lets queued UI work run before the selection is read.
        host.Pump();
        Assert.Equal(new[] { 4 }, host.Chart.SelectionService.SelectedTaskIds);
        // With no auto-close time the lens stays open after the drill-in click until the mouse leaves it.
        Assert.False(host.WaitFor(() => host.Lens.State != LensPreviewState.Visible));
    }

    [Fact]
    public void LensClosesOnEscOutsideClickTimeoutAndSettings()
    {
        using var host = new ChartHost();
        host.Chart.SetLensPreviewSettings(Lens);
        OpenOverInspection(host);
        host.Key(Keys.Escape);
        Assert.Equal(LensPreviewState.Idle, host.Lens.State);

        OpenOverInspection(host);
        // Task 1's centre is first shown to lie outside the popup, so the click there counts as an
        // outside click: it closes the lens and also selects task 1.
        var outside = Center(host.Bar(1));
        Assert.False(host.Lens.PopupRect.Contains(outside.X, outside.Y));
        host.Mouse("MouseDown", outside);
        host.Mouse("MouseUp", outside);
        Assert.Equal(LensPreviewState.Idle, host.Lens.State);
        Assert.Equal(new[] { 1 }, host.Chart.SelectionService.SelectedTaskIds);

        OpenOverInspection(host);
        // Switching the feature off closes a popup that is already open.
        host.Chart.SetLensPreviewEnabled(false);
        Assert.Equal(LensPreviewState.Idle, host.Lens.State);

        host.Chart.SetLensPreviewSettings(new LensPreviewSettings { HoverDelayMs = 1, AutoCloseMs = 200, TriggerThresholdPx = 12 });
        // The pointer goes to the wide bar before task 4 is hovered again under the new settings,
        // which close the lens after 200 ms even with the pointer still on it.
        host.MoveTo(Center(host.Bar(1)));
        OpenOverInspection(host);
        Assert.True(host.WaitFor(() => host.Lens.State == LensPreviewState.Idle), "the lens closes by itself after its auto-close time");
    }
}
