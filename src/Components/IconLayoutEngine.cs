/*
 * Computes the on-screen rectangles for a task bar's status icons using SkiaSharp geometry.
 * BuildStatusIconLayout clears a shared result list and buckets the pending icons by placement. It
 * lays out the inside icons in left, center and right horizontal groups, then appends the outside
 * icons stacked beside the bar, right side first. Inside icons are packed into columns by
 * BuildInsideColumns, which puts a top icon and a bottom icon in one column when both fit
 * vertically; WriteInsideColumnRect turns a column slot into a rectangle. The engine keeps its
 * working lists as instance state, so each call overwrites the previous call's results.
 */
using SkiaSharp;
using SyncGantt.Models;
using static SyncGantt.Components.IconPlacementHelper;

namespace SyncGantt.Components
{
    /// <summary>
    /// 图标布局引擎：负责支持多图标的布局计算，包括重排、收缩、换列等。
    /// </summary>
    internal sealed partial class IconLayoutEngine
    {
        /// <summary>
        /// Returned directly by BuildStatusIconLayout and cleared at the start of every call, so a
        /// caller must consume or copy the returned list before calling again on the same engine.
        /// </summary>
        private readonly List<TaskStatusIconRenderer.TaskStatusRenderInfo> _reusableLayoutResults = [];
        /// <summary>
        /// Placement-to-icons buckets refilled by GroupIconsByPlacement; keys persist across calls
        /// with emptied lists, which is why lookups also check Count.
        /// </summary>
        private readonly Dictionary<TaskStatusIconPlacement, List<TaskStatusIconRenderer.PendingStatusIcon>> _reusableGrouped = new();
        /// <summary>
        /// Per-call buckets for the inside icons of the left, center and right horizontal groups,
        /// cleared at the start of LayoutInsideGroups and kept in input order.
        /// </summary>
        private readonly List<TaskStatusIconRenderer.PendingStatusIcon> _reusableLeftInsideIcons = [];
        private readonly List<TaskStatusIconRenderer.PendingStatusIcon> _reusableCenterInsideIcons = [];
        private readonly List<TaskStatusIconRenderer.PendingStatusIcon> _reusableRightInsideIcons = [];

        /// <summary>
        /// 新布局策略（支持 1~6 个图标，内部靠左/居中/靠右纵向，外部左右两侧）：
        /// 1) 先在每行容量内尽量放下更多图标；
        /// 2) 若仍放不下，再按最小尺寸比例统一缩放图标；
        /// 3) 仍放不下时，顺延到下一列/下一层，避免重叠。
        /// </summary>
        internal List<TaskStatusIconRenderer.TaskStatusRenderInfo> BuildStatusIconLayout(
            SKRect taskRect,
            IReadOnlyList<TaskStatusIconRenderer.PendingStatusIcon> pendingIcons,
            float baseIconSize,
            TaskStatusIconSettings settings)
        {
            // Cleared before the early return, so an empty or invalid input yields an empty list
            // rather than the previous call's rectangles.
            _reusableLayoutResults.Clear();
            if (pendingIcons.Count == 0 || baseIconSize <= 0)
            {
                return _reusableLayoutResults;
            }

            // Every icon is bucketed here, inside ones included, but only the outside buckets are
            // read from this dictionary; inside icons are regrouped from pendingIcons by
            // LayoutInsideGroups.
            GroupIconsByPlacement(pendingIcons, _reusableGrouped);

            // Evaluates to a 2 pixel gap, used between inside columns and between stacked outside
            // icons.
            var spacing = Math.Max(0f, 2f);

            // Inside results are added before any outside results, so the list order is inside
            // left, center, right, then outside right, then outside left.
            LayoutInsideGroups(taskRect, pendingIcons, baseIconSize, spacing, settings, _reusableLayoutResults);

            foreach (var placement in OutsidePlacementOrder)
            {
                // Empty buckets remain in the dictionary from earlier calls, so Count is checked
                // in addition to the key lookup.
                if (_reusableGrouped.TryGetValue(placement, out var group) && group.Count != 0)
                {
                    // Outside icons are always drawn at baseIconSize; no shrinking or wrapping
                    // applies to them.
                    AppendPlacementRects(
                        taskRect,
                        placement,
                        group,
                        group.Count,
                        baseIconSize,
                        spacing,
                        settings.OutsideMarginPx,
                        _reusableLayoutResults);
                }
            }

            return _reusableLayoutResults;
        }

        /// <summary>
        /// Only these two outside placements are emitted by the loop above, right first; buckets
        /// keyed by any other outside placement are not laid out here.
        /// </summary>
        private static readonly TaskStatusIconPlacement[] OutsidePlacementOrder =
        [
            TaskStatusIconPlacement.OutsideRight,
            TaskStatusIconPlacement.OutsideLeft,
        ];

        private void LayoutInsideGroups(
            SKRect taskRect,
            IReadOnlyList<TaskStatusIconRenderer.PendingStatusIcon> pendingIcons,
            float baseIconSize,
            float spacing,
            TaskStatusIconSettings settings,
            List<TaskStatusIconRenderer.TaskStatusRenderInfo> results)
        {
            // Same guard as the caller, so the method also tolerates being called directly with
            // empty input or a non-positive size.
            if (pendingIcons.Count == 0 || baseIconSize <= 0)
            {
                return;
            }

            _reusableLeftInsideIcons.Clear();
            _reusableCenterInsideIcons.Clear();
            _reusableRightInsideIcons.Clear();

            // Placements that are not inside (TryGetInsideHorizontalGroup returns false) are
            // skipped, and each inside icon lands in exactly one of the three buckets, keeping
            // input order.
            foreach (var icon in pendingIcons)
            {
                if (!TryGetInsideHorizontalGroup(icon.Placement, out var group))
                {
                    continue;
                }

                switch (group)
                {
                    case InsideHorizontalGroup.Left:
                        _reusableLeftInsideIcons.Add(icon);
                        break;
                    case InsideHorizontalGroup.Center:
                        _reusableCenterInsideIcons.Add(icon);
                        break;
                    case InsideHorizontalGroup.Right:
                        _reusableRightInsideIcons.Add(icon);
                        break;
                }
            }

            // Groups are processed left, then center, then right, sharing the same results list,
            // so their rectangles are appended in that order.
            LayoutInsideGroup(taskRect, _reusableLeftInsideIcons, InsideHorizontalGroup.Left, baseIconSize, spacing, settings, results);
            LayoutInsideGroup(taskRect, _reusableCenterInsideIcons, InsideHorizontalGroup.Center, baseIconSize, spacing, settings, results);
            LayoutInsideGroup(taskRect, _reusableRightInsideIcons, InsideHorizontalGroup.Right, baseIconSize, spacing, settings, results);
        }

        /// <summary>
        /// One column of an inside group: each index points into the group's icon list and size
        /// span, with -1 meaning the slot is empty. A column holds either a single center icon, or
        /// at most one top and one bottom icon. Width is the widest icon placed in it.
        /// </summary>
        private struct InsideGroupColumn
        {
            public int TopIndex;
            public int CenterIndex;
            public int BottomIndex;
            public float Width;
        }

        /// <summary>
        /// Greedily packs icons, in order, into columns that fit within maxWidth, merging a top or
        /// bottom icon into the previous column when possible. It stops at the first icon that does
        /// not fit, so later icons stay unconsumed even if smaller. The columns span needs room for
        /// up to count entries. Example with spacing 2 and maxWidth 40 for sizes 16 Top, 12 Bottom,
        /// 16 Center: column one is 16 wide, the bottom icon merges into it at no extra width, and
        /// the center icon opens a new column costing 18. The result is consumed 3, two columns,
        /// width 34.
        /// </summary>
        private static int BuildInsideColumns(
            SKRect taskRect,
            IReadOnlyList<TaskStatusIconRenderer.PendingStatusIcon> icons,
            ReadOnlySpan<float> sizes,
            int count,
            float spacing,
            float insidePadding,
            float maxWidth,
            Span<InsideGroupColumn> columns,
            out int columnCount,
            out float usedWidth,
            out float totalWidth)
        {
            columnCount = 0;
            usedWidth = 0f;
            totalWidth = 0f;

            if (count <= 0)
            {
                return 0;
            }

            // Counts the icons actually placed; the return value lets the caller tell how many of
            // the first count icons fit.
            var consumed = 0;
            for (var i = 0; i < count; i++)
            {
                var slot = GetInsideVerticalSlot(icons[i].Placement);
                var iconSize = sizes[i];

                // Only the last column is ever a merge target, so input order matters: Top,
                // Center, Bottom produces three columns because the bottom icon cannot join the
                // center column.
                if (TryMergeIntoLastInsideColumn(taskRect, columns, columnCount, slot, iconSize, i, sizes, insidePadding, out var mergedColumn, out var widthDelta))
                {
                    // widthDelta is only the growth of the column width when the new icon is
                    // wider; merging adds no spacing.
                    if (usedWidth + widthDelta > maxWidth)
                    {
                        break;
                    }

                    columns[columnCount - 1] = mergedColumn;
                    usedWidth += widthDelta;
                }
                else
                {
                    // Spacing is charged only between columns, never before the first one.
                    var columnRequiredWidth = iconSize + (columnCount > 0 ? spacing : 0f);
                    if (usedWidth + columnRequiredWidth > maxWidth)
                    {
                        break;
                    }

                    var newColumn = new InsideGroupColumn
                    {
                        TopIndex = -1,
                        CenterIndex = -1,
                        BottomIndex = -1,
                        Width = iconSize
                    };

                    if (slot == InsideVerticalSlot.Top)
                    {
                        newColumn.TopIndex = i;
                    }
                    else if (slot == InsideVerticalSlot.Bottom)
                    {
                        newColumn.BottomIndex = i;
                    }
                    else
                    {
                        newColumn.CenterIndex = i;
                    }

                    columns[columnCount] = newColumn;
                    columnCount++;
                    usedWidth += columnRequiredWidth;
                }

                consumed++;
            }

            // totalWidth mirrors usedWidth; it includes inter-column spacing but no padding.
            totalWidth = usedWidth;
            return consumed;
        }

        /// <summary>
        /// Tries to add a top or bottom icon to the last column without modifying the span; on
        /// success the caller writes mergedColumn back and adds widthDelta. A merge is refused when
        /// there are no columns, when the last column holds a center icon, when the new icon is a
        /// center icon, when the target slot is taken, or when a top and a bottom icon would
        /// overlap vertically.
        /// </summary>
        private static bool TryMergeIntoLastInsideColumn(
            SKRect taskRect,
            Span<InsideGroupColumn> columns,
            int columnCount,
            InsideVerticalSlot slot,
            float iconSize,
            int iconIndex,
            ReadOnlySpan<float> sizes,
            float insidePadding,
            out InsideGroupColumn mergedColumn,
            out float widthDelta)
        {
            mergedColumn = default;
            widthDelta = 0f;
            if (columnCount <= 0)
            {
                return false;
            }

            var lastIndex = columnCount - 1;
            var lastColumn = columns[lastIndex];

            if (lastColumn.CenterIndex >= 0 || slot == InsideVerticalSlot.Center)
            {
                return false;
            }

            // Past the center check, slot is Top or Bottom, so the else branch below handles
            // Bottom only.
            if (slot == InsideVerticalSlot.Top)
            {
                if (lastColumn.TopIndex >= 0)
                {
                    return false;
                }

                if (lastColumn.BottomIndex >= 0)
                {
                    var bottomSize = sizes[lastColumn.BottomIndex];
                    if (!CanFitTopBottomInSameColumn(taskRect, iconSize, bottomSize, insidePadding))
                    {
                        return false;
                    }
                }

                lastColumn.TopIndex = iconIndex;
            }
            else
            {
                if (lastColumn.BottomIndex >= 0)
                {
                    return false;
                }

                if (lastColumn.TopIndex >= 0)
                {
                    var topSize = sizes[lastColumn.TopIndex];
                    if (!CanFitTopBottomInSameColumn(taskRect, topSize, iconSize, insidePadding))
                    {
                        return false;
                    }
                }

                lastColumn.BottomIndex = iconIndex;
            }

            // Example: a column 12 wide that takes a 16 pixel icon becomes 16 wide with widthDelta
            // 4; a smaller icon leaves the width and a zero delta.
            var mergedWidth = Math.Max(lastColumn.Width, iconSize);
            widthDelta = mergedWidth - lastColumn.Width;
            lastColumn.Width = mergedWidth;
            mergedColumn = lastColumn;
            return true;
        }

        /// <summary>
        /// True when a top-anchored and a bottom-anchored icon do not overlap inside the padded
        /// bar; touching edges count as fitting. Example with Top 0, Bottom 30, padding 2: two 12
        /// pixel icons give 14 &lt;= 16 and fit, while two 14 pixel icons give 16 &lt;= 14 and do
        /// not.
        /// </summary>
        private static bool CanFitTopBottomInSameColumn(
            SKRect taskRect,
            float topIconSize,
            float bottomIconSize,
            float insidePadding)
        {
            var topStart = taskRect.Top + insidePadding;
            var bottomEnd = taskRect.Bottom - insidePadding;
            return topStart + topIconSize <= bottomEnd - bottomIconSize;
        }

        /// <summary>
        /// Writes the rectangle of one column slot into rectByIndex at the icon's original index;
        /// an index of -1 marks an empty slot and writes nothing.
        /// </summary>
        private static void WriteInsideColumnRect(
            SKRect taskRect,
            int iconIndex,
            float columnWidth,
            float columnLeft,
            ReadOnlySpan<float> sizes,
            IReadOnlyList<TaskStatusIconRenderer.PendingStatusIcon> icons,
            Span<SKRect> rectByIndex,
            float insidePadding)
        {
            if (iconIndex < 0)
            {
                return;
            }

            var iconSize = sizes[iconIndex];
            // Narrower icons are centered horizontally within the column, e.g. a 12 pixel icon in
            // a 16 pixel column starting at x 10 is placed at x 12.
            var iconLeft = columnLeft + (columnWidth - iconSize) / 2f;
            var iconTop = CalculateInsideIconY(taskRect, icons[iconIndex].Placement, iconSize, insidePadding);
            rectByIndex[iconIndex] = SKRect.Create(iconLeft, iconTop, iconSize, iconSize);
        }

        /// <summary>
        /// Emits one render entry per icon of a single placement, pairing each icon with the
        /// rectangle at the same position from BuildStackRects.
        /// </summary>
        private static void AppendPlacementRects(
            SKRect taskRect,
            TaskStatusIconPlacement placement,
            IReadOnlyList<TaskStatusIconRenderer.PendingStatusIcon> icons,
            int count,
            float iconSize,
            float spacing,
            int outsideMarginPx,
            List<TaskStatusIconRenderer.TaskStatusRenderInfo> results)
        {
            if (count <= 0 || iconSize <= 0)
            {
                return;
            }

            var rects = BuildStackRects(taskRect, placement, iconSize, count, spacing, outsideMarginPx);
            // The three bounds keep the loop within whichever of the rectangle list, the requested
            // count or the icon list is shortest.
            for (var i = 0; i < rects.Count && i < count && i < icons.Count; i++)
            {
                results.Add(new TaskStatusIconRenderer.TaskStatusRenderInfo(icons[i].IconInfo, placement, rects[i]));
            }
        }

        /// <summary>
        /// Builds count equal-sized rectangles for one placement: inside placements form a
        /// horizontal row at the top, middle or bottom of the bar, outside left and right form
        /// vertical stacks centered on the bar's middle, and outside top and bottom form centered
        /// rows above or below. Placements not matched by the switch produce an empty list.
        /// </summary>
        internal static List<SKRect> BuildStackRects(
            SKRect taskRect,
            TaskStatusIconPlacement placement,
            float iconSize,
            int count,
            float spacing,
            int outsideMarginPx)
        {
            var rects = new List<SKRect>(Math.Max(0, count));
            if (count <= 0 || iconSize <= 0)
            {
                return rects;
            }

            // Since non-positive sizes have already returned, this only raises sizes between 0 and
            // 1 up to 1.
            var drawSize = Math.Max(1f, iconSize);
            var step = drawSize + spacing;
            var centerY = taskRect.MidY;
            var centerX = taskRect.MidX;
            // Inside padding evaluates to 2 pixels; a negative outside margin is treated as 0.
            var insidePadding = Math.Max(0f, 2f);
            var outsideMargin = Math.Max(0, outsideMarginPx);

            switch (placement)
            {
                case TaskStatusIconPlacement.InsideLeft:
                    {
                        var startX = taskRect.Left + insidePadding;
                        for (var i = 0; i < count; i++)
                        {
                            rects.Add(SKRect.Create(startX + (i * step), centerY - (drawSize / 2f), drawSize, drawSize));
                        }
                    }
                    break;
                case TaskStatusIconPlacement.InsideCenter:
                    {
                        // Centered row: with 3 icons of 16 and spacing 2, totalWidth is 52, so
                        // icons start at centerX - 26, centerX - 8 and centerX + 10.
                        var totalWidth = count * drawSize + (count - 1) * spacing;
                        var startX = centerX - totalWidth / 2f;
                        for (var i = 0; i < count; i++)
                        {
                            rects.Add(SKRect.Create(startX + (i * step), centerY - (drawSize / 2f), drawSize, drawSize));
                        }
                    }
                    break;
                case TaskStatusIconPlacement.InsideRight:
                    {
                        // Right-aligned row: the start is shifted left so the last icon ends at
                        // Right - padding. With Right 100, size 16 and 3 icons (step 18), startX
                        // is 46 and the icons sit at 46, 64 and 82.
                        var startX = taskRect.Right - insidePadding - drawSize - ((count - 1) * step);
                        for (var i = 0; i < count; i++)
                        {
                            rects.Add(SKRect.Create(startX + (i * step), centerY - (drawSize / 2f), drawSize, drawSize));
                        }
                    }
                    break;
                case TaskStatusIconPlacement.OutsideTop:
                    {
                        var totalWidth = count * drawSize + (count - 1) * spacing;
                        var startX = centerX - totalWidth / 2f;
                        // Outside rows sit entirely above the bar, separated from its top edge by
                        // the margin.
                        var y = taskRect.Top - outsideMargin - drawSize;
                        for (var i = 0; i < count; i++)
                        {
                            rects.Add(SKRect.Create(startX + (i * step), y, drawSize, drawSize));
                        }
                    }
                    break;
                case TaskStatusIconPlacement.OutsideBottom:
                    {
                        var totalWidth = count * drawSize + (count - 1) * spacing;
                        var startX = centerX - totalWidth / 2f;
                        var y = taskRect.Bottom + outsideMargin;
                        for (var i = 0; i < count; i++)
                        {
                            rects.Add(SKRect.Create(startX + (i * step), y, drawSize, drawSize));
                        }
                    }
                    break;
                case TaskStatusIconPlacement.OutsideLeft:
                    {
                        var totalHeight = count * drawSize + (count - 1) * spacing;
                        var startY = centerY - totalHeight / 2f;
                        // Outside left stacks end the margin's distance before the bar's left edge
                        // and grow downward from a start that centers the stack on MidY.
                        var x = taskRect.Left - outsideMargin - drawSize;
                        for (var i = 0; i < count; i++)
                        {
                            rects.Add(SKRect.Create(x, startY + (i * step), drawSize, drawSize));
                        }
                    }
                    break;
                case TaskStatusIconPlacement.OutsideRight:
                    {
                        var totalHeight = count * drawSize + (count - 1) * spacing;
                        var startY = centerY - totalHeight / 2f;
                        var x = taskRect.Right + outsideMargin;
                        for (var i = 0; i < count; i++)
                        {
                            rects.Add(SKRect.Create(x, startY + (i * step), drawSize, drawSize));
                        }
                    }
                    break;
                case TaskStatusIconPlacement.InsideLeftTop:
                    {
                        var startX = taskRect.Left + insidePadding;
                        var y = taskRect.Top + insidePadding;
                        for (var i = 0; i < count; i++)
                        {
                            rects.Add(SKRect.Create(startX + (i * step), y, drawSize, drawSize));
                        }
                    }
                    break;
                case TaskStatusIconPlacement.InsideLeftBottom:
                    {
                        var startX = taskRect.Left + insidePadding;
                        var y = taskRect.Bottom - insidePadding - drawSize;
                        for (var i = 0; i < count; i++)
                        {
                            rects.Add(SKRect.Create(startX + (i * step), y, drawSize, drawSize));
                        }
                    }
                    break;
                case TaskStatusIconPlacement.InsideCenterTop:
                    {
                        var totalWidth = count * drawSize + (count - 1) * spacing;
                        var startX = centerX - totalWidth / 2f;
                        var y = taskRect.Top + insidePadding;
                        for (var i = 0; i < count; i++)
                        {
                            rects.Add(SKRect.Create(startX + (i * step), y, drawSize, drawSize));
                        }
                    }
                    break;
                case TaskStatusIconPlacement.InsideCenterBottom:
                    {
                        var totalWidth = count * drawSize + (count - 1) * spacing;
                        var startX = centerX - totalWidth / 2f;
                        var y = taskRect.Bottom - insidePadding - drawSize;
                        for (var i = 0; i < count; i++)
                        {
                            rects.Add(SKRect.Create(startX + (i * step), y, drawSize, drawSize));
                        }
                    }
                    break;
                case TaskStatusIconPlacement.InsideRightTop:
                    {
                        var startX = taskRect.Right - insidePadding - drawSize - ((count - 1) * step);
                        var y = taskRect.Top + insidePadding;
                        for (var i = 0; i < count; i++)
                        {
                            rects.Add(SKRect.Create(startX + (i * step), y, drawSize, drawSize));
                        }
                    }
                    break;
                case TaskStatusIconPlacement.InsideRightBottom:
                    {
                        var startX = taskRect.Right - insidePadding - drawSize - ((count - 1) * step);
                        var y = taskRect.Bottom - insidePadding - drawSize;
                        for (var i = 0; i < count; i++)
                        {
                            rects.Add(SKRect.Create(startX + (i * step), y, drawSize, drawSize));
                        }
                    }
                    break;
            }

            return rects;
        }
    }
}
