namespace SyncGantt.Models;

/// <summary>Task bar corner shape: square, rounded, pill-capped, or clipped at a 45-degree angle.</summary>
public enum CornerStyle
{
    /// <summary>
    /// Rectangle is value 0, so an unset style gives square corners.
    /// </summary>
    Rectangle,
    Rounded,
    Pill,
    Chamfered,
}
