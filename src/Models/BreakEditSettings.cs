/*
 * Holds the colors, visibility flags, opacity and snap step for the break-edit overlay as one
 * mutable settings object. Two setters normalize what is written, so the stored opacity stays
 * within 0 to 1 and the snap step stays within 0 to a day's minutes. ValueEquals compares every
 * property and backing field. Clone gives an independent copy because every member is a value
 * type.
 */
using SkiaSharp;

namespace SyncGantt.Models;

/// <summary>
/// 근무 경계 시각 편집의 오버레이 색상·표시·스냅 설정.
/// </summary>
public sealed class BreakEditSettings
{
    public SKColor PreviewFillColor { get; set; } = SKColor.Parse("#3D6BFF").WithAlpha(GanttConstants.BreakEditPreviewFillAlpha);

    public SKColor PreviewBorderColor { get; set; } = SKColor.Parse("#3D6BFF");

    public SKColor BlockFillColor { get; set; } = SKColor.Parse("#6B7280").WithAlpha(GanttConstants.BreakEditBlockFillAlpha);

    public SKColor CalendarBlockFillColor { get; set; } = SKColor.Parse("#7C8DB5").WithAlpha(96);

    public bool IncludeCalendarBreaks { get; set; } = false;

    public bool DragLabelVisible { get; set; } = true;

    public double MaxCalendarBreakHours { get; set; } = GanttConstants.BreakEditMaxCalendarBreakHours;

    /// <summary>
    /// Builds a new instance on each access, so changing the returned object never alters later
    /// defaults.
    /// </summary>
    public static BreakEditSettings Default => new();

    // 필드 추가 시 이 메서드도 함께 갱신한다.
    internal bool ValueEquals(BreakEditSettings other)
    {
        return PreviewFillColor == other.PreviewFillColor
            && PreviewBorderColor == other.PreviewBorderColor
            && BlockFillColor == other.BlockFillColor
            && CalendarBlockFillColor == other.CalendarBlockFillColor
            && IncludeCalendarBreaks == other.IncludeCalendarBreaks
            && DragLabelVisible == other.DragLabelVisible
            && MaxCalendarBreakHours.Equals(other.MaxCalendarBreakHours)
            && BlockBorderColor == other.BlockBorderColor
            && SelectedBlockBorderColor == other.SelectedBlockBorderColor
            && _taskBarOpacity.Equals(other._taskBarOpacity)
            && _snapStepMinutes == other._snapStepMinutes;
    }

    /// <summary>
    /// A shallow MemberwiseClone is enough here, since the colors, numbers and flags are all value
    /// types.
    /// </summary>
    public BreakEditSettings Clone() => (BreakEditSettings)MemberwiseClone();

    private float _taskBarOpacity = GanttConstants.BreakEditTaskBarOpacity;

    public float TaskBarOpacity
    {
        get => _taskBarOpacity;
        // NaN resets to the default constant, and any other value is clamped; for example 1.5
        // stores 1.0 and -0.2 stores 0.
        set => _taskBarOpacity = float.IsNaN(value) ? GanttConstants.BreakEditTaskBarOpacity : Math.Clamp(value, 0.0f, 1.0f);
    }

    private int _snapStepMinutes = 0;

    public int SnapStepMinutes
    {
        get => _snapStepMinutes;
        // Clamps to 0..1440, so 90 stays 90, 2000 becomes 1440 and -5 becomes 0.
        set => _snapStepMinutes = Math.Clamp(value, 0, MinutesPerDay);
    }

    private const int MinutesPerDay = 24 * 60;

    /// <summary>
    /// 차단 블록의 테두리·선택 테두리 색상.
    /// </summary>
    public SKColor BlockBorderColor { get; set; } = SKColor.Parse("#4B5563");

    public SKColor SelectedBlockBorderColor { get; set; } = SKColor.Parse("#3D6BFF");
}
