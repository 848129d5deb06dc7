using System;


namespace SyncGantt.Models;

/// <summary>
/// 줌인 등으로 막대가 좁아져 캡션이 막대 안에 들어가지 않을 때 캡션을 막대 바깥에 붙여 보여주는 '좁은 막대 캡션' 사용자 옵션의 모델. 기본은 끔 — 좁은 막대의 캡션은 막대 안에서 생략 표시된다.
/// </summary>
public sealed class NarrowBarCaptionSettings
{
    internal const float MaxInsideWidthPx = 400.0f;
    internal const float DefaultMinInsideWidthPx = 50.0f;

    /// <summary>기능 사용 여부. 기본값은 끔 — 좁은 막대에서 캡션이 생략 표시된다. 켜면 좁은 막대는 캡션을 바깥에 붙여 보여준다.</summary>
    public bool Enabled { get; set; } = false;

    /// <summary>캡션을 우선 배치할 방향.</summary>
    public TaskCaptionPlacement PreferredSide { get; set; } = TaskCaptionPlacement.OutsideRight;

    /// <summary>선호한 방향에 둘 곳이 없으면 반대 방향을 쓸지 정한다.</summary>
    public bool AllowOppositeSide { get; set; } = true;

    /// <summary>캡션을 막대 안에 둘 수 있는 최소 막대 폭(픽셀). 막대 폭이 이 값보다 좁으면 캡션을 바깥으로 빼낸다. 0~400으로 제한하며 NaN이면 기본 50픽셀로 둔다.</summary>
    public float MinInsideWidthPx
    {
        get => _minInsideWidthPx;
        set
        {
            // NaN would get through Math.Clamp unchanged, so it is replaced with the default
            // first. Other values are clamped to 0–400: 500 becomes 400, and -3 becomes 0.
            _minInsideWidthPx = float.IsNaN(value) ? DefaultMinInsideWidthPx : Math.Clamp(value, 0.0f, MaxInsideWidthPx);
        }
    }

    /// <summary>지정되지 않은 선호 방향을 오른쪽으로 읽는다.</summary>
    internal TaskCaptionPlacement EffectivePreferredSide => PreferredSide == default ? TaskCaptionPlacement.OutsideRight : PreferredSide;

    /// <summary>기본 설정의 새 인스턴스. 매번 새로 만들어 반환한다.</summary>
    public static NarrowBarCaptionSettings Default => new NarrowBarCaptionSettings();

    private float _minInsideWidthPx = DefaultMinInsideWidthPx;

    /// <summary>이 인스턴스의 복제. 대화상자에서 편집할 때 원본을 건드리지 않기 위해 쓴다. 값형식 필드만 갖는 이 모델은 얕은 복제면 충분하다.</summary>
    public NarrowBarCaptionSettings Clone()
    {
        return (NarrowBarCaptionSettings)this.MemberwiseClone();
    }

    /// <summary>모든 필드가 같은지 비교한다. 대화상자 확인 때 변경 여부 판정에 쓴다. other가 null이면 false다.</summary>
    public bool ValueEquals(NarrowBarCaptionSettings? other)
    {
        // The width is compared with a tolerance, so float rounding after an edit does not count
        // as a change. The other fields must match exactly.
        return other != null
            && this.Enabled == other.Enabled
            && this.PreferredSide == other.PreferredSide
            && this.AllowOppositeSide == other.AllowOppositeSide
            && Math.Abs(this.MinInsideWidthPx - other.MinInsideWidthPx) < 0.000001f;
    }
}
