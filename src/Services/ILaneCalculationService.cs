using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Lays resource rows out in lanes so that overlapping tasks of one row stack.
/// </summary>
public interface ILaneCalculationService
{
    List<RowLayoutInfo> CalculateRowLayouts(
        IList<Resource> resources,
        Dictionary<int, List<GanttTask>> resourceTasks,
        int baseRowHeight,
        ISet<int>? alwaysLanedResourceIds = null,
        IReadOnlyList<RowLayoutInfo>? previousLayouts = null);

    int GetTotalContentHeight(List<RowLayoutInfo> rowLayouts);
}
