/*
 * Names the commands a chart key can be bound to: selecting tasks, moving them by day, hour or
 * minute, editing, inserting, indenting, reordering and relationship commands.
 */
namespace SyncGantt.Services;

/// <summary>Command bound to a key in the chart.</summary>
public enum KeyboardCommandType
{
    /// <summary>
    /// None is value 0, so an unset binding reads as no command.
    /// </summary>
    None,
    SelectPreviousTaskInRow,
    SelectNextTaskInRow,
    SelectTaskInRowAbove,
    SelectTaskInRowBelow,
    MoveTaskBackwardByDay,
    MoveTaskForwardByDay,
    MoveTaskBackwardByHour,
    MoveTaskForwardByHour,
    MoveTaskBackwardByMinute,
    MoveTaskForwardByMinute,
    SelectNextDependencyTask,
    SelectPreviousDependencyTask,
    ClearSelection,
    DeleteSelectedTask,
    EditSelectedTask,
    SelectAll,
    AddTaskInline,
    EditInline,
    InsertTask,
    Outdent,
    Indent,
    MoveTaskUp,
    MoveTaskDown,
    AddRelationship,
    EditRelationship,
}
