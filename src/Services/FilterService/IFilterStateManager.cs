using SyncGantt.Models.Filter;
using System.Collections.Generic;

namespace SyncGantt.Services.FilterService;

/// <summary>
/// Keeps the checked and visible flags of a filter's value list and the filter state in step.
/// </summary>
public interface IFilterStateManager
{
    void RestoreFromState(IEnumerable<FilterItem> items, FilterState state);

    void ApplyListSearch(IEnumerable<FilterItem> items, FilterState state);

    void ApplyTextSearchCondition(IEnumerable<FilterItem> items, string searchValue, string? searchValue2, TextSearchCondition condition);

    void SetAllVisibleItemsChecked(IEnumerable<FilterItem> items, bool isChecked);

    bool AreAllVisibleItemsChecked(IEnumerable<FilterItem> items);

    void UpdateState(FilterState state, IEnumerable<FilterItem> items, FilterMode mode);
}
