namespace SyncGantt.Models;

/// <summary>
/// 보조자원 히스토그램 전체 데이터.
/// </summary>
public sealed class SubResourceHistogramData
{
    /// <summary>
    /// One maximum shared by all rows lets their bar heights be compared on the same scale.
    /// </summary>
    public double SharedYAxisMax { get; set; }
    public List<SubResourceHistogramRow> Rows { get; set; } = new();
}

/// <summary>
/// 개별 보조자원 히스토그램 행.
/// </summary>
public sealed class SubResourceHistogramRow
{
    /// <summary>
    /// Set to null-forgiving; every row must be given a sub-resource before it is read.
    /// </summary>
    public SubResource SubResource { get; set; } = null!;
    public List<AuxStepSegment> Segments { get; set; } = new();
    public double MaxUsage { get; set; }
    /// <summary>
    /// Index into a palette chosen by the renderer, not a color itself.
    /// </summary>
    public int ColorIndex { get; set; }
    /// <summary>범례 숨김 여부. true이면 막대 그리기는 하되 범례 아이콘·항목은 미표시합니다.</summary>
    public bool IsLegendHidden { get; set; }
}

/// <summary>
/// One usage sample; rows are matched to sub-resources by code.
/// </summary>
public sealed class SubResourceUsagePoint
{
    public DateTime Time { get; set; }
    public string SubResourceCode { get; set; } = string.Empty;
    public double Quantity { get; set; }
}
