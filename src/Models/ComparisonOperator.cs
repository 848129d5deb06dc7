namespace SyncGantt.Services.CellColoringSystem;

/// <summary>Operator of a cell colour rule condition.</summary>
public enum ComparisonOperator
{
    Equals,
    NotEquals,
    GreaterThan,
    LessThan,
    GreaterThanOrEqual,
    LessThanOrEqual,
    Contains,
    StartsWith,
    EndsWith,
    Between,
}
