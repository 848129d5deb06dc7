/*
 * Checks one text filter condition against a single item value in memory. Evaluate first turns
 * null inputs into empty strings, then dispatches on the condition to a private helper, and each
 * helper compares case-insensitively with ordinal rules. Most conditions treat an empty search
 * value as "no filter" and return true, so a half-filled filter lets every item through.
 * GreaterThan, LessThan and Between compare as numbers when every operand parses as a double, and
 * fall back to ordinal string comparison otherwise.
 */
using SyncGantt.Models.Filter;
using System;

namespace SyncGantt.Services.FilterService;

public class FilterConditionEvaluator : IFilterConditionEvaluator
{
    public bool Evaluate(string? itemValue, string? searchValue, string? searchValue2, TextSearchCondition condition)
    {
        // After this step the helpers never see null, so a null item behaves like "": Contains "a"
        // on a null item is false.
        var normalizedItemValue = NormalizeValue(itemValue);
        var normalizedSearchValue = NormalizeValue(searchValue);
        var normalizedSearchValue2 = NormalizeValue(searchValue2);

        // An unrecognised condition matches every item.
        return condition switch
        {
            TextSearchCondition.Contains => EvaluateContains(normalizedItemValue, normalizedSearchValue),
            TextSearchCondition.NotContains => EvaluateNotContains(normalizedItemValue, normalizedSearchValue),
            TextSearchCondition.Equals => EvaluateEquals(normalizedItemValue, normalizedSearchValue),
            TextSearchCondition.NotEquals => EvaluateNotEquals(normalizedItemValue, normalizedSearchValue),
            TextSearchCondition.StartsWith => EvaluateStartsWith(normalizedItemValue, normalizedSearchValue),
            TextSearchCondition.EndsWith => EvaluateEndsWith(normalizedItemValue, normalizedSearchValue),
            TextSearchCondition.IsEmpty => EvaluateIsEmpty(normalizedItemValue),
            TextSearchCondition.IsNotEmpty => EvaluateIsNotEmpty(normalizedItemValue),
            TextSearchCondition.GreaterThan => EvaluateGreaterThan(normalizedItemValue, normalizedSearchValue),
            TextSearchCondition.LessThan => EvaluateLessThan(normalizedItemValue, normalizedSearchValue),
            TextSearchCondition.Between => EvaluateBetween(normalizedItemValue, normalizedSearchValue, normalizedSearchValue2),
            _ => true
        };
    }

    private string NormalizeValue(string? value)
    {
        return value ?? string.Empty;
    }

    private static bool EvaluateContains(string item, string search)
    {
        // An empty search returns true here and in NotContains alike, so an empty NotContains does
        // not exclude everything.
        if (string.IsNullOrEmpty(search))
            return true;

        return item.Contains(search, StringComparison.OrdinalIgnoreCase);
    }

    private static bool EvaluateNotContains(string item, string search)
    {
        if (string.IsNullOrEmpty(search))
            return true;

        return item.Contains(search, StringComparison.OrdinalIgnoreCase) == false;
    }

    private static bool EvaluateEquals(string item, string search)
    {
        if (string.IsNullOrEmpty(search))
            return true;

        // Case is ignored, so "ABC" equals "abc".
        return item.Equals(search, StringComparison.OrdinalIgnoreCase);
    }

    private static bool EvaluateNotEquals(string item, string search)
    {
        if (string.IsNullOrEmpty(search))
            return true;

        return item.Equals(search, StringComparison.OrdinalIgnoreCase) == false;
    }

    private static bool EvaluateStartsWith(string item, string search)
    {
        if (string.IsNullOrEmpty(search))
            return true;

        return item.StartsWith(search, StringComparison.OrdinalIgnoreCase);
    }

    private static bool EvaluateEndsWith(string item, string search)
    {
        if (string.IsNullOrEmpty(search))
            return true;

        return item.EndsWith(search, StringComparison.OrdinalIgnoreCase);
    }

    private static bool EvaluateIsEmpty(string item)
    {
        // Null was already mapped to "", so null and "" both count as empty, while a
        // whitespace-only value counts as not empty.
        return string.IsNullOrEmpty(item);
    }

    private static bool EvaluateIsNotEmpty(string item)
    {
        return !string.IsNullOrEmpty(item);
    }

    private bool EvaluateGreaterThan(string normalizedItem, string normalizedSearch)
    {
        if (string.IsNullOrEmpty(normalizedSearch))
            return true;

        // Numeric comparison is used only when both sides parse. For example, "10" > "9" is true
        // here, whereas the ordinal string fallback would give false because '1' sorts before '9'.
        if (double.TryParse(normalizedItem, out double itemNum) &&
            double.TryParse(normalizedSearch, out double searchNum))
        {
            return itemNum > searchNum;
        }

        // Reached when either side is not a number. For example, "b" against "a" gives true.
        return string.Compare(normalizedItem, normalizedSearch, StringComparison.OrdinalIgnoreCase) > 0;
    }

    private bool EvaluateLessThan(string normalizedItem, string normalizedSearch)
    {
        if (string.IsNullOrEmpty(normalizedSearch))
            return true;

        if (double.TryParse(normalizedItem, out double itemNum) &&
            double.TryParse(normalizedSearch, out double searchNum))
        {
            return itemNum < searchNum;
        }

        return string.Compare(normalizedItem, normalizedSearch, StringComparison.OrdinalIgnoreCase) < 0;
    }

    private bool EvaluateBetween(string normalizedItem, string normalizedSearch, string normalizedSearch2)
    {
        // Both bounds are required, and a missing one passes every item.
        if (string.IsNullOrEmpty(normalizedSearch) || string.IsNullOrEmpty(normalizedSearch2))
            return true;

        if (double.TryParse(normalizedItem, out double itemNum) &&
            double.TryParse(normalizedSearch, out double searchNum1) &&
            double.TryParse(normalizedSearch2, out double searchNum2))
        {
            // Both bounds are inclusive. If the first bound is larger than the second, nothing
            // matches.
            return itemNum >= searchNum1 && itemNum <= searchNum2;
        }

        // This string fallback keeps the same inclusive bounds. For example, "m" lies between "a"
        // and "z".
        return string.Compare(normalizedItem, normalizedSearch, StringComparison.OrdinalIgnoreCase) >= 0 &&
               string.Compare(normalizedItem, normalizedSearch2, StringComparison.OrdinalIgnoreCase) <= 0;
    }
}
