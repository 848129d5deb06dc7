using SkiaSharp;
using System;


namespace SyncGantt.Models;

/// <summary>
/// 선행 관계를 만족하지 않고 겹쳐진 후행 작업 막대를 탐지해 표식을 그리는 사용자 옵션 설정 모델. 표식은 막대 안쪽의 겹치는
/// 부분에 두께 비율만큼의 띠로 그리므로 원본 막대의 시작과 끝 위치를 바꾸지 않습니다.
/// </summary>
public sealed class OverlapHighlightSettings
{
    /// <summary>
    /// The lower bound keeps the marker at least 2% of the bar height, so it never becomes
    /// invisible. The upper bound is the full bar.
    /// </summary>
    internal const float MinHeightRatio = 0.02f;
    internal const float DefaultHeightRatio = 0.1f;

    private float _heightRatio = DefaultHeightRatio;

    /// <summary>표식을 그릴지 여부. 기본값은 사용 안 함.</summary>
    public bool Enabled { get; set; }

    /// <summary>표식 색상. 기본값은 붉은 계열로 선행 관계 위반 경고 색을 따른다.</summary>
    public SKColor Color { get; set; } = SKColor.Parse("#D9534F");

    /// <summary>
    /// 겹침 표식 두께 비율. 막대 높이에 곱해지는 비율이며 기본값은 10%이다.
    /// </summary>
    public float HeightRatio
    {
        get => _heightRatio;
        set
        {
            // NaN is mapped to the default because Clamp would let it through. Other values are
            // clamped to 0.02–1.0, so 0 becomes 0.02 and 1.5 becomes 1.0.
            _heightRatio = float.IsNaN(value)
                ? DefaultHeightRatio
                : Math.Clamp(value, MinHeightRatio, 1.0f);
        }
    }

    /// <summary>
    /// 겹침 막대 내부의 표식 정렬 위치. 기본값은 하단이다.
    /// </summary>
    public OverlapHighlightAlign Align { get; set; } = OverlapHighlightAlign.Bottom;

    /// <summary>기본 설정의 새 인스턴스. 매번 새로 만들어 반환한다.</summary>
    public static OverlapHighlightSettings Default => new OverlapHighlightSettings();

    /// <summary>이 인스턴스의 복제. 대화 상자가 편집 중에 원본을 건드리지 않게 한다.</summary>
    public OverlapHighlightSettings Clone()
    {
        // A shallow copy is enough: SKColor is a struct and the other fields are values.
        return (OverlapHighlightSettings)this.MemberwiseClone();
    }

    /// <summary>두 인스턴스의 모든 값이 같은지 비교합니다. 대화 상자 확인 때 변경 여부 판정에 사용됩니다. other가 null이면 불일치로 취급됩니다.</summary>
    public bool ValueEquals(OverlapHighlightSettings? other)
    {
        // Only HeightRatio is compared with a tolerance, so a float round-trip through a dialog
        // does not count as a change.
        return other != null
            && this.Enabled == other.Enabled
            && this.Color == other.Color
            && this.Align == other.Align
            && Math.Abs(this.HeightRatio - other.HeightRatio) < 0.000001f;
    }
}
