namespace SyncGantt.Models;

/// <summary>Unit of a keyboard move of a task (see TimeSpanUtil.FromMoveUnit).</summary>
public enum MoveUnit
{
    Second,
    Minute,
    Hour,
    Day,
    Week,
    Month,
}
