using SyncGantt.Services;

namespace SyncGantt.Controls;

/// <summary>
/// Classifies keyboard commands that modify or open-for-editing a task / relationship /
/// timeline; those silently no-op while <see cref="GanttGridViewControl.ReadOnly"/> is set.
/// Navigation, selection, copy, panning, zooming and scrolling stay available.
/// </summary>
public static class ReadOnlyInteractionPolicy
{
    /// <summary>True when <paramref name="command"/> edits data and must not run in read-only mode.</summary>
    public static bool IsEditingCommand(KeyboardCommandType command) =>
        command is
            KeyboardCommandType.MoveTaskBackwardByDay or
            KeyboardCommandType.MoveTaskForwardByDay or
            KeyboardCommandType.MoveTaskBackwardByHour or
            KeyboardCommandType.MoveTaskForwardByHour or
            KeyboardCommandType.MoveTaskBackwardByMinute or
            KeyboardCommandType.MoveTaskForwardByMinute or
            KeyboardCommandType.DeleteSelectedTask or
            KeyboardCommandType.EditSelectedTask or
            KeyboardCommandType.AddTaskInline or
            KeyboardCommandType.EditInline or
            KeyboardCommandType.InsertTask or
            KeyboardCommandType.Outdent or
            KeyboardCommandType.Indent or
            KeyboardCommandType.MoveTaskUp or
            KeyboardCommandType.MoveTaskDown or
            KeyboardCommandType.AddRelationship or
            KeyboardCommandType.EditRelationship;
}
