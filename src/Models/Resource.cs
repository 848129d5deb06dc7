using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Serialization;


namespace SyncGantt.Models;

/// <summary>Class representing a resource (team member, equipment, etc.)</summary>
public sealed class Resource : INotifyPropertyChanged, IExtraValues
{
    /// <summary>
    /// The defaults are 8 hours of capacity, a quantity of 1, an active resource, the "DEFAULT"
    /// calendar, and a one-day span starting today.
    /// </summary>
    private string _name = string.Empty;
    private string _code = string.Empty;
    private string _divisionCode = string.Empty;
    private string _divisionName = string.Empty;
    private string _email = string.Empty;
    private string _department = string.Empty;
    private string _calendarId = "DEFAULT";
    private double _capacity = 8;
    private decimal _costPerHour;
    private bool _isActive = true;
    private DateTime _startDate = DateTime.Today;
    private DateTime _endDate = DateTime.Today.AddDays(1);
    private int _quantity = 1;
    private int _displayOrder;
    private Dictionary<string, string>? _extras;

    /// <summary>자원의 식별자.</summary>
    public int Id { get; set; }
    /// <summary>Resource name</summary>
    public string Name
    {
        get => _name;
        set { _name = value; OnPropertyChanged(nameof(Name)); }
    }
    /// <summary>Resource code</summary>
    public string Code
    {
        get => _code;
        set { _code = value; OnPropertyChanged(nameof(Code)); }
    }
    /// <summary>Management group code (e.g., production team·tool class·equipment class code). Default value is empty string.</summary>
    public string DivisionCode
    {
        get => _divisionCode;
        set { _divisionCode = value; OnPropertyChanged(nameof(DivisionCode)); }
    }
    /// <summary>Management group name. Default value is empty string.</summary>
    public string DivisionName
    {
        get => _divisionName;
        set { _divisionName = value; OnPropertyChanged(nameof(DivisionName)); }
    }
    /// <summary>Contact email</summary>
    public string Email
    {
        get => _email;
        set { _email = value; OnPropertyChanged(nameof(Email)); }
    }
    /// <summary>Department name</summary>
    public string Department
    {
        get => _department;
        set { _department = value; OnPropertyChanged(nameof(Department)); }
    }
    /// <summary>Reference work calendar identifier. The default value is "DEFAULT".</summary>
    public string CalendarId
    {
        get => _calendarId;
        set { _calendarId = value; OnPropertyChanged(nameof(CalendarId)); }
    }
    /// <summary>Daily Designed Capacity (hours)</summary>
    public double Capacity
    {
        get => _capacity;
        // A negative capacity is stored as 0. Math.Max returns NaN for a NaN input, so NaN is
        // stored as NaN.
        set { _capacity = Math.Max(0, value); OnPropertyChanged(nameof(Capacity)); }
    }
    /// <summary>Hourly rate (currency units per hour)</summary>
    public decimal CostPerHour
    {
        get => _costPerHour;
        set { _costPerHour = Math.Max(0, value); OnPropertyChanged(nameof(CostPerHour)); }
    }
    /// <summary>
    /// Is the resource active?
    /// </summary>
    public bool IsActive
    {
        get => _isActive;
        set { _isActive = value; OnPropertyChanged(nameof(IsActive)); }
    }
    /// <summary>
    /// Number of resources (default value is 1)
    /// </summary>
    public int Quantity
    {
        get => _quantity;
        // A negative quantity is stored as 0. Zero is allowed.
        set { _quantity = Math.Max(0, value); OnPropertyChanged(nameof(Quantity)); }
    }
    /// <summary>
    /// Display order (lower number first)
    /// </summary>
    public int DisplayOrder
    {
        get => _displayOrder;
        set { _displayOrder = value; OnPropertyChanged(nameof(DisplayOrder)); }
    }

    /// <summary>
    /// 추가 값. 키 → 값이며 키는 대소문자를 구분하지 않는다.
    /// 설정된 값이 없으면 빈 사전을 돌려준다.
    /// </summary>
    [JsonInclude]
    public IReadOnlyDictionary<string, string> Extras
    {
        get => _extras ?? EmptyExtras;
        // Set only when a file is read; the keys stay case-insensitive as SetExtra keeps them.
        private set => _extras = value.Count == 0 ? null : value.ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// One shared, read-only empty instance is returned while no extras are set. This means reading
    /// extras never allocates.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> EmptyExtras
        = new Dictionary<string, string>(0, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// 추가 값을 설정/변경/삭제합니다. <paramref name="value"/>가 null·빈문자열이면 삭제입니다.
    /// </summary>
    public void SetExtra(string key, string? value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);

        if (string.IsNullOrEmpty(value))
        {
            // If removal finds nothing, including when the dictionary has never been created, the
            // method returns without raising an event.
            if (_extras?.Remove(key) != true)
            {
                return;
            }
        }
        else
        {
            // The dictionary is only created when the first non-empty value is written. Keys are
            // matched without regard to case.
            _extras ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (_extras.TryGetValue(key, out string? current) && current == value)
            {
                return; // 값 변경 없음
            }

            _extras[key] = value;
        }

        // The event is raised with the extra's key as the property name, not "Extras". Listeners
        // must recognize the key names themselves.
        OnPropertyChanged(key);
    }
    /// <summary>Allocation start time</summary>
    public DateTime StartDate
    {
        get => _startDate;
        set { _startDate = value; OnPropertyChanged(nameof(StartDate)); }
    }
    /// <summary>Resource allocation end time</summary>
    public DateTime EndDate
    {
        get => _endDate;
        set { _endDate = value; OnPropertyChanged(nameof(EndDate)); }
    }
    /// <summary>
    /// 이 자원의 작업 할당 목록.
    /// </summary>
    [JsonIgnore]
    public List<ResourceAllocation> Allocations { get; set; } = new();

    /// <summary>속성 변경 알림 이벤트</summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged(string propertyName) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Calculate total allocation time in hours for the specified date.
    /// </summary>
    public double GetTotalAllocatedHours(DateTime date)
    {
        // Both ends of the task are compared by calendar date, inclusive. A task that runs Mon–Wed
        // counts on Mon, Tue and Wed, whatever the time of day.
        return Allocations
            .Where(a => a.Task != null && a.Task.StartDate.Date <= date.Date && a.Task.EndDate.Date >= date.Date)
            .Sum(a => a.GetDailyAllocatedHours());
    }

    /// <summary>
    /// Calculate the available resource ratio for the specified date.
    /// 0.0 = full time allocation, 1.0 = complete vacancy
    /// </summary>
    public double GetAvailability(DateTime date)
    {
        double allocated = GetTotalAllocatedHours(date);
        // The negated comparison also catches NaN. A zero capacity then reports no availability
        // instead of dividing by zero.
        if (!(Capacity > 0)) return 0; // 용량이 없으면 가용 없음
        // The ratio is floored at 0 when the resource is overloaded. For example, capacity 8 with
        // 6 hours allocated gives 0.25.
        return Math.Max(0, (Capacity - allocated) / Capacity);
    }

    /// <summary>
    /// 지정한 날짜의 할당 시간이 용량을 넘는지 여부.
    /// </summary>
    public bool IsOverloaded(DateTime date)
    {
        // A resource with zero capacity counts as overloaded as soon as any hours are allocated.
        return GetTotalAllocatedHours(date) > Capacity;
    }
}
