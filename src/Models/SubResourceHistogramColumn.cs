using SkiaSharp;
using System;

namespace SyncGantt.Models;

/// <summary>
/// 副資源ヒストグラムの1列のデータ構造。
/// </summary>
public sealed class SubResourceHistogramColumn : IAuxChartColumn
{
  /// <summary>期間の開始日</summary>
  public DateTime PeriodStart { get; set; }

  /// <summary>期間の終了日</summary>
  public DateTime PeriodEnd { get; set; }

  /// <summary>その期間でのピーク使用量</summary>
  public double PeakUsage { get; set; }

  /// <summary>ピーク使用量が能力を超えているか</summary>
  public bool IsOverloaded { get; set; }
}
