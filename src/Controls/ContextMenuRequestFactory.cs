using System.Drawing;
using SyncGantt.Models;
using SyncGantt.Models.Events;

namespace SyncGantt.Controls;

/// <summary>
/// 차트 우클릭 context-menu 이벤트(<see cref="ContextMenuRequestedEventArgs"/>)의 인자 조립을 모은 도우미.
/// </summary>
internal static class ContextMenuRequestFactory
{
    /// <summary>
    /// 차트 우클릭의 히트 결과(의존선 / 작업 / 없음)로 인자를 조립한다. dependencyHit은 (predecessorId, successorId)
    /// 쌍이고, 의존선이 맞았으면 TaskId는 비운다.
    /// </summary>
    /// <param name="clickedBreak">클릭한 휴식 구간(없으면 null).</param>
    public static ContextMenuRequestedEventArgs CreateForChart(
        (int predecessorId, int successorId)? dependencyHit,
        int? hitTaskId,
        Resource? resource,
        IEnumerable<int> selectedTaskIds,
        Point location,
        Point screenLocation,
        DateTime? clickedTime,
        WorkBreak? clickedBreak = null)
        => new ContextMenuRequestedEventArgs
        {
            // 의존선 > 작업 > 없음 순으로 대상을 정한다
            Target = dependencyHit != null
                ? ContextMenuTargetKind.Dependency
                : hitTaskId != null
                    ? ContextMenuTargetKind.Task
                    : ContextMenuTargetKind.Empty,
            TaskId = dependencyHit != null ? null : hitTaskId,
            PredecessorId = dependencyHit?.predecessorId,
            SuccessorId = dependencyHit?.successorId,
            ClickedResource = resource,
            ClickedBreak = clickedBreak,
            ClickedTime = clickedTime,
            Location = location,
            ScreenLocation = screenLocation,
            SelectedTaskIds = selectedTaskIds.ToArray(),
        };

    /// <summary>미배정 작업 카드 우클릭의 인자 — 리소스·의존 정보 없이 작업 ID와 클릭 시각만 싣는다.</summary>
    public static ContextMenuRequestedEventArgs CreateForUnassignedTask(
        int taskId, IEnumerable<int> selectedTaskIds, Point location, Point screenLocation, DateTime? clickedTime)
        => new ContextMenuRequestedEventArgs
        {
            Target = ContextMenuTargetKind.UnassignedTask,
            TaskId = taskId,
            ClickedTime = clickedTime,
            Location = location,
            ScreenLocation = screenLocation,
            SelectedTaskIds = selectedTaskIds.ToArray(),
        };

    /// <summary>
    /// 리소스 행 헤더 우클릭의 인자.
    /// </summary>
    public static ContextMenuRequestedEventArgs CreateForResourceRow(Resource resource, IEnumerable<int> selectedTaskIds, Point location, Point screenLocation) =>
        new ContextMenuRequestedEventArgs
        {
            Target = ContextMenuTargetKind.ResourceRow,
            ClickedResource = resource,
            Location = location,
            ScreenLocation = screenLocation,
            SelectedTaskIds = selectedTaskIds.ToArray(),
        };
}
