namespace SyncGantt.Models;

/// <summary>
/// S-Curve 한 포인트(날짜별 계획/실적 진척률).
/// </summary>
public sealed class SCurvePoint
{
    /// <summary>
    /// One point per date; planned and actual values share that date.
    /// </summary>
    public DateTime Date { get; set; }
    public double PlannedPercent { get; set; }
    public double ActualPercent { get; set; }
}

/// <summary>
/// S-Curve 데이터 묶음(포인트 시퀀스 + 총 공수 + 프로젝트 기간).
/// </summary>
public sealed class SCurveData
{
    /// <summary>
    /// Points are read in list order, so they should be kept sorted by date for the curve to draw
    /// left to right.
    /// </summary>
    public List<SCurvePoint> Points { get; set; } = new();
    public double TotalEffortHours { get; set; }
    /// <summary>
    /// Start and end bound the chart's time range independently of the first and last point.
    /// </summary>
    public DateTime ProjectStart { get; set; }
    public DateTime ProjectEnd { get; set; }
}
