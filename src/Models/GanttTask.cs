/*
 * Holds one Gantt task: its dates, progress, appearance overrides, optional segment windows and
 * resource allocations, and raises PropertyChanged from most setters so bound views can refresh.
 * The date setters keep EndDate at or after StartDate. The exception is while JSON deserialization
 * runs: then the end is stored as read and clamped once in OnDeserialized. Resource IDs are read
 * through lazily built caches that InvalidateResourceCache clears. AssignResource,
 * UnassignResource and UpdateFrom change the task's allocation list and the linked
 * Resource.Allocations lists, then invalidate those caches. Clone and UpdateFrom copy most fields,
 * cloning the style and caption overrides and the dependency records.
 */
namespace SyncGantt.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;
using SkiaSharp;

public sealed class GanttTask : INotifyPropertyChanged, IJsonOnDeserializing, IJsonOnDeserialized
{
    // While a file is read the keys come in any order: the end is clamped once the start is known.
    private bool _reading;
    void IJsonOnDeserializing.OnDeserializing() => _reading = true;
    /// <summary>
    /// Re-assigning EndDate to its own stored value runs the normal clamp after reading. If the
    /// file held an end of 08:00 and a start of 09:00 on the same day, the end becomes 09:00. It
    /// also raises EndDate and Duration notifications.
    /// </summary>
    void IJsonOnDeserialized.OnDeserialized() { _reading = false; EndDate = _endDate; }

    private string _name = string.Empty;
    private DateTime _startDate = DateTime.Today;
    /// <summary>
    /// With these defaults a new task spans one day from local midnight today, so Duration starts
    /// at 24 hours.
    /// </summary>
    private DateTime _endDate = DateTime.Today.AddDays(1);
    private double _progress;
    private int _priority = 1;
    private string _description = string.Empty;
    private string _status = string.Empty;
    private string? _splitGroupKey;
    private bool _isMilestone;
    private double _effortHours;
    private SchedulingMode _mode;
    private TimeSpan _workingDuration = TimeSpan.Zero;
    private TaskStatusIconPlacement? _iconPlacementOverride;
    private float? _iconScaleOverride;
    private TaskBarStyle? _barStyleOverride;
    private SKColor? _barColor;
    private SKColor? _accentStripeColor;
    private BarFillMode? _barFillModeOverride;
    private SKColor? _progressColor;
    private TaskCaptionSettings? _captionOverride;
    private int? _parentId;
    private TimeSpan? _prepareDuration;
    private TimeSpan? _teardownDuration;
    private TaskSegmentWindows? _segmentWindows;
    /// <summary>
    /// Copy of _segmentWindows moved to StartDate, with the anchor recording which StartDate it was
    /// built for. Null means it must be rebuilt.
    /// </summary>
    private TaskSegmentWindows? _shiftedSegmentWindows;
    private DateTime _shiftedSegmentWindowsAnchor;
    private string? _campaignId;
    /// <summary>
    /// Both caches are null until AssignedResourceIdSet or AssignedResourceIds is first read. They
    /// stay null after each invalidation until the next read.
    /// </summary>
    private HashSet<int>? _assignedResourceIdsSetCache;
    private List<int>? _assignedResourceIdsListCache;

    /// <summary>
    /// Id raises no change notification. Create, Clone, AssignResource and UpdateFrom copy it into
    /// ResourceAllocation.TaskId, and GetResource matches on that.
    /// </summary>
    public int Id { get; set; }

    public int? ParentId
    {
        get => _parentId;
        set { _parentId = value; OnPropertyChanged(nameof(ParentId)); }
    }

    /// <summary>
    /// IsSummary and HierarchyDepth are not serialized and can only be set inside this assembly.
    /// Clone copies both, but UpdateFrom leaves them unchanged.
    /// </summary>
    [JsonIgnore]
    public bool IsSummary { get; internal set; }

    [JsonIgnore]
    public int HierarchyDepth { get; internal set; }

    public string Name
    {
        get => _name;
        set { _name = value; OnPropertyChanged(nameof(Name)); }
    }

    public DateTime StartDate
    {
        get => _startDate;
        set
        {
            _startDate = value;
            // The end is pulled up when the new start passes it. For example, moving the start
            // from 10:00 to 14:00 with the end at 12:00 gives an end of 14:00 and zero Duration,
            // so IsMilestoneEffective becomes true. This setter does not check _reading, so the
            // clamp also runs during deserialization.
            var mustAdjust = _endDate < _startDate;
            if (mustAdjust)
            {
                _endDate = _startDate;
            }

            // EndDate is notified only when it was actually moved, while Duration is notified on
            // every start change.
            OnPropertyChanged(nameof(StartDate));
            if (mustAdjust)
            {
                OnPropertyChanged(nameof(EndDate));
            }

            OnPropertyChanged(nameof(Duration));
        }
    }

    public DateTime EndDate
    {
        get => _endDate;
        set
        {
            // Outside deserialization, an end before the start becomes the start, so Duration
            // never goes negative. While _reading is set, the value is kept as read and corrected
            // in OnDeserialized.
            _endDate = value < _startDate && !_reading ? _startDate : value;
            OnPropertyChanged(nameof(EndDate));
            OnPropertyChanged(nameof(Duration));
        }
    }

    /// <summary>
    /// Duration is computed on each read. Both date setters raise its notification because it has
    /// no setter of its own.
    /// </summary>
    public TimeSpan Duration => EndDate - StartDate;

    public bool IsMilestone
    {
        get => _isMilestone;
        set { _isMilestone = value; OnPropertyChanged(nameof(IsMilestone)); }
    }

    /// <summary>
    /// 의미상 마일스톤 여부 — `IsMilestone` 명시 플래그 또는 시간 Extent가 0 인 구조. 내부 분기는
    /// 이 속성을 기준으로 하여 사용자가 `IsMilestone` 을 토글하지 않은 채 `EndDate = StartDate` 로
    /// 마일스톤을 등록한 경우도 누락되지 않게 한다.
    /// </summary>
    [JsonIgnore]
    public bool IsMilestoneEffective => _isMilestone || Duration == TimeSpan.Zero;

    public double Progress
    {
        get => _progress;
        // Values are clamped to 0..100, so 150 is stored as 100 and -5 as 0.
        set { _progress = Math.Max(0, Math.Min(100, value)); OnPropertyChanged(nameof(Progress)); }
    }

    public int Priority
    {
        get => _priority;
        set { _priority = value; OnPropertyChanged(nameof(Priority)); }
    }

    public string Description
    {
        get => _description;
        set { _description = value; OnPropertyChanged(nameof(Description)); }
    }

    public string Status
    {
        get => _status;
        // Null becomes an empty string and surrounding whitespace is trimmed, so "  Done " is
        // stored as "Done".
        set { _status = value?.Trim() ?? string.Empty; OnPropertyChanged(nameof(Status)); }
    }

    /// <summary>
    /// Groups one logical work package that was split across resource rows.
    /// </summary>
    public string? SplitGroupKey
    {
        get => _splitGroupKey;
        set { _splitGroupKey = value; OnPropertyChanged(nameof(SplitGroupKey)); }
    }

    public double EffortHours
    {
        get => _effortHours;
        // Negative effort is stored as 0. AssignResource uses this value as the estimate when it
        // is given no positive estimatedHours.
        set { _effortHours = Math.Max(0, value); OnPropertyChanged(nameof(EffortHours)); }
    }

    /// <summary>
    /// 작업의 스케줄링 모드.
    /// </summary>
    public SchedulingMode Mode
    {
        get => _mode;
        set { _mode = value; OnPropertyChanged(nameof(Mode)); }
    }

    /// <summary>
    /// 소요시간을 "근무 시간" 기준으로 입력한 값. 음수는 0 으로 보정된다.
    /// </summary>
    public TimeSpan WorkingDuration
    {
        get => _workingDuration;
        set { _workingDuration = value < TimeSpan.Zero ? TimeSpan.Zero : value; OnPropertyChanged(nameof(WorkingDuration)); }
    }
    /// <summary>Per-task status-icon slot; null resolves to <see cref="TaskCaptionSettings.StatusIconPlacement"/>.</summary>
    public TaskStatusIconPlacement? IconPlacementOverride
    {
        get => _iconPlacementOverride;
        set { _iconPlacementOverride = value; OnPropertyChanged(nameof(IconPlacementOverride)); }
    }

    /// <summary>Per-task status-icon scale; null resolves to <see cref="TaskCaptionSettings.StatusIconScale"/>.</summary>
    public float? IconScaleOverride
    {
        get => _iconScaleOverride;
        // Null is kept and means the caption default applies. Negative scales become 0, so -0.5 is
        // stored as 0.
        set { _iconScaleOverride = value is < 0f ? 0f : value; OnPropertyChanged(nameof(IconScaleOverride)); }
    }

    public TaskBarStyle? BarStyleOverride
    {
        get => _barStyleOverride;
        set { _barStyleOverride = value; OnPropertyChanged(nameof(BarStyleOverride)); }
    }

    public SKColor? BarColor
    {
        get => _barColor;
        set { _barColor = value; OnPropertyChanged(nameof(BarColor)); }
    }

    public SKColor? ProgressColor
    {
        get => _progressColor;
        set { _progressColor = value; OnPropertyChanged(nameof(ProgressColor)); }
    }

    public SKColor? AccentStripeColor
    {
        get => _accentStripeColor;
        set { _accentStripeColor = value; OnPropertyChanged(nameof(AccentStripeColor)); }
    }

    public BarFillMode? BarFillModeOverride
    {
        get => _barFillModeOverride;
        set { _barFillModeOverride = value; OnPropertyChanged(nameof(BarFillModeOverride)); }
    }

    /// <summary>Per-task caption configuration override; null uses bar-style defaults.</summary>
    public TaskCaptionSettings? CaptionOverride
    {
        get => _captionOverride;
        set { _captionOverride = value; OnPropertyChanged(nameof(CaptionOverride)); }
    }

    /// <summary>
    /// Per-task setup block that extends the visible bar before its start date.
    /// Negative spans are clamped to zero.
    /// </summary>
    public TimeSpan? PrepareDuration
    {
        get => _prepareDuration;
        set { _prepareDuration = value.HasValue && value.Value < TimeSpan.Zero ? TimeSpan.Zero : value; OnPropertyChanged(nameof(PrepareDuration)); }
    }

    /// <summary>Per-task cleanup block drawn after the visible end date.</summary>
    public TimeSpan? TeardownDuration
    {
        get => _teardownDuration;
        // Clamped the same way as PrepareDuration: null is kept and a negative span becomes zero.
        set { _teardownDuration = value.HasValue && value.Value < TimeSpan.Zero ? TimeSpan.Zero : value; OnPropertyChanged(nameof(TeardownDuration)); }
    }

    /// <summary>
    /// Active-work windows for a composed allocation, stored normalized. Null means the task is a
    /// continuous <see cref="StartDate"/>..<see cref="EndDate"/> span.
    /// </summary>
    public TaskSegmentWindows? SegmentWindows
    {
        get => _segmentWindows;
        set
        {
            // Normalize runs on every assignment, so the stored windows are always the normalized
            // form. The shifted copy is dropped because it was built from the old windows.
            _segmentWindows = value?.Normalize();
            _shiftedSegmentWindows = null;
            OnPropertyChanged(nameof(SegmentWindows));
        }
    }

    /// <summary>
    /// <see cref="SegmentWindows"/> shifted so that its envelope starts at <see cref="StartDate"/>.
    /// The shifted value is cached while <see cref="StartDate"/> is unchanged and invalidated by the
    /// <see cref="SegmentWindows"/> setter.
    /// </summary>
    public TaskSegmentWindows? EffectiveSegmentWindows
    {
        get
        {
            var windows = _segmentWindows;
            if (windows is null)
            {
                return null;
            }

            // The offset is how far StartDate sits from the windows' envelope. For example, an
            // envelope starting at 08:00 with StartDate at 10:30 gives an offset of 2h30, and
            // every window is shifted by 2h30. A zero offset returns the stored windows without
            // caching.
            var offset = StartDate - windows.EnvelopeStart;
            if (offset == TimeSpan.Zero)
            {
                return windows;
            }

            var cached = _shiftedSegmentWindows;
            // The StartDate setter does not clear this cache. A moved start simply fails the
            // anchor comparison, so a new shift is computed and replaces the cached one.
            if (cached is not null && _shiftedSegmentWindowsAnchor == StartDate)
            {
                return cached;
            }

            var shifted = windows.Shift(offset);
            _shiftedSegmentWindows = shifted;
            _shiftedSegmentWindowsAnchor = StartDate;
            return shifted;
        }
    }

    public void ApplySegmentWindows(TaskSegmentWindows windows)
    {
        ArgumentNullException.ThrowIfNull(windows);
        // Windows are normalized first, then StartDate is set before EndDate so the EndDate clamp
        // compares against the new start. The envelope becomes the task span, so
        // EffectiveSegmentWindows later sees a zero offset. Null input throws before any field
        // changes.
        var normalized = windows.Normalize();
        StartDate = normalized.EnvelopeStart;
        EndDate = normalized.EnvelopeEnd;
        SegmentWindows = normalized;
    }

    public string? CampaignId
    {
        get => _campaignId;
        set { _campaignId = value; OnPropertyChanged(nameof(CampaignId)); }
    }



    /// <summary>
    /// The setter replaces the list and clears the ID caches but raises no change notification.
    /// Editing the list in place with Add or Remove does not clear the caches, so they keep the old
    /// IDs until InvalidateResourceCache is called.
    /// </summary>
    public List<ResourceAllocation> ResourceAllocations {
        get => _resourceAllocations;
        set {
            _resourceAllocations = value;
            InvalidateResourceCache();
        }
    }

    /// <summary>
    /// 작업의 주 담당 리소스 — `ResourceAllocations[0]` 의 리소스 ID.
    /// 모델 캐시(<see cref="_assignedResourceIdsListCache"/>)의 첫 요소를 읽는다.
    /// </summary>
    [JsonIgnore]
    public int? PrimaryResourceId
    {
        get
        {
            // This reads the list cache, so the result follows allocation order. It is null when
            // there are no allocations.
            var ids = AssignedResourceIds;
            return ids.Count > 0 ? ids[0] : null;
        }
    }

    /// <summary>
    /// 할당된 리소스 ID 의 `HashSet` 캐시. ResourceAllocations 변경 시
    /// <see cref="InvalidateResourceCache"/> 로 무효화.
    /// </summary>
    [JsonIgnore]
    public HashSet<int> AssignedResourceIdSet =>
        _assignedResourceIdsSetCache ??= new HashSet<int>(ResourceAllocations.Select(a => a.ResourceId));

    /// <summary>
    /// 할당된 리소스 ID 의 List 캐시. ResourceAllocations 변경 시 <see cref="InvalidateResourceCache"/>.
    /// </summary>
    public List<int> AssignedResourceIds =>
        _assignedResourceIdsListCache ??= ResourceAllocations.Select(a => a.ResourceId).ToList();

    /// <summary>
    /// Both caches are rebuilt from ResourceAllocations on their next read. The list keeps
    /// allocation order and repeated resource IDs, while the set holds each ID once.
    /// </summary>
    public void InvalidateResourceCache()
    {
        _assignedResourceIdsSetCache = null;
        _assignedResourceIdsListCache = null;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Handlers run synchronously on the caller's thread, once per property name raised.
    /// </summary>
    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// 이 작업을 하나의 리소스에 할당합니다. 기존의 모든 할당을 제거합니다.
    /// </summary>
    /// <param name="resource">할당할 리소스</param>
    /// <param name="allocationPercentage">할당 비율 (기본값: 100%)</param>
    /// <param name="estimatedHours">예상 작업 시간 (기본값: 0)</param>
    public void AssignResource(Resource resource, double allocationPercentage = 100, double estimatedHours = 0)
    {
        // 기존 할당 모두 제거 (Resource.Allocations 측에도 동일하게 반영)
        foreach (var oldAllocation in ResourceAllocations) {
            // Each old allocation is removed from its Resource's Allocations list before the
            // task's list is cleared, so neither side keeps the replaced link. Allocations without
            // a Resource object are skipped.
            oldAllocation.Resource?.Allocations.Remove(oldAllocation);
        }
        ResourceAllocations.Clear();

        // 새 리소스 할당
        var existingAllocation = ResourceAllocations.FirstOrDefault(a => a.ResourceId == resource.Id);
        if (existingAllocation != null) {
            existingAllocation.AllocationPercentage = allocationPercentage;
            existingAllocation.EstimatedHours = estimatedHours;
        }
        else {
            // The new allocation references both the resource and this task and is added to both
            // lists. EstimatedHours falls back to EffortHours: estimatedHours 0 with EffortHours 8
            // stores 8, while estimatedHours 5 stores 5.
            var allocation = new ResourceAllocation {
                ResourceId = resource.Id,
                TaskId = this.Id,
                Resource = resource,
                Task = this,
                AllocationPercentage = allocationPercentage,
                EstimatedHours = estimatedHours > 0 ? estimatedHours : this.EffortHours
            };
            ResourceAllocations.Add(allocation);
            resource.Allocations.Add(allocation);
        }

        // Caches are cleared before notifying, so handlers that read AssignedResourceIds or
        // PrimaryResourceId see the new resource. The computed properties are raised by name
        // because they have no setters to do it.
        InvalidateResourceCache();
        OnPropertyChanged(nameof(ResourceAllocations));
        OnPropertyChanged(nameof(AssignedResourceIds));
        OnPropertyChanged(nameof(AssignedResources));
        OnPropertyChanged(nameof(TotalEstimatedHours));
        OnPropertyChanged(nameof(TotalActualHours));
    }

    /// <summary>
    /// 이 작업에서 특정 리소스의 할당을 제거합니다.
    /// </summary>
    /// <param name="resourceId">제거할 리소스의 ID</param>
    public void UnassignResource(int resourceId)
    {
        // Only the first allocation with this resource ID is removed, so a task holding two
        // allocations of the same resource keeps one. With no match, nothing changes and nothing
        // is raised.
        var allocation = ResourceAllocations.FirstOrDefault(a => a.ResourceId == resourceId);
        if (allocation != null)
        {
            ResourceAllocations.Remove(allocation);

            var r = allocation.Resource;
            // The back-link can be null, as for allocations made by Create, and then only the task
            // side changes.
            r?.Allocations.Remove(allocation);


            InvalidateResourceCache();
            OnPropertyChanged(nameof(ResourceAllocations));
            OnPropertyChanged(nameof(AssignedResourceIds));
            OnPropertyChanged(nameof(AssignedResources));
            OnPropertyChanged(nameof(TotalEstimatedHours));
            OnPropertyChanged(nameof(TotalActualHours));

        }
    }

    public GanttTask Clone()
    {
        // Copies every listed field including Id, IsSummary and HierarchyDepth, clones style and
        // caption overrides, and copies dependency IDs and records; SubTasks is not copied.
        // StartDate is assigned before EndDate because the reverse order would clamp an end
        // earlier than today against the default start of today.
        var clonedTask = new GanttTask
        {
            Id = this.Id,
            ParentId = this.ParentId,
            IsSummary = this.IsSummary,
            HierarchyDepth = this.HierarchyDepth,
            Name = this.Name,
            StartDate = this.StartDate,
            EndDate = this.EndDate,
            Progress = this.Progress,
            Priority = this.Priority,
            Description = this.Description,
            Status = this.Status,
            IsMilestone = this.IsMilestone,
            EffortHours = this.EffortHours,
            Mode = this.Mode,
            WorkingDuration = this.WorkingDuration,
            IconPlacementOverride = this.IconPlacementOverride,
            IconScaleOverride = this.IconScaleOverride,
            BarStyleOverride = this.BarStyleOverride?.Clone(),
            BarColor = this.BarColor,
            AccentStripeColor = this.AccentStripeColor,
            BarFillModeOverride = this.BarFillModeOverride,
            ProgressColor = this.ProgressColor,
            CaptionOverride = this.CaptionOverride?.Clone(),
            PrepareDuration = this.PrepareDuration,
            TeardownDuration = this.TeardownDuration,
            SplitGroupKey = this.SplitGroupKey,
            SegmentWindows = this.SegmentWindows,
            CampaignId = this.CampaignId,
            Dependencies = new List<int>(this.Dependencies),
            DependencyLinks = DependencyLinks.Select(d => d with { }).ToList()
        };

        // Clone resource allocations
        foreach (var allocation in this.ResourceAllocations)
        {
            // Cloned allocations point to the same Resource objects and name the clone as their
            // Task. Unlike in AssignResource and UpdateFrom, they are not added to those
            // Resource.Allocations lists.
            clonedTask.ResourceAllocations.Add(new ResourceAllocation
            {
                ResourceId = allocation.ResourceId,
                TaskId = clonedTask.Id,
                AllocationPercentage = allocation.AllocationPercentage,
                EstimatedHours = allocation.EstimatedHours,
                ActualHours = allocation.ActualHours,
                Resource = allocation.Resource,
                Task = clonedTask
            });
        }

        return clonedTask;
    }

    public void UpdateFrom(GanttTask source)
    {
        // This copies the same fields as Clone, except that Id, IsSummary and HierarchyDepth keep
        // this task's values. Each setter raises its own notification, and StartDate is again set
        // before EndDate so the end clamps against the new start.
        ParentId = source.ParentId;
        Name = source.Name;
        StartDate = source.StartDate;
        EndDate = source.EndDate;
        Progress = source.Progress;
        Priority = source.Priority;
        Description = source.Description;
        Status = source.Status;
        IsMilestone = source.IsMilestone;
        EffortHours = source.EffortHours;
        Mode = source.Mode;
        WorkingDuration = source.WorkingDuration;
        IconPlacementOverride = source.IconPlacementOverride;
        IconScaleOverride = source.IconScaleOverride;
        BarStyleOverride = source.BarStyleOverride?.Clone();
        BarColor = source.BarColor;
        AccentStripeColor = source.AccentStripeColor;
        BarFillModeOverride = source.BarFillModeOverride;
        ProgressColor = source.ProgressColor;
        CaptionOverride = source.CaptionOverride?.Clone();
        PrepareDuration = source.PrepareDuration;
        TeardownDuration = source.TeardownDuration;
        SplitGroupKey = source.SplitGroupKey;
        SegmentWindows = source.SegmentWindows;
        CampaignId = source.CampaignId;
        Dependencies = new List<int>(source.Dependencies);
        DependencyLinks = source.DependencyLinks.Select(d => d with { }).ToList();

        // Deep copy resource allocations
        foreach (var oldAllocation in ResourceAllocations)
        {
            oldAllocation.Resource?.Allocations.Remove(oldAllocation);
        }
        ResourceAllocations.Clear();
        foreach (var allocation in source.ResourceAllocations)
        {
            var newAllocation = new ResourceAllocation
            {
                ResourceId = allocation.ResourceId,
                TaskId = this.Id,
                AllocationPercentage = allocation.AllocationPercentage,
                EstimatedHours = allocation.EstimatedHours,
                ActualHours = allocation.ActualHours,
                Resource = allocation.Resource,
                Task = this
            };
            ResourceAllocations.Add(newAllocation);
            newAllocation.Resource?.Allocations.Add(newAllocation);
        }
        // The caches are cleared once, after the loop, because adding straight to the list
        // bypasses the ResourceAllocations setter.
        InvalidateResourceCache();
        OnPropertyChanged(nameof(ResourceAllocations));
        OnPropertyChanged(nameof(AssignedResourceIds));
        OnPropertyChanged(nameof(AssignedResources));
        OnPropertyChanged(nameof(TotalEstimatedHours));
        OnPropertyChanged(nameof(TotalActualHours));
    }

    /// <summary>
    /// 이 작업에 할당된 리소스들의 이름을 반환합니다.
    /// 여러 리소스가 있을 경우 쉼표로 구분해서 나열합니다.
    /// </summary>
    public string GetAssigneeNames()
    {
        // The null check is needed because the ResourceAllocations setter accepts null. One fixed
        // placeholder is returned when there are no allocations, and a different one when
        // allocations exist but none has a Resource object, as with tasks from Create. Names are
        // joined in allocation order.
        if (ResourceAllocations == null || ResourceAllocations.Count == 0)
        {
            return "할당 없음";
        }

        var resourceNames = ResourceAllocations
            .Where(a => a.Resource != null)
            .Select(a => a.Resource!.Name)
            .ToList();

        if (resourceNames.Count == 0)
        {
            return "리소스 없음";
        }

        return string.Join(", ", resourceNames);
    }

    /// <summary>
    /// 이 작업의 총 예상 시간을 반환합니다.
    /// </summary>
    public double GetTotalEstimatedHours()
    {
        // This sums EstimatedHours over every allocation, and GetTotalActualHours does the same
        // with ActualHours. Both return 0 for a null or empty list.
        if (ResourceAllocations == null || ResourceAllocations.Count == 0)
        {
            return 0;
        }

        return ResourceAllocations.Sum(a => a.EstimatedHours);
    }

    /// <summary>
    /// 이 작업의 총 실제 시간을 반환합니다.
    /// </summary>
    public double GetTotalActualHours()
    {
        if (ResourceAllocations == null || ResourceAllocations.Count == 0)
        {
            return 0;
        }

        return ResourceAllocations.Sum(a => a.ActualHours);
    }

    /// <summary>
    /// 할당된 리소스 이름들을 문자열로 반환합니다 (속성용).
    /// </summary>
    public string AssignedResources => GetAssigneeNames();

    /// <summary>
    /// 총 예상 시간 속성 (바인딩용).
    /// </summary>
    public double TotalEstimatedHours => GetTotalEstimatedHours();

    /// <summary>
    /// 총 실제 시간 속성 (바인딩용).
    /// </summary>
    public double TotalActualHours => GetTotalActualHours();

    /// <summary>
    /// 할당 상태를 문자열로 반환합니다 (예: "3명 (총 85%)").
    /// </summary>
    public string GetAllocationStatus()
    {
        if (ResourceAllocations.Count == 0)
        {
            return "할당 없음";
        }

        // Percentages are added as they are, so the total can exceed 100. The "0" format rounds,
        // so three allocations of 33.3 show as 100%.
        var totalPercentage = ResourceAllocations.Sum(a => a.AllocationPercentage);
        var resourceCount = ResourceAllocations.Count;

        return $"{resourceCount}명 (총 {totalPercentage:0}%)";
    }

    /// <summary>
    /// Builds a one-day, 8-hour task named from a fixed prefix and the id. An allocation is created
    /// only for a positive resourceId; null, 0 or negative gives an empty list. That allocation has
    /// no Resource object and is not added to any resource's list.
    /// </summary>
    public static GanttTask Create(int id, DateTime start, int? resourceId)
    {
        var task =  new GanttTask
        {
            Id = id,
            Name = $"{"작업"} {id}",
            StartDate = start,
            EndDate = start.AddDays(1),
            EffortHours = 8,
            ResourceAllocations = resourceId.HasValue && resourceId.Value > 0
                ? [new ResourceAllocation { ResourceId = resourceId.Value, TaskId = id, AllocationPercentage = 100 }]
                : []
        };
        return task;
    }

    public Resource? GetResource(List<Resource> resources)
    {
        // Only an allocation whose TaskId equals this task's current Id counts. The result is null
        // when none matches or when the given list has no resource with that ID.
        var resourceAllocation = this.ResourceAllocations.Find(r => r.TaskId == this.Id);
        if (resourceAllocation == null)
            return null;
        return resources.Find(r => r.Id == resourceAllocation.ResourceId);
    }

    // Gantt properties
    public List<GanttTask> SubTasks { get; set; } = new();
    /// <summary>
    /// The initializer guarantees an empty list for new tasks, so ResourceAllocations is non-null
    /// unless it is assigned null.
    /// </summary>
    private List<ResourceAllocation> _resourceAllocations = new();
    /// <summary>
    /// Dependencies and DependencyLinks are separate lists, and nothing in this class keeps them in
    /// step. Clone and UpdateFrom copy both.
    /// </summary>
    public List<int> Dependencies { get; set; } = new();

    /// <summary>
    /// Precedence relationships with relation type and time lag; id-based consumers
    /// use <see cref="Dependencies"/>.
    /// </summary>
    public List<TaskDependency> DependencyLinks { get; set; } = new();
}
