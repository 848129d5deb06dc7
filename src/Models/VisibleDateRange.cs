using System;

namespace SyncGantt.Models;

/// <summary>
/// 可见日期范围，使用 record 类型方便结构体式操作
/// </summary>
public readonly record struct VisibleDateRange(DateTime Start, DateTime End);
