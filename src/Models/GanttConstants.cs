using System;
using SkiaSharp;

namespace SyncGantt.Models;

/// <summary>
/// Gantt 차트 전반에서 공유하는 상수 정의.
/// 행 높이, 바 높이, 여백, 선 두께, 셀 최소 폭, 색상, 드래그/확대 팩터, 폰트 등 프로젝트 전역 매직 넘버의 단일 출처.
/// </summary>
public static class GanttConstants
{
    // 차트 영역 상단 헤더 높이(합계).
    public const int HeaderHeight = 48;
    // 상단 기간 레이블 행 높이(헤더 안에서의 상단 절반).
    public const float HeaderTopRowHeight = 24f;
    // 하단 단위 눈금 행 높이(헤더 안에서의 하단 절반).
    public const float HeaderBottomRowHeight = 24f;
    // 작업 행 기본 높이. GanttConstants.RowHeight 가 사용자 설정 시점에 이 값으로 초기화된다.
    public const int DefaultRowHeight = 44;
    // 작업 막대의 높이.
    public const int TaskBarHeight = 26;
    // 행 안에서 작업 막대의 위·아래 여백.
    public const int TaskBarMargin = 9;
    // 작업 막대 세로 여백(픽셀).
    public const float TaskBarVerticalPadding = 9f;
    // 격자선 기본 두께.
    public const float GridLineStrokeWidth = 0.5f;
    // unit 폭의 픽셀 하한(픽셀/단위가 이보다 작으면 unit 폭을 이 값으로 가드).
    public const int MinPixelsPerUnit = 1;
    // 작업 행 높이/내용 하한(0 기반 가드).
    public const int MinRowHeight = 1;
    // 가상화 버퍼 행 수(가시 행 위·아래로 더 그리는 행 수).
    public const int VisibleRowBuffer = 2;
    // Tick 크기 산출/시작점 스냅 시의 안전 진행 단계(필요한 tick 크기가 이 값보다 작아지는 것을 방지).
    public const long TickSafetyStep = 1L;
    // 시간격자 헤더 절반 높이(GanttConstants.HeaderHeight/2 와 항상 일치해야 함.
    // 시간격자 위치 계산·커서·핸들·앵커 등 HeaderHeight 를 쓰지 않는 보조 클래스가 참조하는
    // 단일식 정의.).
    public const float HeaderHalfHeight = 24f;
    // 헤더 상단 라벨 행의 텍스트 기준선 y 좌표(1로 그리면 텍스트가 사실상 보이지 않음).
    public const float HeaderTopTextBaselineY = 16f;
    // 헤더 하단 눈금 행의 텍스트 기준선 y 좌표(상·하 라벨 행 구분선을 가리지 않도록 헤더 하단 근처).
    public const float HeaderBottomTextBaselineY = 40f;
    // 하단 눈금 문자(MM/DD/HH:mm) 그림 영역의 최하단 y(상단 라벨 행 하단 경계인
    // HeaderHalfHeight 이하면 글자가 절반 잘림).
    public const float HeaderGlyphBandBottomY = 40f;
    // 보조 영역(하단 바 등) 비근무시간 대역 높이(픽셀).
    public const int NonWorkingBandHeight = 8;
    // 일반 획 기본 두께.
    public const float DefaultStrokeWidth = 1f;
    // 분리선 최소 두께(확대 시 거터 라인이 과도하게 굵어지는 것 방지).
    public const float MinSeamStrokeWidth = 0.5f;
    // 픽셀 기반 가시성/경계 판정에 쓰는 슬랙 예산(float grid-boundary 부동소수 잔차 및 형제 컬링 슬랙 등; 세부 값은 상수 식별자 참조).
    public const float PixelEpsilon = 0.5f;
    // 시간격자 헤더의 큰 눈금 세로 길이(px).
    public const float HeaderTickLength = 6f;
    // 시간격자 구분선 세로 길이(px).
    public const float HeaderSubTickLength = 4f;
    // 시간격자 큰 눈금의 상위 그룹 세로 길이(px).
    public const float HeaderGroupTickLength = 8f;
    // 시간격자 기준선, 라벨 비강조, 배경 비강조 등 보조 표시 알파.
    public const byte HeaderPlainLabelAlpha = 140;
    // 폭이 넘치는 시간격자 라벨이 인접 칸 라벨과 최소로 남겨 두는 간격(px).
    public const float HeaderCenteredLabelMinGap = 3f;
    // 시간격자 라벨 레이아웃의 화면 밖 여유(px).
    public const float HeaderLabelLayoutMarginPx = 80f;
    // 선택 기간 밖 첫/마지막 숫자 단위(초/분/시) 칸의 배경색(헥스).
    public const string HeaderPartialUnitBgHex = "#E7E9EF";
    // 첫/마지막 숫자 단위 칸에서 유효 시작/종료 날특성의 경계선 폭(px).
    public const float HeaderPartialUnitMarkWidth = 5f;
    // 시간격자 tick 간 최소 픽셀 간격.
    public const float MinTickGapPx = 1f;
    // 뷰포트 겹침/영역 판정에 쓰는 픽셀 오차.
    public const float ViewportOverlapTolerance = 2f;
    // SetFromRange/셀 경계(grid-anchored) 뷰포트 컬링 시 이음선/비근무 구간 판정에 쓰는 픽셀 오차(세부 값은 상수 참조).
    public const float GapBandCullingTolerance = 4f;
    // 분리선 컬링 시 좌우 확장 픽셀 슬랙(세부 값은 상수 참조).
    public const float SeamCullingTolerance = 8f;
    // 비근무 구간 히트 판정 시 좌우 확장 픽셀(세부 값은 상수 참조).
    public const float GapBandHitPadding = 1f;
    // 이음선 히트 판정의 마우스 좌우 허용 픽셀 거리.
    public const float SeamHitTolerance = 4f;
    // 의존성 연결선 컬링 가드: 양 끝점 viewport 오프셋 방식이 이상값을 낼 때 렌더를 생략
    // 하는 임계(픽셀, viewport 캔버스 ±px 범위의 아득히 먼 가상 좌표 방어). 일반 정상 경로
    // 는 뷰포트 밖 선이 클립으로 자연히 사라지므로 별도의 픽셀 슬랙이 필요 없고 이 가드만 둔다.
    public const float DependencyLinkCullingPadding = 100f;
    // 작업 막대의 최소 폭(픽셀).
    public const float MinTaskBarWidth = 2f;
    // 작업 막대 라운드 모서리 반경(픽셀).
    public const float TaskBarCornerRadius = 4f;
    // 완료 상태 막대 우측 모서리를 날렵하게 깎는 절단 크기(픽셀).
    public const float TaskBarChamferSize = 3f;
    // 상태 accent bar 폭(픽셀).
    public const float TaskBarLeftAccentWidth = 3f;
    // 작업 막대 외곽선 두께(픽셀).
    public const float TaskBarBorderWidth = 1f;
    // 작업 막대 내부 텍스트 좌우 여백(픽셀).
    public const float TaskTextPaddingX = 8f;
    // 텍스트를 표시하기 위한 최소 막대 폭(픽셀).
    public const float MinTaskLabelWidth = 50f;
    // 작업 막대 내부 콘텐츠 좌우 여백(px). 캡션/상태 아이콘 배치에 공용.
    public const float CollapsedBandInnerPadding = 3f;
    // 상태 아이콘 사이의 간격(px).
    public const float TaskStatusIconInnerPaddingPx = 2f;
    // 캡션과 상태 아이콘 사이 간격(px).
    public const float TaskStatusTextIconSpacingPx = 2f;
    // 작업 막대 표시 폭을 고려해 확보하는 캡션용 최소 픽셀 폭.
    public const float MinTaskStatusTextAreaWidthPx = 10f;
    // 작업 막대 위에 쌓는 상태 아이콘 스택의 칸 간격(px).
    public const float TaskStatusIconStackSpacingPx = 2f;
    // 작업 막대 1개당 표시하는 상태 아이콘 최대 개수.
    public const int TaskStatusIconMaxPerTask = 5;
    // 상태 아이콘이 막대 수직 공간보다 커질 때 보조 배율을 줄이는 계단식 비율.
    public const float TaskStatusIconShrinkStepRatio = 0.9f;
    // 기본 행 높이에서의 보조 배율(기준값).
    public const float DefaultTaskStatusIconScaleRatio = 0.8f;
    // 보조 배율 하한(과도하게 작아지는 것을 방지).
    public const float MinTaskStatusIconScaleRatio = 0.2f;
    // 보조 배율 상한(과도하게 커지는 것을 방지).
    public const float MaxTaskStatusIconScaleRatio = 2f;
    // 최종 아이콘 한 변 길이의 하한(px).
    public const float DefaultTaskStatusIconMinPx = 10f;
    // 최종 아이콘 한 변 길이의 상한(px).
    public const float DefaultTaskStatusIconMaxPx = 26f;
    // 작업 막대 윗면 바깥에 둘 여백(px).
    public const int DefaultTaskStatusIconOutsideMarginPx = 2;
    // 커스텀 아이콘 파일 크기 상한(바이트).
    public const long TaskIconImportMaxFileBytes = 2L * 1024 * 1024;
    // SVG 커스텀 아이콘 파일 크기 상한(바이트).
    public const long TaskIconImportMaxSvgBytes = 512L * 1024;
    // 래스터 아이콘 캐시 항목의 목표 최대 변(px).
    public const int TaskIconImportRasterTargetMaxPx = 256;
    // 래스터 아이콘 원본의 가로/세로 절대 상한(px).
    public const int TaskIconImportRasterHardLimitPx = 4096;
    // 커스텀 아이콘 캐시 총 바이트 상한.
    public const long TaskIconCacheMaxBytes = 32L * 1024 * 1024;
    // grid-anchored 가시 unit 의 시각 폭 하한(px).
    public const float UnitMinWidthPx = 0.5f;
    // 비근무 segment 검사 시 unit 너비 대비 최소 폭 비율.
    public const float UnitMinWidthRatio = 0.02f;
    // 비근무 segment 라벨 최대 폭을 unit 너비에서 파생할 때의 폭 비율(px 후보의 한쪽 계산식).
    public const float LabelWidthUnitRatio = 0.5f;
    // 비근무 segment 라벨 최소 폭(px).
    public const float MinLabelWidthPx = 6f;
    // 비근무 segment 라벨 최대 폭(px).
    public const float MaxLabelWidthPx = 48f;
    // 분리선 그릴 최소 픽셀 간격.
    public const float SeparatorMinLineGap = 0.5f;
    // 헤더 텍스트 최소 좌우 여백(px).
    public const float HeaderLeftTextMinMargin = 1f;
    // 하단 눈금 행의 날짜/MM/DD 라벨 기준선 x = 눈금선 + 이 여백(라벨이 인접 구분선에 달라붙지 않도록 하는 선택 구분선 기준 좌우 여백, px).
    public const float HeaderBottomTextLeftPadding = 2f;
    // 상위(년/달/주/반달) 그룹 행(상단 라벨 행) 그룹 라벨 기준선 x = 그룹선 + 이 여백
    // (날짜 격자 하단 행보다 넉넉히 띄운다; 라벨이 인접 그룹선에 달라붙지 않도록 + 좌우 분리 여유).
    public const float HeaderTopTextLeftPadding = 10f;
    // 상위 그룹 헤더 라벨의 좌우 양쪽 여유(px).
    public const float HeaderTopLabelSidePadding = 2f;
    // 툴팁 재표시 기준 이동 임계 거리(픽셀).
    public const int TooltipMoveThreshold = 8;
    // 툴팁 마우스 좌표 기준 가로 오프셋(픽셀).
    public const int TooltipOffsetX = 12;
    // 툴팁 마우스 좌표 기준 세로 오프셋(픽셀).
    public const int TooltipOffsetY = 18;
    // HitTest 오차를 감안한 마우스 좌우 유지 폭(px).
    public const float TooltipHoverKeepWidth = 16f;
    // HitTest 오차를 감안한 마우스 상하 유지 여백(px).
    public const float TooltipHoverKeepPadY = 3f;
    // 근접 upscale 트리거가 사용하는 마우스 주변 화면 폭(px).
    public const float LensTriggerSpanPx = 16f;
    // 화면 폭(트리거 폭)이 이 값 미만일 때 유지 후보를 검사한다.
    public const float LensTriggerThresholdPx = 8f;
    // 트리거 폭이 임계 미만일 때 사용하는 최소 근접 유닛 개수.
    public const int LensTriggerMinCount = 1;
    // upscale 트리거를 감지한 뒤 대기하는 시간(ms).
    public const int LensHoverDelayMs = 250;
    // 외곽 렌즈 팝업 확대 배율 기본값.
    public const float LensDefaultMagnification = 8f;
    // 마우스가 팝업 밖으로 나간 뒤 자동 닫는 시간(ms).
    public const int LensAutoCloseMs = 5000;
    // 사각형 가장자리와 연결선을 잇는 곡선 제어점의 픽셀 여유.
    public const float LensPopupMargin = 4f;
    // 연결 곡선 선 폭.
    public const float LensConnectorStrokeWidth = 1f;
    // 팝업 그림자 알파.
    public const byte LensShadowAlpha = 40;
    // 애니메이션 타이머 주기(60fps).
    public const int RenderTimerInterval = 16;
    // 본문 크기(일반 레이블/입력).
    public const float TypeBodySize = 12f;
    // 캡션/리스트 행/보조 라벨 크기.
    public const float TypeCaptionSize = 11f;
    // 컬럼 헤더/메뉴 레이블 크기.
    public const float TypeHeaderSize = 11f;
    // 진행바 트랙 라벨/배지 크기.
    public const float TypeSmallSize = 9f;
    // 확장 차트 그리드뷰 헤더 제목 스타일 텍스트 크기(HeadlessPng 헤더 렌더 시 컬럼 폭 대비 축소로
    // 한 글자씩 줄바꿈되는 현상을 피하기 위해 보조 영역 본문보다 작게 둔다).
    public const float TaskGridViewColumnHeaderTextSize = 8.25f;
    // 확장 차트 그리드뷰 컬럼 셀 텍스트 크기.
    public const float TaskGridViewColumnCellTextSize = 9f;
    // 글꼴. Pretendard 를 우선(말줄임표 등 기호 글리프 보유)으로 두고, 미설치 환경(Linux/CI 등)
    // 에서는 DefaultTypeface 가 한글 지원 Malgun Gothic 을 찾도록 폴백을 둔다
    // (Pretendard 가 없으면 SetFontFamily 의 fallback 경로가 제거되어 SKPaint.FontFamily 가
    // 실제 글리프 해소에 쓰는 폰트가 비어 한글이 빈 글자로 렌더되며 전체 GanttView 스위트
    // 순차 실행 시 폰트 캐시 누적과 교차해 일시 실패했다 — 단일 클래스 실행에서는 항상 통과해
    // 발견이 늦었다).
    public const string DefaultFontFamily = "Pretendard";
    /// <summary>
    /// Used when the preferred family above cannot be resolved. Keep it a family that has Hangul
    /// glyphs, because the UI labels and statuses in this class are Korean.
    /// </summary>
    public const string FallbackFontFamily = "Malgun Gothic";
    // TaskRenderer 캡션 텍스트 크기(타임라인 라벨 12pt 채도 낮춤).
    public const float TaskRendererTextSize = 11f;
    // 시스템 기본 CollapsedTimeGap 표시 픽셀. 분 단위(1일 = 1,440분 × 5px = 7,200px)로 잠식하지
    // 않도록 경량 상수로 둔다(표시 전용, 타입 풀이 비용 없음).
    public const int DefaultCollapsedGapPixels = 5;
    // 의존성 상한 마커 대시 길이(픽셀).
    public const float DefaultDashLength = 4f;
    // 의존성 상한 마커 대시 간격(픽셀).
    public const float DefaultDashGap = 4f;
    // 비근무 segment 테두리 대시 길이(픽셀).
    public const float NonWorkingSegmentDashLength = 3f;
    // 비근무 segment 테두리 대시 간격(픽셀).
    public const float NonWorkingSegmentDashGap = 3f;
    // 비근무 segment 테두리 선 두께(픽셀).
    public const float NonWorkingSegmentStrokeWidth = 1f;
    // 비근무 segment 테두리·내부점선 기본 알파(코드 상한 100%(255)).
    public const byte NonWorkingSegmentAlpha = 255;
    // 비근무 segment 내부 사선 패턴 격자 간격(픽셀).
    public const float NonWorkingPatternLineSpacing = 4f;
    // 비근무 segment 내부 사선 패턴 각도(도).
    public const float NonWorkingPatternAngle = 45f;
    // 자원별 패턴으로 도포할 segment 최소 시각 높이 판정 비율.
    public const float NonWorkingLowHeightRatio = 0.2f;
    // 비근무 segment 분해의 날짜 단계 최대 반복 한도.
    public const int MaxCalendarDays = 366;
    // 무한 루프 방지용 최대 반복 보호한도(코드 상한).
    public const int SafetyGuardLimit = 100000;
    // 소수 부동소수 오차 방지 계산에 쓰는 경량 엡실론.
    public const double NumericEpsilon = 1e-9;
    // 툴팁 첫 표시까지 대기(ms).
    public const int TooltipInitialDelay = 0;
    // 툴팁 재표시까지 대기(ms).
    public const int TooltipReshowDelay = 50;
    // 툴팁 최대 노출 시간(ms).
    public const int TooltipAutoPopDelay = 5000;
    // 작업 간격 툴팁 최대 노출 시간(ms).
    public const int TooltipGapAutoPopDelay = 1800;
    // 일정표/비근무 바 툴팁 최대 노출 시간(ms).
    public const int TooltipSimpleAutoPopDelay = 3000;
    /// <summary>화이트 브랜드 팔레트(디자인 토큰). 런타임 코드는 이 상수를
    /// 직접 참조하지 않고 <see cref="SyncGantt.Helpers.GanttColorResolver"/>(alpha 파생/오버라이드
    /// + 다크 매핑)를 경유한다. 본 상수는 디자인 토큰 분석/팔레트 출력과 GanttColorResolver의
    /// 구조 회귀 테스트가 단일 출처로 참조한다(밤색 잔재가 브랜드 소스에 재유입되지 않는지 가드).
    /// 다른 브랜드 테마는 후속 별도 단계.</summary>
    // 앱 배경(#FDFDFC).
    public const string BackgroundColorHex = "#FDFDFC";
    // 표면 1(카드/패널, #FFFFFF).
    public const string SurfaceColorHex = "#FFFFFF";
    // 표면 2(컨트롤 bar/헤더 bg, #F8F9FB).
    public const string Surface2ColorHex = "#F8F9FB";
    // 표면 3(폴드 sticky/섹션 헤더, #F1F3F7).
    public const string Surface3ColorHex = "#F1F3F7";
    // 구분선(#F2F4F7) - 내부 행 구분, SidebarDividerLight와 동일 값.
    public const string DividerColorHex = "#F2F4F7";
    // 테두리 부드러움(#E7E9EF).
    public const string BorderColorHex = "#E7E9EF";
    // 테두리 강조(#D5D9E2).
    public const string BorderStrongColorHex = "#D5D9E2";
    // 진행바 등 임시 구획선. 절약 자동 배치의 대체 패널 라인(부드러운 중립 구분)으로 재사용.
    public const string PanelLineColorHex = "#E0E0E0";
    // DockSplitterWithLine 속성 패널 분리선.
    public const string PanelSplitterLineColorHex = "#E0E0E0";
    // 1논리px(스플리터/속성 카드 공통).
    public const int PanelSplitterLineWidth = 1;
    // DockSplitterWithLine 속성 패널 스플리터 배경.
    public const string PanelSplitterBackgroundHex = "#FFFFFF";
    // 색상 대체 경로와 동일 값이지만 지시 대상이 스플리터로 분리됨.
    public const string PanelSplitterColorHex = "#E0E0E0";
    // 속성 패널 둥근 카드 테두리(1논리px).
    public const int PanelCardBorderWidth = 1;
    // 분리선 최소 물리 픽셀 폭(겹침 방지).
    public const int PanelLineMinDevicePx = 1;
    // 속성 카드·PanelLineColor와 동일 값으로 분리 의도를 명확화.
    public const string PanelCardBorderColorHex = "#E0E0E0";
    // 패널 거터(차트 영역 통합 패널 사이).
    public const int PanelGutter = 4;
    // 차트 끝변 거터(패널과 끝변 사이).
    public const int PanelEdgeGutter = 6;
    // 패널 거터 배경색(표면2, 카드 카운터톤).
    public const string PanelGutterColorHex = "#F8F9FB";
    // 주 강조(멀티 사용자 의도적 CTA, 편집 수정 rev-dot) = 시안 BLUE_600(#3D6BFF). 잘못된 #1F43BE가 재유입되지 않도록 조각 테스트 가드.
    public const string PrimaryColorHex = "#3D6BFF";
    // 액센트 딥(링크/활성) = 시안 BLUE_700(#1F43BE, bright 스왑에서 accentBright로 대체되는 쪽). 두 역할이 뒤집히지 않도록 가드.
    public const string AccentColorHex = "#1F43BE";
    // 별칭(시안 명칭).
    public const string Primary500Hex = "#3D6BFF";
    // 별칭(시안 명칭).
    public const string Primary700Hex = "#1F43BE";
    // 작업 본체 배경(85% 읽기 톤).
    public const string TaskBodyBgHex = "#EEF3FF";
    // 본문/기본 텍스트(진하게, 대비 강화).
    public const string TextColorHex = "#1A1D23";
    // 보조 텍스트(대비 강화).
    public const string TextMutedColorHex = "#5B6270";
    // 덜 강조(날짜·힌트·텁 라벨, 대비 강화).
    public const string TextDimColorHex = "#8A909B";
    // 가장 약한 구분선/placeholder/비활성 텍스트.
    public const string TextFaintColorHex = "#B2B7C0";
    // 격자선(=GridColor, 제거 전 하드코딩 중복을 파생 참조로 통합).
    public const string HeaderGridColorHex = "#F2F4F7";
    // 격자선(=HeaderGridColor, 시안 GRID_V).
    public const string GridColorHex = "#F2F4F7";
    // 시간 눈금 헤더 배경(시안 TL_Z1).
    public const string HeaderColorHex = "#FFFFFF";
    // 시간 눈금 헤더 alt 배경(시안 TL_Z2).
    public const string HeaderColorAltHex = "#F8F9FB";
    // 카드형 상단이 맞닿은 공용 GridView 헤더 배경(Surface2, 시안 tl-cols).
    public const string GridViewHeaderBgHex = "#FAFBFC";
    // 날짜 경계선색(시안 GRID_MAJOR).
    public const string DateBoundaryLineColorHex = "#A0A0A0";
    // 날짜 단위선색(시안 GRID_V = 날짜 간격선과 동일).
    public const string DateUnitLineColorHex = "#D5D9E2";
    // 선택 행 배경(모던, BLUE_50).
    public const string SelectedRowColorHex = "#EEF3FF";
    // 개별 작업 선택 테두리색.
    public const string TaskSelectionBorderColorHex = "#3B82F6";
    // 교체 행 배경(모던, 옅은 뉴트럴 구분).
    public const string AlternateRowColorHex = "#F6F7F9";
    // 호버 행 배경(밝은 블루 그레이, 눈에 띔).
    public const string RowHoverColorHex = "#F4F6FA";
    // 겹침 행 배경 틴트(DANGER 계열).
    public const string OverlapHighlightColorHex = "#D9534F";
    // 비근무(CONTAINER_DASH 핀스트라이프/RANGE_BAR_SELECTED 틸트) 핀스트라이프 끄트머리·배경(CONTAINER, 손대지 않음).
    public const string NonWorkingColorHex = "#FAFAFB";
    // 비근무 segment/타임라인 업무 외 기본(왼쪽 타임라인 대표 WEEKEND_DUTY_CELL) = #FAFAFB. 차트/보조표 공용 단일 톤. 잘못된 #FFE0E0 재유입 방지 조각 테스트 가드.
    public const string WeekendColorHex = "#FAFAFB";
    // 비근무 segment 헤더 cell 배경·휴일 간의 통일 배경 = 동일 #FAFAFB(차트/보조표 공용 단일 톤).
    public const string WeekendHeaderBgHex = "#FAFAFB";
    // 비근무 segment 헤더 cell 텍스트 = 동일 Text3(중앙 라벨과 같은 차분한 날짜 톤).
    public const string WeekendHeaderTextHex = "#9AA0AC";
    // 비근무 segment 헤더 cell 배경 = 동일 #FAFAFB(차트/보조표 공용 단일 톤).
    public const string NonWorkingHeaderBgHex = "#FAFAFB";
    // 비근무 segment 헤더 cell 텍스트 = 동일 Text3(중앙 라벨과 같은 차분한 날짜 톤).
    public const string NonWorkingHeaderTextHex = "#9AA0AC";
    // 일반 휴일 헤더 cell 배경(시안 HOL_BG, 국경일 복숭아 핑크와 구분되는 차분한 웜베이지).
    public const string HolidayHeaderBgHex = "#F8F4EE";
    // 일반 휴일 헤더 cell 라벨(시안 HOL_TXT, 웜 브라운 계열로 부드럽게).
    public const string HolidayHeaderTextHex = "#8B6F4E";
    // 일반 휴일 차트 하단 바닥 대역 배경(시안 HolidayHeaderBgHex 동일 톤, 시안 HOL_BG).
    public const string HolidayBodyBgHex = "#F8F4EE";
    // 국경일 헤더 cell 배경(시안 PH_BG, 눈에 띄는 옅은 핑크).
    public const string PublicHolidayHeaderBgHex = "#FEF7F7";
    // 국경일 헤더 라벨(시안 PH_TXT, 강조되는 진한 핑크).
    public const string PublicHolidayHeaderTextHex = "#B84646";
    // 국경일 차트 하단 바닥 대역 배경(시안 PublicHolidayHeaderBgHex 동일 톤, 시안 PH_BG).
    public const string PublicHolidayBodyBgHex = "#FEF7F7";
    // 행 간 분리선색(단일 행 간 분리선: 시안 SEAM #D5D9E2, 대비 강화).
    public const string HiddenSeamColorHex = "#D5D9E2";
    // 분리축 연속 비근무 band 채움 틴트색.
    public const string GapFillColorHex = "#F8F9FB";
    // 행 반복(Dock) 테두리색.
    public const string GridBorderColorHex = "#D5D9E2";
    // 표면2보다 진하게 분리(대비 강화).
    public const string SuccessAccentHex = "#17A673";
    // 성공 배지/카운터 배경(시안 --d-ok-bg).
    public const string SuccessBgHex = "#EAFBF3";
    // 성공 배지/카운터 텍스트(대비 강화).
    public const string SuccessTextHex = "#0F5C41";
    // 경고 그래디언트 테두리 시작(시안 --g-warn-1).
    public const string WarningAccentHex = "#C48412";
    // 경고 배지/카운터 배경(시안 --d-warn-bg).
    public const string WarningBgHex = "#FDF5E4";
    // 경고 배지/카운터 텍스트(대비 강화).
    public const string WarningTextHex = "#6A4706";
    // 위험 배지 accent.
    public const string DangerAccentHex = "#C84342";
    // 위험 배지/카운터 배경(시안 --d-danger-bg).
    public const string DangerBgHex = "#FDECEC";
    // 위험 배지/카운터 텍스트(대비 강화).
    public const string DangerTextHex = "#7A2828";
    // 크리티컬 배지 accent.
    public const string CriticalAccentHex = "#7C3AED";
    // 크리티컬(겹침) 배지/카운터 배경(시안 --d-critical-bg).
    public const string CriticalBgHex = "#F3EDFF";
    // 크리티컬 배지/카운터 텍스트(대비 강화).
    public const string CriticalTextHex = "#4C1D95";
    // ----- 작업 막대 tonal shadow -----
    public const float TaskBarShadowOffsetX = 0f;
    // 작업 막대 tonal shadow Y 오프셋(px, 부드러운 내림).
    public const float TaskBarShadowOffsetY = 1f;
    // 작업 막대 tonal shadow 블러 반경(px, grid pitch 2× 이내로 캡).
    public const float TaskBarShadowBlurRadius = 2f;
    // brandNavy(#2A2F38)를 평상 알파(=shadow 픽셀 바닥).
    public const byte TaskBarShadowAlpha = 12;
    // hover 알파(12 + 8 step).
    public const byte TaskBarShadowAlphaHover = 20;
    // drag 알파(12부터 점진 증대).
    public const byte TaskBarShadowAlphaDrag = 60;
    // ----- 현재 시각 선 -----
    // 레드(DANGER 계열) 선색(HeaderWarmRed 톤).
    public const string TodayLineColorHex = "#E5484D";
    // 현재 시각 선 두께.
    public const float TodayLineStrokeWidth = 1f;
    // 현재 시각 선 대시 길이.
    public const float TodayLineDashLength = 4f;
    // 현재 시각 선 대시 간격.
    public const float TodayLineDashGap = 3f;
    // 삼각 마커 크기.
    public const float TodayLineTriangleSize = 5f;
    // 원형 dot 반지름.
    public const float TodayDotRadius = 3.5f;
    // 오늘 헤더 셀 배경색(차트 영역 배경).
    public const string TodayHeaderCellBgHex = "#E5484D";
    // 오늘 헤더 셀 카운트 텍스트색(흰).
    public const string TodayHeaderCellTextHex = "#FFFFFF";
    /// <summary>
    /// The default guide line colour is the same value as PrimaryColorHex (#3D6BFF). If the brand
    /// primary changes, change this too, or guide lines will stop matching it.
    /// </summary>
    public const string GuideLineDefaultColorHex = "#3D6BFF";
    /// <summary>전달된 선택 시작 가이드선에 사용할 기분 좋은 녹색(선택 경계 관련 녹색).</summary>
    // 전달된 선택 시작 가이드선에 사용할 기분 좋은 녹색(선택 경계 관련 녹색).
    public const string GuideLineSelectionStartColorHex = "#16A34A";
    /// <summary>전달된 선택 종료 가이드선에 사용할 따뜻한 주황(선택 경계 관련 주황).</summary>
    // 전달된 선택 종료 가이드선에 사용할 따뜻한 주황(선택 경계 관련 주황).
    public const string GuideLineSelectionEndColorHex = "#EA580C";
    // 전달된 선택 시작 가이드선의 표시 라벨.
    public const string GuideLineSelectionStartLabel = "시작";
    // 전달된 선택 종료 가이드선의 표시 라벨.
    public const string GuideLineSelectionEndLabel = "종료";
    /// <summary>
    /// Stroke width of a default guide line in pixels. It shares its 1px width with the today line
    /// and the rubber band, so these overlays read at the same weight.
    /// </summary>
    public const float GuideLineDefaultStrokeWidth = 1f;
    /// <summary>
    /// Dash pattern of a dashed guide line: 4px drawn, then a 3px gap (DashGap, below). That is the
    /// same 4/3 rhythm as the today line and the rubber band.
    /// </summary>
    public const float GuideLineDashLength = 4f;
    public const float GuideLineDashGap = 3f;
    /// <summary>
    /// Dot and dotted lengths drive the dotted styles. A 1px dot with a 2px period gives a fine
    /// dotted line. Keep both above MinDashValue or they get clamped.
    /// </summary>
    public const float GuideLineDotLength = 1f;
    public const float GuideLineDottedLength = 2f;
    /// <summary>
    /// Guide line label text size. PaddingX and PaddingY (below) are added on each side of the
    /// measured text to size the label box.
    /// </summary>
    public const float GuideLineLabelTextSize = 11f;
    public const float GuideLineLabelPaddingX = 4f;
    public const float GuideLineLabelPaddingY = 2f;
    // 가이드라인 히트 허용 굵기(±px, 세션 운영 기본값).
    public const float GuideLineHitTolerance = 4f;
    // 그룹 테두리 기본 선 두께(px, 1 이상으로 가드).
    public const float SplitSetBorderDefaultStrokeWidth = 2f;
    // 그룹 테두리 세로 외부 확장 기본 픽셀.
    public const float SplitSetBorderDefaultVerticalOverflow = 3f;
    /// <summary>
    /// Alpha for GapFillColorHex. 28 out of 255 is about 11% opacity, so a collapsed band only
    /// tints what lies beneath it.
    /// </summary>
    public const byte GapFillAlpha = 28;
    // 선택 획 알파.
    public const byte SelectedRowAlpha = 120;
    // 이동 가능 리소스 틴트 기본 hex(옅은 블루).
    public const string MovableResourceColorHex = "#DBEAFE";
    // 이동 가능 리소스 전역 획 alpha(옅게).
    public const byte MovableResourceAlpha = 100;
    // 이동 불가능 리소스 팝업 틴트 기본 hex(옅은 레드, 가독성 계약: 전역 획 alpha←100과
    // 팝업 솔리드 틴트←72의 격차를 줄여 두 색이 같은 색조로 바뀌던 현상을 방지).
    public const string NonMovableResourceColorHex = "#FEE2E2";
    // 이동 불가능 리소스 팝업 틴트 전역 획 alpha(더 옅게).
    public const byte NonMovableResourceAlpha = 60;
    /// <summary>
    /// Single campaign band colour. Per-campaign bands use CampaignBandPaletteHex instead.
    /// </summary>
    public const string CampaignBandColorHex = "#8EB7D2";
    // 라벨 텍스트 크기(차트 영역 본문 대비 10% 축소).
    public const float SeamLabelTextSize = 9f;
    // 타임라인 확대/축소 계수(확대/축소).
    public const float ZoomInFactor = 1.2f;
    /// <summary>
    /// Zoom in multiplies the scale by 1.2 and zoom out by 0.8. The integer zoom factor below is a
    /// percentage: the default is 100, it is kept within 50..300, and it moves in steps of 10.
    /// </summary>
    public const float ZoomOutFactor = 0.8f;
    public const int ZoomFactorDefault = 100;
    public const int ZoomFactorMin = 50;
    public const int ZoomFactorMax = 300;
    public const int ZoomFactorStep = 10;
    // 하루(24시간).
    public const double DayToHourRatio = 24.0;
    // 8시간 단계(시간격자).
    public const double Hour8ToHourRatio = 8.0;
    // 6시간 단계(시간격자).
    public const double Hour6ToHourRatio = 6.0;
    // 1시간.
    public const double HourToHourRatio = 1.0;
    // 15분.
    public const double MinuteToHourRatio = 1.0 / 4.0;
    // 15초.
    public const double SecondToHourRatio = 1.0 / 240.0;
    // 화면 표시·svg 출력에 쓰는 최소 점선 값. 점선 길이가 0.1보다 작으면 클램프(상한 0.1은 화면 픽셀
    // 가시성 한계로 상한 재원칙 보존의 화면 표시 유지).
    public const double MinDashValue = 0.1;
    // 기본 점선 옵셋.
    public const int DashArrayOffset = 0;
    // 헤더 라벨 크기(차트 영역 본문 대비 10% 축소).
    public const float HeaderTextSize = 11f;
    // 헤더 하단 틱 라벨 크기.
    public const float HeaderTextSizeBottom = 10.5f;
    // 하위 시간 구분선 배수(8시간/1시간/5분/5초).
    public const int SubTickHour8Interval = 2;
    /// <summary>
    /// Sub-tick divisors per time-grid level, matching the comment above. The 1-hour level takes 1,
    /// so every unit gets a sub-tick.
    /// </summary>
    public const int SubTickHourInterval = 1;
    public const int SubTickMinuteInterval = 5;
    public const int SubTickSecondInterval = 5;
    // "오늘 초과" 경로 클램프 아이콘 SVG 고정 viewBox(SvgParser.OriginalSize에 해당하는 기준).
    public const float ClampViewBoxWidth = 122.88f;
    /// <summary>
    /// The clamp icon path coordinates run from 0 to 122.88 wide and 0 to 75.412 high. Keep this
    /// viewBox in step with ClampSvgPathData or the icon will be scaled wrongly.
    /// </summary>
    public const float ClampViewBoxHeight = 75.412f;
    // "오늘 초과" 경로 클램프 아이콘 SVG 고정 path data(기본 검은 등호 등방 알약 묶음 시각 + 내부 족자 릴+픽셀 비움 누적 슬롯).
    public const string ClampSvgPathData = "M51.828,0h19.225c-6.459,29.306-7.173,46.107,0,75.412H51.828C58.696,46.109,58.589,29.307,51.828,0L51.828,0z M42.945,41.885L27.719,61.602l-8.453-6.795l8.713-11.682L0,43.133V32.304l27.987-0.014l-8.713-11.689l8.454-6.794l15.068,19.514 C45.317,36.582,45.518,38.553,42.945,41.885L42.945,41.885z M79.936,41.885l15.226,19.717l8.453-6.795L94.9,43.125l27.979,0.008 V32.304l-27.986-0.014l8.714-11.689l-8.454-6.794L80.085,33.321C77.563,36.582,77.362,38.553,79.936,41.885L79.936,41.885z";
    // 컬러 아이콘 path별 기본 stroke 폭(px) 하한.
    public const float DefaultIconStrokeWidth = 1f;
    // 시안 폭(SpecPropertiesPanel+피벗)/파일 아이콘의 stroke 폭 하드캡 상한과 커스텀 아이콘 scale
    // 상한: 논리 단위(DIP).
    public const float MinIconStrokeWidth = 0.5f;
    // 시안 폭(SpecPropertiesPanel+피벗)/파일 아이콘의 stroke 폭 하드캡 상한과 커스텀 아이콘 scale
    // 상한(실측).
    public const float MaxIconScale = 10f;
    // 시안 폭(SpecPropertiesPanel+피벗)/파일 아이콘의 stroke 폭 하드캡 상한과 커스텀 아이콘 scale
    // 상한: 배수(double).
    public const float MinIconScale = 0.1f;
    // --- 이동 기본값 ---
    public const int MoveSecondsDefault = 10;
    /// <summary>
    /// Default step for each move unit. Seconds and minutes move by 10; hours, days, weeks and
    /// months move by 1.
    /// </summary>
    public const int MoveMinutesDefault = 10;
    public const int MoveHoursDefault = 1;
    public const int MoveDaysDefault = 1;
    public const int MoveWeeksDefault = 1;
    public const int MoveMonthsDefault = 1;
    // --- 표시 텍스트 ---
    // 확인.
    public const string Ok = "확인";
    // 취소.
    public const string Cancel = "취소";
    // 작업.
    public const string Task = "작업";
    // 작업 추가(컨텍스트 메뉴 레이블과 동일 문자열 재사용, 신규 '완전히 새로운' 상수 추가하지 않음).
    public const string AddTask = "작업 추가";
    // 작업 편집(속성 보기 컨텍스트 아이템 텍스트).
    public const string EditTask = "작업 편집";
    // 작업 삭제(선택 작업수 필요 대화상자 텍스트).
    public const string DeleteTask = "작업 삭제";
    // 삭제 확인(선택 작업수 필요 대화상자 텍스트).
    public const string ConfirmDelete = "삭제 확인";
    // ----- 캡션 레이아웃 -----
    // 캡션 분할 문항 간 가로 간격(논리 px) - 운영 설정의 documented 계약.
    public const float CaptionItemSpacingPx = 4f;
    // 캡션 분할 문항묶음 외곽 위/아래 세로 여백(논리 px) - 운영 설정의 documented 계약.
    public const float CaptionVerticalPaddingPx = 2f;
    // 캡션 분할 문항 1개 최소 폭(논리 px, 텍스트 가운데 정렬) - 운영 설정의 documented 계약.
    public const float MinCaptionItemWidthPx = 20f;
    // 여러 줄 캡션 줄간격(논리 px) - 운영 설정의 documented 계약.
    public const float CaptionLineSpacingPx = 2f;
    // 밖 캡션과 간트 막대 끝변(left/right 앵커) 사이의 가로 간격(px).
    public const float OutsideCaptionGapPx = 6f;
    // 밖 캡션 가로 텍스트 폭 상한(px) - 지나치게 넓은 캡션 폭 발산을 막는 안전 상한.
    public const float OutsideCaptionMaxWidthPx = 200f;
    // 선택 대상 마우스 다운 후 이 거리 이상 움직이면 이동 드래그로 본다(운영 검증값).
    public const int MinDragDistance = 5;
    // 선택 작업 수가 이 값 이상이면 선택 정보 패널을 자동 표시하는 임계값.
    public const int SelectionPanelAutoShowThreshold = 2;
    // 범위 드래그 선택 사각형 채움 알파(파란색, 낮음).
    public const byte RubberBandFillAlpha = 38;
    /// <summary>
    /// Rubber band outline: a 1px stroke dashed 4px on, 3px off. It is drawn over the fill alpha
    /// defined above.
    /// </summary>
    public const float RubberBandStrokeWidth = 1f;
    public const float RubberBandDashLength = 4f;
    public const float RubberBandDashGap = 3f;
    // 휴식/중단 편집 드래그 미리보기 블록 채움 알파(차트 막대보다 알파를 낮춘 단일 옵션).
    public const byte BreakEditPreviewFillAlpha = 64;
    // 휴식/중단 편집 드래그 미리보기 동안 대상 작업 막대에 적용하는 불투명도 계수(원래 불투명도
    // 에 곱하는 단일 값).
    public const float BreakEditTaskBarOpacity = 0.35f;
    // 휴식/중단 편집 드래그 미리보기 블록 테두리 선 두께.
    public const float BreakEditPreviewBorderStrokeWidth = 1f;
    // 사용자 추가 휴식/중단 블록의 채움색(차트 막대색 체계를 건드리지 않는 전용 고정 회색, 막대
    // 위 반투명 오버레이로 그린다).
    public const string BreakEditBlockColorHex = "#6B7280";
    // 사용자 추가 휴식/중단 블록 채움 알파(본항목 막대 위 오버레이, 차트 본 막대색은 변경하지 않음).
    public const byte BreakEditBlockFillAlpha = 96;
    // 사용자 추가 휴식/중단 블록 테두리 회색.
    public const string BreakEditBlockBorderColorHex = "#4B5563";
    // 선택된 휴식/간  블록 테두리 강조 선.
    public const float BreakEditSelectedBorderStrokeWidth = 2f;
    // 달력 자원의 휴식/간 블록 색(빨강/url 색과 겹치지 않는 푸른 회색 톤, 결정론적
    // 배정 입력).
    public const string BreakEditCalendarBlockColorHex = "#7C8DB5";
    // 휴식/간 블록 드래그 시작/처리 툴팁 라벨 글자 크기(보유 자원 라벨 본문보다 조금 작게).
    public const float BreakEditDragLabelTextSize = 11f;
    // 휴식/간 블록 드래그 시작/처리 툴팁 라벨 둥근 모서리 반경.
    public const float BreakEditDragLabelCornerRadius = 3f;
    // 달력의 하루 휴식 시간 합 상한(시간).
    public const double BreakEditMaxCalendarBreakHours = 8.0;
    // 달력 특복의 휴식/간 블록을 파생 계산할 때 스캔하는 최대 날짜 수(날짜 수 상한 안전 가드,
    // 검증 도출).
    public const int BreakEditCalendarDeriveMaxDays = 1100;
    // 본항목 막대 좌/우 끝에서 작업 length를 바꿀 수 있는 가장자리 영역의 픽셀 폭(아주 좁은 막대에도 최소로 보장).
    public const int ResizeEdgeZonePx = 6;
    // 의존성 연결선.
    public const float DependencyLineStrokeWidth = 0.75f;
    /// <summary>
    /// The emphasised stroke of 1.75px is more than twice the default 0.75px. Arrow size and hit
    /// tolerance are in pixels, and hit testing accepts points up to 5px either side of a link.
    /// </summary>
    public const float DependencyLineStrokeWidthEmphasis = 1.75f;
    public const float DependencyArrowSize = 5f;
    public const float DependencyHitTolerance = 5f;
    // 중립 슬레이트(기본 연결선, 도착 화살표 기본색).
    public const string DependencyLineColorHex = "#9AA0AC";
    // 호버/선택 연결선·화살표.
    public const string DependencyLineHoverColorHex = "#2A56E8";
    // 선택 연결선(시안 BLUE_700).
    public const string DependencySelectedColorHex = "#1F43BE";
    // 크림슨(위반 연결선).
    public const string DependencyViolationColorHex = "#C84342";
    // 생성 후보 미리보기 연결선.
    public const string DependencyPreviewColorHex = "#3D6BFF";
    // 직교 라우팅 geometry(둥근 모서리/채널/화살표 진입선).
    public const float DependencyCornerRadius = 4f;
    /// <summary>
    /// Orthogonal routing geometry. A task edge padding of 0 makes links start flush with the bar
    /// edge. Channel padding and arrow lead-in set the spacing of the vertical channel and the
    /// straight run before the arrowhead.
    /// </summary>
    public const float DependencyTaskEdgePadding = 0f;
    public const float DependencyChannelPadding = 10f;
    public const float DependencyArrowLeadIn = 12f;
    // 수평 stub 최소 길이(px).
    public const float DependencyMinHorizontalStub = 20f;
    // 클리어런스 비율.
    public const float DependencyClearanceRatio = 0.4f;
    // 라우팅 최대 반복 횟수.
    public const int DependencyMaxRoutingIterations = 20;
    /// <summary>
    /// Count badge defaults: the threshold of 3, plus radius, text size, colours and an X offset.
    /// The badge text is white on dark navy.
    /// </summary>
    public const int DependencyBadgeDefaultThreshold = 3;
    public const float DependencyBadgeRadius = 7f;
    public const float DependencyBadgeTextSize = 9f;
    public const string DependencyBadgeBgColorHex = "#2A2F38";
    public const string DependencyBadgeTextColorHex = "#FFFFFF";
    public const float DependencyBadgeOffsetX = 4f;
    // 선택된 작업 포커스 링 안쪽 흰 선(논리 px). 차트 막대 위에서도 선명하게 하기 위해 2px.
    public const float FocusRingInnerWidth = 2f;
    // 포커스 링 바깥쪽 브랜드 색 선(논리 px).
    public const float FocusRingOuterWidth = 2f;
    /// <summary>
    /// Focus ring colours. The inner white line keeps the brand-coloured outer line visible on any
    /// bar colour.
    /// </summary>
    public const string FocusRingInnerColorHex = "#FFFFFF";
    public const string FocusRingOuterColorHex = "#3D6BFF";
    // 외부 테두리(선택 아웃라인) 기본 두께/오프셋(운영 설정).
    public const float SelectionOutlineWidth = 2f;
    /// <summary>
    /// Selection outline drawn 2px wide at a 1px offset from the bar, in the primary colour.
    /// </summary>
    public const float SelectionOutlineOffset = 1f;
    public const string SelectionOutlineColorHex = "#3D6BFF";
    // 마일스톤 다이아몬드 크기.
    public const float MilestoneDiamondSize = 18f;
    // 마일스톤 기본 색.
    public const string MilestoneDefaultColorHex = "#0F172A";
    /// <summary>
    /// The milestone caption gap and max width use the same values as OutsideCaptionGapPx and
    /// OutsideCaptionMaxWidthPx (6px and 200px).
    /// </summary>
    public const float MilestoneCaptionGapPx = 6f;
    public const float MilestoneCaptionMaxWidthPx = 200f;
    // 작업 막대 상단/하단 경계선 알파(기존 Black 꽉채움의 Brand Navy 부드러운 대체).
    public const byte TaskBarBorderAlpha = 20;
    // ----- 요약 행 가늘고 긴 막대/끝변 -----
    // 메인 막대 높이(px).
    public const float SummaryBarHeight = 8f;
    // 막대 상단 오프셋.
    public const float SummaryBarTopOffset = 4f;
    // 끝변 폭(pt).
    public const float SummaryEndCapWidth = 6f;
    // 끝변 아래 드롭.
    public const float SummaryEndCapDrop = 6f;
    // 주황 → 텍스트 슬레이트 색상(차트 영역 주황으로 브랜드 색 제거).
    public const string SummaryBarColorHex = "#2A2F38";
    // 요약 진행 막대(블루).
    public const string SummaryProgressColorHex = "#3D6BFF";
    // ----- 요약 행 확장/축소 토글 시각 -----
    // 토글 정사각형 변(pt).
    public const float SummaryToggleBoxSize = 14f;
    // 토글 외곽 모서리 둥글린 반경.
    public const float SummaryToggleCornerRadius = 2f;
    // `-`/`+` 부호 길이(pt).
    public const float SummaryToggleGlyphLength = 8f;
    /// <summary>
    /// Stroke width of the "-"/"+" glyph inside the toggle box.
    /// </summary>
    public const float SummaryToggleGlyphStroke = 1.5f;
    // 토글 → 캡션 텍스트 시작 간격.
    public const float SummaryToggleGapX = 4f;
    // 토글 히트 영역 좌우 확장(px).
    public const float SummaryToggleHitPadding = 3f;
    // 요약 행 캡션 → 막대 가로 간격.
    public const float SummaryCaptionGapX = 6f;
    // 요약 행 캡션 텍스트 크기(잘 보이도록 보조 영역 본문 대비 확대).
    public const float SummaryCaptionTextSize = 11f;
    // ----- 좌측 패널(트리뷰+차트 영역 통합 패널 패널) 레이아웃 제약 (운영 검증) -----
    public const int DefaultLeftPanelWidth = 350;
    // 분리선 드래그로 트리뷰 패널/간트차트 패널 경계를 옮길 때 간트차트 패널의 최소 폭(논리 px).
    public const int LeftPanelDiagramMinWidth = 200;
    // 트리뷰 패널과 간트차트 패널 사이 드래그 분리선 폭(논리 px).
    public const int LeftPanelSplitterWidth = 3;
    // ----- 보조 차트(히스토그램/SCurve/리스트) 영역 -----
    // 히스토그램/SCurve 블록을 분리선으로 줄일 수 있는 최소 높이(논리 px).
    public const int AuxChartMinHeight = 80;
    // 눌린 높이/최대 높이를 별도로 사용자 제어하지 않을 때의 기본 높이.
    public const int AuxChartDefaultHeight = 150;
    // 보조 차트 분리선 폭(논리 px).
    public const int AuxChartSplitterWidth = 3;
    // ----- 오더 간트 보조차트 패널 -----
    // 오더 간트 패널 최소 높이(논리 px).
    public const int OrderGanttMinHeight = 60;
    // 오더 간트 패널 기본 높이(논리 px).
    public const int OrderGanttDefaultHeight = 70;
    // 오더 간트 배경 틴트.
    public const string OrderGanttTintHex = "#FFFBF0";
    // 선택 작업 강조 선 색(brand amber).
    public const string OrderGanttSelectedStrokeColorHex = "#D97706";
    // 선택 작업 막대의 오더값 인디케이터 텍스트(brand amber 계열).
    public const string OrderGanttIndicatorTextColorHex = "#92400E";
    // 오더값 배지 배경.
    public const string OrderGanttBadgeBgHex = "#FEF3C7";
    // 오더 간트 영역 빈 표시 헤더 라벨.
    public const string OrderGanttPlaceholderHeaderText = "오더 간트";
    /// <summary>
    /// Empty-state texts for the order Gantt panel. They are shown when no task is selected, or
    /// when the selected task has no dependencies.
    /// </summary>
    public const string OrderGanttPlaceholderDepsText = "작업을 선택하면 선행/후행 의존성이 표시됩니다";
    public const string OrderGanttNoDepsText = "이 작업에는 의존성이 없습니다";
    public const string OrderGanttSelectedTaskLabelPrefix = "선택 작업";
    /// <summary>선택 작업 헤더 서식. 입력값은 오더번호 문자열 1개.</summary>
    // 0: 오더번호
    public const string OrderGanttSelectedTaskHeaderFormat = "선택 작업\n{0}";
    // ----- 미할당 간트 보조차트 패널 -----
    // 미할당 간트 최소 높이(논리 px).
    public const int UnassignedGanttMinHeight = 60;
    // 미할당 간트 기본 높이(논리 px).
    public const int UnassignedGanttDefaultHeight = 90;
    // 목록 1행 표시 최소 높이.
    public const int UnassignedGanttSingleRowMinHeight = 40;
    // 목록 1행 맞춤 높이.
    public const int UnassignedGanttSingleRowFitHeight = 40;
    /// <summary>
    /// Default and minimum width of the unassigned Gantt panel in logical pixels. The default of
    /// 260 must stay at or above the minimum of 180.
    /// </summary>
    public const int UnassignedGanttDefaultWidth = 260;
    public const int UnassignedGanttMinWidth = 180;
    // 목록 행 높이.
    public const int UnassignedGanttListRowHeight = 40;
    // 목록 헤더 높이.
    public const int UnassignedGanttListHeaderHeight = 30;
    /// <summary>
    /// Unassigned Gantt accent and its darker text colour. The accent is the same violet as
    /// CriticalAccentHex.
    /// </summary>
    public const string UnassignedGanttAccentColorHex = "#7C3AED";
    public const string UnassignedGanttAccentTextHex = "#5B21B6";
    // 본체 옅은 배경.
    public const string UnassignedGanttChartBackgroundHex = "#FBFAFF";
    // 배지 배경.
    public const string UnassignedGanttBadgeBgHex = "#EDE9FE";
    /// <summary>
    /// The placeholder header has the count 0 written into the text, while HeaderTextFormat below
    /// takes the count as {0}.
    /// </summary>
    public const string UnassignedGanttPlaceholderHeaderText = "미할당 간트 — 보관 중 0건";
    public const string UnassignedGanttHeaderTextFormat = "미할당 간트\n보관 중 {0}건";
    public const string UnassignedGanttPlaceholderText = "보관 중인 작업이 없습니다";
    /// <summary>
    /// Menu labels used by GetUnassignedGanttMenuLabel: the plain text when nothing is held,
    /// otherwise the format with the count.
    /// </summary>
    public const string UnassignedGanttMenuItemTextEmpty = "미할당 간트";
    public const string UnassignedGanttMenuItemTextFormat = "미할당 간트 ({0}건 보관 중)";
    // 활용률 grid 셀 행 높이(논리 px).
    public const int AuxChartRowHeight = 44;
    // 히스토그램: Brand Blue(채움).
    public const string HistogramBarColorHex = "#3D6BFF";
    // 과부하 강조(Red).
    public const string HistogramOverloadColorHex = "#C84342";
    // 용량 기준선.
    public const string HistogramCapacityLineColorHex = "#C48412";
    // 격자선.
    public const string HistogramGridLineColorHex = "#F2F4F7";
    // 세로 격자선.
    public const string HistogramVerticalGridColorHex = "#F2F4F7";
    // 기준선.
    public const string HistogramBaselineColorHex = "#F2F4F7";
    // 눈금/기준 라벨(TEXT_DIM).
    public const string HistogramLabelColorHex = "#5B6270";
    // 배경(차트 배경).
    public const string HistogramBackgroundColorHex = "#FFFFFF";
    // 보조 숫자.
    public const string HistogramSubTextColorHex = "#8A909B";
    // 막대 위 값 텍스트 크기.
    public const float HistogramBarTextSize = 9f;
    // 차트 여백.
    public const float HistogramChartPadding = 4f;
    // 최소 막대 폭.
    public const float HistogramMinBarWidth = 1f;
    // 보조 차트 선택 강조 색.
    public const string AuxSelectionHighlightColorHex = "#D97706";
    // 활용률 격자 선택 테두리 색.
    public const string UsageGridSelectedBorderColorHex = "#16191F";
    // 활용률 격자 선택 테두리 두께.
    public const float UsageGridSelectedBorderWidth = 3f;
    // 계획 곡선.
    public const string SCurvePlannedColorHex = "#3D6BFF";
    // 실적 곡선.
    public const string SCurveActualColorHex = "#17A673";
    // 활용률 유휴.
    public const string UsageGridIdleColorHex = "#F5F5F5";
    // 활용률 낮음.
    public const string UsageGridLowColorHex = "#81C784";
    // 활용률 중하.
    public const string UsageGridMedLowColorHex = "#4CAF50";
    // 활용률 중간.
    public const string UsageGridMediumColorHex = "#FDD835";
    // 활용률 높음.
    public const string UsageGridHighColorHex = "#FFA726";
    // 활용률 가득(Red).
    public const string UsageGridFullColorHex = "#EF5350";
    /// <summary>
    /// Highest band of the usage scale, darker than the "full" red, for usage above full.
    /// </summary>
    public const string UsageGridOverColorHex = "#C62828";
    // 활용률 격자 진한 숫자 색.
    public const string UsageGridDarkTextColorHex = "#37474F";
    // 활용률 격자 숫자 크기.
    public const float UsageGridTextSize = 12f;
    // 하위 자원 차트 여백.
    public const float SubResourceChartPadding = 6f;
    // 접근성 차트 이름.
    public const string AccessibleChartName = "간트 차트";
    // ContextMenuStrip 모던 스타일 치수.
    public const int ContextMenuContainerPadding = 5;
    /// <summary>
    /// Context menu corner radii: 8 for the container, 5 for each item. Items keep a smaller radius
    /// than the container that holds them.
    /// </summary>
    public const int ContextMenuContainerRadius = 8;
    public const int ContextMenuItemRadius = 5;
    // 항목 안쪽 여백.
    public const int ContextMenuItemInset = 2;
    /// <summary>
    /// Horizontal inset of separator lines from the menu edges.
    /// </summary>
    public const int ContextMenuSeparatorInsetX = 6;
    // 필터 팝업 치수.
    public const int FilterPopupWidth = 280;
    /// <summary>
    /// Filter popup sizes in pixels and font sizes in points. The title is 9.5, the body 9 and
    /// muted text 8.5.
    /// </summary>
    public const int FilterPopupRadius = 8;
    public const int FilterPopupHeaderHeight = 34;
    public const int FilterPopupBodyMinHeight = 220;
    public const int FilterPopupContentPaddingX = 12;
    public const int FilterPopupContentPaddingTop = 10;
    public const int FilterPopupContentPaddingBottom = 6;
    public const float FilterPopupFontSize = 9f;
    public const float FilterPopupMutedFontSize = 8.5f;
    public const float FilterPopupTitleFontSize = 9.5f;
    // GridView 자원 점 크기.
    public const int GridViewResourceDotSize = 6;
    // 자원 점 왼쪽 여백.
    public const int GridViewResourceDotLeftPadding = 4;
    // 자원 셀 왼쪽 여백.
    public const int GridViewResourceCellLeftPadding = 14;
    // 트리 그리드 들여쓰기 폭.
    public const int TreeGridIndentWidth = 16;
    // 트리 그리드 글리프 크기.
    public const int TreeGridGlyphSize = 9;
    /// <summary>
    /// Tree grid cell padding, the gap between glyph and text, and extra hit padding around the
    /// expand glyph.
    /// </summary>
    public const int TreeGridCellLeftPadding = 6;
    public const int TreeGridGlyphTextGap = 4;
    public const int TreeGridGlyphHitPadding = 3;
    // 컨텍스트 메뉴 글꼴 크기.
    public const float ContextMenuFontSize = 9.5f;
    // 진행 강조 알파.
    public const byte ProgressAccentAlpha = 31;
    // 진행 어둡게 계수.
    public const float ProgressDarkenFactor = 0.3f;
    // 준비/철거 구간 음소거 계수.
    public const float PrepareTeardownMuteFactor = 0.5f;
    // 준비/철거 점선 길이.
    public const float PrepareTeardownDashLength = 3f;
    // 준비/철거 점선 간격.
    public const float PrepareTeardownDashGap = 2f;
    // 준비/철거 구분선 안쪽 여백.
    public const float PrepareTeardownDividerInset = 2f;
    // 세그먼트 외곽선 두께.
    public const float SegmentEnvelopeOutlineWidth = 1f;
    // 컨텍스트 메뉴 구분선 색.
    public const string ContextMenuSeparatorColorHex = "#EDEFF3";

    /// <summary>
    /// Builds the menu text for the unassigned Gantt entry. For example, a count of 3 gives "미할당 간트
    /// (3건 보관 중)".
    /// </summary>
    public static string GetUnassignedGanttMenuLabel(int count)
    {
        // Zero or negative counts both fall back to the plain label, so the menu never shows "0건"
        // or a negative number.
        if (count <= 0)
        {
            return UnassignedGanttMenuItemTextEmpty;
        }

        return string.Format(UnassignedGanttMenuItemTextFormat, count);
    }

    // 작업 행 높이(통일). 설정창에서 변경 가능, 변경 보자 그 시점에 GanttConstants.RowHeight 에 반영.
    public static int RowHeight { get; set; } = DefaultRowHeight;

    // 무시할 만한 간격 임계.
    public static readonly TimeSpan NegligibleGapThreshold = TimeSpan.FromMinutes(1);

    // 캠페인별 대역 팔레트.
    public static readonly string[] CampaignBandPaletteHex =
    {
        "#5E9CE8",
        "#F5A44A",
        "#7AC774",
        "#E86A6A",
        "#B78FE0",
        "#56C4BD",
        "#E982C5",
        "#E9C858",
        "#808DE2",
        "#B0CD5C",
        "#6DC5E9",
        "#CE9682",
    };

    // 알려진 작업 상태.
    public static readonly string[] KnownTaskStatuses =
    {
        "진행중",
        "완료",
        "지연",
        "대기",
        "검토중",
        "긴급",
    };

    // 하위 자원 계열 색.
    public static readonly string[] SubResourceSeriesColorsHex =
    {
        "#3D6BFF",
        "#1FA974",
        "#8E5AF7",
        "#E08A1E",
        "#0FB5C9",
        "#D14D9E",
    };

    // 준비/철거 음소거 대상 색.
    public static readonly SKColor PrepareTeardownMuteTarget = new(184, 192, 206);

    // 준비/철거 테두리 색.
    public static readonly SKColor PrepareTeardownBorderColor = new(128, 128, 128);

    // 세그먼트 외곽선 색.
    public static readonly SKColor SegmentEnvelopeOutlineColor = new(96, 106, 120);
}
