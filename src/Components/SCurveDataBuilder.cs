/*
 * Builds cumulative planned and actual effort percentages, one point per timeline unit in the
 * scale's view range. Only tasks with positive effort count. Their summed effort, earliest start
 * and latest end are stored on the result. Each unit start then gets a planned percent, with
 * effort spread linearly over the task's duration, and an actual percent, with recorded progress
 * spread linearly up to today. Actual is -1 for dates after today. Input with no effort returns an
 * empty result.
 */
using SyncGantt.Models;
using SyncGantt.Models.Timeline;

namespace SyncGantt.Components;

/// <summary>
/// S-Curve 데이터 구축 로직을 별도로 분리한 모듈.
///
/// 결과값: SCurveData — 계획(planned) 및 실제(actual) 누적 진행률 포인트.
/// </summary>
internal static class SCurveDataBuilder {
    /// <summary>
    /// tasks와 뷰포트 범위를 기반으로 S-Curve 포인트 컬렉션을 생성합니다.
    /// </summary>
    public static SCurveData Build(
        IReadOnlyList<GanttTask> tasks,
        ITimelineScale scale) {
        SCurveData result = new SCurveData();
        List<GanttTask> workTasks = tasks.Where(t => t.EffortHours > 0).ToList();
        if (workTasks.Count == 0) return result;

        result.TotalEffortHours = workTasks.Sum(t => t.EffortHours);
        result.ProjectStart = workTasks.Min(t => t.StartDate);
        result.ProjectEnd = workTasks.Max(t => t.EndDate);

        DateTime today = DateTime.Today;
        // Steps one unit at a time from the unit containing ViewStart. The <= keeps a unit that
        // starts exactly at ViewEnd. Truncating to the date makes every point a calendar day.
        for (DateTime day = scale.GetUnitStart(scale.ViewStart); day <= scale.ViewEnd; day = scale.GetUnitEndExclusive(day)) {
            DateTime date = day.Date;
            double planned = CalculatePlannedPercent(workTasks, date, result.TotalEffortHours);
            double actual = CalculateActualPercent(workTasks, date, today, result.TotalEffortHours);

            result.Points.Add(new SCurvePoint {
                Date = date,
                PlannedPercent = planned,
                ActualPercent = actual,
            });
        }

        return result;
    }

    private static double CalculatePlannedPercent(List<GanttTask> tasks, DateTime date, double totalEffort) {
        if (totalEffort <= 0) return 0;

        double returnEffort = 0;
        foreach (GanttTask task in tasks) {
            double duration = (task.EndDate - task.StartDate).TotalDays;
            // A zero-length or inverted task has no span to spread over, so its full effort counts
            // from its start day onward.
            if (duration <= 0) {
                if (date >= task.StartDate.Date) returnEffort += task.EffortHours;
                continue;
            }
            // Example: 40h task from 1 Mar 00:00 to 11 Mar 00:00 (10 days); on 6 Mar the fraction
            // is 5/10, so it contributes 20h. Dates before the start clamp to 0 and dates after
            // the end clamp to 1.
            double fraction = Math.Clamp((date - task.StartDate.Date).TotalDays / duration, 0d, 1d);
            returnEffort += task.EffortHours * fraction;
        }

        // Example: 20h earned out of 80h total gives 25%.
        return Math.Clamp(returnEffort / totalEffort * 100.0, 0d, 100d);
    }

    private static double CalculateActualPercent(List<GanttTask> tasks, DateTime date, DateTime today,
        double totalEffort) {
        // -1 marks "no actual value" for future dates. The renderer stops the actual curve there
        // and the tooltip shows a dash.
        if (totalEffort <= 0 || date > today) return -1;

        double actualEffort = 0;
        foreach (GanttTask task in tasks) {
            if (task.Progress <= 0) continue;
            if (date < task.StartDate.Date) continue;

            DateTime taskStart = task.StartDate.Date;
            // The end is capped at today, so progress on a running task is spread from its start
            // up to today rather than to its planned end.
            DateTime taskEnd = task.EndDate.Date < today ? task.EndDate.Date : today;
            double taskDuration = (taskEnd - taskStart).TotalDays;

            // From the capped end onward, or when the span has no length, the whole
            // progress-weighted effort counts. Example: 40h at progress 50 adds 20h.
            if (taskDuration <= 0 || date >= taskEnd) {
                actualEffort += task.EffortHours * task.Progress / 100.0;
                continue;
            }
            double elapsed = Math.Max(0d, (date - taskStart).TotalDays);
            // Example: 40h at 50%, start 1 Mar, today 11 Mar, date 6 Mar: 40 × 0.5 × 5/10 = 10h.
            double scale = Math.Clamp(elapsed / taskDuration, 0d, 1d);
            actualEffort += task.EffortHours * (task.Progress / 100.0) * scale;
        }

        return Math.Clamp(actualEffort / totalEffort * 100.0, 0d, 100d);
    }
}
