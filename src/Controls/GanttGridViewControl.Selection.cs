/*
 * Copies selection from outside onto grid rows by id and sends right-clicks on resource rows to
 * the chart as context-menu requests. SelectRowsById is shared by the task and resource paths. It
 * holds _suppressSelectionSync for its whole run so that a selection event raised inside it cannot
 * start a second pass. It moves CurrentCell to the first visible match before marking every match
 * as selected. ResolveCurrentCellColumn chooses the column for that current cell so the grid does
 * not scroll sideways.
 */
using SyncGantt.Components.DataGridViewAutoFilter;
using SyncGantt.Models;

namespace SyncGantt.Controls;

public partial class GanttGridViewControl
{
    public void ClearSelection()
    {
        dataGridView1.ClearSelection();
    }

    public void SetSelectedTaskIds(ISet<int> selectedTaskIds)
    {
        // Task rows are matched by GanttTask.Id; rows bound to any other type are ignored.
        SelectRowsById<GanttTask>(selectedTaskIds, t => t.Id);
    }

    public void SetSelectedResourceIds(ISet<int> resourceIds)
    {
        SelectRowsById<Resource>(resourceIds, r => r.Id);
    }

    /// <summary>
    /// Attached to CellMouseDown next to the task-tree handler, so each handler filters its own
    /// button and row type.
    /// </summary>
    private void OnResourceRowRightMouseDown(object? sender, DataGridViewCellMouseEventArgs e)
    {
        // Header row and header column hits come in as index -1 and are ignored.
        if (e.Button != MouseButtons.Right || e.RowIndex < 0 || e.ColumnIndex < 0) return;

        // 모든 컬럼에서 행의 Resource를 해석한다
        if (dataGridView1.Rows[e.RowIndex].DataBoundItem is not Resource resource) return;
        var externalChart = GanttChart;
        if (externalChart is null) return;

        // cutOverflow false returns the full cell rectangle even when the cell is partly scrolled
        // out, so the cell-relative e.X and e.Y map correctly. For example, a cell at (100, 50)
        // clicked at (12, 8) gives (112, 58) in grid coordinates.
        var cellRect = dataGridView1.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, cutOverflow: false);
        var point = new Point(cellRect.Left + e.X, cellRect.Top + e.Y);
        // The request carries the chart's current task selection along with both the grid-relative
        // and the screen point.
        externalChart.RaiseContextMenuRequested(
            ContextMenuRequestFactory.CreateForResourceRow(
                resource,
                externalChart.GetSelectedTaskIds(),
                point,
                dataGridView1.PointToScreen(point)));
    }
    /// <summary>
    /// The flag is cleared in finally, so an early return or an exception cannot leave selection
    /// sync blocked.
    /// </summary>
    private void SelectRowsById<T>(ISet<int> ids, Func<T, int> idSelector) where T : class
    {
        // A call made while a pass is running, for example from a SelectionChanged handler,
        // returns at once without touching the selection.
        if (_suppressSelectionSync) return;   // 재진입 방지
        _suppressSelectionSync = true;
        try
        {
            dataGridView1.ClearSelection();
            // An empty set only clears the selection.
            if (ids.Count == 0) return;
            // Only a visible row may become current, because a hidden row cannot hold CurrentCell.
            DataGridViewRow? firstMatch = dataGridView1.Rows.Cast<DataGridViewRow>()
                .FirstOrDefault(row => row.Visible && row.DataBoundItem is T entity && ids.Contains(idSelector(entity)));
            if (firstMatch is not null)
            {
                // 첫 번째 보이는 일치 행으로 CurrentCell 동기화. Set before the rows are selected:
                // Mono's CurrentCell setter replaces the selection with the current row.
                var column = ResolveCurrentCellColumn();
                // If no column is visible, CurrentCell is left as it is and only the selection
                // changes.
                if (column is not null)
                    dataGridView1.CurrentCell = dataGridView1[column.Index, firstMatch.Index];
            }
            // Matching hidden rows are selected too, so the selection still holds every requested
            // id.
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                if (row.DataBoundItem is T entity && ids.Contains(idSelector(entity)))
                    row.Selected = true;
            }
        }
        finally { _suppressSelectionSync = false; }
    }

    /// <summary>
    /// CurrentCell용 컬럼: 표시 중인 CurrentCell 컬럼 → 수평 스크롤 시작 보이는 열 → 첫 번째 보이는 열.
    /// </summary>
    private DataGridViewColumn? ResolveCurrentCellColumn()
    {
        // The existing current column is kept only while it is visible and displayed, which avoids
        // a horizontal jump.
        var current = dataGridView1.CurrentCell?.OwningColumn;
        if (current is not null && current.Visible && current.Displayed) return current;

        var scrollingIndex = dataGridView1.FirstDisplayedScrollingColumnIndex;
        // Otherwise the first column shown at the current horizontal scroll position is used, if
        // it is visible.
        if (scrollingIndex >= 0 && dataGridView1.Columns[scrollingIndex] is { Visible: true } scrollingColumn)
            return scrollingColumn;

        // The last fallback is the first visible column, or null when none is visible.
        return dataGridView1.Columns.GetFirstColumn(DataGridViewElementStates.Visible);
    }
}
