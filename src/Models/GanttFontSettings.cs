namespace SyncGantt.Models;

/// <summary>
/// 차트 영역용 글꼴 설정 모델(차트 영역). 앱 전역 기본값 + 4개 업무/표 영역별 스코프(작업 캡션/
/// 타임라인 헤더/표 헤더/표 셀). 각 스코프의 각 속성은 null/Unset 이면 Global 값을 상속한다
/// (FontResolver.ResolveFont). 이 모델은 순수 데이터이며 런타임 렌더에는 적용하지 않는다(차트 영역).
/// </summary>
public sealed class GanttFontSettings
{
    /// <summary>앱 전역 기본 글꼴 스타일. null 속성은 FontConstants의 crispStyle 기본값을 사용한다.</summary>
    public GanttFontStyle? Global { get; set; }

    /// <summary>작업 막대/마일스톤/선택 작업 식별 캡션 플로우 글꼴 스코프.</summary>
    public GanttFontStyle? TaskCaption { get; set; }

    /// <summary>타임라인 상단/하단 헤더 글꼴 스코프.</summary>
    public GanttFontStyle? TimelineHeader { get; set; }

    /// <summary>요약 트리(GridView) 컬럼 헤더 글꼴 스코프.</summary>
    public GanttFontStyle? GridHeader { get; set; }

    /// <summary>요약 트리(GridView) 셀 글꼴 스코프.</summary>
    public GanttFontStyle? GridCell { get; set; }

    /// <summary>요약 막대(SummaryMarker) 캡션 글꼴 스코프.</summary>
    public GanttFontStyle? SummaryCaption { get; set; }

    /// <summary>타임라인 기준선/가이드라인 라벨 글꼴 스코프.</summary>
    public GanttFontStyle? GuideLineLabel { get; set; }

    /// <summary>자원 활용률/히스토그램 등 보조 차트 라벨 글꼴 스코프.</summary>
    public GanttFontStyle? AuxLabel { get; set; }

    /// <summary>빈 글꼴 설정. 모든 속성이 null/Unset이므로 FontResolver는 FontConstants 기본값을 사용한다.</summary>
    public static GanttFontSettings Default => new();

    /// <summary>현재 값의 복사본을 반환한다(런타임 상태가 원본으로 새는 것 방지).</summary>
    public GanttFontSettings Clone()
    {
        // Each scope is cloned separately, so editing the copy never changes the original's
        // styles. A null scope stays null, which keeps it inheriting.
        return new GanttFontSettings
        {
            Global = Global?.Clone(),
            TaskCaption = TaskCaption?.Clone(),
            TimelineHeader = TimelineHeader?.Clone(),
            GridHeader = GridHeader?.Clone(),
            GridCell = GridCell?.Clone(),
            SummaryCaption = SummaryCaption?.Clone(),
            GuideLineLabel = GuideLineLabel?.Clone(),
            AuxLabel = AuxLabel?.Clone(),
        };
    }

    // 스코프별 스타일을 반환한다. 목록에 없는 스코프는 null 을 반환한다.
    internal GanttFontStyle? GetScope(GanttFontScope scope)
    {
        // Global has no arm here, so it and any other unlisted value return null. Read Global
        // through its property.
        return scope switch
        {
            GanttFontScope.TaskCaption => TaskCaption,
            GanttFontScope.TimelineHeader => TimelineHeader,
            GanttFontScope.GridHeader => GridHeader,
            GanttFontScope.GridCell => GridCell,
            GanttFontScope.SummaryCaption => SummaryCaption,
            GanttFontScope.GuideLineLabel => GuideLineLabel,
            GanttFontScope.AuxLabel => AuxLabel,
            _ => null,
        };
    }

    // 저장/로드 시 출력(null) 생략 판단.
    internal bool IsDefault => Global?.HasAnyValue != true &&
                               TaskCaption?.HasAnyValue != true &&
                               TimelineHeader?.HasAnyValue != true &&
                               GridHeader?.HasAnyValue != true &&
                               GridCell?.HasAnyValue != true &&
                               SummaryCaption?.HasAnyValue != true &&
                               GuideLineLabel?.HasAnyValue != true &&
                               AuxLabel?.HasAnyValue != true;
}

/// <summary>
/// 차트 영역용 단일 글꼴 스타일. FontFamily/ColorHex는 null 시 부모 스코프(또는 Global)를 상속하고,
/// FontSize는 0 이하일 때, bool은 null일 때 상속한다(FontResolver).
/// </summary>
public sealed class GanttFontStyle
{
    /// <summary>글꼴 계열명. null이면 상위 스코프/Global/FontConstants의 DefaultFontFamily를 상속한다.</summary>
    public string? FontFamily { get; set; }

    /// <summary>글꼴 크기(pt). 0 이하(Unset)면 상위 스코프/Global/FontConstants의 DefaultFontSize를 상속한다.</summary>
    public float FontSize { get; set; }

    /// <summary>굵게 여부. null이면 상위 스코프/Global/false를 상속한다.</summary>
    public bool? IsBold { get; set; }

    /// <summary>이탤릭 여부. null이면 상위 스코프/Global/false를 상속한다.</summary>
    public bool? IsItalic { get; set; }

    /// <summary>글꼴 색상 #RRGGBB. null이면 상위 스코프/Global/기본(검정)을 상속한다.</summary>
    public string? ColorHex { get; set; }

    // 모든 속성이 Unset(null/≤0)이면 false(저장 시 null로 기록).
    internal bool HasAnyValue => FontFamily is not null ||
                                 FontSize > 0 ||
                                 IsBold is not null ||
                                 IsItalic is not null ||
                                 ColorHex is not null;

    /// <summary>현재 값의 복사본을 반환한다.</summary>
    public GanttFontStyle Clone()
    {
        // All members are strings, value types or nullable values, so copying the fields makes a
        // fully independent style.
        return new GanttFontStyle
        {
            FontFamily = FontFamily,
            FontSize = FontSize,
            IsBold = IsBold,
            IsItalic = IsItalic,
            ColorHex = ColorHex,
        };
    }
}
