using System;


namespace SyncGantt.Models;

/// <summary>
/// 진행 표식 막대의 배치. 폭과 시간 위치는 바꾸지 않고 높이와 세로 위치만 정한다.
/// </summary>
public sealed class ProgressBarLayout
{
    /// <summary>
    /// The clamp on HeightPx uses the literal 1.0f instead of this constant. Changing one will not
    /// change the other.
    /// </summary>
    internal const float MinHeightPx = 1.0f;

    private float _heightRatio = 1.0f;
    private float? _heightPx;

    /// <summary>
    /// 핵심 막대 높이 대비 표식 높이의 비율. 0~1로 제한한다.
    /// </summary>
    public float HeightRatio
    {
        get => _heightRatio;
        // Clamp keeps values inside 0–1, but NaN passes through unchanged.
        set => _heightRatio = Math.Clamp(value, 0.0f, 1.0f);
    }

    /// <summary>모든 값이 같은지 비교한다. other가 null이면 false다.</summary>
    public bool ValueEquals(ProgressBarLayout? other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // The backing fields are compared directly, so the comparison is exact with no tolerance.
        // A null HeightPx only equals another null HeightPx.
        return _heightRatio.Equals(other._heightRatio)
            && Nullable.Equals(_heightPx, other._heightPx)
            && Alignment == other.Alignment
            && VerticalOffset.Equals(other.VerticalOffset);
    }

    /// <summary>핵심 막대 전체 높이를 채우는 기본 배치의 새 인스턴스.</summary>
    public static ProgressBarLayout Default => new ProgressBarLayout();

    /// <summary>주어진 높이 비율과 정렬로 막대 안쪽 띠 배치를 만든다.</summary>
    public static ProgressBarLayout CreateInsetBand(
        float heightRatio,
        ProgressBarAlignment alignment = ProgressBarAlignment.Middle)
    {
        return new ProgressBarLayout
        {
            HeightRatio = heightRatio,
            Alignment = alignment,
        };
    }

    /// <summary>이 인스턴스의 얕은 복제.</summary>
    public ProgressBarLayout Clone()
    {
        return (ProgressBarLayout)MemberwiseClone();
    }

    /// <summary>표식 막대가 핵심 막대 전체 높이를 채우는지 여부. Default.IsFullHeight는 항상 true입니다.</summary>
    public bool IsFullHeight
    {
        get
        {
            // Full height requires all of these: no pixel height, a ratio of 1, and no offset.
            // Alignment does not matter once the ratio fills the bar.
            return this._heightPx == null && this._heightRatio >= 1.0f &&
                   this.VerticalOffset == 0.0f;
        }
    }

    /// <summary>
    /// 핵심 막대 안에서 진행 표식 막대의 세로 정렬.
    /// </summary>
    public ProgressBarAlignment Alignment { get; set; } = ProgressBarAlignment.Middle;

    /// <summary>
    /// 표식 막대의 절대 높이(픽셀). 지정하면 최소 1픽셀로 제한된다. 기본값은 null.
    /// </summary>
    public float? HeightPx
    {
        get => _heightPx;
        // A set value is raised to at least 1 pixel, so 0.4 becomes 1. A null clears the pixel
        // height.
        set => _heightPx = value == null ? null : Math.Max(1.0f, value.Value);
    }

    /// <summary>
    /// 진행 표식 막대의 세로 오프셋.
    /// </summary>
    public float VerticalOffset { get; set; }
}
