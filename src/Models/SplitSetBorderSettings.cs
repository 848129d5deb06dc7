using SkiaSharp;

namespace SyncGantt.Models;

/// <summary>
/// 분할 Task 세트를 감싸는 경계선 설정입니다.
/// Enabled=true이면 분할 세트 전체를 감싸는 사각 경계선을 표시합니다.
/// </summary>
public sealed class SplitSetBorderSettings
{
    /// <summary>분할 세트 경계선 표시 여부 (기본 false = 미표시)</summary>
    public bool Enabled { get; set; } = false;

    /// <summary>경계선 색상 (기본 Black)</summary>
    public SKColor Color { get; set; } = SKColors.Black;

    /// <summary>경계선 굵기 (기본 2)</summary>
    public float StrokeWidth { get; set; } = GanttConstants.SplitSetBorderDefaultStrokeWidth;

    /// <summary>경계선 스타일</summary>
    public BorderDashStyle DashStyle { get; set; }

    /// <summary>
    /// 분할 세트 영역 상하 여백(px). 경계선이 세트 첫 조각과 마지막 조각 사이를 벌어져 보이게 합니다.
    /// </summary>
    public float VerticalOverflow { get; set; } = GanttConstants.SplitSetBorderDefaultVerticalOverflow;

    /// <summary>
    /// Each read builds a fresh instance, so mutating the returned default does not leak into other
    /// users.
    /// </summary>
    public static SplitSetBorderSettings Default => new();

    /// <summary>
    /// Memberwise copy is complete since all members are value types or enums.
    /// </summary>
    public SplitSetBorderSettings Clone() => (SplitSetBorderSettings)MemberwiseClone();

    /// <summary>
    /// Compares every member; a property added later must also be added here or changes to it will
    /// go unnoticed. A null argument throws.
    /// </summary>
    internal bool ValueEquals(SplitSetBorderSettings other) =>
        Enabled == other.Enabled &&
        Color == other.Color &&
        StrokeWidth.Equals(other.StrokeWidth) &&
        DashStyle == other.DashStyle &&
        VerticalOverflow.Equals(other.VerticalOverflow);
}
