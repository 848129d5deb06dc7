using SyncGantt.Models;
using SyncGantt.Models.Filter;
using SyncGantt.Services.FilterService;
using SyncGantt.Utils;

namespace SyncGantt.Tests;

public class FilterRuleTests
{
    private static SortableBindingList<Resource> Resources() =>
    [
        new Resource { Id = 1, Name = "Cutting line", Department = "Production", Capacity = 16 },
        new Resource { Id = 2, Name = "QC inspector", Department = "Quality", Capacity = 8 },
        new Resource { Id = 3, Name = "Spare_1", Department = "", Capacity = 0 },
    ];

    private static string[] Left(string column, TextSearchCondition condition, string value, string value2 = "")
    {
        var list = Resources();
        list.Filter = new FilterService().BuildFilterExpression(column, new FilterState { Mode = FilterMode.TextSearch, Condition = condition, SearchValue = value, SearchValue2 = value2 }, []);
        return list.Select(r => r.Name).ToArray();
    }

    [Fact]
    public void EachTextConditionLeavesTheRowsItNamesInTheBoundList()
    {
        Assert.Equal(["Cutting line"], Left("Name", TextSearchCondition.Contains, "LINE"));
        Assert.Equal(["QC inspector", "Spare_1"], Left("Name", TextSearchCondition.NotContains, "line"));
        Assert.Equal(["QC inspector"], Left("Department", TextSearchCondition.Equals, "quality"));
        Assert.Equal(["Cutting line", "Spare_1"], Left("Department", TextSearchCondition.NotEquals, "Quality"));
        Assert.Equal(["QC inspector"], Left("Name", TextSearchCondition.StartsWith, "qc"));
        Assert.Equal(["Spare_1"], Left("Name", TextSearchCondition.EndsWith, "_1"));
        Assert.Equal(["Spare_1"], Left("Department", TextSearchCondition.IsEmpty, ""));
        Assert.Equal(["Cutting line", "QC inspector"], Left("Department", TextSearchCondition.IsNotEmpty, ""));
        Assert.Equal(["Cutting line"], Left("Capacity", TextSearchCondition.GreaterThan, "8"));
        Assert.Equal(["Spare_1"], Left("Capacity", TextSearchCondition.LessThan, "8"));
        Assert.Equal(["Cutting line", "QC inspector"], Left("Capacity", TextSearchCondition.Between, "8", "16"));
        Assert.Equal(3, Left("Name", TextSearchCondition.Contains, "").Length);
    }
}
