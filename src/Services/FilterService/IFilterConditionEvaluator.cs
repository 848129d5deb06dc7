using SyncGantt.Models.Filter;

namespace SyncGantt.Services.FilterService;

/// <summary>
/// Tests one value against a text search condition.
/// </summary>
public interface IFilterConditionEvaluator
{
    bool Evaluate(string? itemValue, string? searchValue, string? searchValue2, TextSearchCondition condition);
}
