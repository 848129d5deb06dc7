using SyncGantt;
using SyncGantt.Models;
using System;


namespace SyncGantt.Models;

/// <summary>
/// 재고 추이 차트의 한 점. 시점별 아이템 수량을 평면 시계열로 넘기기 위한 DTO.
/// 차트가 아이템별로 점을 모아 선 그래프로 그리므로, 호출자는 시점당 행 하나와 수량 하나만 제공하면 된다.
/// </summary>
public sealed class InventoryTrendPoint
{
    /// <summary>시점, 반개방 구간 [Time, Time + LineInterval).</summary>
    public DateTime Time { get; set; }

    /// <summary>아이템 식별자. 값의 레이블로 쓰인다.</summary>
    public string ItemCode { get; set; } = string.Empty;

    /// <summary>해당 시점의 재고 수량.</summary>
    public double Quantity { get; set; }
}
