namespace SyncGantt.Components.DataGridViewAutoFilter;

/// <summary>
/// Text box column whose header is a <see cref="DataGridViewAutoFilterColumnHeaderCell"/>. The
/// header does the sorting itself (only when <see cref="AutomaticSortingEnabled"/>), so the grid's
/// own header-click sorting stays off.
/// </summary>
public class DataGridViewAutoFilterTextBoxColumn : DataGridViewTextBoxColumn
{
    public DataGridViewAutoFilterTextBoxColumn()
    {
        HeaderCell = new DataGridViewAutoFilterColumnHeaderCell();
        SortMode = DataGridViewColumnSortMode.Programmatic;
    }

    private DataGridViewAutoFilterColumnHeaderCell FilterHeaderCell => (DataGridViewAutoFilterColumnHeaderCell)HeaderCell;

    /// <summary>Whether a click on the header caption sorts by this column.</summary>
    public bool AutomaticSortingEnabled
    {
        get => FilterHeaderCell.AutomaticSortingEnabled;
        set => FilterHeaderCell.AutomaticSortingEnabled = value;
    }

    /// <summary>Whether the header shows and applies its filter.</summary>
    public bool FilteringEnabled
    {
        get => FilterHeaderCell.FilteringEnabled;
        set => FilterHeaderCell.FilteringEnabled = value;
    }

    /// <summary>Drops every header filter of <paramref name="dataGridView"/> and the bound list's filter.</summary>
    public static void RemoveFilter(DataGridView dataGridView) =>
        DataGridViewAutoFilterColumnHeaderCell.RemoveFilter(dataGridView);
}
