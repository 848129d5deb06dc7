using System.Reflection;
using SkiaSharp;
using SyncGantt.Components;
using SyncGantt.Controls;

namespace SyncGantt.Tests.Support;

/// <summary>
/// Opens GanttChartControl in a shown form the way the example program does, and delivers mouse and key
/// events to its canvas through the protected handlers WinForms itself calls.
/// </summary>
internal sealed partial class ChartHost : IDisposable
{
    public ChartHost(bool loadSampleData = true)
    {
        Chart = new GanttChartControl(loadSampleData) { Dock = DockStyle.Fill };
        Chart.SetAuxChartRenderer(new ResourceHistogramRenderer());
        Chart.SetOrderGanttRenderer(new DependencyPathStripRenderer());
        Chart.SetUnassignedGanttRenderer(new UnassignedTasksRenderer(Chart.UnassignedParking));
        Form = new Form { Size = new Size(1400, 900), StartPosition = FormStartPosition.Manual, Location = Point.Empty };
        Form.Controls.Add(Chart);
        Form.Show();
        Pump();
    }

    public Form Form { get; }

    public GanttChartControl Chart { get; }

    /// <summary>The chart's drawing surface, where the mouse and keys act.</summary>
    public Control Canvas => Field<Control>(Chart, "GanttCanvas");

    public GanttChartRenderer Renderer => Field<GanttChartRenderer>(Chart, "_renderer");

    /// <summary>Lets queued paints and timers run, and paints the canvas once.</summary>
    public void Pump()
    {
        for (int i = 0; i < 3; i++)
        {
            Application.DoEvents();
        }

        Canvas.Refresh();
        Application.DoEvents();
    }

    /// <summary>The bar of a task on the canvas, as the last paint laid it out.</summary>
    public SKRect Bar(int taskId)
    {
        Pump();
        Assert.True(Renderer.TryGetTaskBounds(taskId, out var bounds), $"task {taskId} has no bar on screen");
        return bounds;
    }

    public static Point Center(SKRect r) => new((int)r.MidX, (int)r.MidY);

    public void Mouse(string what, Point at, MouseButtons button = MouseButtons.Left, int delta = 0, Control? target = null)
    {
        var control = target ?? Canvas;
        Invoke(control, "On" + what, new MouseEventArgs(button, 1, at.X, at.Y, delta));
    }

    public void Click(Point at, MouseButtons button = MouseButtons.Left)
    {
        Mouse("MouseMove", at, MouseButtons.None);
        Mouse("MouseDown", at, button);
        Mouse("MouseUp", at, button);
        Mouse("MouseClick", at, button);
        Pump();
    }

    /// <summary>Sends a key to the canvas as WinForms does: key down, then key up.</summary>
    public void Key(Keys keyData)
    {
        Canvas.Focus();
        Invoke(Canvas, "OnKeyDown", new KeyEventArgs(keyData));
        Invoke(Canvas, "OnKeyUp", new KeyEventArgs(keyData));
        Pump();
    }

    public static T Field<T>(object owner, string name)
    {
        for (var type = owner.GetType(); type != null; type = type.BaseType)
        {
            var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (field != null)
            {
                return (T)field.GetValue(owner)!;
            }
        }

        throw new MissingFieldException(owner.GetType().Name, name);
    }

    public static object? Invoke(object owner, string method, params object[] args)
    {
        var found = owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, args.Select(a => a.GetType()).ToArray(), null)
            ?? throw new MissingMethodException(owner.GetType().Name, method);
        return found.Invoke(owner, args);
    }

    public void Dispose()
    {
        Form.Close();
        Form.Dispose();
    }
}
