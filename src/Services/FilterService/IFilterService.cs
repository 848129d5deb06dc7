using SyncGantt.Models.Filter;
using System.Collections.Generic;

namespace SyncGantt.Services.FilterService;

/// <summary>
/// Drives a column header filter: the state of its value list and the row filter expression built
/// from it.
/// </summary>
public interface IFilterService
{
    string? BuildFilterExpression(string columnName, FilterState state, IEnumerable<FilterItem> allItems);

    void InitializeState(IEnumerable<FilterItem> items, FilterState state, FilterState? previousState);

    void ApplyListSearch(IEnumerable<FilterItem> items, FilterState state);

    void SetAllVisibleItemsChecked(IEnumerable<FilterItem> items, bool isChecked);

    bool AreAllVisibleItemsChecked(IEnumerable<FilterItem> items);

    void UpdateStateFromItems(FilterState state, IEnumerable<FilterItem> items, FilterMode mode);

    bool EvaluateCondition(string itemValue, string searchValue, string searchValue2, TextSearchCondition condition);
}
