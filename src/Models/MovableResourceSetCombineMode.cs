namespace SyncGantt.Models;

/// <summary>How the movable-resource sets of several selected tasks are combined.</summary>
public enum MovableResourceSetCombineMode
{
    Union,
    Intersect,
}
