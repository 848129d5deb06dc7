using System.Diagnostics;

namespace SyncGantt.Tests.Support;

internal sealed partial class ChartHost
{
    /// <summary>
    /// Moves the mouse over the canvas (a hover unless a button is given) and waits until the chart has seen it: the
    /// chart samples canvas moves every 16 ms and handles the last one on the UI thread's message loop.
    /// </summary>
    public void MoveTo(Point at, MouseButtons button = MouseButtons.None)
    {
        Mouse("MouseMove", at, button);
        var watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < 40)
        {
            Application.DoEvents();
            Thread.Sleep(5);
        }
    }

    /// <summary>A left-button drag whose moves reach the chart's sampled move handler; holds <paramref name="modifiers"/> throughout.</summary>
    public void Gesture(Point from, Point to, Keys modifiers = Keys.None, int steps = 3, bool release = true)
    {
        Chart.ActiveModifiers = () => modifiers;
        MoveTo(from);
        Mouse("MouseDown", from);
        for (int i = 1; i <= steps; i++)
        {
            MoveTo(new Point(from.X + (to.X - from.X) * i / steps, from.Y + (to.Y - from.Y) * i / steps), MouseButtons.Left);
        }

        if (release)
        {
            Mouse("MouseUp", to);
        }

        Chart.ActiveModifiers = () => Keys.None;
        Pump();
    }

    /// <summary>A canvas point on the drawn link from <paramref name="predecessorId"/> to <paramref name="successorId"/>, off every bar, found by the chart's own hit test.</summary>
    public Point LinkAt(int predecessorId, int successorId) =>
        FindPoint((x, y) => Renderer.TryHitDependency(x, y, out var p, out var s) && (p, s) == (predecessorId, successorId) && !Renderer.TryHitTask(x, y, out _));
}
