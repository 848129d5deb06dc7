/*
 * Computes per-resource workload metrics from a shared task list and writes them into named cells
 * of grid rows. SetTasks stores the list, and FillAllRows passes each Resource-bound row to
 * FillMetricCells, which does nothing until a list has been set.
 */
using SyncGantt.Models;

namespace SyncGantt.Controls;

/// <summary>
/// Resource-mode metric recalculation extracted from GanttGridViewControl.
/// Owns the metrics domain (the task collection + cell filling); depends only on
/// the grid row / cell model and pure LINQ — no back-reference to the host control.
/// </summary>
internal sealed class ResourceMetricsCalculator
{
    private IList<GanttTask>? _allTasks;

    public void SetTasks(IList<GanttTask>? allTasks)
    {
        _allTasks = allTasks;
    }

    public bool HasTasks => _allTasks != null;

    public void FillMetricCells(DataGridViewRow row, Resource resource)
    {
        if (_allTasks == null)
            return;

        var assignedTasks = _allTasks
            .Where(t => t.AssignedResourceIds.Contains(resource.Id))
            .ToList();

        var taskCount = assignedTasks.Count;
        // Estimated hours fall back to EffortHours when TotalEstimatedHours is zero or negative.
        var totalEstHours = assignedTasks.Sum(t => t.TotalEstimatedHours > 0 ? t.TotalEstimatedHours : t.EffortHours);
        var totalActualHours = assignedTasks.Sum(t => t.TotalActualHours);

        double utilization = 0;
        if (resource.Capacity > 0)
        {
            // Counts distinct calendar days covered by the assigned tasks, with both ends
            // included, so overlapping tasks count shared days once; Mon–Wed plus Tue–Thu gives 4
            // days.
            var allDates = assignedTasks.SelectMany(t =>
                Enumerable.Range(0, (t.EndDate.Date - t.StartDate.Date).Days + 1)
                    .Select(offset => t.StartDate.Date.AddDays(offset))
            ).Distinct().Count();
            if (allDates == 0) allDates = 1;
            var totalCapacityHours = resource.Capacity * allDates;
            // Example: capacity 8 over 4 days gives 32 capacity hours, and 40 estimated hours
            // yields 125%.
            utilization = totalCapacityHours > 0 ? totalEstHours / totalCapacityHours * 100 : 0;
        }

        row.Cells["TaskCount"].Value = taskCount;
        row.Cells["TotalEstimatedHours"].Value = totalEstHours;
        row.Cells["TotalActualHours"].Value = totalActualHours;
        row.Cells["UtilizationPercent"].Value = utilization;

        // Bands are below 50, 50 to under 100, 100 to under 120, and 120 or more, so 125% takes
        // the last label.
        string allocationStatus = utilization < 50 ? "여유"
            : utilization < 100 ? "적정"
            : utilization < 120 ? "과부하"
            : "심각";
        row.Cells["AllocationStatus"].Value = allocationStatus;
    }

    public void FillAllRows(DataGridView dataGridView)
    {
        foreach (DataGridViewRow row in dataGridView.Rows)
        {
            // Rows without a bound Resource are skipped.
            if (row.DataBoundItem is Resource resource)
                FillMetricCells(row, resource);
        }
    }
}
