namespace SyncGantt.Services;

/// <summary>
/// Moves the selection from the selected task to a neighbour in its row, in the rows around it or
/// along its dependencies.
/// </summary>
public interface ITaskSelectionNavigator
{
    bool SelectLeftInRow();

    bool SelectRightInRow();

    bool SelectTaskInRowAbove();

    bool SelectTaskInRowBelow();

    bool SelectNextDependencyTask();

    bool SelectPreviousDependencyTask();
}
