/*
 * Acts as a container for test data read from JSON: a task list plus optional display, calendar,
 * dependency and layout settings. Nearly every member is nullable, so a key absent from older JSON
 * stays null. That lets a consumer tell "not given" apart from an explicit value such as false or
 * zero. The class holds data only, with no validation or defaults beyond an empty Tasks list, so
 * ranges and formats must be checked by whoever applies these values.
 */
using System;
using System.Collections.Generic;

namespace SyncGantt.Models;

public class TestDataWrapper
{
    public TestDataWrapper()
    {
    }

    /// <summary>
    /// Tasks is the only member initialized at construction, so a new instance starts with an empty
    /// list rather than null.
    /// </summary>
    public List<GanttTask> Tasks { get; set; } = new();
    public List<Resource>? Resources { get; set; }
    public TaskBarStyle? TaskBarStyle { get; set; }
    public TaskCaptionSettings? TaskCaptionSettings { get; set; }
    public TaskStatusIconSettings? TaskStatusIconSettings { get; set; }
    public List<TaskStatusVisualRule>? TaskStatusVisualRules { get; set; }
    public WorkCalendar? WorkCalendar { get; set; }
    public DayStyleSettings? DayStyleSettings { get; set; }
    public DependencyLinkStyle? DependencyLinkStyle { get; set; }
    /// <summary>툴팁 설정 — 구버전 JSON에는 키가 없음 → null.</summary>
    public TaskTooltipSettings? TaskTooltipSettings { get; set; }
    /// <summary>자원 툴팁 설정 — 구버전 JSON에는 키가 없음 → null.</summary>
    public ResourceTooltipSettings? ResourceTooltipSettings { get; set; }
    public GanttFontSettings? FontSettings { get; set; }
    /// <summary>마우스 근접 돋보기 렌즈 미리보기 설정(구버전 JSON에는 키가 없음 → null).</summary>
    public LensPreviewSettings? LensPreviewSettings { get; set; }
    public MovableResourceHighlightSettings? MovableResourceHighlightSettings { get; set; }
    /// <summary>
    /// Tasks are referenced by integer Id here, not by object reference, so the ids must be
    /// resolved against the loaded tasks.
    /// </summary>
    public List<int>? PinnedMovableTaskIds { get; set; }
    public SplitSetBorderSettings? SplitSetBorderSettings { get; set; }
    public CampaignHighlightSettings? CampaignHighlightSettings { get; set; }
    public TaskMoveMode? TaskMoveMode { get; set; }
    /// <summary>
    /// These bool? flags have three states, and null means the file did not specify the option.
    /// </summary>
    public bool? ShowDependencyViolations { get; set; }
    public DependencyViolationEvaluationMode? DependencyViolationEvaluationMode { get; set; }
    public List<DependencyViolationState>? DependencyViolations { get; set; }

    public bool? ShowDependencyLinks { get; set; }
    public bool? ShowNonWorkingBackground { get; set; }
    public bool? EnableAlternateRowBackground { get; set; }
    /// <summary>
    /// The color is kept as raw text and is not parsed or checked in this class.
    /// </summary>
    public string? AlternateRowBackColor { get; set; }
    // 휴일 색 헤더 바 표시/숨김
    public bool? ShowHolidayHeader { get; set; }
    public bool? ShowTodayLine { get; set; }
    public bool? ShowDateBoundaryLines { get; set; }
    public bool? ShowPrepareTeardownDashedBorder { get; set; }
    public bool? ShowSegmentEnvelopeOutline { get; set; }
    public bool? FullBarColorMode { get; set; }
    public ProgressBarLayout? ProgressBarLayout { get; set; }
    public OverlapHighlightSettings? OverlapHighlightSettings { get; set; }
    public List<GuideLine>? GuideLines { get; set; }
    public bool? ShowGuideLineLabels { get; set; }
    /// <summary>선택 가이드라인 표시 여부 — 구버전 JSON에는 키가 없음 → null.</summary>
    public bool? ShowSelectionGuideLines { get; set; }
    public SelectionGuideLineSettings? SelectionGuideLineSettings { get; set; }
    public List<GuideLine>? OrderGanttGuideLines { get; set; }
    public bool? ShowOrderGantt { get; set; }
    public int? OrderGanttHeight { get; set; }
    // 기간 조절(리사이즈 핸들) 허용 여부 — 구버전 json에는 키가 없음 → null
    public bool? AllowTaskResize { get; set; }
    public NonWorkingDisplayMode? NonWorkingDisplayMode { get; set; }
    /// <summary>
    /// No range is enforced on this ratio here, so any float from the file is accepted as-is.
    /// </summary>
    public float? NonWorkingHeightRatio { get; set; }
    /// <summary>
    /// Both the initial scroll date and the initial selection are optional, and null leaves the
    /// choice to the consumer.
    /// </summary>
    public DateTime? InitialScrollDate { get; set; }
    public int? InitialSelectedTaskId { get; set; }
    public List<ParkedTask>? ParkedTasks { get; set; }
    public UnassignedGanttPlacement? UnassignedGanttPlacement { get; set; }
    public int? UnassignedGanttWidth { get; set; }
    public bool? ShowUnassignedGantt { get; set; }
    /// <summary>
    /// Collapsed state is stored as a list of task Ids, like the pinned and selected task values.
    /// </summary>
    public List<int>? CollapsedTaskIds { get; set; }
    public bool? TaskTreeGrid { get; set; }
}
