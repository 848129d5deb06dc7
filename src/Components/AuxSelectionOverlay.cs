/*
 * Caches each resource's hours for the selected tasks, rebuilding them only when the sync state's
 * selection version differs from the stored one. Call Sync before HoursFor or TooltipLine. Reset
 * makes the next Sync rebuild.
 */
using SyncGantt.Models;

namespace SyncGantt.Components;

/// <summary>
/// 선택된 태스크 기준 리소스별 시간을 캐시한다. 선택 버전이 바뀔 때만 다시 계산한다.
/// </summary>
internal sealed class AuxSelectionOverlay
{
    private Dictionary<int, double[]>? _hoursByResourceId;
    /// <summary>
    /// Starts at -1 so the first Sync rebuilds, unless SelectionVersion is also -1.
    /// </summary>
    private int _selectionVersion = -1;

    /// <summary>
    /// 선택 변경 시 캐시를 동기화한다. 선택 외 변경이면 캐시를 유지한다.
    /// </summary>
    public void Sync(ResourceHistogramData? data, AuxChartSyncState syncState)
    {
        if (_selectionVersion == syncState.SelectionVersion)
        {
            return;
        }

        _hoursByResourceId = data == null
            ? null
            : ResourceHistogramDataBuilder.BuildSelectionOverlay(
                data,
                syncState.SelectedTaskIds,
                syncState.CalendarFor);

        _selectionVersion = syncState.SelectionVersion;
    }

    public void Reset()
    {
        _hoursByResourceId = null;
        _selectionVersion = -1;
    }

    public double[]? HoursFor(ResourceHistogramRow row)
    {
        return _hoursByResourceId?.TryGetValue(row.Resource.Id, out double[]? hours) == true ? hours : null;
    }

    public static double SelectedHours(double[]? hours, int columnIndex, HistogramColumn column)
    {
        // Clamps to the column's allocated total. For example, 5.0 selected against 3.0 allocated
        // gives 3.0, and null hours give 0.
        return hours == null ? 0.0 : Math.Min(hours[columnIndex], column.TotalAllocatedHours);
    }

    public string TooltipLine(ResourceHistogramRow row, int columnIndex, HistogramColumn column)
    {
        double selected = SelectedHours(HoursFor(row), columnIndex, column);
        // Zero selected hours add no tooltip line.
        return selected > 0.0 ? $"\n선택 작업: {selected:F1}h" : string.Empty;
    }
}
