using SkiaSharp;

namespace SyncGantt.Models;

/// <summary>
/// 선택 작업 막대의 시작·종료 시점에 그려지는 세로 점선(가이드) 설정입니다.
/// 시작 가이드와 종료 가이드는 색상·점선 스타일을 각각 지정할 수 있으며,
/// StartDashStyle / EndDashStyle 은 `null` 이면 DashStyle 을 따릅니다.
/// </summary>
public sealed class SelectionGuideLineSettings
{
    /// <summary>시작 시점 가이드선 색상 (기본 "#16A34A")</summary>
    public SKColor StartColor { get; set; } = SKColor.Parse("#16A34A");

    /// <summary>종료 시점 가이드선 색상 (기본 "#EA580C")</summary>
    public SKColor EndColor { get; set; } = SKColor.Parse("#EA580C");

    /// <summary>
    /// 기존 호환용 공통 점선 스타일. StartDashStyle / EndDashStyle 이 null 인 경우 이 값을 사용합니다.
    /// </summary>
    public GuideLineDashStyle DashStyle { get; set; } = GuideLineDashStyle.Dashed;

    /// <summary>
    /// 시작 선 점선 스타일. null 이면 DashStyle 을 따릅니다.
    /// blueSkyStyle.json 의 GanttDraw.SelectionGuideLines.StartDashStyle 과 매핑됩니다.
    /// </summary>
    public GuideLineDashStyle? StartDashStyle { get; set; }

    /// <summary>
    /// 종료 선 점선 스타일. null 이면 DashStyle 을 따릅니다.
    /// blueSkyStyle.json 의 GanttDraw.SelectionGuideLines.EndDashStyle 과 매핑됩니다.
    /// </summary>
    public GuideLineDashStyle? EndDashStyle { get; set; }

    /// <summary>
    /// 기존 호환용 공통 선 두께. StartStrokeWidth / EndStrokeWidth 가 null 인 경우 이 값을 사용합니다.
    /// </summary>
    public float StrokeWidth { get; set; } = 1.0f;

    /// <summary>
    /// 시작 선 두께. null 이면 StrokeWidth 를 사용합니다.
    /// </summary>
    public float? StartStrokeWidth { get; set; }

    /// <summary>
    /// 종료 선 두께. null 이면 StrokeWidth 를 사용합니다.
    /// </summary>
    public float? EndStrokeWidth { get; set; }

    /// <summary>가이드 상단 라벨 텍스트 (기본 "시작")</summary>
    public string StartLabel { get; set; } = "시작";

    /// <summary>가이드 상단 라벨 텍스트 (기본 "종료")</summary>
    public string EndLabel { get; set; } = "종료";

    /// <summary>true 이면 막대 드래그 중에도 가이드선 표시 (기본 false)</summary>
    public bool ShowWhileDragging { get; set; }

    /// <summary>
    /// 실제 렌더링 시 시작 선에 사용할 점선 스타일 (StartDashStyle fallback 적용)
    /// </summary>
    public GuideLineDashStyle EffectiveStartDashStyle =>
        StartDashStyle ?? DashStyle;

    /// <summary>
    /// 실제 렌더링 시 종료 선에 사용할 점선 스타일 (EndDashStyle fallback 적용)
    /// </summary>
    public GuideLineDashStyle EffectiveEndDashStyle =>
        EndDashStyle ?? DashStyle;

    /// <summary>
    /// 실제 렌더링 시 시작 선에 사용할 선 두께 (StartStrokeWidth fallback 적용)
    /// </summary>
    public float EffectiveStartStrokeWidth =>
        StartStrokeWidth ?? StrokeWidth;

    /// <summary>
    /// 실제 렌더링 시 종료 선에 사용할 선 두께 (EndStrokeWidth fallback 적용)
    /// </summary>
    public float EffectiveEndStrokeWidth =>
        EndStrokeWidth ?? StrokeWidth;

    /// <summary>
    /// A new instance per read keeps callers from sharing and mutating one global default.
    /// </summary>
    public static SelectionGuideLineSettings Default => new();

    /// <summary>
    /// Memberwise copy suffices because every member is a value type, an enum, a nullable value or
    /// an immutable string.
    /// </summary>
    public SelectionGuideLineSettings Clone() => (SelectionGuideLineSettings)MemberwiseClone();
}
