using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Controls;

/// <summary>
/// One non-anchor member of a multi-selection move. Like the anchor, it keeps a task-level dependency
/// conflict captured at the original placement, and is matched back to that conflict through its
/// immutable source task, which no drag substitutes.
/// </summary>
internal sealed record DragCompanion
{
    public required GanttTask Task { get; init; }
    public required DateTime OriginalStart { get; init; }
    public required DateTime OriginalEnd { get; init; }
    public required IReadOnlyList<int> OriginalResourceIds { get; init; }
    /// <summary>True when this companion shares the anchor's primary resource and therefore rides its drop boundary.</summary>
    public required bool SharesAnchorResource { get; init; }
    public float BarTop { get; init; }
    public float BarHeight { get; init; }
    public float BarWidth { get; init; }
    /// <summary>Class 1 with Movable enabled: non-anchor drop target must be a Movable resource; null if ungated.</summary>
    public ISet<int>? MovableResourceIds { get; init; }
}

/// <summary>
/// Pure decisions and companion capture for a multi-selection move.
///
/// The anchor is the task whose bar the user grabbed; the anchor's primary assignment is the drag
/// boundary every other operation is derived from. Companions keep their own original dates and
/// resources, move by the anchor's delta, and ride the anchor's vertical move only for the captured
/// companions that share its primary resource — a companion on a different resource stays on its own
/// row.
/// </summary>
internal static class MultiSelectDragPlan
{
    /// <summary>True when a press must keep the existing selection until mouse-up proves there was no drag.</summary>
    public static bool ShouldDeferSelectionCollapse(bool dragWillBePrepared, bool isCtrlGesture, bool alreadySelected)
        => dragWillBePrepared && (isCtrlGesture || alreadySelected);

    /// <summary>Selected, non-summary tasks other than the anchor, with their original layout captured.</summary>
    public static List<DragCompanion> BuildCompanions(
        GanttTask anchor,
        ISet<int> selectedTaskIds,
        IReadOnlyList<GanttTask> displayTasks,
        Func<int, SKRect?> resolveBounds,
        Func<GanttTask, ISet<int>?>? resolveMovableResources = null)
    {
        var companions = new List<DragCompanion>();
        // An anchor outside the selection moves alone, so no companions are built.
        if (!selectedTaskIds.Contains(anchor.Id))
            return companions;

        int? anchorResource = anchor.PrimaryResourceId;
        foreach (GanttTask task in displayTasks)
        {
            if (task.Id == anchor.Id || !selectedTaskIds.Contains(task.Id) || task.IsSummary)
                continue;

            // A task with no resolved bounds gets an empty rectangle, so its preview top, height
            // and width are all zero.
            SKRect bounds = resolveBounds(task.Id) ?? SKRect.Empty;
            companions.Add(new DragCompanion
            {
                Task = task,
                OriginalStart = task.StartDate,
                OriginalEnd = task.EndDate,
                OriginalResourceIds = task.AssignedResourceIds.ToList(),
                SharesAnchorResource = anchorResource.HasValue && task.AssignedResourceIds.Contains(anchorResource.Value),
                BarTop = bounds.Top,
                BarHeight = bounds.Height,
                BarWidth = bounds.Width,
                MovableResourceIds = resolveMovableResources?.Invoke(task),
            });
        }

        return companions;
    }

    /// <summary>
    /// Pure preview geometry for one companion: shares the anchor's horizontal move by the caller,
    /// and rides the anchor's vertical move only when it shares the anchor's primary resource.
    /// The companion keeps its own original rectangle — it never inherits the anchor's size or
    /// height — and the result is device-pixel precise (no row/cell rounding).
    /// </summary>
    public static float ComputeCompanionPreviewTop(DragCompanion companion, float anchorVerticalDeltaPx)
        => companion.BarTop + (companion.SharesAnchorResource ? anchorVerticalDeltaPx : 0f);

    /// <summary>Applies a shared horizontal delta to one companion and resolves its dependency conflicts.</summary>
    public static void CommitCompanion(DragCompanion companion, TimeSpan delta, Resource? anchorTargetResource, TaskDragCommitContext context)
    {
        GanttTask task = companion.Task;
        // Captured before any reassignment, so the rollback can restore the resource the task had.
        Resource? originalResource = task.GetResource(context.DisplayResources);
        task.StartDate = companion.OriginalStart + delta;
        task.EndDate = companion.OriginalEnd + delta;

        // A companion whose Movable set excludes the anchor's target keeps its own resource but
        // still takes the time shift.
        if (companion.SharesAnchorResource && anchorTargetResource != null
            && MovableResourceDropPolicy.IsDropAllowed(companion.MovableResourceIds, anchorTargetResource.Id))
        {
            // The companion is put on the anchor's target resource with 100 and 0 as the last two
            // arguments.
            task.AssignResource(anchorTargetResource, 100, 0);
        }

        // Without a primary resource there is nothing to check against, so the conflict list is
        // empty.
        List<GanttTask> conflicts = task.PrimaryResourceId is int resourceId
            ? context.GetConflictPeers(task, resourceId)
            : [];
        context.ResolveConflictsAndPropagate(task, conflicts, context.ResolveCalendar(task), () =>
        {
            // Rollback restores dates from the captured originals, not from values read back off
            // the task.
            task.StartDate = companion.OriginalStart;
            task.EndDate = companion.OriginalEnd;
            if (originalResource != null)
                task.AssignResource(originalResource, 100, 0);
        });
    }
}
