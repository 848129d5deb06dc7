/*
 * Sets up and keeps the resource-mode grid in step with its data. SetupResourceGridView drops any
 * task-tree binding, wraps the resource list in a ListFilterFollowingBindingSource, and builds the
 * columns through ResourceGridColumnFactory with auto-filter header cells. It then binds the grid
 * and reattaches the cell color adapter. BindingSource_ListChanged clears the visible-count cache
 * on every list change and reports the surviving ids to the host handler. On a Reset it also drops
 * the id row filter and asks the chart to rebuild its rows. Row metrics come from
 * _metricsCalculator once binding completes or when RebuildResourceMetrics is called.
 */
using System.ComponentModel;
using System.Data;
using SyncGantt.Components.DataGridViewAutoFilter;
using SyncGantt.Models;
using SyncGantt.Services;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

public partial class GanttGridViewControl
{
    /// <summary>
    /// Runs for every change raised by the resource binding source, not only for resets.
    /// </summary>
    private void BindingSource_ListChanged(object? sender, ListChangedEventArgs e)
    {
        // Any add, remove or reset can change how many rows survive the id filter, so the cached
        // count is always discarded here.
        _visibleResourceCountCache = null;
        // A Reset means the rows were rebuilt, so the id-based row filter is dropped first; after
        // this, GetActiveResourceIds returns every resource in the list.
        if (e.ListChangedType == ListChangedType.Reset)
            SetRowVisibilityFilter(null);
        // The handler runs after the filter change above, so on a reset it receives the unfiltered
        // id list in source order.
        _resourceFilterResultHandler?.Invoke(GetActiveResourceIds());
        // The chart is told only after the host handler has seen the new id set.
        if (e.ListChangedType == ListChangedType.Reset)
            GanttChart?.OnResourceGridRowsRebuilt();
    }

    /// <summary>리소스 모드 그리드 설정.</summary>
    public void SetupResourceGridView(SortableBindingList<Resource> resources,
                                       SortableBindingList<GanttTask> allTasks,
                                       Action<List<int>> resourceFilterResultHandler)
    {
        // 작업 트리 모드에서 리소스 모드로 전환
        _taskTreeMode = false;
        // Passing null unhooks the list-level reset listener before the tree binding source is
        // disposed on the next line.
        SetTaskTreeDataSource(null);
        DisposeTaskTreeBindingSource();
        _resourceDataSource = resources;
        // The calculator keeps all tasks so that FillAllRows can compute per-resource values for
        // whichever rows are bound.
        _metricsCalculator.SetTasks(allTasks);
        _resourceFilterResultHandler = resourceFilterResultHandler;
        // A mode switch starts with no id row filter, so no rows are hidden from a previous
        // session.
        SetRowVisibilityFilter(null); // 모드 전환은 필터 리셋

        // The base style runs before the columns are built so that the row template height and
        // fonts apply to the new rows.
        ApplyGridViewBaseStyle();
        dataGridView1.MultiSelect = false;
        RebuildResourceGridColumns();

        // 리소스 BindingSource 설정
        DisposeResourceBindingSource();
        // Clears any filter stored on the list itself before a new binding source wraps it;
        // otherwise the grid would open showing only the old filtered subset.
        ReleaseInPlaceResourceFilter(resources);
        _resourceBindingSource = new ListFilterFollowingBindingSource
        {
            DataSource = resources
        };
        // The handler is detached again in DisposeResourceBindingSource, which must run before
        // this field is replaced.
        _resourceBindingSource.ListChanged += BindingSource_ListChanged;

        // Binding happens only after the columns exist, because AutoGenerateColumns is off and
        // rows bind to the prepared DataPropertyNames.
        dataGridView1.DataSource = _resourceBindingSource;
        // Detaching first keeps the adapter from being hooked to the grid twice across repeated
        // setups.
        _cellColorAdapter.DetachFromDataGridView();
        _cellColorAdapter.AttachToDataGridView(dataGridView1);
        // Cached colors belong to the previous rows, so they are recomputed for the new binding.
        _cellColorAdapter.InvalidateColorCache();
    }

    /// <summary>호스트가 채우는 리소스 그리드 컬럼 집합 설정 — 리소스 모드에서는 열 구성까지 다시 만든다.</summary>
    /// <param name="columns">리소스 그리드 컬럼 묶음.</param>
    public void SetResourceGridColumns(IReadOnlyList<ResourceGridColumn> columns)
    {
        // An empty collection is stored as null, so HasHostResourceGridColumns stays false for it.
        _resourceGridColumns = columns is { Count: > 0 } ? columns : null;
        // Outside resource mode the columns are only stored; SetupResourceGridView applies them
        // later through RebuildResourceGridColumns.
        if (!IsResourceMode) return; // 리소스 모드에서만 적용

        // 스키마가 바뀌므로 활성 바인딩 필터를 먼저 해제한다.
        var boundFilter = (_resourceBindingSource as BindingSource)?.Filter;
        // The filter expression may name columns that are about to disappear, so it is removed
        // before the schema changes.
        if (!string.IsNullOrEmpty(boundFilter)) _resourceBindingSource!.RemoveFilter();
        // The binding metadata is reset only when the extra property names actually changed, which
        // lets the grid see the new properties.
        if (ApplyExtraPropertyNames()) _resourceBindingSource?.ResetBindings(metadataChanged: true);
        // Clearing and re-adding the columns leaves the bound rows in place, but row visibility
        // has to be applied again.
        RebuildResourceGridColumns();
        // This only reapplies an existing non-empty id filter; with no filter every row stays
        // visible.
        ReapplyRowVisibilityFilter(); // 적용된 행 가시성 필터 재반영
        _cellColorAdapter.InvalidateColorCache();
    }

    /// <summary>리소스 그리드 컬럼 재구성.</summary>
    private void RebuildResourceGridColumns()
    {
        ApplyExtraPropertyNames();
        dataGridView1.AutoGenerateColumns = false;
        dataGridView1.Columns.Clear();
        // The factory builds the column set from the host columns, or from null when none were
        // given.
        dataGridView1.Columns.AddRange(ResourceGridColumnFactory.Create(_resourceGridColumns));
        foreach (DataGridViewColumn column in dataGridView1.Columns)
        {
            // The exact type check wraps any other header cell, including a derived type, in an
            // auto-filter header cell that keeps the original.
            if (column.HeaderCell.GetType() != typeof(DataGridViewAutoFilterColumnHeaderCell))
                column.HeaderCell = new DataGridViewAutoFilterColumnHeaderCell(column.HeaderCell);
        }
        // Must follow the wrapping so that the header settings reach the new auto-filter cells.
        ApplyHeaderCellSettings();
    }

    /// <summary>리소스 소스의 추가 속성 이름 적용 — 변경 여부.</summary>
    private bool ApplyExtraPropertyNames()
        => _resourceDataSource?.SetExtraPropertyNames(ResourceGridColumnFactory.ExtraKeysOf(_resourceGridColumns)) ?? false;

    /// <summary>
    /// Shared by both grid modes, so switching modes always resets the grid to this read-only,
    /// full-row-select look.
    /// </summary>
    private void ApplyGridViewBaseStyle()
    {
        EnableDoubleBuffer(dataGridView1);
        dataGridView1.AllowUserToAddRows = false;
        dataGridView1.AllowUserToDeleteRows = false;
        dataGridView1.AllowUserToResizeRows = false;
        dataGridView1.ReadOnly = true;
        dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        dataGridView1.RowHeadersVisible = false;
        dataGridView1.BackgroundColor = Color.White;
        dataGridView1.BorderStyle = BorderStyle.None;
        dataGridView1.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
        dataGridView1.GridColor = ColorTranslator.FromHtml("#F2F4F7");
        dataGridView1.ColumnHeadersDefaultCellStyle.BackColor = ColorTranslator.FromHtml("#FFFFFF");
        dataGridView1.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        dataGridView1.ColumnHeadersDefaultCellStyle.SelectionBackColor = ColorTranslator.FromHtml("#FFFFFF");
        dataGridView1.DefaultCellStyle.BackColor = Color.White;
        dataGridView1.DefaultCellStyle.SelectionBackColor = ColorTranslator.FromHtml("#EEF3FF");
        dataGridView1.DefaultCellStyle.SelectionForeColor = ColorTranslator.FromHtml("#1A1D23");
        // Fonts and row height both follow the current zoom; for example, ChartRowHeight 24 at
        // zoom 1.5 gives rows 36 px high.
        ApplyScaledFonts();
        dataGridView1.RowTemplate.Height = ScaleH(ChartRowHeight);
    }

    /// <summary>
    /// Does nothing outside resource mode or before SetTasks has supplied any tasks.
    /// </summary>
    public void RebuildResourceMetrics()
    {
        if (_resourceDataSource == null || !_metricsCalculator.HasTasks) return;
        _metricsCalculator.FillAllRows(dataGridView1);
        // Forces a repaint so the values written into the cells appear at once.
        dataGridView1.Refresh();
    }

    /// <summary>
    /// The grid recreates its rows after binding, so the metrics are written again into each new
    /// row.
    /// </summary>
    private void ResourceGrid_DataBindingComplete(object? sender, DataGridViewBindingCompleteEventArgs e)
    {
        _metricsCalculator.FillAllRows(dataGridView1);
    }

    /// <summary>
    /// The ids become a binding-source filter expression; for example, [3, 7] gives "Id = 3 OR Id =
    /// 7". A null or empty list leaves the current filter unchanged.
    /// </summary>
    public void ApplyExternalResourceSelection(List<int> resourceIds)
    {
        if (dataGridView1.DataSource is BindingSource bindingSource && resourceIds is { Count: > 0 })
        {
            var filter = string.Join(" OR ", resourceIds.Select(id => $"Id = {id}"));
            bindingSource.Filter = filter;
        }
    }

    /// <summary>
    /// The ids come back in source order, limited by the id row filter, not by the order rows are
    /// shown in the grid.
    /// </summary>
    public List<int> GetActiveResourceIds()
    {
        return GetOrderedResources().Select(r => r.Id).ToList();
    }

    /// <summary>이전 리소스 소스에 남아 있는 필터를 명시적으로 해제.</summary>
    private static void ReleaseInPlaceResourceFilter(SortableBindingList<Resource>? resources)
    {
        // Removes the filter held by the list object itself, which can outlive the binding source
        // that set it.
        resources?.RemoveFilter();
    }
}
