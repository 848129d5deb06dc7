/*
 * Expands or collapses a summary task when its tree glyph is left-clicked once in the Name column.
 * TaskTreeGridLayout.HitTestGlyph decides whether the click landed on the glyph, and the chart
 * does the toggle.
 */
using SyncGantt.Models;
using SyncGantt.Services;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

public partial class GanttGridViewControl
{
    private void OnTaskTreeCellMouseDown(object? sender, DataGridViewCellMouseEventArgs e)
    {
        if (!_taskTreeMode || e.RowIndex < 0 || e.ColumnIndex < 0) return;
        // Only a single left click counts, so a double click does not toggle twice.
        if (e.Button != MouseButtons.Left || e.Clicks != 1) return;
        if (dataGridView1.Columns[e.ColumnIndex].DataPropertyName != "Name") return;
        if (dataGridView1.Rows[e.RowIndex].DataBoundItem is not GanttTask task) return;

        var cellRect = dataGridView1.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, cutOverflow: false);
        // Cell-relative mouse offsets are turned into grid coordinates, the same space as
        // cellRect, before the hit test.
        var point = new Point(cellRect.Left + e.X, cellRect.Top + e.Y);
        // Rows that are not summaries pass IsSummary as false to the hit test.
        if (TaskTreeGridLayout.HitTestGlyph(cellRect, task.HierarchyDepth, point, task.IsSummary))
            GanttChart?.ToggleTaskExpansionViaGlyph(task.Id);
    }
}
