namespace SyncGantt.Models;

/// <summary>An item that carries extra (schema-defined) text values by key, shown as extra grid columns.</summary>
public interface IExtraValues
{
    IReadOnlyDictionary<string, string> Extras { get; }
}
