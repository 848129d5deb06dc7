namespace SyncGantt.Models.Filter;

/// <summary>How a column filter selects rows: by a check list of values, or by a text condition.</summary>
public enum FilterMode
{
    CheckBoxList,
    TextSearch,
}
