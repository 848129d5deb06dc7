/*
 * Holds the column filter model: FilterItem is one checkable value in a filter list, and
 * FilterState gathers a column's whole filter setup (mode, checked values, list search text, a
 * text condition with two search values, case sensitivity, an expression and header text), which
 * can be copied so that edits do not touch the original.
 */
namespace SyncGantt.Models.Filter;

public class FilterItem
{
    public string DisplayText { get; set; }

    public string FilterValue { get; set; }

    public bool IsChecked { get; set; }

    public bool IsVisible { get; set; }

    public bool IsSpecialItem { get; set; }

    public string SearchableText { get; set; }

    public FilterItem(string displayText, string filterValue, bool isSpecialItem = false, bool isChecked = true)
    {
        DisplayText = displayText;
        FilterValue = filterValue;
        IsChecked = isChecked;
        IsVisible = true;
        IsSpecialItem = isSpecialItem;
        // SearchableText is lowered once here and is not refreshed when DisplayText is set later;
        // a null display text gives an empty string instead of throwing.
        SearchableText = displayText?.ToLower() ?? string.Empty;
    }

    public override string ToString() => DisplayText;
}

public class FilterState
{
    public FilterMode Mode { get; set; }

    public HashSet<string> SelectedValues { get; set; }

    public string ListSearchText { get; set; }

    public TextSearchCondition Condition { get; set; }

    public string SearchValue { get; set; }

    public string SearchValue2 { get; set; }

    public bool CaseSensitive { get; set; }

    public string FilterExpression { get; set; }

    public string HeaderFilterText { get; set; }

    public FilterState()
    {
        Mode = FilterMode.CheckBoxList;
        SelectedValues = new HashSet<string>();
        ListSearchText = string.Empty;
        Condition = TextSearchCondition.Contains;
        SearchValue = string.Empty;
        SearchValue2 = string.Empty;
        CaseSensitive = false;
        FilterExpression = string.Empty;
        HeaderFilterText = string.Empty;
    }

    /// <summary>
    /// SelectedValues gets a new set, so changing the clone's selection leaves the original
    /// unchanged; the other members are enum or bool values or immutable strings.
    /// </summary>
    public FilterState Clone() => new()
    {
        Mode = Mode,
        SelectedValues = new HashSet<string>(SelectedValues),
        ListSearchText = ListSearchText,
        Condition = Condition,
        SearchValue = SearchValue,
        SearchValue2 = SearchValue2,
        CaseSensitive = CaseSensitive,
        FilterExpression = FilterExpression,
        HeaderFilterText = HeaderFilterText
    };
}
