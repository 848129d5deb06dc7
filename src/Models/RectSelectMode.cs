namespace SyncGantt.Models;

/// <summary>Rubber band hit mode: Intersect picks bars that overlap the rectangle, Contain only bars wholly inside it.</summary>
public enum RectSelectMode
{
    Intersect,
    Contain,
}
