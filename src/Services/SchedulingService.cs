using SyncGantt.Models;

namespace SyncGantt.Services
{
    /// <summary>
    /// 시작일·종료일·소요시간·공수 갱신.
    /// 스케줄링 방식에 따라 시작일을 근무 시간에 맞추고 종료일과 소요시간 또는 공수를 다시 계산하며,
    /// 같은 자원의 작업 겹침을 밀어내거나 검사한다.
    /// </summary>
    public class SchedulingService : ISchedulingService
    {
        public void Recalculate(GanttTask task, IWorkCalendarService calendarService)
        {
            if (task == null) return;

            // 수동(Manual) 방식은 기간과 공수를 직접 입력하므로 일정 재계산이 일어나지 않습니다
            if (task.Mode == SchedulingMode.Manual) return;

            // A zero duration marks a milestone, and its end collapses to the snapped start.
            var duration = task.Duration;
            bool isMilestone = duration == TimeSpan.Zero;
            var start = calendarService.IsWorking(task.StartDate)
                ? task.StartDate
                : calendarService.SnapToNextWorking(task.StartDate);
            task.StartDate = start;

            if (isMilestone) 
            { 
                task.EndDate = start; 
                return; 
            }

            if (task.Mode == SchedulingMode.EffortBased)
            {
                var end = TaskScheduleCalculator.ComputeEndDate(task.Mode, start, duration, task.EffortHours, task.WorkingDuration, calendarService);
                task.EndDate = end;
                task.WorkingDuration = calendarService.GetWorkingDuration(start, end);
            }
            else
            {
                var end = TaskScheduleCalculator.ComputeEndDate(task.Mode, start, duration, task.EffortHours, task.WorkingDuration, calendarService);
                task.EndDate = end;
                // In duration mode, effort is derived from the working span, the reverse of the
                // effort-based branch.
                task.EffortHours = calendarService.GetEffortHoursBetween(start, end);
            }
        }

        public void ChainMove(GanttTask movedTask, IList<GanttTask> resourceTasks, Func<GanttTask, IWorkCalendarService> calendarResolver)
        {
            // As in RowOverlapResolver, summaries are neither pushed nor raise the row end (they span their children).
            var chain = resourceTasks.Where(t => !t.IsSummary).ToList();
            // The moved task is added if missing so it takes part in the sort; membership is
            // judged by Id.
            if (!chain.Any(t => t.Id == movedTask.Id))
            {
                chain.Add(movedTask);
            }

            if (chain.Count <= 1)
                return;

            chain.Sort((a, b) => a.StartDate.CompareTo(b.StartDate));

            DateTime prevEnd = DateTime.MinValue;
            foreach (var task in chain)
            {
                if (task.StartDate < prevEnd)
                {
                    var calendarService = calendarResolver(task);
                    var duration = task.Duration;
                    task.StartDate = calendarService.MoveToNextWorking(prevEnd, TimeSpan.Zero);
                    // As in RowOverlapResolver, the end moves with the start, so a Manual task keeps
                    // its length.
                    task.EndDate = task.StartDate + duration;
                    Recalculate(task, calendarService); 
                }

                if (task.EndDate > prevEnd)
                {
                    prevEnd = task.EndDate;
                }
            }
        }

        public bool HasConflict(GanttTask task, IList<GanttTask> resourceTasks)
        {
            if (resourceTasks.Count == 0) return false;

            // 비교 전에 자기 자신과 요약 작업을 뺀 목록을 복사해 둔다 (요약 작업은 자식과 겹친다)
            var safeList = resourceTasks
                .Where(t => t.Id != task.Id && !t.IsSummary)
                .ToList();

            foreach (var r in safeList)
            {
                // Half-open intervals: one task ending exactly when another starts is not a
                // conflict.
                if (task.StartDate < r.EndDate && task.EndDate > r.StartDate)
                    return true;
            }
            return false;
        }
    }
}
