/*
 * Runs the task-tree mode of the grid. SetupTaskTreeGridView drops the resource binding, builds
 * five fixed auto-filter columns, copies the given tasks into a new SortableBindingList, and binds
 * it through a fresh BindingSource. Two Reset listeners tell the chart about tree changes. The one
 * on the list is hooked first, so it fires before the binding source passes the reset on to the
 * grid and lets the chart act before the rows are rebuilt. The one on the binding source fires
 * afterwards. The Dispose helpers unhook each handler before disposing, so a replaced source
 * cannot call back into this control.
 */
using System.ComponentModel;
using SyncGantt.Components.DataGridViewAutoFilter;
using SyncGantt.Models;
using SyncGantt.Services;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

public partial class GanttGridViewControl
{
    /// <summary>
    /// True while the grid shows the task tree; SetupResourceGridView clears it and both tree
    /// listeners check it.
    /// </summary>
    private bool _taskTreeMode;
    /// <summary>
    /// The list the tree grid binds to; it is replaced only through SetTaskTreeDataSource, which
    /// moves the reset listener with it.
    /// </summary>
    private SortableBindingList<GanttTask>? _taskTreeDataSource;
    private BindingSource? _taskTreeBindingSource;
    /// <summary>
    /// 부모 행 셀 합성에 쓰는 Bold 계열 폰트 Lazy 캐시 — 키 = base 폰트 식별값(Family/Size/Unit/Style).
    /// </summary>
    private Font? _treeSummaryFont;
    /// <summary>
    /// 계산한 캐시의 base 키 — 매 호출 Font.Equals 할당(드로잉 핫패스) 없이 비교하기 위한 튜플 필드 복사본.
    /// </summary>
    private (string Family, float Size, GraphicsUnit Unit, FontStyle Style)? _treeSummaryBaseKey;

    public bool IsTaskTreeMode => _taskTreeMode;

    /// <summary>
    /// The order matters: leave resource mode, style the grid, build the columns, then bind, and
    /// release the old resource filter last.
    /// </summary>
    public void SetupTaskTreeGridView(IReadOnlyList<GanttTask> visibleTasks)
    {
        _taskTreeMode = true;
        // The old resource list is kept so that its in-place filter can be released at the end,
        // once the grid no longer binds to it.
        var wasResourceList = _resourceDataSource;
        _resourceDataSource = null;
        _resourceFilterResultHandler = null;
        // Unhooks BindingSource_ListChanged so that resource handlers do not run for the tree
        // binding.
        DisposeResourceBindingSource();

        ApplyGridViewBaseStyle();
        // Tree mode allows several rows to be selected, while resource mode sets single selection.
        dataGridView1.MultiSelect = true;
        dataGridView1.AutoGenerateColumns = false;

        dataGridView1.Columns.Clear();
        dataGridView1.Columns.AddRange(new DataGridViewColumn[]
        {
            new DataGridViewAutoFilterTextBoxColumn
            {
                // The "Name" DataPropertyName is what the cell painter and the glyph hit test look
                // for to find the tree column.
                DataPropertyName = "Name",
                HeaderText = "작업명",
                Width = 220,
                MinimumWidth = 140,
                AutomaticSortingEnabled = false,
                FilteringEnabled = true
            },
            new DataGridViewAutoFilterTextBoxColumn
            {
                DataPropertyName = "StartDate",
                HeaderText = "시작일",
                Width = 70,
                DefaultCellStyle = new DataGridViewCellStyle { Format = "MM-dd" },
                AutomaticSortingEnabled = false,
                FilteringEnabled = true
            },
            new DataGridViewAutoFilterTextBoxColumn
            {
                DataPropertyName = "EndDate",
                HeaderText = "종료일",
                Width = 70,
                DefaultCellStyle = new DataGridViewCellStyle { Format = "MM-dd" },
                AutomaticSortingEnabled = false,
                FilteringEnabled = true
            },
            new DataGridViewAutoFilterTextBoxColumn
            {
                DataPropertyName = "Progress",
                HeaderText = "진행률",
                Width = 60,
                DefaultCellStyle = new DataGridViewCellStyle { Format = "0.#'%'", Alignment = DataGridViewContentAlignment.MiddleRight },
                AutomaticSortingEnabled = false,
                FilteringEnabled = true
            },
            new DataGridViewAutoFilterTextBoxColumn
            {
                DataPropertyName = "Status",
                HeaderText = "상태",
                Width = 70,
                AutomaticSortingEnabled = false,
                FilteringEnabled = true
            }
        });
        // Runs after the columns exist, so every new header cell gets the filter box setting, text
        // bridge and context menu.
        ApplyHeaderCellSettings();

        // The tasks are copied into a new list, so later changes to the caller's collection do not
        // reach the grid until RefreshTaskTreeRows runs.
        SetTaskTreeDataSource(new SortableBindingList<GanttTask>(visibleTasks.ToList()));
        // Disposing the old tree binding source after the new list is set leaves no tree listener
        // attached to a disposed source.
        DisposeTaskTreeBindingSource();
        _taskTreeBindingSource = new BindingSource { DataSource = _taskTreeDataSource };
        // This listener is added after the list-level one, so for a Reset it runs after the
        // chart's resetting hook.
        _taskTreeBindingSource.ListChanged += TaskTreeBindingSource_ListChanged;

        dataGridView1.DataSource = _taskTreeBindingSource;
        // Binding can make the first row current and selected, so both are cleared to start with
        // no selection.
        dataGridView1.CurrentCell = null;
        dataGridView1.ClearSelection();

        // Detach then attach moves the adapter's hooks to the grid again without attaching them
        // twice.
        _cellColorAdapter.DetachFromDataGridView();
        _cellColorAdapter.AttachToDataGridView(dataGridView1);
        _cellColorAdapter.InvalidateColorCache();

        ReleaseInPlaceResourceFilter(wasResourceList);
    }

    /// <summary>
    /// Keeps the scroll position across a full row replacement, and does nothing outside tree mode.
    /// </summary>
    public void RefreshTaskTreeRows(IReadOnlyList<GanttTask> visibleTasks)
    {
        if (!_taskTreeMode || _taskTreeDataSource == null) return;

        // -1 marks an empty grid, and in that case no scroll position is restored.
        var firstDisplayed = dataGridView1.RowCount > 0 ? dataGridView1.FirstDisplayedScrollingRowIndex : -1;
        _taskTreeDataSource.ReplaceAll(visibleTasks);
        // The old first row is clamped to the new row count; for example, first row 40 with 25
        // rows left gives 24.
        if (firstDisplayed >= 0 && dataGridView1.RowCount > 0)
            dataGridView1.FirstDisplayedScrollingRowIndex = Math.Min(firstDisplayed, dataGridView1.RowCount - 1);
    }

    /// <summary>
    /// 작업 트리 그리드의 표시 목록 스냅샷.
    /// </summary>
    public List<GanttTask> GetTreeDisplayTasks() =>
        (_taskTreeDataSource as IEnumerable<GanttTask>)?.ToList() ?? new List<GanttTask>();

    /// <summary>
    /// Moves the list-level reset listener from the old list to the new one; null only unhooks it.
    /// </summary>
    private void SetTaskTreeDataSource(SortableBindingList<GanttTask>? list)
    {
        if (_taskTreeDataSource != null)
            _taskTreeDataSource.ListChanged -= TaskTreeList_ListChangedBeforeGrid;
        _taskTreeDataSource = list;
        if (_taskTreeDataSource != null)
            _taskTreeDataSource.ListChanged += TaskTreeList_ListChangedBeforeGrid;
    }

    /// <summary>
    /// Runs before the binding source forwards the reset to the grid, giving the chart a chance to
    /// prepare while the old rows still exist.
    /// </summary>
    private void TaskTreeList_ListChangedBeforeGrid(object? sender, System.ComponentModel.ListChangedEventArgs e)
    {
        if (!_taskTreeMode || e.ListChangedType != ListChangedType.Reset) return;
        // Skips the call when there is no tree binding source or when it has raised events turned
        // off.
        if (_taskTreeBindingSource is not { RaiseListChangedEvents: true }) return;
        GanttChart?.OnTaskTreeRowsResetting();
    }

    /// <summary>
    /// Runs after the binding source handles a Reset, once the grid has the new rows.
    /// </summary>
    private void TaskTreeBindingSource_ListChanged(object? sender, System.ComponentModel.ListChangedEventArgs e)
    {
        if (!_taskTreeMode || e.ListChangedType != ListChangedType.Reset) return;
        GanttChart?.OnTaskTreeRowsChanged();
    }

    /// <summary>
    /// Unhooks the handler before disposing and clears the field, so calling this twice is
    /// harmless.
    /// </summary>
    private void DisposeTaskTreeBindingSource()
    {
        if (_taskTreeBindingSource is null) return;
        _taskTreeBindingSource.ListChanged -= TaskTreeBindingSource_ListChanged;
        _taskTreeBindingSource.Dispose();
        _taskTreeBindingSource = null;
    }

    /// <summary>
    /// Same order as the tree version, so later resets of a shared list do not reach a disposed
    /// binding source.
    /// </summary>
    private void DisposeResourceBindingSource()
    {
        if (_resourceBindingSource is null) return;
        _resourceBindingSource.ListChanged -= BindingSource_ListChanged;
        _resourceBindingSource.Dispose();
        _resourceBindingSource = null;
    }
}
