using System.Windows.Forms;

namespace SyncGantt.Controls;

public partial class GanttGridViewControl
{
    #region ScrollSync
    private void DataGridView1_MouseWheel(object? sender, MouseEventArgs e)
    {
        try
        {
            // Shift + 휠: 가로 스크롤
            if (Control.ModifierKeys.HasFlag(Keys.Shift))
            {
                // Each 120 wheel unit scrolls 30 px; example: Delta -240 moves right by 60 px; the
                // offset never goes below 0.
                int deltaX = (e.Delta / 120) * 30; // 한 틱당 30px
                int currentHOffset = dataGridView1.HorizontalScrollingOffset;
                int newHOffset = currentHOffset - deltaX;
                if (newHOffset < 0) newHOffset = 0;

                if (newHOffset != currentHOffset)
                {
                    dataGridView1.HorizontalScrollingOffset = newHOffset;
                }
                return;
            }

            // 일반 휠: 세로 스크롤 + 차트도 동기화. 단위는 보이는 행 순서라
            // 필터로 감춘 행이 휠 한 틱의 이동을 무력화하지 않는다.
            int deltaY = e.Delta / 120; // 한 틱당 1행 이동 (방향 반전)
            int currentOrdinal = FirstDisplayedVisibleRowOrdinal;
            if (currentOrdinal < 0) return;

            // Clamped to visible rows; with none visible the range is 0.
            int newOrdinal = Math.Clamp(currentOrdinal - deltaY, 0,
                Math.Max(0, GridVisibleRowIndex.VisibleCount(dataGridView1.Rows) - 1));
            if (newOrdinal != currentOrdinal && TrySetFirstDisplayedVisibleRow(newOrdinal))
                NotifyScrollToGanttChart(newOrdinal);
        }
        catch (Exception)
        {
        }
    }

    private void NotifyScrollToGanttChart(int rowIndex)
    {
        GanttChart?.SyncScrollFromGrid(rowIndex);
    }
    #endregion
}
