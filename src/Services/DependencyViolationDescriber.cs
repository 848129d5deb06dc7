/*
 * Builds violation text from the same actual and required dates that the built-in lag evaluator
 * uses, so the text matches its rule.
 */
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// 의존성 위반의 `Description` 문구를 만듭니다.
/// </summary>
internal static class DependencyViolationDescriber
{
    public static string Describe(TaskDependency link, GanttTask predecessor, GanttTask successor)
    {
        var (actual, required) = LagConstraintViolationEvaluator.GetConstraintDates(link, predecessor, successor);
        var gap = required - actual;
        var span = FormatSpan(gap.Duration());

        if (link.LagConstraint == DependencyLagConstraint.Exact)
        {
            // gap is required minus actual; when it is positive, the successor's reference point
            // is earlier than required. Example: required 12:00 and actual 11:00 give "1시간 0분 앞서
            // 있음".
            var direction = gap > TimeSpan.Zero ? "앞서 있음" : "늦음";
            return $"{link.Type} 위반(간격 정확히 유지): {successor.Name}이(가) {predecessor.Name} 기준 요구 간격보다 {span} {direction}";
        }

        return $"{link.Type} 위반: {successor.Name}이(가) {predecessor.Name} 기준 {span} 앞서 있음";
    }

    public static string DescribeExternal(TaskDependency link)
    {
        return $"{link.Type} 위반 (외부 판정)";
    }

    private static string FormatSpan(TimeSpan span)
    {
        // Whole units are truncated, so 1 day 30 minutes shows "1일 0시간", and anything under a
        // minute shows "0분".
        if (span.TotalDays >= 1)
            return $"{(int)span.TotalDays}일 {span.Hours}시간";
        if (span.TotalHours >= 1)
            return $"{(int)span.TotalHours}시간 {span.Minutes}분";
        return $"{span.Minutes}분";
    }
}
