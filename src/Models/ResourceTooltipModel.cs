namespace SyncGantt.Models;

/// <summary>
/// 자원 tooltip에 표시할 필드 타입입니다.
/// </summary>
public enum ResourceTooltipField
{
    Code,
    Name,
    DivisionCode,
    DivisionName,
    Department,            // 부서
    Email,                 // 이메일
    CalendarId,            // 캘린더
    Capacity,              // 용량 (실수)
    StartDate,             // 시작일
    EndDate,               // 종료일
    IsActive,              // 활성 (비어있거나 true → 활성, false → 비활성)
}

/// <summary>
/// 자원 막대 hover 시 표시되는 tooltip 설정.
/// 기본값은 자원코드 / 자원명 / 부서코드 / 부서명 4줄.
/// </summary>
public sealed class ResourceTooltipSettings
{
    /// <summary>tooltip 표시 여부. false로 두면 hover 시에도 tooltip이 표시되지 않습니다.</summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Replacing this list replaces the whole tooltip content; the defaults exist only through
    /// Default, so an empty list shows no lines.
    /// </summary>
    public List<ResourceTooltipItem> Items { get; set; } = new();

    /// <summary>
    /// Returns a new instance on every read, so callers can mutate the result without affecting
    /// other users of the default.
    /// </summary>
    public static ResourceTooltipSettings Default => new()
    {
        Enabled = true,
        Items = new()
        {
            new() { FormatTemplate = "자원코드: {Code}",        Order = 0 },
            new() { FormatTemplate = "자원명: {Name}",          Order = 1 },
            new() { FormatTemplate = "부서코드: {DivisionCode}", Order = 2 },
            new() { FormatTemplate = "부서명: {DivisionName}",   Order = 3 },
        }
    };

    /// <summary>
    /// Fields without a case fall back to the enum member name, so adding a field without a label
    /// still yields readable text.
    /// </summary>
    public static string GetDefaultLabel(ResourceTooltipField field) => field switch
    {
        ResourceTooltipField.Code => "자원코드",
        ResourceTooltipField.Name => "자원명",
        ResourceTooltipField.DivisionCode => "부서코드",
        ResourceTooltipField.DivisionName => "부서명",
        ResourceTooltipField.Department => "부서",
        ResourceTooltipField.Email => "이메일",
        ResourceTooltipField.CalendarId => "캘린더",
        ResourceTooltipField.Capacity => "용량",
        ResourceTooltipField.StartDate => "시작일",
        ResourceTooltipField.EndDate => "종료일",
        ResourceTooltipField.IsActive => "활성",
        _ => field.ToString(),
    };

    /// <summary>
    /// Items are cloned one by one so that editing the copy's items never changes the source
    /// settings.
    /// </summary>
    public ResourceTooltipSettings Clone() => new()
    {
        Enabled = Enabled,
        Items = Items.Select(i => i.Clone()).ToList(),
    };
}
