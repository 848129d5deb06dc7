/*
 * Holds the settings for status icons and the rules that map a task status to an icon source, and
 * every setter normalizes its input so stored values always stay valid. The settings clamp the
 * scale ratio and keep MaxIconPx at or above MinIconPx. A rule trims its strings and keeps a tint
 * only in #RRGGBB or #AARRGGBB form. Both Clone methods copy values back through these setters.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace SyncGantt.Models;

public sealed class TaskStatusIconSettings
{
    private float _defaultScaleRatio = GanttConstants.DefaultTaskStatusIconScaleRatio;
    private float _minIconPx = GanttConstants.DefaultTaskStatusIconMinPx;
    private float _maxIconPx = GanttConstants.DefaultTaskStatusIconMaxPx;
    private int _outsideMarginPx = GanttConstants.DefaultTaskStatusIconOutsideMarginPx;

    public TaskStatusIconPlacement DefaultPlacement { get; set; } = TaskStatusIconPlacement.InsideRight;

    public float DefaultScaleRatio
    {
        get => _defaultScaleRatio;
        // Out-of-range values are clamped rather than rejected. For example, 3.0 is stored as 2.0
        // and 0.1 is stored as 0.2.
        set => _defaultScaleRatio = Math.Clamp(value, 0.2f, 2.0f);
    }

    public int OutsideMarginPx
    {
        get => _outsideMarginPx;
        set => _outsideMarginPx = Math.Max(0, value);
    }

    public float MinIconPx
    {
        get => _minIconPx;
        set
        {
            // The minimum is at least 1 px. If the new minimum exceeds the current maximum, the
            // maximum is raised with it so that max >= min still holds.
            _minIconPx = Math.Max(1f, value);
            if (_maxIconPx < _minIconPx)
                _maxIconPx = _minIconPx;
        }
    }

    public float MaxIconPx
    {
        get => _maxIconPx;
        // The maximum is clamped against the current minimum. For example, with a minimum of 16
        // and a requested value of 8, the stored maximum is 16.
        set => _maxIconPx = Math.Max(MinIconPx, value);
    }

    public static TaskStatusIconSettings Default => new();

    /// <summary>
    /// MinIconPx is assigned before MaxIconPx so the maximum is clamped against the copied minimum,
    /// not the default one.
    /// </summary>
    public TaskStatusIconSettings Clone() => new()
    {
        DefaultPlacement = DefaultPlacement,
        DefaultScaleRatio = DefaultScaleRatio,
        OutsideMarginPx = OutsideMarginPx,
        MinIconPx = MinIconPx,
        MaxIconPx = MaxIconPx
    };
}

public sealed class TaskStatusVisualRule
{
    private string _status = string.Empty;
    private string _source = string.Empty;
    private string _tintColorHex = string.Empty;

    /// <summary>
    /// Matches '#' followed by exactly 6 or 8 hex digits.
    /// </summary>
    private static readonly Regex HexColorPattern = new(
        "^#([0-9A-Fa-f]{6}|[0-9A-Fa-f]{8})$",
        RegexOptions.Compiled);

    public string Status
    {
        get => _status;
        set => _status = value?.Trim() ?? string.Empty;
    }

    public int Priority { get; set; }

    public TaskStatusIconPlacement? Placement { get; set; }

    public TaskStatusIconSourceType SourceType { get; set; }

    public string Source
    {
        get => _source;
        set => _source = value?.Trim() ?? string.Empty;
    }

    public string TintColorHex
    {
        get => _tintColorHex;
        set
        {
            var trimmed = value?.Trim() ?? string.Empty;
            if (trimmed.Length == 0 || HexColorPattern.IsMatch(trimmed))
            {
                _tintColorHex = trimmed;
                return;
            }

            // A value without '#' is retried with '#' prepended, so "FF8800" is stored as
            // "#FF8800".
            if (trimmed.Length > 0 && !trimmed.StartsWith('#') && HexColorPattern.IsMatch("#" + trimmed))
            {
                _tintColorHex = "#" + trimmed;
                return;
            }

            // Any other input, such as "#FFF" or "red", clears the tint to empty instead of
            // throwing.
            _tintColorHex = string.Empty;
        }
    }

    /// <summary>
    /// Both values are already trimmed by their setters, so a whitespace-only input counts as
    /// missing here.
    /// </summary>
    public bool IsUsable => !string.IsNullOrWhiteSpace(Status) && !string.IsNullOrWhiteSpace(Source);

    public TaskStatusVisualRule Clone() => new()
    {
        Status = Status,
        Priority = Priority,
        Placement = Placement,
        SourceType = SourceType,
        Source = Source,
        TintColorHex = TintColorHex
    };
}
