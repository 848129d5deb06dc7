using System;
using System.Collections.Generic;


namespace SyncGantt.Models;

/// <summary>
/// 선택된 오더와 연계된 선행·후행 오더, 그리고 그 사이의 의존 관계 묶음.
/// </summary>
public sealed record OrderGanttChain
{
    /// <summary>현재 선택의 오더.</summary>
    public GanttTask? SelectedTask { get; init; }

    /// <summary>선행 작업의 목록.</summary>
    public IReadOnlyList<GanttTask> Predecessors { get; init; } = Array.Empty<GanttTask>();

    /// <summary>후행 작업의 목록.</summary>
    public IReadOnlyList<GanttTask> Successors { get; init; } = Array.Empty<GanttTask>();

    /// <summary>작업 사이의 의존 관계 목록.</summary>
    public IReadOnlyList<TaskDependency> Dependencies { get; init; } = Array.Empty<TaskDependency>();

    /// <summary>아무 연계 관계도 없는 빈 결과.</summary>
    public static OrderGanttChain Empty { get; } = new OrderGanttChain();

    /// <summary>선택이 없거나 선행·후행이 모두 없는지 여부.</summary>
    public bool IsEmpty => SelectedTask == null || Predecessors.Count == 0 && Successors.Count == 0;
}
