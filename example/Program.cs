using System;
using System.Drawing;
using System.Windows.Forms;
using SyncGantt.Components;
using SyncGantt.Controls;

namespace SyncGantt.Example;

internal static class Program
{
    /// <summary>
    /// Opens the chart on the snapshot in SampleData/ and hands it the renderers of the three
    /// panels under the chart.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        var gantt = new GanttChartControl(loadSampleData: true) { Dock = DockStyle.Fill };
        gantt.SetAuxChartRenderer(new ResourceHistogramRenderer());
        gantt.SetOrderGanttRenderer(new DependencyPathStripRenderer());
        gantt.SetUnassignedGanttRenderer(new UnassignedTasksRenderer(gantt.UnassignedParking));

        var form = new Form { Text = "SyncGantt", Size = new Size(1400, 900) };
        form.Controls.Add(gantt);
        Application.Run(form);
    }
}
