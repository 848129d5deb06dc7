using System;
using System.Collections.Generic;
using System.Linq;
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// 범위 선택(Range Selection) 규칙의 순수 함수 모음.
/// WinForms/렌더링(GraphControl) 어디에도 의존하지 않아, 데모 환경 없이도 단위 테스트가
/// 가능하다. GraphControl은 이 함수의 결과 태스크 목록을 받아 후처리에 쓰고,
/// 이 파일은 오직 "어떤 태스크들이 선택되는가"만 결정한다.
/// </summary>
internal static class RangeSelectionMath
{
    /// <summary>
    /// 행 밴드 규칙 — anchor(시작 바 또는 마지막으로 클릭한 바)와 target(드래그로
    /// 도달한 바)의 "행 인덱스"로 표시 리소스 배열(<paramref name="resources"/>)의 행 밴드를
    /// 만든다. 그 밴드([min,max]) 안의 리소스에 배정된 태스크 중, 시간적으로 anchor~target
    /// 범위(StartDate, Id 기준) 사이에 놓인 것을 선택한다.
    ///
    /// 행 밴드는 순전히 리소스 배열 위치(행↔리소스)만으로 정의된다.
    ///
    /// <paramref name="tasks"/>는 별도 제외 규칙 없이 호출자가 넘긴 후보 목록을
    /// 그대로 훑는다(순수 필터 — 호출자 책임).
    /// </summary>
    public static List<GanttTask> ComputeRowBandRange(
        IList<GanttTask> tasks,
        IList<Resource> resources,
        GanttTask anchorTask,
        GanttTask targetTask,
        int anchorRow,
        int targetRow)
    {
        var rowMin = Math.Min(anchorRow, targetRow);
        var rowMax = Math.Max(anchorRow, targetRow);

        // 행 밴드([min,max]) 안의 모든 행에 속한 리소스 ID 집합.
        var rowBandResourceIds = new HashSet<int>();
        for (int r = rowMin; r <= rowMax; r++)
            rowBandResourceIds.Add(resources[r].Id);

        // 시간 비교 키는 (StartDate, Id) — StartDate가 같아도 ID로 순서가 정해져
        // anchor/target을 뒤집어도 같은 결과가 나온다.
        var anchorDate = new ValueTuple<DateTime, int>(anchorTask.StartDate, anchorTask.Id);
        var targetDate = new ValueTuple<DateTime, int>(targetTask.StartDate, targetTask.Id);
        // Swap so anchorDate is always the lower bound. With equal StartDate, ids 7 and 3 give the
        // range (d, 3) to (d, 7) in either order.
        if (anchorDate.CompareTo(targetDate) > 0)
            (anchorDate, targetDate) = (targetDate, anchorDate);

        var result = new List<GanttTask>();
        foreach (var t in tasks)
        {
            // 행 밴드의 리소스에 하나라도 배정된 태스크만 본다.
            if (!rowBandResourceIds.Overlaps(t.AssignedResourceIds)) continue;
            var d = new ValueTuple<DateTime, int>(t.StartDate, t.Id);
            if (d.CompareTo(anchorDate) >= 0 && d.CompareTo(targetDate) <= 0) result.Add(t);
        }
        return result;
    }

    /// <summary>
    /// 표시순서 원소 선택 규칙 — anchor(시작 바 또는 마지막으로 클릭한 바)와 target(드래그로
    /// 도달한 바)이 <paramref name="tasks"/> 안에서 차지하는 원소 인덱스 범위(양 끝 포함)
    /// 안에 든 바를 전부 돌려준다. 범위 양 끝 자체도 항상 포함되고, 같은 리소스 행에
    /// 속하든 아니든 무관하게 담긴다. 집합은 항상 연속한 구간이므로 anchor/target의
    /// 방향과 무관하게 결과가 같다. 둘 중 하나라도 목록에 없으면 null.
    /// </summary>
    public static List<GanttTask>? ComputeDisplayOrderRange(
        IList<GanttTask> tasks,
        GanttTask anchorTask,
        GanttTask targetTask)
    {
        var firstIdx = -1;
        var lastIdx = -1;
        for (var i = 0; i < tasks.Count; i++)
        {
            // If an id occurs more than once, its last position is used. If anchor and target are
            // the same task, the result is that single task.
            if (tasks[i].Id == anchorTask.Id) firstIdx = i;
            if (tasks[i].Id == targetTask.Id) lastIdx = i;
        }

        if (firstIdx < 0 || lastIdx < 0) return null;

        var lo = Math.Min(firstIdx, lastIdx);
        var hi = Math.Max(firstIdx, lastIdx);
        var result = new List<GanttTask>(hi - lo + 1);
        for (var i = lo; i <= hi; i++)
        {
            result.Add(tasks[i]);
        }

        return result;
    }
}
