using SkiaSharp;
using SyncGantt.Models;
using static SyncGantt.Components.IconPlacementHelper;

namespace SyncGantt.Components
{
    internal sealed partial class IconLayoutEngine
    {
        /// <summary>
        /// Inner padding between the bar edge and the inside icons, the same as BuildStackRects.
        /// </summary>
        private const float InsideGroupPadding = 2f;

        /// <summary>
        /// Lays out one inside group (left, centre or right) in columns: top and bottom icons share
        /// a column when they fit vertically. When the columns are wider than the bar, all icons
        /// shrink together one pixel per pass down to the minimum icon size; icons that still do
        /// not fit continue in further columns past the bar instead of overlapping. Rects are
        /// appended to results in the group's icon order.
        /// </summary>
        private static void LayoutInsideGroup(
            SKRect taskRect,
            IReadOnlyList<TaskStatusIconRenderer.PendingStatusIcon> icons,
            InsideHorizontalGroup group,
            float baseIconSize,
            float spacing,
            TaskStatusIconSettings settings,
            List<TaskStatusIconRenderer.TaskStatusRenderInfo> results)
        {
            var count = icons.Count;
            if (count == 0 || baseIconSize <= 0)
            {
                return;
            }

            Span<float> sizes = stackalloc float[count];
            Span<InsideGroupColumn> columns = stackalloc InsideGroupColumn[count];
            Span<SKRect> rectByIndex = stackalloc SKRect[count];
            sizes.Fill(baseIconSize);

            var maxWidth = Math.Max(0f, taskRect.Width - InsideGroupPadding * 2f);
            var minIconSize = Math.Min(settings.MinIconPx, baseIconSize);

            var consumed = BuildInsideColumns(taskRect, icons, sizes, count, spacing, InsideGroupPadding, maxWidth,
                columns, out var columnCount, out _, out var totalWidth);
            while (consumed < count && HasShrinkableIcon(sizes, count, minIconSize))
            {
                for (var i = 0; i < count; i++)
                {
                    sizes[i] = Math.Max(minIconSize, sizes[i] - 1f);
                }

                consumed = BuildInsideColumns(taskRect, icons, sizes, count, spacing, InsideGroupPadding, maxWidth,
                    columns, out columnCount, out _, out totalWidth);
            }

            if (consumed < count)
            {
                // Even at the minimum size the group is wider than the bar: the remaining icons
                // take further columns beyond the available width.
                BuildInsideColumns(taskRect, icons, sizes, count, spacing, InsideGroupPadding, float.PositiveInfinity,
                    columns, out columnCount, out _, out totalWidth);
            }

            var columnLeft = group switch
            {
                InsideHorizontalGroup.Left => taskRect.Left + InsideGroupPadding,
                InsideHorizontalGroup.Right => taskRect.Right - InsideGroupPadding - totalWidth,
                _ => taskRect.MidX - totalWidth / 2f
            };

            for (var c = 0; c < columnCount; c++)
            {
                var column = columns[c];
                WriteInsideColumnRect(taskRect, column.TopIndex, column.Width, columnLeft, sizes, icons, rectByIndex, InsideGroupPadding);
                WriteInsideColumnRect(taskRect, column.CenterIndex, column.Width, columnLeft, sizes, icons, rectByIndex, InsideGroupPadding);
                WriteInsideColumnRect(taskRect, column.BottomIndex, column.Width, columnLeft, sizes, icons, rectByIndex, InsideGroupPadding);
                columnLeft += column.Width + spacing;
            }

            for (var i = 0; i < count; i++)
            {
                results.Add(new TaskStatusIconRenderer.TaskStatusRenderInfo(icons[i].IconInfo, icons[i].Placement, rectByIndex[i]));
            }
        }
    }
}
