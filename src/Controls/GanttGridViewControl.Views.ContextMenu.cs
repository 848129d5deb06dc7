using SyncGantt.Models;

namespace SyncGantt.Controls;

public partial class GanttGridViewControl
{
    /// <summary>
    /// 캔버스 Y 좌표에 해당하는 리소스를 반환 (외부에서 사용)
    /// </summary>
    public Resource? GetResourceForRowAtY(int y)
    {
        // Hit-tests at a fixed x of 40 so the y alone picks the row.
        var hit = dataGridView1.HitTest(40, y); // NameColumnX
        return ResolveResourceAtRow(dataGridView1, hit.RowIndex);
    }

    /// <summary>
    /// 행 인덱스 → Resource (리소스 행만; 그 외·범위 이탈은 null).
    /// </summary>
    internal static Resource? ResolveResourceAtRow(DataGridView grid, int rowIndex)
    {
        // Out-of-range and header indexes give null instead of throwing.
        if (rowIndex < 0 || rowIndex >= grid.RowCount) return null;
        return grid.Rows[rowIndex].DataBoundItem as Resource;
    }
}
