/*
 * Decides whether a task list-change event touches only how a task looks. It answers true only for
 * ItemChanged events whose property descriptor names one of twelve GanttTask display properties.
 * Any other change type, or an item change without a descriptor, counts as not appearance-only.
 */
namespace SyncGantt.Models;

using System;
using System.Collections.Generic;
using System.ComponentModel;

/// <summary>
/// Classifies GanttTask property-change notifications. A change to one of the listed appearance
/// properties does not affect scheduling, extents or dependencies.
/// </summary>
internal static class GanttTaskAppearanceProperties
{
    /// <summary>
    /// Comparison is ordinal and case-sensitive. An ItemChanged event for "Progress" returns true,
    /// while one for "StartDate" returns false.
    /// </summary>
    private static readonly HashSet<string> Names = new(StringComparer.Ordinal)
    {
        nameof(GanttTask.Name),
        nameof(GanttTask.Description),
        nameof(GanttTask.Status),
        nameof(GanttTask.Progress),
        nameof(GanttTask.BarColor),
        nameof(GanttTask.ProgressColor),
        nameof(GanttTask.AccentStripeColor),
        nameof(GanttTask.CaptionOverride),
        nameof(GanttTask.BarStyleOverride),
        nameof(GanttTask.BarFillModeOverride),
        nameof(GanttTask.IconScaleOverride),
        nameof(GanttTask.IconPlacementOverride),
    };

    public static bool IsAppearanceOnlyChange(ListChangedEventArgs e)
    {
        if (e.ListChangedType != ListChangedType.ItemChanged)
        {
            return false;
        }

        var descriptor = e.PropertyDescriptor;
        return descriptor is not null && Names.Contains(descriptor.Name);
    }
}
