using SyncGantt.Models.Timeline;
using SyncGantt.Services;
namespace SyncGantt.Models;

/// <summary>
/// 보조 차트 동기화 상태. 메인 간트 차트가 갱신하고 보조 차트가 소비한다.
///
/// Null 계약:
/// - 기본값: 빈 컬렉션, SelectedTask = null
/// - UpdateTimeline: 가드 없음 — 모든 인수 덮어쓰기.
/// </summary>
public sealed class AuxChartSyncState
{
    // ── 기존 뷰 상태 필드 ───────────────────────────────

    public ITimelineScale Scale { get; private set; } = null!;
    /// <summary>
    /// The view fields below are written only by UpdateTimeline, except ScrollX, which
    /// ExchangeScrollX can also replace on its own.
    /// </summary>
    public DateTime ViewStart { get; private set; }
    public DateTime ViewEnd { get; private set; }
    public int ScrollX { get; private set; }
    public ZoomLevel ZoomLevel { get; private set; }
    public int EffectivePixelsPerUnit { get; private set; }
    public bool HideNonWorking { get; private set; }

    // ── 데이터 스냅샷 ──────────────────────────────────

    public IReadOnlyList<Resource> Resources { get; private set; } = Array.Empty<Resource>();
    public IReadOnlyList<GanttTask> Tasks { get; private set; } = Array.Empty<GanttTask>();
    public IReadOnlyList<ResourceCapacityPoint> ResourceCapacities { get; private set; } = Array.Empty<ResourceCapacityPoint>();
    public IWorkCalendarService? CalendarService { get; private set; }
    /// <summary>
    /// 리소스별 달력 산출기. <c>null</c>이면 <see cref="CalendarFor"/>가
    /// <see cref="CalendarService"/>로 폴백한다.
    /// </summary>
    public Func<Resource, IWorkCalendarService>? ResourceCalendarResolver { get; private set; }

    /// <summary>
    /// When a resolver is set it wins, even for a null resource, which is handed to it unchecked.
    /// Without a resolver this returns CalendarService, which may still be null before UpdateData
    /// has supplied one.
    /// </summary>
    public IWorkCalendarService CalendarFor(Resource? resource)
    {
        // A resolver that returns null also falls back to CalendarService.
        return ResourceCalendarResolver?.Invoke(resource!) ?? CalendarService!;
    }
    /// <summary>리소스 시트가 보는 리소스 ID 집합. <c>null</c>=필터 없음(모두 표시).</summary>
    public IReadOnlyCollection<int>? VisibleResourceIds { get; private set; }

    // ── 보조부 스냅샷 ────────────────────
    // UpdateSubResourceData가 set. 기본값=빈 배열.

    public IReadOnlyList<SubResource> SubResources { get; private set; } = Array.Empty<SubResource>();
    public IReadOnlyList<SubResourceUsagePoint> SubResourceUsages { get; private set; } = Array.Empty<SubResourceUsagePoint>();
    /// <summary>세부 리소스 시트가 보는 코드 집합. <c>null</c>=필터 없음(모두 표시).</summary>
    public IReadOnlyCollection<string>? VisibleSubResourceCodes { get; private set; }

    // ── 인력 스냅샷 ─────
    // UpdateHumanResourceData가 set. 기본값=빈 배열. 보조부의 Sub* 셋과 동일 패턴.

    public IReadOnlyList<HumanResource> HumanResources { get; private set; } = Array.Empty<HumanResource>();
    public IReadOnlyList<HumanResourceUsagePoint> HumanResourceUsages { get; private set; } = Array.Empty<HumanResourceUsagePoint>();
    public IReadOnlyList<HumanResourceCapacityPoint> HumanResourceCapacities { get; private set; } = Array.Empty<HumanResourceCapacityPoint>();
    /// <summary>인력 목록이 보는 코드 집합. <c>null</c>=필터 없음(모두 표시).</summary>
    public IReadOnlyCollection<string>? VisibleHumanResourceCodes { get; private set; }

    // ── 기준재고 추이 스냅샷 ─────
    // UpdateInventoryData가 set. 기본값=빈 배열. 보조부의 Sub*·Human* 셋과 동일 패턴.

    /// <summary>재고 값 축 스케일.</summary>
    public InventoryValueScale InventoryValueScale { get; private set; }
    /// <summary>허용된 품목 유형 집합. <c>null</c>=유형 필터 없음(모두 허용).</summary>
    public IReadOnlyCollection<InventoryItemType>? InventoryEnabledItemTypes { get; private set; }
    /// <summary>세부 리소스 시트가 보는 품목 코드 집합.
    /// <c>null</c>=필터 없음(모두 표시). <see cref="VisibleSubResourceCodes"/>와 동일한 null 계약.</summary>
    public IReadOnlyCollection<string>? VisibleInventoryItemCodes { get; private set; }
    /// <summary>기준재고 목록 스냅샷.</summary>
    public IReadOnlyList<InventoryItem> InventoryItems { get; private set; } = Array.Empty<InventoryItem>();
    /// <summary>기준재고 추이 행.</summary>
    public IReadOnlyList<InventoryTrendPoint> InventoryTrendPoints { get; private set; } = Array.Empty<InventoryTrendPoint>();

    /// <summary>보조 차트 계열 표시 여부.</summary>
    public AuxChartSeriesVisibility SeriesVisibility { get; } = new AuxChartSeriesVisibility();

    // ── 선택 스냅샷 ────────────────────────────────────

    public GanttTask? SelectedTask { get; private set; }
    /// <summary>다중 선택 집합.
    /// <c>null</c>=단일 선택 또는 비선택.</summary>
    public ISet<int>? SelectedTaskIds { get; private set; }
    /// <summary>
    /// Goes up on every real selection change so that side charts can compare versions instead of
    /// comparing task objects or id sets.
    /// </summary>
    public int SelectionVersion { get; private set; }

    // ── Setter 메서드 ──────────────────────────────────

    public void UpdateSelection(GanttTask? selectedTask)
    {
        // Passing null for the id set makes this a single selection or a clear.
        UpdateSelection(selectedTask, null);
    }

    /// <param name="selectedTaskIds">null 또는 빈 집합이면 null로 저장.</param>
    public void UpdateSelection(GanttTask? selectedTask, ISet<int>? selectedTaskIds)
    {
        // 빈 집합은 null로 정규화.
        var normalizedIds = selectedTaskIds is { Count: > 0 } ? selectedTaskIds : null;
        // Clearing a selection that is already clear is skipped, so SelectionVersion does not
        // change and consumers do not redraw. Any other call, even one that repeats the same task,
        // bumps the version.
        if (selectedTask == null && normalizedIds == null && SelectedTask == null && SelectedTaskIds == null)
        {
            return;
        }
        SelectedTask = selectedTask;
        SelectedTaskIds = normalizedIds;
        SelectionVersion++;
    }

    /// <summary>
    /// Sets the new scroll offset and returns the old one, so a caller can apply a temporary offset
    /// and restore it afterwards. The other view fields are left as they are.
    /// </summary>
    internal int ExchangeScrollX(int scrollX)
    {
        var previous = ScrollX;
        ScrollX = scrollX;
        return previous;
    }

    public void UpdateTimeline(
        ITimelineScale scale,
        DateTime viewStart,
        DateTime viewEnd,
        int scrollX,
        int effectivePixelsPerUnit,
        ZoomLevel zoomLevel,
        bool hideNonWorking)
    {
        Scale = scale;
        ViewStart = viewStart;
        ViewEnd = viewEnd;
        ScrollX = scrollX;
        EffectivePixelsPerUnit = effectivePixelsPerUnit;
        ZoomLevel = zoomLevel;
        HideNonWorking = hideNonWorking;
    }

    /// <summary>
    /// Leaves the visible-id filter and the per-resource resolver null, which means all resources
    /// are shown and CalendarService is used.
    /// </summary>
    public void UpdateData(
        IReadOnlyList<Resource>? resources,
        IReadOnlyList<GanttTask>? tasks,
        IWorkCalendarService? calendarService,
        IReadOnlyList<ResourceCapacityPoint>? resourceCapacities = null)
    {
        UpdateData(resources, tasks, calendarService, resourceCapacities, null);
    }

    /// <param name="visibleResourceIds">리소스 시트 표시 집합(ID).</param>
    public void UpdateData(
        IReadOnlyList<Resource>? resources,
        IReadOnlyList<GanttTask>? tasks,
        IWorkCalendarService? calendarService,
        IReadOnlyList<ResourceCapacityPoint>? resourceCapacities,
        IReadOnlyCollection<int>? visibleResourceIds)
    {
        UpdateData(resources, tasks, calendarService, resourceCapacities, visibleResourceIds, null);
    }

    /// <summary>
    /// 리소스·작업·캘린더 스냅샷을 일괄 갱신. null은 빈 컬렉션으로 정규화.
    /// 가드 없음 — 항상 set.
    /// </summary>
    /// <param name="visibleResourceIds">리소스 시트 표시 집합(ID).</param>
    /// <param name="resourceCalendarResolver">리소스별 달력 산출기.</param>
    public void UpdateData(
        IReadOnlyList<Resource>? resources,
        IReadOnlyList<GanttTask>? tasks,
        IWorkCalendarService? calendarService,
        IReadOnlyList<ResourceCapacityPoint>? resourceCapacities,
        IReadOnlyCollection<int>? visibleResourceIds,
        Func<Resource, IWorkCalendarService>? resourceCalendarResolver)
    {
        // Every field is overwritten, so a field left out of the call is reset rather than kept.
        Resources = resources ?? Array.Empty<Resource>();
        Tasks = tasks ?? Array.Empty<GanttTask>();
        // CalendarService is not normalized and may stay null, which CalendarFor then returns as
        // is.
        CalendarService = calendarService;
        ResourceCapacities = resourceCapacities ?? Array.Empty<ResourceCapacityPoint>();
        // null means no filter. An empty collection is stored as it is, unlike the selection ids,
        // which are normalized to null.
        VisibleResourceIds = visibleResourceIds;
        ResourceCalendarResolver = resourceCalendarResolver;
    }

    public void UpdateSubResourceData(
        IReadOnlyList<SubResource>? subResources,
        IReadOnlyList<SubResourceUsagePoint>? subResourceUsages)
    {
        UpdateSubResourceData(subResources, subResourceUsages, null);
    }

    /// <summary>
    /// 보조부 스냅샷 갱신. 기본값=빈 배열. 가드 없음.
    /// </summary>
    /// <param name="visibleCodes">세부 리소스 시트 표시 코드 집합.</param>
    public void UpdateSubResourceData(
        IReadOnlyList<SubResource>? subResources,
        IReadOnlyList<SubResourceUsagePoint>? subResourceUsages,
        IReadOnlyCollection<string>? visibleCodes)
    {
        SubResources = subResources ?? Array.Empty<SubResource>();
        SubResourceUsages = subResourceUsages ?? Array.Empty<SubResourceUsagePoint>();
        VisibleSubResourceCodes = visibleCodes;
    }

    /// <summary>인력+사용량 회귀 호환.</summary>
    public void UpdateHumanResourceData(
        IReadOnlyList<HumanResource>? humanResources,
        IReadOnlyList<HumanResourceUsagePoint>? humanResourceUsages)
    {
        // An empty capacity array is passed instead of null. Both end up as an empty list.
        UpdateHumanResourceData(humanResources, humanResourceUsages, Array.Empty<HumanResourceCapacityPoint>());
    }

    /// <summary>인력 스냅샷 갱신(사용량+용량). 기본값=빈 배열. 가드 없음 — 항상 set.</summary>
    public void UpdateHumanResourceData(
        IReadOnlyList<HumanResource>? humanResources,
        IReadOnlyList<HumanResourceUsagePoint>? humanResourceUsages,
        IReadOnlyList<HumanResourceCapacityPoint>? humanResourceCapacities)
    {
        UpdateHumanResourceData(humanResources, humanResourceUsages, humanResourceCapacities, null);
    }

    public void UpdateHumanResourceData(
        IReadOnlyList<HumanResource>? humanResources,
        IReadOnlyList<HumanResourceUsagePoint>? humanResourceUsages,
        IReadOnlyList<HumanResourceCapacityPoint>? humanResourceCapacities,
        IReadOnlyCollection<string>? visibleCodes)
    {
        HumanResources = humanResources ?? Array.Empty<HumanResource>();
        HumanResourceUsages = humanResourceUsages ?? Array.Empty<HumanResourceUsagePoint>();
        HumanResourceCapacities = humanResourceCapacities ?? Array.Empty<HumanResourceCapacityPoint>();
        VisibleHumanResourceCodes = visibleCodes;
    }

    /// <summary>
    /// 기준재고 추이 스냅샷(품목·추이 행) 갱신. null은 빈 컬렉션으로 정규화.
    /// 가드 없음 — 항상 set.
    /// </summary>
    public void UpdateInventoryData(
        IReadOnlyList<InventoryItem>? inventoryItems,
        IReadOnlyList<InventoryTrendPoint>? inventoryTrendPoints,
        InventoryValueScale inventoryValueScale = InventoryValueScale.Linear,
        IReadOnlyCollection<InventoryItemType>? enabledItemTypes = null)
    {
        // The visible item-code filter is cleared to null, so all items are shown.
        UpdateInventoryData(inventoryItems, inventoryTrendPoints, inventoryValueScale, enabledItemTypes, null);
    }

    /// <summary>
    /// 세부 리소스 시트가 보는 품목 코드 집합까지 함께 갱신하는 오버로드.
    /// </summary>
    public void UpdateInventoryData(
        IReadOnlyList<InventoryItem>? inventoryItems,
        IReadOnlyList<InventoryTrendPoint>? inventoryTrendPoints,
        InventoryValueScale inventoryValueScale,
        IReadOnlyCollection<InventoryItemType>? enabledItemTypes,
        IReadOnlyCollection<string>? visibleItemCodes)
    {
        InventoryItems = inventoryItems ?? Array.Empty<InventoryItem>();
        InventoryTrendPoints = inventoryTrendPoints ?? Array.Empty<InventoryTrendPoint>();
        // The scale is a value and is always replaced, including with Linear when the default is
        // used.
        InventoryValueScale = inventoryValueScale;
        InventoryEnabledItemTypes = enabledItemTypes;
        VisibleInventoryItemCodes = visibleItemCodes;
    }
}
