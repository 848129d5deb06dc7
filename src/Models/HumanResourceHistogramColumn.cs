using SkiaSharp;
using System;

namespace SyncGantt.Models;

/// <summary>
/// 人事リソースヒストグラムの1列のデータ構造。
/// </summary>
public sealed class HumanResourceHistogramColumn : IAuxChartColumn
{
  /// <summary>期間の開始日</summary>
  public DateTime PeriodStart { get; set; }

  /// <summary>期間の終了日</summary>
  public DateTime PeriodEnd { get; set; }

  /// <summary>その期間でのピーク人数</summary>
  public double PeakUsage { get; set; }

  /// <summary>人員能力</summary>
  public double Capacity { get; set; }

  /// <summary>過負荷かどうか</summary>
  public bool IsOverloaded { get; set; }
}
