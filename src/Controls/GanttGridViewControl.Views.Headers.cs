using SyncGantt.Components.DataGridViewAutoFilter;
using SyncGantt.Models;
using SyncGantt.Services.CellColoringSystem;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

public partial class GanttGridViewControl
{
    public void ClearAllFilters()
    {
        // Removes the bound filter; the id row-visibility filter is not touched here.
        DataGridViewAutoFilterTextBoxColumn.RemoveFilter(dataGridView1);
        _cellColorAdapter.InvalidateColorCache(); // 셀 색상 캐시 재계산
        FiltersChanged?.Invoke(this, EventArgs.Empty); // 필터 정리 후 연쇄 상태를 수동 클리어 경로에서도 동기화
    }
    /// <summary>
    /// 바인딩 필터가 적용되어 있으면 1, 아니면 0
    /// </summary>
    public int ActiveFilterCount
    {
        get
        {
            // The bound filter is a single expression, so the count is 0 or 1 at most.
            if (dataGridView1.DataSource is BindingSource bs && !string.IsNullOrEmpty(bs.Filter)) return 1;
            return 0;
        }
    }

    /// <summary>필터 적용 상태가 바뀌면 발생.</summary>
    public event EventHandler? FiltersChanged;

    private void clearFiltersMenuItem_Click(object? sender, EventArgs e)
    {
        ClearAllFilters();
        dataGridView1.Invalidate();
    }

    /// <summary>셀 색상 칠하기 on/off.</summary>
    public void SetCellColoringEnabled(bool enabled) => _cellColorAdapter.IsEnabled = enabled;

    /// <summary>
    /// 셀 색상 규칙 관리자
    /// </summary>
    public ColorRuleManager ColorRuleManager => _cellColorAdapter.RuleManager;
}
