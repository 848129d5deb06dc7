using System;
using System.Collections.Generic;


namespace SyncGantt.Models;

/// <summary>
/// 자원 행별 용량 히스토그램 차트의 데이터.
/// </summary>
public sealed class ResourceHistogramData
{
    /// <summary>
    /// 팀 전체 용량.
    /// </summary>
    public double TeamCapacity { get; set; }

    /// <summary>
    /// Rows stack on the chart panel in list order.
    /// </summary>
    public List<ResourceHistogramRow> ResourceRows { get; set; } = new List<ResourceHistogramRow>();
}

/// <summary>차트 패널에 쌓는 자원 행 하나.</summary>
public sealed class ResourceHistogramRow
{
    public Resource Resource { get; set; } = default!;

    public List<HistogramColumn> Columns { get; set; } = new List<HistogramColumn>();

    /// <summary>이 행의 최대 할당량.</summary>
    public double MaxAllocated { get; set; }
    /// <summary>
    /// The upper limit of this row's Y axis. It is stored independently of MaxAllocated and is not
    /// derived from it here.
    /// </summary>
    public double YAxisMax { get; set; }
}

/// <summary>
/// 자원 히스토그램의 막대 하나. <see cref="PeriodStart"/> 이상 <see cref="PeriodEnd"/> 미만 구간의 할당 시간과 용량을 담는다.
/// </summary>
public sealed class HistogramColumn : IAuxChartColumn
{
    /// <summary>
    /// 구간의 시작 시간(포함). <see cref="PeriodEnd"/>와 반개방 구간을 이룬다.
    /// </summary>
    public DateTime PeriodStart { get; set; }
    /// <summary>
    /// The end of the period, excluded from the column. The next column can start at exactly this
    /// time without the two overlapping.
    /// </summary>
    public DateTime PeriodEnd { get; set; }

    /// <summary>
    /// 구간에 할당된 작업 시간의 합.
    /// </summary>
    public double TotalAllocatedHours { get; set; }

    /// <summary>
    /// 구간의 용량.
    /// </summary>
    public double Capacity { get; set; }

    /// <summary>할당량이 용량을 넘는지 여부.</summary>
    public bool IsOverloaded { get; set; }

    /// <summary>
    /// 구간 안에서 실제로 점유된 연속 시간 구간들.
    /// </summary>
    public List<(DateTime Start, DateTime End)> OccupiedRuns { get; set; }
}
