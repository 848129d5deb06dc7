namespace SyncGantt.Models.Filter;

/// <summary>Condition of a text search filter.</summary>
public enum TextSearchCondition
{
    Contains,
    NotContains,
    Equals,
    NotEquals,
    StartsWith,
    EndsWith,
    IsEmpty,
    IsNotEmpty,
    GreaterThan,
    LessThan,
    Between,
}
