/*
 * Finds, for each task, the right edge of the nearest earlier task and the left edge of the
 * nearest later task in the same lane, ordered by left edge, and writes both into a
 * caller-supplied dictionary keyed by task id. Task indices are sorted by left edge once. A
 * forward pass then fills the previous neighbours, and a backward pass fills the next neighbours.
 * The lists and dictionaries are instance fields reused across calls, so one instance holds
 * working state while Compute runs.
 */
using SyncGantt.Models;
using System;
using System.Collections.Generic;

namespace SyncGantt.Components;

internal sealed class OutsideCaptionBoundsCalculator
{
    private readonly Comparison<int> _byLeft;
    private readonly List<int> _order = new();
    private readonly Dictionary<int, float> _lastRightByLane = new();
    private readonly Dictionary<int, float> _nextLeftByLane = new();
    private IReadOnlyList<TaskExtent>? _sortTasks;

    public OutsideCaptionBoundsCalculator()
    {
        // Built once and reused, this comparer reads the task list through _sortTasks, which is
        // assigned only for the duration of the sort below.
        _byLeft = (a, b) =>
        {
            var left = _sortTasks![a].Left;
            return left.CompareTo(_sortTasks[b].Left);
        };
    }

    internal readonly record struct TaskExtent(int TaskId, int Lane, float Left, float Right);

    internal void Compute(
        IReadOnlyList<TaskExtent> tasks,
        IDictionary<int, (float? PreviousRight, float? NextLeft)> output)
    {
        output.Clear();
        int n = tasks.Count;
        if (n == 0)
        {
            return;
        }

        _order.Clear();
        for (int i = 0; i < n; i++)
        {
            _order.Add(i);
        }

        _sortTasks = tasks;
        // List.Sort is not stable, so tasks with equal Left values may end up in either order, and
        // which of them counts as the neighbour is not fixed.
        _order.Sort(_byLeft);
        _sortTasks = null;

        _lastRightByLane.Clear();
        for (int r = 0; r < n; r++)
        {
            var task = tasks[_order[r]];
            float? previousRight = _lastRightByLane.TryGetValue(task.Lane, out var prev)
                ? prev
                : null;
            // Example in one lane: tasks [0,10] and [15,30] end up as (null, 15) and (10, null).
            output[task.TaskId] = (PreviousRight: previousRight, NextLeft: null);
            _lastRightByLane[task.Lane] = task.Right;
        }

        _nextLeftByLane.Clear();
        for (int r = n - 1; r >= 0; r--)
        {
            var task = tasks[_order[r]];
            float? nextLeft = _nextLeftByLane.TryGetValue(task.Lane, out var next)
                ? next
                : null;
            var existing = output[task.TaskId];
            // Keeps the PreviousRight written by the forward pass and adds only the next
            // neighbour.
            output[task.TaskId] = (existing.PreviousRight, nextLeft);
            _nextLeftByLane[task.Lane] = task.Left;
        }
    }
}
