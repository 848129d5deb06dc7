namespace SyncGantt.Models;

/// <summary>Where a status icon sits relative to its task bar. OutsideTop and OutsideBottom are legacy values read as OutsideRight.</summary>
public enum TaskStatusIconPlacement
{
    InsideLeft,
    InsideCenter,
    InsideRight,
    InsideLeftTop,
    InsideLeftBottom,
    InsideCenterTop,
    InsideCenterBottom,
    InsideRightTop,
    InsideRightBottom,
    OutsideTop,
    OutsideBottom,
    OutsideLeft,
    OutsideRight,
}
