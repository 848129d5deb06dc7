namespace SyncGantt.Models;

/// <summary>How a dragged task meets the other tasks on its row: Manual and Auto keep a row free of overlaps (Auto pushes the peers along), Stack lays overlapping bars out in lanes, Overlap draws them over one another.</summary>
public enum TaskMoveMode
{
    Manual,
    Auto,
    Stack,
    Overlap,
}
