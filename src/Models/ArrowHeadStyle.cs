namespace SyncGantt.Models;

/// <summary>Arrowhead glyph at one end of a connection: painted filled, outlined (Open), or omitted (None).</summary>
public enum ArrowHeadStyle
{
    /// <summary>
    /// Filled is value 0, so a zero-initialized style draws a filled head.
    /// </summary>
    Filled,
    Open,
    None,
}
