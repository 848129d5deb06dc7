namespace SyncGantt.Models.Events;

/// <summary>
/// 캘린더 변경 완료 후 발생.
/// ResourceSpecific인 경우 <see cref="ResourceId"/>가 채워집니다.
/// </summary>
public sealed class CalendarChangedEventArgs : EventArgs
{
    public required CalendarChangeKind Kind { get; init; }
    /// <summary>대상 Calendar.Id.</summary>
    public required string CalendarId { get; init; }
    /// <summary>Kind가 ResourceSpecific일 때의 대상 자원 Id. Shared면 null.</summary>
    public int? ResourceId { get; init; }
}
