/*
 * Builds filter expression strings with bracketed column names and single-quoted literals,
 * covering the same conditions that the in-memory evaluator checks. BuildCheckBoxExpression ORs
 * together one clause per checked list item, with special results when all or none are checked.
 * BuildTextSearchExpression maps one condition to one clause. An empty string means "no filter",
 * which callers must treat as matching everything. Literal values have their single quotes
 * doubled, and LIKE patterns additionally have their wildcard characters bracketed.
 */
using SyncGantt.Models.Filter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyncGantt.Services.FilterService;

public class FilterExpressionBuilder : IFilterExpressionBuilder
{
    public string BuildCheckBoxExpression(string columnName, IEnumerable<FilterItem> allItems)
    {
        var checkedItems = allItems.Where(i => i.IsChecked).ToList();
        var totalItems = allItems.Count();

        // When every item is checked there is no restriction, so the result is empty. The
        // totalItems > 0 guard sends an empty list on to the next branch, which returns "1=0".
        if (checkedItems.Count == totalItems && totalItems > 0)
        {
            return string.Empty;
        }

        if (checkedItems.Count == 0)
        {
            // "1=0" is never true, so no row matches when nothing is checked.
            return "1=0";
        }

        // Checked "A" plus the blank entry on column Name gives "[Name]='A' OR
        // (LEN(ISNULL([Name],''))=0)", with clauses in the order of allItems.
        var conditions = checkedItems.Select(item => BuildSingleItemExpression(columnName, item));
        return string.Join(" OR ", conditions);
    }

    public string BuildTextSearchExpression(string columnName, TextSearchCondition condition, string? searchValue, string? searchValue2)
    {
        // An unrecognised condition yields "", meaning no filter, which mirrors the evaluator
        // returning true.
        return condition switch
        {
            TextSearchCondition.Contains => BuildContainsExpression(columnName, searchValue),
            TextSearchCondition.NotContains => BuildNotContainsExpression(columnName, searchValue),
            TextSearchCondition.Equals => BuildEqualsExpression(columnName, searchValue),
            TextSearchCondition.NotEquals => BuildNotEqualsExpression(columnName, searchValue),
            TextSearchCondition.StartsWith => BuildStartsWithExpression(columnName, searchValue),
            TextSearchCondition.EndsWith => BuildEndsWithExpression(columnName, searchValue),
            TextSearchCondition.IsEmpty => BuildIsEmptyExpression(columnName),
            TextSearchCondition.IsNotEmpty => BuildIsNotEmptyExpression(columnName),
            TextSearchCondition.GreaterThan => BuildGreaterThanExpression(columnName, searchValue),
            TextSearchCondition.LessThan => BuildLessThanExpression(columnName, searchValue),
            TextSearchCondition.Between => BuildBetweenExpression(columnName, searchValue, searchValue2),
            _ => string.Empty
        };
    }

    private string BuildSingleItemExpression(string columnName, FilterItem item)
    {
        // An empty FilterValue denotes the blank entry and matches both NULL and zero-length
        // values.
        if (item.FilterValue == string.Empty)
        {
            return $"(LEN(ISNULL([{columnName}],''))=0)";
        }

        // "<>" is the marker for the non-blank entry and produces the inverse test.
        if (item.FilterValue == "<>")
        {
            return $"(LEN(ISNULL([{columnName}],''))>0)";
        }

        var escapedValue = EscapeSqlString(item.FilterValue);
        return $"[{columnName}]='{escapedValue}'";
    }

    private string BuildContainsExpression(string columnName, string? value)
    {
        // An empty value yields no filter, matching the evaluator's true for an empty search.
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        // For example, "50%" becomes "[Name] LIKE '%50[%]%'", so the percent sign is matched
        // literally.
        var escapedValue = EscapeLike(value);
        return $"[{columnName}] LIKE '%{escapedValue}%'";
    }

    private string BuildNotContainsExpression(string columnName, string? value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        var escapedValue = EscapeLike(value);
        return $"[{columnName}] NOT LIKE '%{escapedValue}%'";
    }

    private string BuildEqualsExpression(string columnName, string? value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        // Plain equality has no wildcards, so only quote doubling is needed.
        var escapedValue = EscapeSqlString(value);
        return $"[{columnName}]='{escapedValue}'";
    }

    private string BuildNotEqualsExpression(string columnName, string? value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        var escapedValue = EscapeSqlString(value);
        return $"[{columnName}]<>'{escapedValue}'";
    }

    private string BuildStartsWithExpression(string columnName, string? value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        var escapedValue = EscapeLike(value);
        return $"[{columnName}] LIKE '{escapedValue}%'";
    }

    private string BuildEndsWithExpression(string columnName, string? value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        var escapedValue = EscapeLike(value);
        return $"[{columnName}] LIKE '%{escapedValue}'";
    }

    private string BuildIsEmptyExpression(string columnName)
    {
        return $"(LEN(ISNULL([{columnName}],''))=0)";
    }

    private string BuildIsNotEmptyExpression(string columnName)
    {
        return $"(LEN(ISNULL([{columnName}],''))>0)";
    }

    private string BuildGreaterThanExpression(string columnName, string? value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        // The value is always emitted as a quoted literal, and no number parsing happens here,
        // unlike the in-memory evaluator.
        return $"[{columnName}]>'{EscapeSqlString(value)}'";
    }

    private string BuildLessThanExpression(string columnName, string? value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        return $"[{columnName}]<'{EscapeSqlString(value)}'";
    }

    private string BuildBetweenExpression(string columnName, string? value1, string? value2)
    {
        if (string.IsNullOrEmpty(value1) || string.IsNullOrEmpty(value2))
            return string.Empty;

        // Both bounds are inclusive. For example, "1" and "5" on Qty give "[Qty]>='1' AND
        // [Qty]<='5'".
        return $"[{columnName}]>='{EscapeSqlString(value1)}' AND [{columnName}]<='{EscapeSqlString(value2)}'";
    }

    private string EscapeSqlString(string value)
    {
        // Doubling keeps the literal closed, so O'Brien becomes 'O''Brien'.
        return value.Replace("'", "''");
    }

    private string EscapeLike(string value)
    {
        // "[" must be replaced first. If it were done later, the brackets added around "%", "*"
        // and "_" would be escaped again, turning "[%]" into "[[]%]". For example, "a_b" becomes
        // "a[_]b".
        return value
            .Replace("'", "''")
            .Replace("[", "[[]")
            .Replace("%", "[%]")
            .Replace("*", "[*]")
            .Replace("_", "[_]");
    }
}
