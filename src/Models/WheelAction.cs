namespace SyncGantt.Models;

/// <summary>Action bound to a mouse wheel gesture; None removes the binding.</summary>
public enum WheelAction
{
    None,
    VerticalScroll,
    HorizontalScroll,
    TimeZoom,
    ScaleZoom,
}
