using SkiaSharp;
using SyncGantt.Controls;

namespace SyncGantt.Tests.Support;

internal sealed partial class ChartHost
{
    /// <summary>The DataGridView of the grid beside the chart.</summary>
    public DataGridView Grid => Field<DataGridView>(Chart.GetGanttGridView(), "dataGridView1");

    /// <summary>The aux chart panel under the chart, shown.</summary>
    public AuxChartControl ShowAux()
    {
        Chart.SetAuxChartVisible(true);
        Pump();
        return Field<AuxChartHost>(Chart, "_auxHost").ChartControl!;
    }

    /// <summary>The canvas as it paints now.</summary>
    public Bitmap Snapshot()
    {
        Pump();
        var bitmap = new Bitmap(Canvas.Width, Canvas.Height);
        Canvas.DrawToBitmap(bitmap, new Rectangle(Point.Empty, Canvas.Size));
        return bitmap;
    }

    /// <summary>How many pixels of <paramref name="color"/> lie in <paramref name="area"/> (clipped to the bitmap).</summary>
    public static int Count(Bitmap bitmap, SKRect area, Color color)
    {
        int n = 0;
        for (int y = Math.Max(0, (int)area.Top); y < Math.Min(bitmap.Height, (int)Math.Ceiling(area.Bottom)); y++)
        {
            for (int x = Math.Max(0, (int)area.Left); x < Math.Min(bitmap.Width, (int)Math.Ceiling(area.Right)); x++)
            {
                n += bitmap.GetPixel(x, y).ToArgb() == color.ToArgb() ? 1 : 0;
            }
        }

        return n;
    }
}
