/*
 * Holds the editable, ordered list of color rules and the fixed set of resource columns that those
 * rules can target. Every change to the underlying BindingList is forwarded as one parameterless
 * RulesChanged event. That covers changes made through CreateRule, DeleteRule or the move methods,
 * and also changes made by a caller holding the list from GetBindingList. Rule ids come from a
 * counter that only ever grows.
 */
using System.ComponentModel;
using SyncGantt.Models;

namespace SyncGantt.Services.CellColoringSystem;

/// <summary>
/// 색칠 규칙 관리자
/// 동적 색칠 규칙의 CRUD를 담당합니다.
/// </summary>
public sealed class ColorRuleManager
{
    private readonly BindingList<ColorRule> _rules;
    private readonly List<ColumnInfo> _availableColumns;
    /// <summary>
    /// Next id to hand out; it is never decremented, so the ids of deleted rules are not reused.
    /// </summary>
    private int _nextRuleId = 1;

    /// <summary>
    /// 색칠 규칙 리스트 (변경 감지 가능)
    /// </summary>
    public IReadOnlyList<ColorRule> Rules => _rules;

    /// <summary>
    /// 사용 가능한 컬럼 정보
    /// </summary>
    public IReadOnlyList<ColumnInfo> AvailableColumns => _availableColumns;

    /// <summary>
    /// 규칙 변경 이벤트
    /// </summary>
    public event EventHandler? RulesChanged;

    public ColorRuleManager()
    {
        _rules = new BindingList<ColorRule>();
        // The handler drops the ListChangedEventArgs, so subscribers learn only that something
        // changed, not what changed or where.
        _rules.ListChanged += (s, e) => RulesChanged?.Invoke(this, EventArgs.Empty);
        _availableColumns = CreateAvailableColumns();
    }

    /// <summary>
    /// 규칙을 생성합니다.
    /// </summary>
    public ColorRule CreateRule()
    {
        // Object initializers run in order, so Id takes the counter's current value and Name reads
        // it back after the increment; the first rule gets id 1 and a name ending in 1. Until
        // Value is edited, the empty value under GreaterThanOrEqual compares every non-null Name
        // text as greater or equal, so the rule matches each such cell.
        var rule = new ColorRule
        {
            Id = _nextRuleId++,
            Name = $"규칙 {_nextRuleId - 1}",
            ColumnName = "Name",
            Operator = ComparisonOperator.GreaterThanOrEqual,
            Value = string.Empty,
            BackgroundColor = Color.LightGreen,
            ForegroundColor = Color.DarkGreen,
            Priority = 1,
            IsEnabled = true
        };

        // Adding raises ListChanged, and so RulesChanged, before the rule is returned to the
        // caller.
        _rules.Add(rule);
        return rule;
    }

    /// <summary>
    /// 규칙을 삭제합니다.
    /// </summary>
    public void DeleteRule(ColorRule rule)
    {
        // Removing a rule that is not in the list changes nothing and raises no event.
        _rules.Remove(rule);
    }

    /// <summary>
    /// 규칙을 위로 이동합니다 (우선순위 증가).
    /// </summary>
    public void MoveRuleUp(ColorRule rule)
    {
        var index = _rules.IndexOf(rule);
        // Index 0 is already first and -1 means the rule is not in the list; both cases leave the
        // list unchanged.
        if (index > 0)
        {
            // A move is a removal followed by an insertion, so subscribers see RulesChanged twice
            // for each move. Only the list position changes; the rule's Priority property is left
            // as it was.
            _rules.RemoveAt(index);
            _rules.Insert(index - 1, rule);
        }
    }

    /// <summary>
    /// 규칙을 아래로 이동합니다 (우선순위 감소).
    /// </summary>
    public void MoveRuleDown(ColorRule rule)
    {
        var index = _rules.IndexOf(rule);
        // The last rule, and a rule that is not in the list, stay where they are.
        if (index >= 0 && index < _rules.Count - 1)
        {
            _rules.RemoveAt(index);
            _rules.Insert(index + 1, rule);
        }
    }

    /// <summary>
    /// 바인딩 리스트를 가져옵니다 (UI 바인딩용).
    /// </summary>
    public BindingList<ColorRule> GetBindingList()
    {
        // Returns the live list, not a copy; rules added through it skip CreateRule and are not
        // numbered by _nextRuleId.
        return _rules;
    }

    /// <summary>
    /// Five columns, each tying a Resource property name to a display label, a value type and the
    /// operators offered for it; the list is built once per manager, in the constructor.
    /// </summary>
    private List<ColumnInfo> CreateAvailableColumns() => new()
    {
        new ColumnInfo
        {
            // The column key is taken with nameof, so renaming the Resource property changes
            // the key that rules store in ColumnName.
            Name = nameof(Resource.Name),
            DisplayName = "리소스명",
            DataType = typeof(string),
            SupportedOperators = [ComparisonOperator.Equals, ComparisonOperator.Contains, ComparisonOperator.StartsWith, ComparisonOperator.EndsWith, ComparisonOperator.Between]
        },
        new ColumnInfo
        {
            Name = nameof(Resource.Department),
            DisplayName = "부서",
            DataType = typeof(string),
            SupportedOperators = [ComparisonOperator.Equals, ComparisonOperator.GreaterThan, ComparisonOperator.LessThan, ComparisonOperator.GreaterThanOrEqual, ComparisonOperator.LessThanOrEqual, ComparisonOperator.Between]
        },
        new ColumnInfo
        {
            Name = nameof(Resource.StartDate),
            DisplayName = "시작일",
            DataType = typeof(DateTime),
            SupportedOperators = [ComparisonOperator.Equals, ComparisonOperator.GreaterThan, ComparisonOperator.LessThan, ComparisonOperator.GreaterThanOrEqual, ComparisonOperator.LessThanOrEqual, ComparisonOperator.Between]
        },
        new ColumnInfo
        {
            Name = nameof(Resource.EndDate),
            DisplayName = "종료일",
            DataType = typeof(DateTime),
            SupportedOperators = [ComparisonOperator.Equals, ComparisonOperator.GreaterThan, ComparisonOperator.LessThan, ComparisonOperator.GreaterThanOrEqual, ComparisonOperator.LessThanOrEqual, ComparisonOperator.Between]
        },
        new ColumnInfo
        {
            Name = nameof(Resource.Capacity),
            DisplayName = "용량(일)",
            DataType = typeof(double),
            SupportedOperators = [ComparisonOperator.Equals, ComparisonOperator.GreaterThan, ComparisonOperator.LessThan, ComparisonOperator.GreaterThanOrEqual, ComparisonOperator.LessThanOrEqual, ComparisonOperator.Between]
        }
    };
}
