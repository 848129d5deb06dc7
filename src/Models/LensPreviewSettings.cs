namespace SyncGantt.Models;

/// <summary>
/// 돋보기 미리보기 동작 설정. 원형 돋보기 창을 띄워 막대의 비율과 실제 값을 확대해 보여준다.
/// 트리거는 두 축으로 평가한다. 가로는 마우스 아래 막대의 시간 폭이 <see cref="TriggerSpanPx"/> 이하일 때,
/// 세로는 한 틱 안에 겹친 막대가 <see cref="TriggerMinCount"/> 이상이고 그 세로 범위가 <see cref="TriggerThresholdPx"/> 이하일 때 켜진다.
/// 둘 중 하나만 만족해도 돋보기가 뜬다.
/// </summary>
public sealed class LensPreviewSettings
{
    /// <summary>돋보기 미리보기 활성화. 기본값은 ON.</summary>
    public bool Enabled { get; set; } = true;

    /// <summary>돋보기 배율 계수. 원래 픽셀 폭에 곱해 돋보기 안의 가로 폭을 정한다. 값이 1이면 원본 그대로다.</summary>
    public float Magnification { get; set; } = GanttConstants.LensDefaultMagnification;

    /// <summary>가로 트리거의 픽셀 임계치. 마우스 아래 가까운 막대의 시간 폭이 이 값 이하일 때 돋보기가 뜬다. 기본값은 16픽셀이다.</summary>
    public float TriggerSpanPx { get; set; } = GanttConstants.LensTriggerSpanPx;

    /// <summary>세로 트리거의 픽셀 임계치. 한 틱 안에 겹친 막대의 세로 폭 전체가 이 값 이하일 때 돋보기가 뜬다. 기본값은 8픽셀이다.</summary>
    public float TriggerThresholdPx { get; set; } = GanttConstants.LensTriggerThresholdPx;

    /// <summary>세로 트리거가 성립하는 최소 겹침 막대 수. 기본값은 1이며 이 값 이상이면서 픽셀 조건을 만족할 때 돋보기가 뜬다.</summary>
    public int TriggerMinCount { get; set; } = GanttConstants.LensTriggerMinCount;

    /// <summary>마우스가 멈춘 뒤 돋보기가 드러나기까지의 지연 시간(밀리초). 기본값은 250밀리초이며 0이면 즉시 드러난다.</summary>
    public int HoverDelayMs { get; set; } = GanttConstants.LensHoverDelayMs;

    /// <summary>마우스가 멈춘 뒤 돋보기가 자동으로 사라지기까지의 시간(밀리초). 기본값은 5000밀리초이며 0이면 마우스가 움직이기 전까지 켜져 있다.</summary>
    public int AutoCloseMs { get; set; } = GanttConstants.LensAutoCloseMs;

    /// <summary>이 인스턴스의 복제본. 편집 중 상태를 다이얼로그 안에 두어 돋보기 컨트롤과 다이얼로그가 같은 인스턴스를 가리키지 않게 한다.</summary>
    public LensPreviewSettings Clone()
    {
        // Every property is copied by value, so editing the copy never changes the instance the
        // lens control holds. A new setting must be added here too, or it silently falls back to
        // its default in the copy.
        return new LensPreviewSettings
        {
            Enabled = this.Enabled,
            Magnification = this.Magnification,
            TriggerSpanPx = this.TriggerSpanPx,
            TriggerThresholdPx = this.TriggerThresholdPx,
            TriggerMinCount = this.TriggerMinCount,
            HoverDelayMs = this.HoverDelayMs,
            AutoCloseMs = this.AutoCloseMs
        };
    }

    /// <summary>매번 새로 만드는 기본값 인스턴스.</summary>
    public static LensPreviewSettings Default => new LensPreviewSettings();
}
