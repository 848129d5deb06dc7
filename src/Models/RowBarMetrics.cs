/*
 * Groups a row's bar height, bar margin and milestone size as one immutable value.
 */
namespace SyncGantt.Models;

internal readonly record struct RowBarMetrics(int BarHeight, int BarMargin, float MilestoneSize);
