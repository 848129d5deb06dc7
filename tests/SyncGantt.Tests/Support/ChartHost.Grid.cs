using SkiaSharp;
using SyncGantt.Components.DataGridViewAutoFilter;
using SyncGantt.Controls;
using SyncGantt.Models;

namespace SyncGantt.Tests.Support;

internal sealed partial class ChartHost
{
    /// <summary>The DataGridView of the grid beside the chart.</summary>
    public DataGridView Grid => Chart.GetGanttGridView().InnerDataGridView;

    /// <summary>A point in the middle of a part (title, filter box, button) of column <paramref name="column"/>'s header, in grid coordinates.</summary>
    public Point Header(int column, Func<HeaderCellLayout, Rectangle> part)
    {
        var cell = Grid.Columns[column].HeaderCell;
        var bounds = Grid.GetColumnDisplayRectangle(column, false);
        var layout = (HeaderCellLayout)Invoke(cell, "ComputeLayout", new Rectangle(0, 0, bounds.Width, Grid.ColumnHeadersHeight), cell.InheritedStyle)!;
        var r = part(layout);
        return new Point(bounds.X + r.X + r.Width / 2, r.Y + r.Height / 2);
    }

    /// <summary>The names in the grid's rows, top to bottom.</summary>
    public string[] GridRows() => Grid.Rows.Cast<DataGridViewRow>().Select(r => (r.DataBoundItem as Resource)?.Name ?? (r.DataBoundItem as GanttTask)?.Name ?? "").ToArray();

    /// <summary>The aux chart panel under the chart, shown.</summary>
    public AuxChartControl ShowAux()
    {
        Chart.SetAuxChartVisible(true);
        Pump();
        return Field<AuxChartHost>(Chart, "_auxHost").ChartControl!;
    }

    /// <summary>The canvas (or another control) as it paints now.</summary>
    public Bitmap Snapshot(Control? control = null)
    {
        Pump();
        control ??= Canvas;
        var bitmap = new Bitmap(control.Width, control.Height);
        control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
        return bitmap;
    }

    /// <summary>How many pixels differ between two shots of the same control in <paramref name="area"/>.</summary>
    public static int Differ(Bitmap a, Bitmap b, SKRect area) => Count(a, area, (x, y) => a.GetPixel(x, y) != b.GetPixel(x, y));

    /// <summary>How many pixels of <paramref name="color"/> lie in <paramref name="area"/> (clipped to the bitmap).</summary>
    public static int Count(Bitmap bitmap, SKRect area, Color color) => Count(bitmap, area, (x, y) => bitmap.GetPixel(x, y).ToArgb() == color.ToArgb());

    private static int Count(Bitmap bitmap, SKRect area, Func<int, int, bool> match)
    {
        int n = 0;
        for (int y = Math.Max(0, (int)area.Top); y < Math.Min(bitmap.Height, (int)Math.Ceiling(area.Bottom)); y++)
        {
            for (int x = Math.Max(0, (int)area.Left); x < Math.Min(bitmap.Width, (int)Math.Ceiling(area.Right)); x++)
            {
                n += match(x, y) ? 1 : 0;
            }
        }

        return n;
    }
}
