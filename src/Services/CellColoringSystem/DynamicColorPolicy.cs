/*
 * Colors cells from a shared, bindable rule list by matching each rule's condition against the
 * cell value. Any list change refreshes SupportedColumns and marks a per-column cache dirty. The
 * next EvaluateColor rebuilds that cache, grouping enabled rules by column and sorting each group
 * by descending priority, then returns the colors of the first rule that matches.
 */
using System.ComponentModel;

namespace SyncGantt.Services.CellColoringSystem;

/// <summary>
/// 동적 색상 정책
/// 조건에 따라 셀 색상을 동적으로 변경합니다.
/// 모든 컬럼을 지원할 수 있습니다.
/// </summary>
public sealed class DynamicColorPolicy : ICellColorPolicy
{
    private readonly BindingList<ColorRule> _rules;
    /// <summary>
    /// Maps each column name to its enabled rules, highest priority first; it is rebuilt only after
    /// the dirty flag is set.
    /// </summary>
    private readonly Dictionary<string, List<ColorRule>> _sortedRulesByColumn = new();
    private bool _sortedRulesDirty = true;

    public string PolicyName => "Dynamic";

    public ISet<string> SupportedColumns { get; private set; } = new HashSet<string>();

    public DynamicColorPolicy(BindingList<ColorRule> rules)
    {
        _rules = rules;

        // 색칠 규칙 변경 감지
        _rules.ListChanged += OnRulesChanged;

        // 초기 지원 컬럼 업데이트
        UpdateSupportedColumns();

        // 초기 규칙 정렬
        RebuildSortedRulesIfDirty();
    }

    public CellColorResult? EvaluateColor(string columnName, object? value, object? rowData = null)
    {
        RebuildSortedRulesIfDirty();

        if (!_sortedRulesByColumn.TryGetValue(columnName, out var columnRules))
        {
            return null;
        }

        foreach (var rule in columnRules)
        {
            // The scan stops at the first match, so if rules of priority 5 and 2 both match, only
            // the priority 5 colors are returned.
            if (ColorRuleConditionEvaluator.Matches(rule, value))
            {
                return CellColorResult.Complete(rule.BackgroundColor, rule.ForegroundColor, rule.Priority);
            }
        }

        return null;
    }

    private void RebuildSortedRulesIfDirty()
    {
        if (!_sortedRulesDirty)
        {
            return;
        }

        // The flag is cleared first so that later evaluations reuse the cache until the next
        // ListChanged event.
        _sortedRulesDirty = false;
        RebuildSortedRules();
    }

    private void RebuildSortedRules()
    {
        _sortedRulesByColumn.Clear();

        foreach (var rule in _rules)
        {
            if (!rule.IsEnabled || string.IsNullOrWhiteSpace(rule.ColumnName))
            {
                continue;
            }

            if (!_sortedRulesByColumn.TryGetValue(rule.ColumnName, out var columnRules))
            {
                columnRules = [];
                _sortedRulesByColumn[rule.ColumnName] = columnRules;
            }

            columnRules.Add(rule);
        }

        // 각 컬럼별로 우선순위 내림차순 정렬
        foreach (var columnRules in _sortedRulesByColumn.Values)
        {
            // Comparing b to a yields descending order.
            columnRules.Sort((a, b) => b.Priority.CompareTo(a.Priority));
        }
    }

    private void OnRulesChanged(object? sender, ListChangedEventArgs e)
    {
        UpdateSupportedColumns();
        _sortedRulesDirty = true;
    }

    private void UpdateSupportedColumns()
    {
        // Disabled rules count here too, so a listed column can still evaluate to null when all of
        // its rules are off.
        var columns = _rules
            .Where(r => !string.IsNullOrWhiteSpace(r.ColumnName))
            .Select(r => r.ColumnName)
            .Distinct()
            .ToHashSet();

        SupportedColumns = columns;
    }
}
