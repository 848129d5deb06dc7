using SyncGantt.Models.Filter;
using System.Collections.Generic;

namespace SyncGantt.Services.FilterService;

/// <summary>
/// Builds DataView RowFilter expression text from checked values or from a text search condition.
/// </summary>
public interface IFilterExpressionBuilder
{
    string BuildCheckBoxExpression(string columnName, IEnumerable<FilterItem> allItems);

    string BuildTextSearchExpression(string columnName, TextSearchCondition condition, string? searchValue, string? searchValue2);
}
