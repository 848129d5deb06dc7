using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;
using SkiaSharp;

namespace SyncGantt.Models
{
    /// <summary>
    /// Mutable style for one task bar. ValueEquals and Clone each list every property by hand, so a
    /// new property must be added to both or copies and comparisons will quietly miss it.
    /// </summary>
    public sealed class TaskBarStyle
    {
        public CornerStyle CornerStyle { get; set; } = CornerStyle.Rounded;
        public float CornerRadius { get; set; } = GanttConstants.TaskBarCornerRadius;
        public float ChamferSize { get; set; } = GanttConstants.TaskBarChamferSize;
        public float BorderWidth { get; set; } = 0f;
        public SKColor BorderColor { get; set; } = new SKColor(26, 29, 35, GanttConstants.TaskBarBorderAlpha);
        /// <summary>
        /// A width of zero or less draws no border. The default width is 0, so BorderColor has no
        /// effect until a positive width is set.
        /// </summary>
        public bool HasBorder => BorderWidth > 0;
        public BorderDashStyle BorderDashStyle { get; set; } = BorderDashStyle.Solid;
        public FillPatternType FillPattern { get; set; } = FillPatternType.None;
        public SKColor? PatternForegroundColor { get; set; }
        public float PatternSpacing { get; set; } = 6f;
        public float PatternStrokeWidth { get; set; } = 2f;

        /// <summary>
        /// Dot patterns read this pair instead of PatternSpacing and PatternStrokeWidth; see
        /// ResolvePatternGeometry.
        /// </summary>
        public float PatternDotDiameter { get; set; } = 1f;

        public float PatternDotSpacing { get; set; } = 3f;

        /// <summary>
        /// Returns spacing and stroke for the given pattern. Dot maps to the dot fields, with the
        /// diameter in the stroke slot. Every other value, None included, gets the line fields.
        /// With defaults, Dot gives (3, 1) and the rest give (6, 2).
        /// </summary>
        public (float Spacing, float StrokeWidth) ResolvePatternGeometry(FillPatternType pattern)
        {
            return pattern switch
            {
                FillPatternType.Dot => (PatternDotSpacing, PatternDotDiameter),
                _ => (PatternSpacing, PatternStrokeWidth),
            };
        }
        public bool HasPattern => FillPattern != FillPatternType.None;
        public bool ApplyPatternToProgress { get; set; } = false;
        public FillPatternType? ProgressFillPattern { get; set; }
        public SKColor? ProgressPatternForegroundColor { get; set; }
        /// <summary>
        /// Requires ApplyPatternToProgress. A null ProgressFillPattern inherits FillPattern, while
        /// an explicit None turns the progress pattern off even when the bar has one. For example,
        /// with FillPattern Dot, ProgressFillPattern null and the flag on, this is true and
        /// progress is drawn with Dot.
        /// </summary>
        public bool HasProgressPattern => ApplyPatternToProgress && (ProgressFillPattern ?? FillPattern) != FillPatternType.None;
        /// <summary>
        /// This ignores ApplyPatternToProgress, so it can be non-None while HasProgressPattern is
        /// false.
        /// </summary>
        public FillPatternType EffectiveProgressPattern => ProgressFillPattern ?? FillPattern;
        public bool EnableShadow { get; set; } = true;
        public float ShadowOffsetX { get; set; } = GanttConstants.TaskBarShadowOffsetX;
        public float ShadowOffsetY { get; set; } = GanttConstants.TaskBarShadowOffsetY;
        public float ShadowBlurRadius { get; set; } = GanttConstants.TaskBarShadowBlurRadius;
        /// <summary>
        /// As a byte, opacity is limited to 0..255, and the default 12 gives a faint shadow.
        /// </summary>
        public byte ShadowAlpha { get; set; } = GanttConstants.TaskBarShadowAlpha;
        /// <summary>
        /// Pill uses half the bar height so the ends are semicircles; a 20 px bar gets radius 10.
        /// Chamfered yields 0 because its corners come from ChamferSize. CornerRadius is not
        /// clamped to the bar height here. Unknown enum values fall back to CornerRadius.
        /// </summary>
        public float GetEffectiveCornerRadius(float barHeight)
        {
            return CornerStyle switch
            {
                CornerStyle.Rectangle => 0,
                CornerStyle.Pill => barHeight / 2f,
                CornerStyle.Chamfered => 0,
                CornerStyle.Rounded => CornerRadius,
                _ => CornerRadius
            };
        }
        public float[] GetDashPattern() => BorderDashPattern.Resolve(BorderDashStyle);
        /// <summary>
        /// Compares every field exactly. Floats use Equals, so NaN matches NaN and tiny rounding
        /// differences count as unequal. Null is never equal. Equals and GetHashCode are not
        /// overridden, so == and dictionary lookups still compare references.
        /// </summary>
        public bool ValueEquals(TaskBarStyle? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return CornerStyle == other.CornerStyle
                && CornerRadius.Equals(other.CornerRadius)
                && ChamferSize.Equals(other.ChamferSize)
                && BorderWidth.Equals(other.BorderWidth)
                && BorderColor == other.BorderColor
                && BorderDashStyle == other.BorderDashStyle
                && FillPattern == other.FillPattern
                && PatternForegroundColor == other.PatternForegroundColor
                && PatternSpacing.Equals(other.PatternSpacing)
                && PatternStrokeWidth.Equals(other.PatternStrokeWidth)
                && PatternDotDiameter.Equals(other.PatternDotDiameter)
                && PatternDotSpacing.Equals(other.PatternDotSpacing)
                && ApplyPatternToProgress == other.ApplyPatternToProgress
                && ProgressFillPattern == other.ProgressFillPattern
                && ProgressPatternForegroundColor == other.ProgressPatternForegroundColor
                && EnableShadow == other.EnableShadow
                && ShadowOffsetX.Equals(other.ShadowOffsetX)
                && ShadowOffsetY.Equals(other.ShadowOffsetY)
                && ShadowBlurRadius.Equals(other.ShadowBlurRadius)
                && ShadowAlpha == other.ShadowAlpha;
        }
        /// <summary>
        /// Every property is an enum, a value type or a nullable value type, so this member-wise
        /// copy shares no state with the original.
        /// </summary>
        public TaskBarStyle Clone() => new TaskBarStyle
        {
            CornerStyle = CornerStyle,
            CornerRadius = CornerRadius,
            ChamferSize = ChamferSize,
            BorderWidth = BorderWidth,
            BorderColor = BorderColor,
            BorderDashStyle = BorderDashStyle,
            FillPattern = FillPattern,
            PatternForegroundColor = PatternForegroundColor,
            PatternSpacing = PatternSpacing,
            PatternStrokeWidth = PatternStrokeWidth,
            PatternDotDiameter = PatternDotDiameter,
            PatternDotSpacing = PatternDotSpacing,
            ApplyPatternToProgress = ApplyPatternToProgress,
            ProgressFillPattern = ProgressFillPattern,
            ProgressPatternForegroundColor = ProgressPatternForegroundColor,
            EnableShadow = EnableShadow,
            ShadowOffsetX = ShadowOffsetX,
            ShadowOffsetY = ShadowOffsetY,
            ShadowBlurRadius = ShadowBlurRadius,
            ShadowAlpha = ShadowAlpha
        };
        /// <summary>
        /// A new instance is built on each access, so changing the result does not affect later
        /// defaults.
        /// </summary>
        public static TaskBarStyle Default => new TaskBarStyle();
        /// <summary>
        /// The factories default BorderColor to DarkGray rather than the translucent color a plain
        /// constructor gives. The color only shows once borderWidth is positive.
        /// </summary>
        public static TaskBarStyle CreateRectangle(float borderWidth = 0, SKColor? borderColor = null) => new TaskBarStyle
        {
            CornerStyle = CornerStyle.Rectangle,
            BorderWidth = borderWidth,
            BorderColor = borderColor ?? SKColors.DarkGray
        };
        public static TaskBarStyle CreateRounded(float cornerRadius, float borderWidth = 0, SKColor? borderColor = null) => new TaskBarStyle
        {
            CornerStyle = CornerStyle.Rounded,
            CornerRadius = cornerRadius,
            BorderWidth = borderWidth,
            BorderColor = borderColor ?? SKColors.DarkGray
        };
        public static TaskBarStyle CreatePill(float borderWidth = 0, SKColor? borderColor = null) => new TaskBarStyle
        {
            CornerStyle = CornerStyle.Pill,
            BorderWidth = borderWidth,
            BorderColor = borderColor ?? SKColors.DarkGray
        };
        public static TaskBarStyle CreateChamfered(float chamferSize = 3f, float borderWidth = 0, SKColor? borderColor = null) => new TaskBarStyle
        {
            CornerStyle = CornerStyle.Chamfered,
            ChamferSize = chamferSize,
            BorderWidth = borderWidth,
            BorderColor = borderColor ?? SKColors.DarkGray
        };
    }

    /// <summary>
    /// Represents a single caption item with its position, style, and source field.
    /// </summary>
    public sealed class TaskCaptionItem
    {
        /// <summary>
        /// The data source field this caption displays.
        /// </summary>
        public TaskCaptionSource Source { get; set; }

        /// <summary>
        /// Horizontal alignment within the task bar area.
        /// </summary>
        public TaskCaptionHorizontalAlignment HorizontalAlignment { get; set; }

        /// <summary>
        /// Vertical alignment within the task bar area.
        /// </summary>
        public TaskCaptionVerticalAlignment VerticalAlignment { get; set; } = TaskCaptionVerticalAlignment.Center;

        /// <summary>
        /// FontFamily (font name) for caption text rendering.
        /// </summary>
        public string FontFamily { get; set; }

        /// <summary>
        /// FontSize for caption text rendering.
        /// </summary>
        public float FontSize { get; set; }

        /// <summary>
        /// Whether font is bold.
        /// </summary>
        public bool IsBold { get; set; }

        /// <summary>
        /// Whether font is italic.
        /// </summary>
        public bool IsItalic { get; set; }

        /// <summary>
        /// Font color in hex format (e.g. "#FFFFFF").
        /// </summary>
        public string ColorHex { get; set; } = "#FFFFFF";

        /// <summary>
        /// Order index for rendering when multiple captions share the same position (lower renders first).
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Optional prefix prepended to the caption text.
        /// </summary>
        public string Prefix { get; set; } = string.Empty;

        /// <summary>
        /// Optional suffix appended to the caption text.
        /// </summary>
        public string Suffix { get; set; } = string.Empty;

        /// <summary>
        /// When true, the caption text renders with inline rich-text markup.
        /// </summary>
        public bool EnableRichText { get; set; }

        /// <summary>
        /// Optional format template. When non-empty, this item renders the
        /// template in place of its own Source value.
        /// </summary>
        public string FormatTemplate { get; set; }

        /// <summary>
        /// Whether this item operates in template mode (renders <see cref="FormatTemplate"/> instead of its own Source value).
        /// </summary>
        public bool IsTemplateMode => !string.IsNullOrEmpty(FormatTemplate);

        /// <summary>
        /// Creates a deep copy of this item.
        /// </summary>
        public TaskCaptionItem Clone() => new TaskCaptionItem
        {
            Source = Source,
            HorizontalAlignment = HorizontalAlignment,
            VerticalAlignment = VerticalAlignment,
            FontFamily = FontFamily,
            FontSize = FontSize,
            IsBold = IsBold,
            IsItalic = IsItalic,
            ColorHex = ColorHex,
            Order = Order,
            Prefix = Prefix,
            Suffix = Suffix,
            EnableRichText = EnableRichText,
            FormatTemplate = FormatTemplate
        };
    }

    /// <summary>
    /// Configuration container for task caption rendering.
    /// Supports multiple caption items independently positioned on a bar.
    /// </summary>
    public sealed class TaskCaptionSettings
    {
        /// <summary>
        /// Master switch for rendering captions. When false, skip caption rendering.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Caption items to render inside/near the task bar (multi-caption support).
        /// Each item is independently positioned and can display a different field.
        /// </summary>
        public List<TaskCaptionItem> Items { get; set; } = new();

        /// <summary>
        /// Placement direction for captions relative to the task bar.
        /// </summary>
        public TaskCaptionPlacement Placement { get; set; }

        /// <summary>
        /// Behavior when caption text exceeds the bar width AND placement is Inside.
        /// </summary>
        public CaptionOverflowMode OverflowMode { get; set; }

        /// <summary>
        /// Caption settings applied to narrow bars.
        /// </summary>
        public NarrowBarCaptionSettings NarrowBar { get; set; } = new NarrowBarCaptionSettings();

        /// <summary>
        /// Creates a default caption configuration with a single MainName item.
        /// </summary>
        public static TaskCaptionSettings Default => new TaskCaptionSettings
        {
            Enabled = true,
            Items = new List<TaskCaptionItem>
            {
                new TaskCaptionItem
                {
                    // This default item leaves FontFamily null and FontSize 0, and Placement and
                    // OverflowMode keep their enum defaults.
                    Source = TaskCaptionSource.Name,
                    HorizontalAlignment = TaskCaptionHorizontalAlignment.Left,
                    VerticalAlignment = TaskCaptionVerticalAlignment.Center,
                    ColorHex = "#FFFFFF",
                    Order = 0
                }
            }
        };

        /// <summary>
        /// Creates a deep copy of this configuration.
        /// </summary>
        public TaskCaptionSettings Clone() => new TaskCaptionSettings
        {
            Enabled = Enabled,
            Items = new List<TaskCaptionItem>(Items.Select(i => i.Clone()).ToList()),
            Placement = Placement,
            OverflowMode = OverflowMode,
            NarrowBar = NarrowBar.Clone()
        };
    }

    /// <summary>
    /// Represents a dependency relationship between two tasks in the Gantt chart.
    /// </summary>
    public sealed record TaskDependency
    {
        /// <summary>
        /// The ID of the predecessor (source) task.
        /// </summary>
        public int PredecessorId { get; init; }

        /// <summary>
        /// The ID of the successor (target) task.
        /// </summary>
        public int SuccessorId { get; init; }

        /// <summary>
        /// The type of dependency (e.g., FinishToStart).
        /// </summary>
        public DependencyType Type { get; init; }

        /// <summary>
        /// The lag time in hours between predecessor and successor.
        /// </summary>
        public double LagHours { get; init; }

        /// <summary>
        /// Whether lag should be measured in calendar hours (ignoring non-working periods)
        /// or business hours (respecting non-working periods).
        /// </summary>
        public DependencyLagConstraint LagConstraint { get; init; }

        /// <summary>
        /// Whether this dependency is currently violated (predecessor pushes successor).
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public bool IsViolated { get; set; } = false;
    }
}
