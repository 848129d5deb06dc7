using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;


namespace SyncGantt.Models;

/// <summary>
/// 차트에서 잠시 빼 둔 '보관' 상태의 작업. 되돌릴 때 원래 위치·의존 링크·자원 할당을 복원하기 위한 스냅샷을 담는다.
/// </summary>
public sealed class ParkedTask
{
    /// <summary>원래 위치를 알 수 없을 때 쓰는 값.</summary>
    public const int UnknownIndex = -1;

    /// <summary>보관된 작업.</summary>
    public GanttTask Task { get; init; } = null!;

    /// <summary>보관한 시각.</summary>
    public DateTime ParkedAt { get; init; } = DateTime.Now;

    /// <summary>
    /// 보관 전 목록에서의 위치. 알 수 없으면 <see cref="UnknownIndex"/>.
    /// </summary>
    [JsonIgnore]
    public int OriginalIndex { get; init; } = UnknownIndex;

    /// <summary>보관 전 이 작업으로 들어오던 의존 링크.</summary>
    public List<TaskDependency> OriginalIncomingLinks { get; init; } = new();

    /// <summary>보관 전 이 작업에서 나가던 의존 링크.</summary>
    public List<TaskDependency> OriginalOutgoingLinks { get; init; } = new();

    /// <summary>보관 전 이 작업의 자원 할당.</summary>
    public List<ResourceAllocation> OriginalAllocations { get; init; } = new();
}
