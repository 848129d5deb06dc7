/*
 * Links one resource to one task with a percentage, estimated hours and actual hours, raising
 * PropertyChanged on every setter, and derives daily load, completion and schedule lag from them.
 * Assigning Resource or Task also copies that object's Id into ResourceId or TaskId; assigning
 * null leaves the previous id in place. The daily figure needs both links set, the schedule check
 * only Task.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace SyncGantt.Models;

/// <summary>
/// 작업에 대한 자원 할당. 할당률과 예상·실제 시간으로 일별 할당 시간과 진행 상태를 계산한다.
/// </summary>
public sealed class ResourceAllocation : INotifyPropertyChanged
{
    private int _resourceId;
    private int _taskId;
    private double _allocationPercentage = 100;
    private double _estimatedHours;
    private double _actualHours;
    private Resource? _resource;
    private GanttTask? _task;

    /// <summary>할당 식별자.</summary>
    public int Id { get; set; }

    /// <summary>할당된 자원의 식별자.</summary>
    public int ResourceId
    {
        get => _resourceId;
        set
        {
            _resourceId = value;
            OnPropertyChanged(nameof(ResourceId));
        }
    }

    /// <summary>할당된 작업의 식별자.</summary>
    public int TaskId
    {
        get => _taskId;
        set
        {
            _taskId = value;
            OnPropertyChanged(nameof(TaskId));
        }
    }

    /// <summary>할당률 (0 ~ 100)</summary>
    public double AllocationPercentage
    {
        get => _allocationPercentage;
        set
        {
            // Clamps to 0..100, so 150 becomes 100 and -5 becomes 0.
            _allocationPercentage = Math.Max(0, Math.Min(100, value));
            OnPropertyChanged(nameof(AllocationPercentage));
        }
    }

    /// <summary>예상 작업 시간.</summary>
    public double EstimatedHours
    {
        get => _estimatedHours;
        set
        {
            _estimatedHours = Math.Max(0, value);
            OnPropertyChanged(nameof(EstimatedHours));
        }
    }

    /// <summary>실제 작업 시간.</summary>
    public double ActualHours
    {
        get => _actualHours;
        set
        {
            _actualHours = Math.Max(0, value);
            OnPropertyChanged(nameof(ActualHours));
        }
    }

    /// <summary>할당된 자원.</summary>
    [JsonIgnore]
    public Resource? Resource
    {
        get => _resource;
        set
        {
            _resource = value;
            if (value != null) ResourceId = value.Id;
            OnPropertyChanged(nameof(Resource));
        }
    }

    /// <summary>할당된 작업.</summary>
    [JsonIgnore]
    public GanttTask? Task
    {
        get => _task;
        set
        {
            _task = value;
            if (value != null) TaskId = value.Id;
            OnPropertyChanged(nameof(Task));
        }
    }

    /// <summary>Property change notification event</summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged(string propertyName)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// 작업 기간 중 하루에 할당되는 시간을 계산합니다.
    /// </summary>
    public double GetDailyAllocatedHours()
    {
        if (Task == null || Resource == null) return 0;
        // Counts days inclusively, so a task from the 1st to the 3rd at the same time of day spans
        // 3 days. The day's share of EstimatedHours is capped by capacity times the percentage: 30
        // hours over 3 days at 50% of an 8-hour capacity gives min(4, 10) = 4.
        var totalDays = (Task.EndDate - Task.StartDate).TotalDays + 1;
        if (totalDays <= 0) return 0;
        return Math.Min(Resource.Capacity * (AllocationPercentage / 100), EstimatedHours / totalDays);
    }

    /// <summary>
    /// 완료율(%)을 계산합니다.
    /// </summary>
    public double GetCompletionRate()
    {
        // The negated test also returns 0 when EstimatedHours is NaN; actual hours beyond the
        // estimate are capped at 100.
        if (!(EstimatedHours > 0)) return 0;
        return Math.Min(100, (ActualHours / EstimatedHours) * 100);
    }

    /// <summary>
    /// Whether the actual completion rate is below the schedule.
    /// </summary>
    public bool IsBehindSchedule()
    {
        if (Task == null) return false;
        var expectedProgress = GetExpectedProgress();
        return Task.Progress < expectedProgress;
    }

    private double GetExpectedProgress()
    {
        if (Task == null) return 0;
        // Uses the exclusive span, unlike the daily figure, so a task ending at its start is
        // expected at 100. Before the start it is 0, after the end 100, otherwise linear: 2 of 4
        // days elapsed gives 50.
        var totalDays = (Task.EndDate - Task.StartDate).TotalDays;
        if (totalDays <= 0) return 100;
        var elapsed = (DateTime.Now - Task.StartDate).TotalDays;
        if (elapsed <= 0) return 0;
        if (elapsed >= totalDays) return 100;
        return (elapsed / totalDays) * 100;
    }
}
