using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// 한 행(자원) 안의 겹침을 순차 밀기로 정리한다.
/// 자원에 배정된 두 작업이 같은 시간대를 차지하지 못하도록, 한 행에서만 왼쪽부터 한 번씩 밀어낸다.
/// </summary>
internal sealed class RowOverlapResolver : IRowOverlapResolver
{
    /// <summary>
    /// 최대 반복 횟수.
    /// 반복은 다른 행과의 연쇄 밀림(A를 밀어 B가 C와 겹치는 경우)을 수렴시키기 위해 유지한다.
    /// </summary>
    internal const int MaxPasses = 8;

    private readonly ISchedulingService _schedulingService;

    public RowOverlapResolver(ISchedulingService schedulingService)
    {
        _schedulingService = schedulingService;
    }

    public IReadOnlyList<GanttTask> ResolveAll(
        IEnumerable<GanttTask> tasks,
        Func<GanttTask, IWorkCalendarService> calendarResolver)
    {
        ArgumentNullException.ThrowIfNull(tasks);
        ArgumentNullException.ThrowIfNull(calendarResolver);

        var taskList = tasks.ToList();
        // Zero or one task cannot overlap, so nothing moves.
        if (taskList.Count <= 1) return Array.Empty<GanttTask>();

        var rows = GroupByResource(taskList);
        if (rows.Count == 0) return Array.Empty<GanttTask>();

        // The start of every task is recorded before any pushes, so the result lists only tasks
        // whose start really changed. Ids must be unique, or ToDictionary throws.
        var originalStarts = taskList.ToDictionary(t => t.Id, t => t.StartDate);

        // 일정의 원천은 StartDate이고 EndDate는 따라오는 필드라,
        // 비교·밀기는 모두 StartDate 기준으로 한다
        for (int pass = 0; pass < MaxPasses; pass++)
        {
            bool changed = false;
            foreach (var row in rows.Values)
            {
                changed |= ResolveRow(row, calendarResolver);
            }

            // The loop ends early once a full pass over all rows moves nothing. After MaxPasses it
            // stops even if overlaps remain.
            if (!changed) break;
        }

        return taskList
            .Where(t => t.StartDate != originalStarts[t.Id])
            .ToList();
    }

    private static Dictionary<int, List<GanttTask>> GroupByResource(List<GanttTask> tasks)
    {
        var rows = new Dictionary<int, List<GanttTask>>();
        foreach (var task in tasks)
        {
            // 캐시된 자원 배정을 버리고 현재 값으로 행 멤버십을 만든다.
            task.InvalidateResourceCache();
            // A task assigned to several resources joins several rows, so pushing it in one row
            // can create an overlap in another row; the extra passes exist for that.
            foreach (int resourceId in task.AssignedResourceIdSet)
            {
                if (!rows.TryGetValue(resourceId, out var row))
                {
                    rows[resourceId] = row = new List<GanttTask>();
                }
                row.Add(task);
            }
        }

        return rows;
    }

    /// <summary>하나를 밀었으면 true</summary>
    private bool ResolveRow(List<GanttTask> row, Func<GanttTask, IWorkCalendarService> calendarResolver)
    {
        if (row.Count <= 1) return false;

        // 같은 시작이면 요약 작업을 앞에 둔다
        row.Sort((a, b) =>
        {
            int byStart = a.StartDate.CompareTo(b.StartDate);
            // Summary tasks come first on a tie, so they can set rowEnd before a detail task with
            // the same start is checked.
            return byStart != 0 ? byStart : b.IsSummary.CompareTo(a.IsSummary);
        });

        bool changed = false;
        // rowEnd is the latest end seen so far, not the previous task's end, so a long task
        // shadows every task after it.
        DateTime rowEnd = DateTime.MinValue;

        foreach (var task in row)
        {
            // A summary is skipped entirely, so it never raises rowEnd either; detail tasks are
            // pushed only against other detail tasks.
            if (task.IsSummary) continue; // 요약 작업은 밀지 않는다

            if (task.StartDate < rowEnd)
            {
                var calendar = calendarResolver(task);
                var duration = task.EndDate - task.StartDate;
                var newStart = calendar.MoveToNextWorking(rowEnd, TimeSpan.Zero);

                task.StartDate = newStart;
                // The duration is carried over first; Recalculate then snaps the start and
                // rebuilds the end from the calendar.
                task.EndDate = newStart + duration;
                _schedulingService.Recalculate(task, calendar);
                changed = true;
            }

            if (task.EndDate > rowEnd)
            {
                rowEnd = task.EndDate;
            }
        }

        return changed;
    }
}
