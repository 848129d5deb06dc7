namespace SyncGantt.Models;

/// <summary>
/// 시각화 도우미 옵션의 '가능 자원 표시' 항목 설정. 드래그 중이거나 막대를 고정 중일 때 대상 막대를 배치할 수 있는 자원을 강조하고, 배치할 수 없는 자원 행을 덮어씌운다(색상은 BarColorMap의 MovableResourceColor·ImmovableResourceOverlay). 기본은 끔.
/// </summary>
public sealed class MovableResourceHighlightSettings
{
    /// <summary>표시 자체의 활성 여부. 기본은 끔.</summary>
    public bool Enabled { get; set; }

    /// <summary>드래그 중인 대상 막대에 적용. 기본 true.</summary>
    public bool ShowWhileDragging { get; set; } = true;

    /// <summary>막대를 고정으로 핀한 동안 대상 막대에 적용. 기본 true.</summary>
    public bool ShowWhilePinned { get; set; } = true;

    /// <summary>드래그 중 자원 패널에서 배치 불가능한 자원 행을 색으로 덮어 이동 가능 영역만 드러나게 한다. 기본 true.</summary>
    public bool TintNonMovableRowsWhileDragging { get; set; } = true;

    /// <summary>막대를 고정으로 핀한 동안 자원 패널에서 배치 불가능한 자원 행을 색으로 덮는다(ImmovableResourceOverlay). 기본은 끔.</summary>
    public bool TintNonMovableRowsWhilePinned { get; set; }

    /// <summary>선택된 막대에 대해 그리드에도 가능 자원을 표시한다. 기본은 끔.</summary>
    public bool ShowInGridWhileSelected { get; set; }

    /// <summary>선택된 막대에 대해 배치 불가능한 자원 행을 색으로 덮는다. 기본은 끔.</summary>
    public bool TintNonMovableRowsWhileSelected { get; set; }

    /// <summary>대상 막대가 둘 이상일 때 각 막대의 가능 자원 집합을 합치는 방식.</summary>
    public MovableResourceSetCombineMode MultiTaskCombineMode { get; set; }

    /// <summary>기본 설정의 새 인스턴스. 매번 새로 만들어 반환한다.</summary>
    public static MovableResourceHighlightSettings Default => new MovableResourceHighlightSettings();

    /// <summary>설정 인스턴스의 복제. 다이얼로그 상태와 메인 상태가 같은 인스턴스를 공유하지 않는다.</summary>
    public MovableResourceHighlightSettings Clone()
    {
        // A shallow copy is enough because every field is a bool or an enum. Adding a
        // reference-typed field would make the clone share it with the original.
        return (MovableResourceHighlightSettings)MemberwiseClone();
    }
}
