/*
 * Tests the filtering below the grid. FilterService turns a column, a FilterState and check-list
 * items into an expression, which SortableBindingList applies to its rows. EvaluateCondition
 * compares single values for the popup. A sorted list must keep its order across filtering and
 * edits. The rule engine inside DataGridViewCellColorAdapter must choose colours by operator and
 * priority and follow rule edits.
 */
using System.ComponentModel;
using SyncGantt.Models;
using SyncGantt.Models.Filter;
using SyncGantt.Services.CellColoringSystem;
using SyncGantt.Services.FilterService;
using SyncGantt.Tests.Support;
using SyncGantt.Utils;

namespace SyncGantt.Tests;

public class FilterRuleTests
{
    /// <summary>
    /// The three rows have distinct departments and capacities; Spare_1's empty department and zero
    /// capacity supply the empty and lowest cases.
    /// </summary>
    private static SortableBindingList<Resource> Resources() =>
    [
        new Resource { Id = 1, Name = "Cutting line", Department = "Production", Capacity = 16 },
        new Resource { Id = 2, Name = "QC inspector", Department = "Quality", Capacity = 8 },
        new Resource { Id = 3, Name = "Spare_1", Department = "", Capacity = 0 },
    ];

    /// <summary>
    /// Builds the expression for one text condition with no check-list items, applies it to a fresh
    /// list and returns the remaining names in list order.
    /// </summary>
    private static string[] Left(string column, TextSearchCondition condition, string value, string value2 = "")
    {
        var list = Resources();
        list.Filter = new FilterService().BuildFilterExpression(column, new FilterState { Mode = FilterMode.TextSearch, Condition = condition, SearchValue = value, SearchValue2 = value2 }, []);
        return list.Select(r => r.Name).ToArray();
    }

    [Fact]
    public void EachTextConditionLeavesTheRowsItNamesInTheBoundList()
    {
        // Matching ignores case: "LINE" finds "Cutting line".
        Assert.Equal(["Cutting line"], Left("Name", TextSearchCondition.Contains, "LINE"));
        Assert.Equal(["QC inspector", "Spare_1"], Left("Name", TextSearchCondition.NotContains, "line"));
        Assert.Equal(["QC inspector"], Left("Department", TextSearchCondition.Equals, "quality"));
        Assert.Equal(["Cutting line", "Spare_1"], Left("Department", TextSearchCondition.NotEquals, "Quality"));
        Assert.Equal(["QC inspector"], Left("Name", TextSearchCondition.StartsWith, "qc"));
        // The underscore in "_1" is matched literally, not as a single-character wildcard.
        Assert.Equal(["Spare_1"], Left("Name", TextSearchCondition.EndsWith, "_1"));
        Assert.Equal(["Spare_1"], Left("Department", TextSearchCondition.IsEmpty, ""));
        Assert.Equal(["Cutting line", "QC inspector"], Left("Department", TextSearchCondition.IsNotEmpty, ""));
        Assert.Equal(["Cutting line"], Left("Capacity", TextSearchCondition.GreaterThan, "8"));
        Assert.Equal(["Spare_1"], Left("Capacity", TextSearchCondition.LessThan, "8"));
        // Between includes both ends, so 8 and 16 both pass.
        Assert.Equal(["Cutting line", "QC inspector"], Left("Capacity", TextSearchCondition.Between, "8", "16"));
        // An empty Contains value leaves all three rows.
        Assert.Equal(3, Left("Name", TextSearchCondition.Contains, "").Length);
        var list = Resources();
        // The list also takes a hand-written expression with NOT LIKE and a % wildcard.
        list.Filter = "[Name] NOT LIKE 'QC%'";
        Assert.Equal(["Cutting line", "Spare_1"], list.Select(r => r.Name));
    }

    [Fact]
    public void CheckListKeepsTheCheckedValuesTheBlankItemAndQuotedTextAndThePopupConditionsCompareNumbersAsNumbers()
    {
        var list = Resources();
        list.Add(new Resource { Id = 4, Name = "O'Neil crew", Department = "Maintenance" });
        // Only Production and the blank item stay checked, so rows with Production or an empty
        // department remain.
        var items = new List<FilterItem> { new("Production", "Production"), new("Quality", "Quality", isChecked: false), new("(blank)", "", isSpecialItem: true), new("Maintenance", "Maintenance", isChecked: false) };
        var service = new FilterService();
        list.Filter = service.BuildFilterExpression("Department", new FilterState { Mode = FilterMode.CheckBoxList }, items);
        Assert.Equal(["Cutting line", "Spare_1"], list.Select(r => r.Name));
        // The apostrophe in "O'Neil" has to be escaped in the built expression for the match to
        // succeed.
        list.Filter = service.BuildFilterExpression("Name", new FilterState { Mode = FilterMode.CheckBoxList }, [new("O'Neil crew", "O'Neil crew"), new("QC inspector", "QC inspector", isChecked: false)]);
        Assert.Equal(["O'Neil crew"], list.Select(r => r.Name));
        // With every item unchecked, no row is left.
        list.Filter = service.BuildFilterExpression("Department", new FilterState { Mode = FilterMode.CheckBoxList }, items.Select(i => new FilterItem(i.DisplayText, i.FilterValue, i.IsSpecialItem, isChecked: false)));
        Assert.Empty(list);
        list.RemoveFilter();
        Assert.Equal(4, list.Count);

        // Numeric text compares as numbers, so "10" beats "9" although it sorts first as text;
        // non-numeric "b" is not greater than "c".
        Assert.True(service.EvaluateCondition("10", "9", "", TextSearchCondition.GreaterThan));
        Assert.False(service.EvaluateCondition("b", "c", "", TextSearchCondition.GreaterThan));
        Assert.True(service.EvaluateCondition("16", "8", "16", TextSearchCondition.Between));
        // With the bounds given as 16 then 8, the value 16 does not match, so bound order matters
        // here.
        Assert.False(service.EvaluateCondition("16", "16", "8", TextSearchCondition.Between));
        // NotEquals against an empty value matches non-empty text, and IsNotEmpty rejects an empty
        // string.
        Assert.True(service.EvaluateCondition("anything", "", "", TextSearchCondition.NotEquals));
        Assert.False(service.EvaluateCondition("", "", "", TextSearchCondition.IsNotEmpty));
    }

    [Fact]
    public void SortedFilteredListKeepsItsOrderAndTakesEditsMadeWhileFiltered()
    {
        var list = Resources();
        var capacity = TypeDescriptor.GetProperties(typeof(Resource))["Capacity"]!;
        ((IBindingList)list).ApplySort(capacity, ListSortDirection.Descending);
        Assert.Equal([16d, 8d, 0d], list.Select(r => r.Capacity));
        list.Filter = "Capacity < 10";
        Assert.Equal(["QC inspector", "Spare_1"], list.Select(r => r.Name));
        // Edits made while filtered survive RemoveFilter: Press at 12 sorts between 16 and 8, and
        // Spare_1 is gone.
        list.Add(new Resource { Id = 9, Name = "Press", Capacity = 12 });
        list.Remove(list.Single(r => r.Id == 3));
        list.RemoveFilter();
        Assert.Equal(["Cutting line", "Press", "QC inspector"], list.Select(r => r.Name));
    }

    [Fact]
    public void ColourRulesMatchByOperatorAndPriorityAndFollowEveryRuleEdit()
    {
        using var adapter = new DataGridViewCellColorAdapter();
        // Reads the adapter's private rule engine so colours can be evaluated without a grid.
        var engine = ChartHost.Field<CellColorRuleEngine>(adapter, "_ruleEngine");
        ColorRule Rule(string column, ComparisonOperator op, string value, Color back, int priority = 1, string to = "")
        {
            var rule = adapter.RuleManager.CreateRule();
            (rule.Operator, rule.Value, rule.ValueTo, rule.BackgroundColor, rule.Priority, rule.ColumnName) = (op, value, to, back, priority, column);
            return rule;
        }

        Color? Back(string column, object? value) => engine.EvaluateColor(column, value)?.BackColor;

        var over = Rule("Capacity", ComparisonOperator.GreaterThan, "8", Color.Red);
        // Blue at priority 2 wins at 16 even with its bounds reversed; 10 is below 12, so red
        // applies, and 8 matches neither rule.
        Rule("Capacity", ComparisonOperator.Between, "20", Color.Blue, priority: 2, to: "12");
        Assert.Equal(Color.Blue, Back("Capacity", 16d));
        Assert.Equal(Color.Red, Back("Capacity", 10d));
        Assert.Null(Back("Capacity", 8d));
        Rule("Priority", ComparisonOperator.GreaterThanOrEqual, "9", Color.Green);
        Assert.Equal(Color.Green, Back("Priority", 10));
        Rule("Priority", ComparisonOperator.LessThan, "1", Color.Silver);
        Assert.Equal(Color.Silver, Back("Priority", 0));
        // A null value matches no rule, not even LessThan 1.
        Assert.Null(Back("Priority", null));
        Rule("Department", ComparisonOperator.NotEquals, "Quality", Color.Khaki);
        Assert.Equal(Color.Khaki, Back("Department", "Production"));
        // NotEquals ignores case, so "QUALITY" counts as equal and gets no colour, and null gets
        // none either.
        Assert.Null(Back("Department", "QUALITY"));
        Assert.Null(Back("Department", null));
        Rule("StartDate", ComparisonOperator.LessThan, "2026-12-15", Color.Gray);
        // The date text in the rule is compared against DateTime values.
        Assert.Equal(Color.Gray, Back("StartDate", new DateTime(2026, 12, 14, 6, 0, 0)));
        Rule("Name", ComparisonOperator.EndsWith, "LINE", Color.Pink);
        Assert.Equal(Color.Pink, Back("Name", "Cutting line"));

        over.IsEnabled = false;
        // Disabling the red rule takes effect at once, so 10 no longer matches any enabled rule.
        Assert.Null(Back("Capacity", 10d));
    }
}
