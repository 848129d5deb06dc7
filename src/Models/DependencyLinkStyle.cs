/*
 * Groups the drawing parameters for dependency links: line, selected and preview colors, stroke
 * and arrow sizes, dash pattern, elbow routing geometry, conflict highlighting, hit tolerance and
 * the count badge with its hover behavior. Every member is a mutable property whose default comes
 * from GanttConstants, a fixed hex color or the type default. GetDashPattern turns the pattern
 * choice and dash lengths into an interval array for a dash effect. Clone copies each property
 * into a fresh instance, so edits to one copy do not reach the other.
 */
using SkiaSharp;

namespace SyncGantt.Models;

/// <summary>
/// 의존성 연결선의 색상·두께·화살표·패턴·경로 기하·위반 강조·배지 설정.
/// </summary>
public sealed class DependencyLinkStyle
{
    /// <summary>
    /// GetDashPattern returns this array by reference for every Dotted request, so writing into it
    /// would change all dotted links at once.
    /// </summary>
    private static readonly float[] DottedPattern = [2f, 2f];

    // --- 연결선 색상 ---

    public SKColor LineColor { get; set; } = SKColor.Parse("#9AA0AC");

    public SKColor SelectedColor { get; set; } = SKColor.Parse("#1F43BE");

    public SKColor PreviewColor { get; set; } = SKColor.Parse("#3D6BFF");

    // --- 두께·화살표 ---

    public float StrokeWidth { get; set; } = GanttConstants.DependencyLineStrokeWidth;

    public float SelectedStrokeWidthDelta { get; set; } = 0.5f;

    public float ArrowSize { get; set; } = GanttConstants.DependencyArrowSize;

    public ArrowHeadStyle ArrowStyle { get; set; }

    public ArrowPosition ArrowPosition { get; set; }

    // --- 대시 패턴 파라미터 ---

    public DependencyLinePattern LinePattern { get; set; }

    /// <summary>
    /// DashLength and DashGap are read only when LinePattern is Dashed, and that case allocates a
    /// new array on each call; with the defaults the array is [6, 3].
    /// </summary>
    public float DashLength { get; set; } = 6.0f;

    public float DashGap { get; set; } = 3.0f;

    // --- 꺾은선 경로 기하 ---

    public DependencyRoutingStyle RoutingStyle { get; set; }

    public float CornerRadius { get; set; } = GanttConstants.DependencyCornerRadius;

    public float TaskEdgePadding { get; set; }

    public float ChannelPadding { get; set; } = GanttConstants.DependencyChannelPadding;

    public float ArrowLeadIn { get; set; } = GanttConstants.DependencyArrowLeadIn;

    public float MinHorizontalStub { get; set; } = GanttConstants.DependencyMinHorizontalStub;

    // --- 위반 강조 ---

    public SKColor ConflictColor { get; set; } = SKColor.Parse("#C84342");

    public float ConflictStrokeWidthDelta { get; set; }

    /// <summary>
    /// GetDashPattern reads only LinePattern, so this value is not picked up by that method.
    /// </summary>
    public DependencyLinePattern ConflictLinePattern { get; set; } = DependencyLinePattern.Dashed;

    // --- Hit test ---

    public float HitTolerance { get; set; } = GanttConstants.DependencyHitTolerance;

    // --- 배지 ---

    public bool BadgeEnabled { get; set; } = true;

    public bool BadgeHidesLines { get; set; } = true;

    public int BadgeThreshold { get; set; } = GanttConstants.DependencyBadgeDefaultThreshold;

    public float BadgeRadius { get; set; } = GanttConstants.DependencyBadgeRadius;

    public SKColor BadgeBackgroundColor { get; set; } = SKColor.Parse("#2A2F38");

    public SKColor BadgeTextColor { get; set; } = SKColors.White;

    public float BadgeTextSize { get; set; } = GanttConstants.DependencyBadgeTextSize;

    public float BadgeOffsetX { get; set; } = GanttConstants.DependencyBadgeOffsetX;

    // --- Hover: 미리보기 + 툴팁 ---

    public bool BadgeHoverPreview { get; set; } = true;

    public bool BadgeHoverTooltip { get; set; } = true;

    /// <summary>
    /// 라인 패턴별 DashEffect 파라미터. Solid는 null(실선), Dashed는 DashLength/
    /// DashGap, Dotted는 고정 점선 간격(공유 배열 — 호출부가 배열을 수정하지 않는다).
    /// </summary>
    public float[]? GetDashPattern() => LinePattern switch
    {
        DependencyLinePattern.Dashed => [DashLength, DashGap],
        DependencyLinePattern.Dotted => DottedPattern,
        _ => null,
    };

    /// <summary>
    /// Each access returns a new instance, so callers may modify the result freely.
    /// </summary>
    public static DependencyLinkStyle Default => new();

    /// <summary>
    /// Copies every property explicitly, so a property added to the class but not listed here would
    /// reset to its default in the copy. All copied values are structs, enums or primitives, so the
    /// copy shares no state with the source.
    /// </summary>
    public DependencyLinkStyle Clone() => new()
    {
        LineColor = LineColor,
        SelectedColor = SelectedColor,
        PreviewColor = PreviewColor,
        StrokeWidth = StrokeWidth,
        SelectedStrokeWidthDelta = SelectedStrokeWidthDelta,
        ArrowSize = ArrowSize,
        ArrowStyle = ArrowStyle,
        ArrowPosition = ArrowPosition,
        LinePattern = LinePattern,
        DashLength = DashLength,
        DashGap = DashGap,
        RoutingStyle = RoutingStyle,
        CornerRadius = CornerRadius,
        TaskEdgePadding = TaskEdgePadding,
        ChannelPadding = ChannelPadding,
        ArrowLeadIn = ArrowLeadIn,
        MinHorizontalStub = MinHorizontalStub,
        HitTolerance = HitTolerance,
        ConflictColor = ConflictColor,
        ConflictStrokeWidthDelta = ConflictStrokeWidthDelta,
        ConflictLinePattern = ConflictLinePattern,
        BadgeEnabled = BadgeEnabled,
        BadgeHidesLines = BadgeHidesLines,
        BadgeThreshold = BadgeThreshold,
        BadgeRadius = BadgeRadius,
        BadgeBackgroundColor = BadgeBackgroundColor,
        BadgeTextColor = BadgeTextColor,
        BadgeTextSize = BadgeTextSize,
        BadgeOffsetX = BadgeOffsetX,
        BadgeHoverPreview = BadgeHoverPreview,
        BadgeHoverTooltip = BadgeHoverTooltip,
    };
}
