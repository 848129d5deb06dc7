/*
 * Holds a reusable set of task values and copies them onto a GanttTask. Clone makes a separate
 * preset with the same Id and values. ApplyTo writes the preset onto an existing task, always
 * replacing the core scheduling fields but changing the appearance overrides only where the preset
 * sets them.
 */
using SkiaSharp;

namespace SyncGantt.Models;

public sealed class TaskPreset
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string PresetName { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public int Priority { get; set; } = 1;
    public double EffortHours { get; set; } = 8;
    public SchedulingMode Mode { get; set; } = SchedulingMode.FixedDuration;
    public TimeSpan WorkingDuration { get; set; } = TimeSpan.Zero;
    public SKColor? BarColor { get; set; }
    public SKColor? ProgressColor { get; set; }
    public TaskBarStyle? BarStyleOverride { get; set; }
    public TaskCaptionSettings? CaptionOverride { get; set; }
    public TaskStatusIconPlacement? IconPlacementOverride { get; set; }
    public float? IconScaleOverride { get; set; }

    /// <summary>
    /// Keeps the same Id, so the copy identifies as the same preset; the two reference-type
    /// overrides get their own Clone() results.
    /// </summary>
    public TaskPreset Clone()
    {
        return new TaskPreset
        {
            Id = Id,
            PresetName = PresetName,
            Name = Name,
            Description = Description,
            Status = Status,
            Priority = Priority,
            EffortHours = EffortHours,
            Mode = Mode,
            WorkingDuration = WorkingDuration,
            BarColor = BarColor,
            ProgressColor = ProgressColor,
            BarStyleOverride = BarStyleOverride?.Clone(),
            CaptionOverride = CaptionOverride?.Clone(),
            IconPlacementOverride = IconPlacementOverride,
            IconScaleOverride = IconScaleOverride
        };
    }

    public void ApplyTo(GanttTask task)
    {
        // Name through WorkingDuration are always overwritten, even with empty strings or a zero
        // duration.
        task.Name = Name;
        task.Description = Description;
        task.Status = Status;
        task.Priority = Priority;
        task.EffortHours = EffortHours;
        task.Mode = Mode;
        task.WorkingDuration = WorkingDuration;

        // Each optional override is applied only when set, so a null in the preset keeps whatever
        // the task already had rather than clearing it.
        if (BarColor is not null)
        {
            task.BarColor = BarColor;
        }

        if (ProgressColor is not null)
        {
            task.ProgressColor = ProgressColor;
        }

        if (BarStyleOverride is not null)
        {
            // The task receives a Clone() result, not the preset's own object.
            task.BarStyleOverride = BarStyleOverride.Clone();
        }

        if (CaptionOverride is not null)
        {
            task.CaptionOverride = CaptionOverride.Clone();
        }

        if (IconPlacementOverride is not null)
        {
            task.IconPlacementOverride = IconPlacementOverride;
        }

        if (IconScaleOverride is not null)
        {
            task.IconScaleOverride = IconScaleOverride;
        }
    }
}
