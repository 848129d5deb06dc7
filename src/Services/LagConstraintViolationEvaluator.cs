using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// 기본 의존성 규칙입니다(<see cref="DependencyLagConstraint.Minimum"/> 최소 지연시간 또는
/// <see cref="DependencyLagConstraint.Exact"/> 정확 간격). `SyncGantt`를 호스트하는 앱이 규칙을 직접 판정하도록
/// <see cref="IDependencyService.UpdateConflictStates(IList{GanttTask}, IDependencyViolationEvaluator)"/>의 판정기
/// 인자(<see cref="IDependencyViolationEvaluator"/>)로 대체할 수 있습니다.
/// </summary>
public sealed class LagConstraintViolationEvaluator : IDependencyViolationEvaluator
{
    public static readonly LagConstraintViolationEvaluator Instance = new();

    /// <summary>
    /// A one-second tolerance keeps rounding noise in the dates from raising a violation.
    /// </summary>
    internal static readonly TimeSpan Tolerance = TimeSpan.FromSeconds(1);

    public bool IsViolated(TaskDependency link, GanttTask predecessor, GanttTask successor)
    {
        var (actual, required) = GetConstraintDates(link, predecessor, successor);
        var gap = required - actual;

        // Minimum flags only a successor that is too early; Exact flags either direction.
        return link.LagConstraint == DependencyLagConstraint.Exact
            ? gap.Duration() >= Tolerance
            : gap >= Tolerance;
    }

    /// <summary>
    /// FS/SS/FF/SF에 대한 후행 기준점과 선행 기준점(+지연시간)의 쌍을 반환합니다. 판정과 위반 설명이 함께
    /// 쓰는 단일 정의입니다.
    /// </summary>
    public static (DateTime Actual, DateTime Required) GetConstraintDates(
        TaskDependency link, GanttTask predecessor, GanttTask successor)
    {
        // FS/FF measure from the predecessor's end, SS/SF from its start; FS/SS check the
        // successor's start, FF/SF its end.
        var base_ = link.Type is DependencyType.FS or DependencyType.FF
            ? predecessor.EndDate
            : predecessor.StartDate;

        var actual = link.Type is DependencyType.FS or DependencyType.SS
            ? successor.StartDate
            : successor.EndDate;

        // Negative LagHours is a lead: the required point moves before the predecessor's date.
        return (actual, base_.AddHours(link.LagHours));
    }
}
