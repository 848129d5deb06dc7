using System;
using System.Collections.Generic;
using System.Linq;

namespace SyncGantt.Services
{
    /// <summary>
    /// 작업의 레인 배정 결과 정보를 담는 클래스
    /// </summary>
    public class TaskLaneInfo
    {
        /// <summary>
        /// 작업 ID
        /// </summary>
        public int TaskId { get; init; }

        /// <summary>
        /// 배정된 레인 인덱스 (0부터 시작)
        /// </summary>
        public int LaneIndex { get; init; }
    }

    /// <summary>
    /// 리소스별 레인 배치 결과를 담는 클래스
    /// </summary>
    public class RowLayoutInfo
    {
        /// <summary>
        /// 리소스 그리드에서의 행 인덱스
        /// </summary>
        public int RowIndex { get; init; }

        /// <summary>
        /// 리소스 ID
        /// </summary>
        public int ResourceId { get; init; }

        /// <summary>
        /// 이 리소스 행의 레인 수
        /// </summary>
        public int LaneCount { get; set; } = 1;

        /// <summary>
        /// 행의 Y 위치 (픽셀)
        /// </summary>
        public int RowTop { get; set; }

        /// <summary>
        /// 행의 높이 (픽셀 = 기본 행 높이 * LaneCount)
        /// </summary>
        public int RowHeight { get; set; }

        /// <summary>
        /// 작업 ID → 레인 인덱스 매핑
        /// </summary>
        public Dictionary<int, int> TaskLanes { get; set; } = new();

        /// <summary>
        /// 레인 배치가 강제된 행인지 여부.
        /// 항상 레인 배치할 리소스 집합이 지정되어 있고 이 리소스가 그에 포함될 때 true.
        /// </summary>
        public bool ForceLanes { get; init; }

        /// <summary>
        /// 레인을 펼치지 않고 모든 작업을 단일 레인으로 접은 행인지 여부.
        /// </summary>
        public bool LanesFollowMoveMode { get; init; }
    }

    /// <summary>
    /// 레인(겹침 시 수직 배치) 계산 서비스.
    /// </summary>
    public class LaneCalculationService : ILaneCalculationService
    {
        /// <summary>
        /// 시작일 오름차순 그리디 배정: 각 작업을 겹치지 않는 가장 낮은 레인에 배치하고,
        /// 빈 레인이 없으면 새 레인을 만든다.
        /// </summary>
        public Dictionary<int, int> CalculateLanes(IList<Models.GanttTask> tasks)
        {
            // Maps task id to lane; tasks sharing an id overwrite each other and keep only the
            // last lane.
            var taskLanes = new Dictionary<int, int>();

            if (tasks.Count == 0)
            {
                return taskLanes;
            }

            // 작업을 시작일 기준으로 정렬 (같으면 부모 작업을 우선적으로 배치하여 계층 침범 방지)
            var sortedTasks = tasks.OrderBy(t => t.StartDate).ThenByDescending(t => t.IsSummary).ToList();

            // 레인별로 마지막 작업 종료일을 추적
            var laneEndTimes = new List<DateTime>();

            foreach (var task in sortedTasks)
            {
                // 겹치지 않는 레인 찾기
                int assignedLane = -1;
                for (int i = 0; i < laneEndTimes.Count; i++)
                {
                    // A task may start exactly when the lane's last task ends; end is treated as
                    // exclusive.
                    if (task.StartDate >= laneEndTimes[i])
                    {
                        assignedLane = i;
                        laneEndTimes[i] = task.EndDate;
                        break;
                    }
                }

                // 적절한 레인을 찾지 못했으면 새 레인 생성
                if (assignedLane == -1)
                {
                    assignedLane = laneEndTimes.Count;
                    laneEndTimes.Add(task.EndDate);
                }

                taskLanes[task.Id] = assignedLane;
            }

            return taskLanes;
        }

        /// <summary>
        /// 시작일 오름차순 그리디 배정에 안정성 보정을 적용한다.
        /// 이전 배정의 레인(previousLanes)에 두어도 겹침이 없는 작업은 그대로 유지하고,
        /// 그렇지 않은 경우에만 비어 있는 레인으로 재배정한다 — 레인이
        /// 바뀔 때마다 카드들이 위치를 통째로 바꾸는 연쇄 문제를 방지하기 위한 것이다.
        ///
        /// 이전 배정이 없으면 그리디 배정으로 폴백한다.
        /// </summary>
        public Dictionary<int, int> CalculateLanes(IList<Models.GanttTask> tasks,
            IReadOnlyDictionary<int, int>? previousLanes)
        {
            // With no earlier placement this gives the same result as the plain greedy pass.
            if (previousLanes == null || previousLanes.Count <= 0)
            {
                // 이전 배정이 없으면 그리디 레인 배정을 사용한다.
                return CalculateLanes(tasks);
            }

            var taskLanes = new Dictionary<int, int>(tasks.Count);
            if (tasks.Count == 0)
            {
                return taskLanes;
            }

            var sortedTasks = tasks.OrderBy(t => t.StartDate).ThenByDescending(t => t.IsSummary).ToList();
            // Lanes start at the greedy lane count, all empty, so previous lanes below that count
            // can be reused before new lanes are created.
            var laneEndTimes = Enumerable.Repeat(DateTime.MinValue, GetLaneCount(sortedTasks)).ToList();

            for (int index = 0; index < sortedTasks.Count; index++)
            {
                var task = sortedTasks[index];
                // The previous lane is kept only if it is within the current lane list and already
                // free at this task's start.
                int lane = previousLanes.TryGetValue(task.Id, out int prev)
                    && prev >= 0 && prev < laneEndTimes.Count
                    && task.StartDate >= laneEndTimes[prev]
                    ? prev
                    : PickFreeLane(sortedTasks, index, laneEndTimes, previousLanes);

                // 비어 있는 레인이 없으면 새 레인을 만든다.
                if (lane == -1)
                {
                    // A new lane is added past the greedy count only when every existing lane
                    // overlaps this task.
                    lane = laneEndTimes.Count;
                    laneEndTimes.Add(task.EndDate);
                }
                else
                {
                    laneEndTimes[lane] = task.EndDate;
                }

                taskLanes[task.Id] = lane;
            }

            return taskLanes;
        }

        /// <summary>
        /// <paramref name="ordered"/>[<paramref name="index"/>] 작업을 둘 겹침 없는
        /// 레인을 고른다: 뒤따르는 겹치는 작업이 이전에 차지하던 레인은 피하고,
        /// 그런 레인밖에 없으면 가장 낮은 비어 있는 레인을 쓴다. 비어 있는 레인이 없으면 -1.
        /// </summary>
        private static int PickFreeLane(List<Models.GanttTask> ordered, int index,
            IReadOnlyList<DateTime> laneEndTimes, IReadOnlyDictionary<int, int> previousLanes)
        {
            var task = ordered[index];
            int firstFree = -1;
            for (int lane = 0; lane < laneEndTimes.Count; lane++)
            {
                // Start equal to a lane's end is not an overlap.
                if (task.StartDate < laneEndTimes[lane]) continue; // 겹침
                if (firstFree == -1) firstFree = lane;
                // Lanes a later overlapping task used to hold are skipped, so that task can keep
                // its place; if every free lane is such a lane, the lowest free one is used.
                if (!IsKeptByLaterOverlappingTask(ordered, index, lane, previousLanes))
                {
                    return lane;
                }
            }

            return firstFree;
        }

        /// <summary>
        /// 뒤(시작일 순)에 오는 겹치는 작업 중 이전 배정이 이 레인인 작업이
        /// 있으면 true — 여기에 두면 그 작업이 레인을 잃어 다시 배정되므로
        /// 해당 레인은 피한다.
        /// </summary>
        private static bool IsKeptByLaterOverlappingTask(List<Models.GanttTask> ordered, int index,
            int lane, IReadOnlyDictionary<int, int> previousLanes)
        {
            var task = ordered[index];
            for (int j = index + 1; j < ordered.Count; j++)
            {
                var other = ordered[j];
                // Tasks are sorted by start date, so once one starts at or after this task's end
                // no later task overlaps it.
                if (other.StartDate >= task.EndDate) break; // 정렬되어 있으므로 이후는 겹치지 않음

                if (previousLanes.TryGetValue(other.Id, out int otherPrev) && otherPrev == lane)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 그리디 배정 시의 레인 수를 반환한다(이전 레인 보존 없음, 최소 1).
        /// </summary>
        public int GetLaneCount(IList<Models.GanttTask> tasks)
        {
            // An empty list still counts as one lane so the row keeps its base height.
            if (tasks.Count == 0) return 1;

            var sortedTasks = tasks.OrderBy(t => t.StartDate).ThenByDescending(t => t.IsSummary).ToList();
            var laneEndTimes = new List<DateTime>();
            foreach (var task in sortedTasks)
            {
                bool assigned = false;
                for (int i = 0; i < laneEndTimes.Count; i++)
                {
                    if (task.StartDate >= laneEndTimes[i])
                    {
                        laneEndTimes[i] = task.EndDate;
                        assigned = true;
                        break;
                    }
                }
                if (!assigned) laneEndTimes.Add(task.EndDate);
            }

            // Runs the same pass as the one-argument CalculateLanes, without storing lanes.
            return Math.Max(1, laneEndTimes.Count);
        }

        /// <summary>
        /// 리소스별 행 레이아웃을 계산한다.
        /// 각 리소스에 배정된 작업에 대해 레인을 배정하고,
        /// 레인 수에 따라 행 높이를 가변적으로 반환한다.
        /// </summary>
        /// <param name="resources">표시할 리소스 목록</param>
        /// <param name="resourceTasks">리소스 ID → 배정된 작업 목록</param>
        /// <param name="baseRowHeight">기본 행 높이 (1레인당)</param>
        /// <returns>리소스별 행 레이아웃 정보</returns>
        public List<RowLayoutInfo> CalculateRowLayouts(
            IList<Models.Resource> resources,
            Dictionary<int, List<Models.GanttTask>> resourceTasks,
            int baseRowHeight,
            ISet<int>? alwaysLanedResourceIds = null,
            IReadOnlyList<RowLayoutInfo>? previousLayouts = null)
        {
            var layouts = new List<RowLayoutInfo>();
            int currentTop = 0;

            // 이전 레이아웃에서 레인 배치를 유지하던 행의 레인 배정을 모아, 레인 위치를 보존하는 데 쓴다.
            var expandedLanes = IndexExpandedLanes(previousLayouts);

            for (int i = 0; i < resources.Count; i++)
            {
                var res = resources[i];

                // 레인 배정
                List<Models.GanttTask> tasks;
                // A resource with no entry gets an empty task list and still takes a one-lane row.
                if (!resourceTasks.TryGetValue(res.Id, out tasks!))
                    tasks = new List<Models.GanttTask>();

                // 항상 레인 배치할 리소스 집합이 없거나 그에 포함된 리소스는 레인을 펼치고,
                // 그 밖의 리소스는 모든 작업을 단일 레인으로 접는다.
                bool forceLanes = alwaysLanedResourceIds == null || alwaysLanedResourceIds.Contains(res.Id);

                var taskLanes = forceLanes
                    ? CalculateLanes(tasks, expandedLanes?.GetValueOrDefault(res.Id))
                    : CollapseToSingleLane(tasks);
                // The stable pass may place a task above the greedy count, so the highest lane
                // used plus one is also taken; Max on the lane values is safe only because tasks
                // is non-empty here.
                int layoutLaneCount = forceLanes && tasks.Count > 0
                    ? Math.Max(GetLaneCount(tasks), taskLanes.Values.Max() + 1)
                    : 1;
                // Example: base height 24 and 3 lanes give a 72-pixel row.
                int rowHeight = baseRowHeight * layoutLaneCount;

                layouts.Add(new RowLayoutInfo
                {
                    RowIndex = i,
                    ResourceId = res.Id,
                    LaneCount = layoutLaneCount,
                    RowTop = currentTop,
                    RowHeight = rowHeight,
                    TaskLanes = taskLanes,
                    ForceLanes = alwaysLanedResourceIds != null && forceLanes,
                    LanesFollowMoveMode = !forceLanes
                });

                // Rows are stacked in list order, so each RowTop is the sum of the heights above
                // it.
                currentTop += rowHeight;
            }

            return layouts;
        }

        /// <summary>
        /// 이전 레이아웃 중 레인을 펼쳤던 행의 레인 배정을 리소스 ID별로 모은다.
        /// 이전 레이아웃이 없으면 null.
        /// </summary>
        private static Dictionary<int, IReadOnlyDictionary<int, int>>? IndexExpandedLanes(
            IReadOnlyList<RowLayoutInfo>? previousLayouts)
        {
            if (previousLayouts == null || previousLayouts.Count <= 0) return null;

            var index = new Dictionary<int, IReadOnlyDictionary<int, int>>(previousLayouts.Count);
            foreach (var layout in previousLayouts)
            {
                // Collapsed rows are skipped because all their lanes are 0 and would pull tasks
                // into lane 0.
                if (!layout.LanesFollowMoveMode)
                {
                    index[layout.ResourceId] = layout.TaskLanes;
                }
            }

            return index;
        }

        /// <summary>
        /// 모든 작업을 단일 레인(0)에 배치한다.
        /// </summary>
        private static Dictionary<int, int> CollapseToSingleLane(IList<Models.GanttTask> tasks)
        {
            var taskLanes = new Dictionary<int, int>(tasks.Count);
            foreach (var task in tasks)
            {
                taskLanes[task.Id] = 0;
            }
            return taskLanes;
        }

        /// <summary>
        /// 전체 콘텐츠 높이를 계산한다 (마지막 행의 RowTop + RowHeight).
        /// </summary>
        public int GetTotalContentHeight(List<RowLayoutInfo> rowLayouts)
        {
            if (rowLayouts.Count == 0) return 0;

            var lastRow = rowLayouts[rowLayouts.Count - 1];
            // Assumes rows are in top-to-bottom order, as CalculateRowLayouts builds them.
            return lastRow.RowTop + lastRow.RowHeight;
        }
    }
}
