namespace SyncGantt.Services.CellColoringSystem;

/// <summary>
/// A cell colouring policy registered with <see cref="CellColorRuleEngine"/>.
/// </summary>
public interface ICellColorPolicy
{
    string PolicyName { get; }

    /// <summary>
    /// The columns this policy colours.
    /// </summary>
    ISet<string> SupportedColumns { get; }

    CellColorResult? EvaluateColor(string columnName, object? value, object? rowData = null);
}
