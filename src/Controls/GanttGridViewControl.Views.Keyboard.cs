using SyncGantt.Components.DataGridViewAutoFilter;

namespace SyncGantt.Controls;

public partial class GanttGridViewControl
{
    /// <summary>
    /// 키 입력 처리 (Alt + 방향키로 필터 팝업 열기)
    /// </summary>
    private void dataGridView1_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Alt)
        {
            // Alt+Up or Alt+Down opens the filter list of the current cell's column when it has
            // one.
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
            {
                // 수정: OwningColumn.HeaderCell을 사용하여 커스텀 컬럼의 필터 팝업을 엽니다.
                var headerCell = dataGridView1.CurrentCell?.OwningColumn.HeaderCell as DataGridViewAutoFilterColumnHeaderCell;

                if (headerCell != null)
                {
                    headerCell.ShowDropDownList();
                    e.Handled = true;
                }
            }
        }
    }
}
