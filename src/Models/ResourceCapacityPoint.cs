using System;


namespace SyncGantt.Models;

/// <summary>
/// 자원 용량 차트의 한 점. 시점별 자원 용량을 평면 시계열로 넘기기 위한 DTO.
/// </summary>
public sealed class ResourceCapacityPoint
{
    /// <summary>자원 식별자(<see cref="Resource.Id"/>).</summary>
    public int ResourceId { get; set; }

    /// <summary>이 점의 시작 시각.</summary>
    public DateTime Time { get; set; }

    /// <summary>해당 시점의 용량.</summary>
    public double Capacity { get; set; }
}
