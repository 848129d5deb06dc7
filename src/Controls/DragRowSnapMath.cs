using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Controls;

/// <summary>
/// Pure vertical geometry for resource-row snap mapped into control/display space (unpark ghost + post-park settle).
/// </summary>
internal static class DragRowSnapMath
{
    /// <summary>
    /// Vertical-pan-compensated Top so the bar sits in the pointed resource's visible row, preserving the grab offset.
    /// </summary>
    public static float? ComputeSnappedBarTop(
        int mouseClientY,
        int effectiveHeaderHeight,
        int currentScrollY,
        int rowHeight,
        TaskMoveMode moveMode,
        List<RowLayoutInfo> rowLayouts,
        IList<Resource> resources,
        GanttTask? dragTask,
        float originalBarTop,
        int originalScrollY,
        float barHeight)
    {
        if (dragTask == null)
            return null;

        // Positive when the view has scrolled down since the grab, which moves the bar up in
        // control space.
        var scrollDelta = currentScrollY - originalScrollY;
        // With no resource rows, the bar only follows vertical panning.
        if (resources == null || resources.Count <= 0)
            return originalBarTop - scrollDelta;

        if (dragTask.PrimaryResourceId is not int sourceId)
            return null;

        var source = ResolveRowGeometry(resources, rowLayouts, sourceId, rowHeight);
        if (source == null)
            return null;

        var droppedResource = TaskDragHandler.ResolveResourceAtMouseY(
            mouseClientY, effectiveHeaderHeight, currentScrollY, moveMode, rowLayouts, resources, rowHeight);
        if (droppedResource == null)
            return null;

        // Falls back to the source row when the dropped resource has no geometry, so the bar keeps
        // its grab-time row.
        var dropped = ResolveRowGeometry(resources, rowLayouts, droppedResource.Id, rowHeight) ?? source;
        // Example: header 30, row top 120, scroll 40 gives 110; a bar top of 118 then has a grab
        // offset of 8.
        var grabOffsetData = effectiveHeaderHeight + source.Value.RowTop - originalScrollY; // source row top in control space at grab time
        var grabOffset = originalBarTop - grabOffsetData;

        var bar = effectiveHeaderHeight + dropped.Value.RowTop - currentScrollY;
        // The offset is kept inside the target row, so a grab offset taken in a tall row cannot
        // push the bar below a shorter row; a bar taller than the row gets offset 0.
        var maxOffset = Math.Max(0f, dropped.Value.RowHeight - barHeight);
        var clampedOffset = Math.Clamp(grabOffset, 0f, maxOffset);
        return bar + clampedOffset;
    }

    /// <summary>
    /// Bar-inset geometry for the ghost where the bar will unpark — sizes/offsets derived like parked
    /// rendering (milestone-centered), so the ghost occupies the same footprint the bar lands in.
    /// </summary>
    public static GhostBarSlot? ComputeUnparkGhostSlot(
        int mouseClientY,
        int effectiveHeaderHeight,
        int currentScrollY,
        int rowHeight,
        TaskMoveMode moveMode,
        List<RowLayoutInfo> rowLayouts,
        IList<Resource> resources,
        bool isMilestone,
        IReadOnlyDictionary<int, RowBarSlot> renderedRowSlots)
    {
        if (resources == null || resources.Count <= 0)
            return null;

        var droppedResource = TaskDragHandler.ResolveResourceAtMouseY(
            mouseClientY, effectiveHeaderHeight, currentScrollY, moveMode, rowLayouts, resources, rowHeight);
        if (droppedResource == null)
            return null;

        var dropped = ResolveRowGeometry(resources, rowLayouts, droppedResource.Id, rowHeight);
        if (dropped == null)
            return null;

        var metrics = RowBarMetricsMath.Resolve(rowHeight);
        var slot = renderedRowSlots.TryGetValue(droppedResource.Id, out var s)
            ? s
            : RowBarSlot.Standard(rowHeight);

        // Use the rendered slot of the target row when present, else the standard slot;
        // milestones render centered within it.
        var rowOffset = slot.OffsetInRow;
        var height = slot.BarHeight;
        if (isMilestone)
        {
            var symbolSize = Math.Min(metrics.MilestoneSize, height);
            // Centers the symbol in the slot: slot 20 high with milestone size 12 moves down 4.
            rowOffset += (height - symbolSize) / 2f;
            height = symbolSize;
        }

        var maxOffset = Math.Max(0f, dropped.Value.RowHeight - height);
        // Only the upper bound is clamped here; a negative slot offset passes through unchanged.
        var clampedOffset = Math.Min(rowOffset, maxOffset);
        var top = effectiveHeaderHeight + dropped.Value.RowTop - currentScrollY + clampedOffset;

        return new GhostBarSlot(top, height);
    }

    internal static (int RowTop, float RowHeight)? ResolveRowGeometry(
        IList<Resource> resources, List<RowLayoutInfo>? rowLayouts, int resourceId, int rowHeight)
    {
        // Measured layouts win; a resource missing from them falls through to the uniform-row
        // estimate.
        if (rowLayouts != null && rowLayouts.Count > 0)
        {
            foreach (var row in rowLayouts)
            {
                if (row.ResourceId == resourceId)
                    return (row.RowTop, row.RowHeight);
            }
        }

        for (var i = 0; i < resources.Count; i++)
        {
            if (resources[i].Id == resourceId)
            {
                // At least 1 px, so a zero or negative row height still gives distinct row tops
                // (index times height).
                var h = Math.Max(1, rowHeight);
                return (i * h, h);
            }
        }

        return null;
    }
}
