namespace SyncGantt.Models;

/// <summary>Stroke style of a guide line; Solid draws an unbroken line.</summary>
public enum GuideLineDashStyle
{
    Solid,
    Dashed,
    DashDot,
    Dotted,
}
