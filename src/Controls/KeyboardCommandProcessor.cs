/*
 * Translates keyboard commands from the Gantt chart into selection changes, task moves, edits and
 * deletions, marking each command's event as handled or not so unhandled keys can fall through.
 * The host control supplies its own behaviour through required init-only delegates for moving,
 * editing, deleting, redrawing and the selected dependency. Selection state lives in the injected
 * selection service and navigator. ProcessCommand first applies the read-only gate and then
 * dispatches on the command, routing deletion to ProcessDeleteCommand, which prefers a selected
 * dependency over selected tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Controls;

/// <summary>
/// GanttChartControl의 KeyDown 핸들링에서 커맨드 처리 로직을 분리.
/// </summary>
internal sealed class KeyboardCommandProcessor
{
    private readonly ITaskSelectionService _selectionService;
    private readonly ITaskSelectionNavigator _selectionNavigator;
    private readonly IDependencyService _dependencyService;
    private readonly GanttChartRenderer _renderer;

    /// <summary>
    /// Host callbacks are required, so an object initializer must set every one of them; only
    /// IsEditingAllowed may be left unset.
    /// </summary>
    public required Func<MoveUnit, int, bool> MoveSelectedTaskByUnit { get; init; }
    public required Action<GanttTask> EditTask { get; init; }
    public required Func<GanttTask, bool> DeleteTask { get; init; }
    public required Func<List<GanttTask>> GetCurrentDisplayTasks { get; init; }
    public required Action<bool> InvalidateGantt { get; init; }
    public required Action RefreshDependencyConflicts { get; init; }
    /// <summary>
    /// The host holds the selected dependency as a nullable pair of ints; null means no dependency
    /// is selected, and the pair is passed unchanged to RemoveDependency.
    /// </summary>
    public required Func<(int, int)?> GetSelectedDependency { get; init; }
    public required Action<(int, int)?> SetSelectedDependency { get; init; }
    public Func<bool>? IsEditingAllowed { get; init; }

    public KeyboardCommandProcessor(
        ITaskSelectionService selectionService,
        ITaskSelectionNavigator selectionNavigator,
        IDependencyService dependencyService,
        GanttChartRenderer renderer)
    {
        _selectionService = selectionService;
        _selectionNavigator = selectionNavigator;
        _dependencyService = dependencyService;
        _renderer = renderer;
    }

    public void ProcessCommand(KeyboardCommandEventArgs e)
    {
        // Editing commands are refused only when IsEditingAllowed is set and returns false, so a
        // null delegate counts as allowed. A refused command is left unhandled so the key can
        // reach other handlers.
        if (ReadOnlyInteractionPolicy.IsEditingCommand(e.Command)
            && !(IsEditingAllowed?.Invoke() ?? true))
        {
            e.Handled = false;
            return;
        }

        switch (e.Command)
        {
            case KeyboardCommandType.ClearSelection:
                _selectionService.ClearSelection();
                e.Handled = true;
                break;
            case KeyboardCommandType.SelectPreviousTaskInRow:
                _selectionNavigator.SelectLeftInRow();
                e.Handled = true;
                break;
            case KeyboardCommandType.SelectNextTaskInRow:
                _selectionNavigator.SelectRightInRow();
                e.Handled = true;
                break;
            case KeyboardCommandType.SelectTaskInRowAbove:
                _selectionNavigator.SelectTaskInRowAbove();
                e.Handled = true;
                break;
            case KeyboardCommandType.SelectTaskInRowBelow:
                _selectionNavigator.SelectTaskInRowBelow();
                e.Handled = true;
                break;
            case KeyboardCommandType.SelectNextDependencyTask:
                _selectionNavigator.SelectNextDependencyTask();
                e.Handled = true;
                break;
            case KeyboardCommandType.SelectPreviousDependencyTask:
                _selectionNavigator.SelectPreviousDependencyTask();
                e.Handled = true;
                break;
            // Move commands act only when there is a selection; without one the event is left
            // unhandled. The bool returned by the move callback is ignored, so the event counts as
            // handled even if nothing moved.
            case KeyboardCommandType.MoveTaskBackwardByDay:
                if (_selectionService.HasSelection)
                {
                    MoveSelectedTaskByUnit(MoveUnit.Day, -1);
                    e.Handled = true;
                }
                break;
            case KeyboardCommandType.MoveTaskForwardByDay:
                if (_selectionService.HasSelection)
                {
                    MoveSelectedTaskByUnit(MoveUnit.Day, 1);
                    e.Handled = true;
                }
                break;
            case KeyboardCommandType.MoveTaskBackwardByHour:
                if (_selectionService.HasSelection)
                {
                    MoveSelectedTaskByUnit(MoveUnit.Hour, -1);
                    e.Handled = true;
                }
                break;
            case KeyboardCommandType.MoveTaskForwardByHour:
                if (_selectionService.HasSelection)
                {
                    MoveSelectedTaskByUnit(MoveUnit.Hour, 1);
                    e.Handled = true;
                }
                break;
            case KeyboardCommandType.MoveTaskBackwardByMinute:
                if (_selectionService.HasSelection)
                {
                    MoveSelectedTaskByUnit(MoveUnit.Minute, -1);
                    e.Handled = true;
                }
                break;
            case KeyboardCommandType.MoveTaskForwardByMinute:
                if (_selectionService.HasSelection)
                {
                    MoveSelectedTaskByUnit(MoveUnit.Minute, 1);
                    e.Handled = true;
                }
                break;
            case KeyboardCommandType.DeleteSelectedTask:
                ProcessDeleteCommand(e);
                break;
            case KeyboardCommandType.EditSelectedTask:
                if (_selectionService.HasSelection)
                {
                    var task = _selectionService.SelectedTask;
                    if (task != null)
                    {
                        EditTask(task);
                        e.Handled = true;
                    }
                }
                break;
            case KeyboardCommandType.SelectAll:
                _selectionService.SelectAll();
                e.Handled = true;
                break;
            // Any command not listed above is explicitly marked unhandled.
            default:
                e.Handled = false;
                break;
        }
    }

    private void ProcessDeleteCommand(KeyboardCommandEventArgs e)
    {
        // A selected dependency takes priority: when one exists, Delete removes it and deletes no
        // task, even if tasks are also selected.
        var selectedDep = GetSelectedDependency();
        if (selectedDep != null)
        {
            var tasks = GetCurrentDisplayTasks();
            _dependencyService.RemoveDependency(
                selectedDep.Value.Item1, selectedDep.Value.Item2, tasks);
            // The dependency selection is cleared in both the host and the renderer, and the
            // renderer's active badge is dropped, before conflicts are recomputed and the chart is
            // redrawn.
            SetSelectedDependency(null);
            _renderer.SetSelectedDependency(null);
            _renderer.ClearActiveBadge();
            RefreshDependencyConflicts();
            InvalidateGantt(true);
            e.Handled = true;
        }
        else if (_selectionService.HasSelection)
        {
            if (_selectionService.SelectedCount > 1)
            {
                // Only selected tasks that appear in the current display list are deleted; ToList
                // fixes that set before the first DeleteTask call runs.
                var currentTasks = GetCurrentDisplayTasks();
                var selectedTasks = currentTasks
                    .Where(t => _selectionService.IsSelected(t.Id))
                    .ToList();

                bool anyDeleted = false;
                foreach (var task in selectedTasks)
                {
                    // The non-short-circuit |= calls DeleteTask for every task; for example,
                    // results true, false, true still attempt all three deletes and leave
                    // anyDeleted true.
                    anyDeleted |= DeleteTask(task);
                }

                // The selection is cleared only if at least one delete succeeded, but the event is
                // marked handled either way.
                if (anyDeleted)
                    _selectionService.ClearSelection();
                e.Handled = true;
            }
            else
            {
                var task = _selectionService.SelectedTask;
                if (task != null)
                {
                    // The result of a single-task delete is ignored; the event is handled whenever
                    // a task is selected.
                    DeleteTask(task);
                    e.Handled = true;
                }
            }
        }
    }
}
