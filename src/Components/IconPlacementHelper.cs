/*
 * Classifies task status icon placements and holds small geometry helpers shared with the icon
 * layout engine. Inside placements are split into a left, center or right horizontal group and a
 * top, center or bottom vertical slot; the layout engine uses the first to bucket icons and the
 * second to pack columns and position each icon vertically. GroupIconsByPlacement refills a
 * caller-owned dictionary of lists in place. Other helpers test placement kinds, check whether any
 * icon can still shrink, and fold outside top and bottom into outside right.
 */
using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Components
{
    internal static class IconPlacementHelper
    {
    /// <summary>
    /// Horizontal column of the bar an inside placement belongs to; each group is laid out
    /// independently.
    /// </summary>
    internal enum InsideHorizontalGroup
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// Vertical anchor of an inside icon; Center also covers every placement without a top or
    /// bottom variant.
    /// </summary>
    internal enum InsideVerticalSlot
    {
        Top,
        Center,
        Bottom
    }

    /// <summary>
    /// Existing lists are emptied but kept as dictionary entries, so placements absent from this
    /// batch leave empty lists behind and callers must check Count; new placements get a fresh
    /// list. Icons keep input order within each list.
    /// </summary>
    internal static void GroupIconsByPlacement(
        IReadOnlyList<TaskStatusIconRenderer.PendingStatusIcon> pendingIcons,
        Dictionary<TaskStatusIconPlacement, List<TaskStatusIconRenderer.PendingStatusIcon>> grouped)
    {
        foreach (var group in grouped.Values)
        {
            group.Clear();
        }

        foreach (var icon in pendingIcons)
        {
            if (!grouped.TryGetValue(icon.Placement, out var iconGroup))
            {
                iconGroup = [];
                grouped[icon.Placement] = iconGroup;
            }
            iconGroup.Add(icon);
        }
    }

    internal static bool TryGetInsideHorizontalGroup(TaskStatusIconPlacement placement, out InsideHorizontalGroup group)
    {
        switch (placement)
        {
            case TaskStatusIconPlacement.InsideLeft:
            case TaskStatusIconPlacement.InsideLeftTop:
            case TaskStatusIconPlacement.InsideLeftBottom:
                group = InsideHorizontalGroup.Left;
                return true;
            case TaskStatusIconPlacement.InsideCenter:
            case TaskStatusIconPlacement.InsideCenterTop:
            case TaskStatusIconPlacement.InsideCenterBottom:
                group = InsideHorizontalGroup.Center;
                return true;
            case TaskStatusIconPlacement.InsideRight:
            case TaskStatusIconPlacement.InsideRightTop:
            case TaskStatusIconPlacement.InsideRightBottom:
                group = InsideHorizontalGroup.Right;
                return true;
            default:
                group = default;
                return false;
        }
    }

    /// <summary>
    /// Example with Top 0, Bottom 30, padding 2 and a 12 pixel icon: top gives 2, bottom gives 16,
    /// and center gives 15 - 6 = 9.
    /// </summary>
    internal static float CalculateInsideIconY(SKRect taskRect, TaskStatusIconPlacement placement, float iconSize, float insidePadding)
    {
        var slot = GetInsideVerticalSlot(placement);
        return slot switch
        {
            InsideVerticalSlot.Top => taskRect.Top + insidePadding,
            InsideVerticalSlot.Bottom => taskRect.Bottom - insidePadding - iconSize,
            _ => taskRect.MidY - (iconSize / 2f)
        };
    }

    /// <summary>
    /// Any placement that is not a top or bottom inside variant, outside placements included, maps
    /// to Center.
    /// </summary>
    internal static InsideVerticalSlot GetInsideVerticalSlot(TaskStatusIconPlacement placement)
    {
        if (placement is TaskStatusIconPlacement.InsideLeftTop
            or TaskStatusIconPlacement.InsideCenterTop
            or TaskStatusIconPlacement.InsideRightTop)
        {
            return InsideVerticalSlot.Top;
        }

        if (placement is TaskStatusIconPlacement.InsideLeftBottom
            or TaskStatusIconPlacement.InsideCenterBottom
            or TaskStatusIconPlacement.InsideRightBottom)
        {
            return InsideVerticalSlot.Bottom;
        }

        return InsideVerticalSlot.Center;
    }

    /// <summary>
    /// True when at least one of the first count sizes is still above the minimum; count must not
    /// exceed the span length.
    /// </summary>
    internal static bool HasShrinkableIcon(ReadOnlySpan<float> sizes, int count, float minIconSize)
    {
        for (var i = 0; i < count; i++)
        {
            if (sizes[i] > minIconSize)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// OutsideTop and OutsideBottom are both mapped to OutsideRight; every other placement is
    /// returned unchanged.
    /// </summary>
    internal static TaskStatusIconPlacement NormalizeLegacyOutsidePlacement(TaskStatusIconPlacement placement)
    {
        return placement switch
        {
            TaskStatusIconPlacement.OutsideTop => TaskStatusIconPlacement.OutsideRight,
            TaskStatusIconPlacement.OutsideBottom => TaskStatusIconPlacement.OutsideRight,
            _ => placement
        };
    }

    /// <summary>
    /// Matches all nine inside placements, the plain left, center and right variants included.
    /// </summary>
    internal static bool IsInsidePlacement(TaskStatusIconPlacement placement)
    {
        return placement is TaskStatusIconPlacement.InsideLeft
            or TaskStatusIconPlacement.InsideCenter
            or TaskStatusIconPlacement.InsideRight
            or TaskStatusIconPlacement.InsideLeftTop
            or TaskStatusIconPlacement.InsideLeftBottom
            or TaskStatusIconPlacement.InsideCenterTop
            or TaskStatusIconPlacement.InsideCenterBottom
            or TaskStatusIconPlacement.InsideRightTop
            or TaskStatusIconPlacement.InsideRightBottom;
    }

    /// <summary>
    /// Matches only the six inside placements anchored to the top or bottom edge, excluding the
    /// three vertically centered ones.
    /// </summary>
    internal static bool IsTopBottomInsidePlacement(TaskStatusIconPlacement placement)
    {
        return placement is TaskStatusIconPlacement.InsideLeftTop
            or TaskStatusIconPlacement.InsideLeftBottom
            or TaskStatusIconPlacement.InsideCenterTop
            or TaskStatusIconPlacement.InsideCenterBottom
            or TaskStatusIconPlacement.InsideRightTop
            or TaskStatusIconPlacement.InsideRightBottom;
    }
    }
}
