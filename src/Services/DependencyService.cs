/*
 * Keeps task-to-task dependency links in the DependencyLinks lists of both endpoint tasks, rejects
 * self-links, duplicate pairs and links that would close a cycle, and pushes schedule changes
 * downstream. Because one link can sit in two lists, readers deduplicate by (PredecessorId,
 * SuccessorId) pair, and mutators touch both lists. PropagateSchedule combines that deduplicated
 * set, a Kahn topological order and the set of tasks reachable from the moved task, so each
 * affected successor moves after its predecessors. Violation state lives in each link's
 * IsViolated: UpdateConflictStates computes it with an evaluator, ApplyViolationStates overwrites
 * it from supplied states, and CollectConflicts only reads it, so collection reflects whichever
 * ran last.
 */
using SyncGantt.Models;
using SyncGantt.Models.Events;

namespace SyncGantt.Services;

/// <summary>
/// Task Dependency 생성, 삭제, 변경, Cycle 검사(DFS), 선행-후행 Schedule 전파를 제공합니다.
/// </summary>
public class DependencyService : IDependencyService
{
    /// <summary>
    /// Each event is raised synchronously, only after the link lists have been changed, and carries
    /// the link instance involved.
    /// </summary>
    public event EventHandler<DependencyChangedEventArgs>? DependencyCreated;
    public event EventHandler<DependencyChangedEventArgs>? DependencyDeleted;
    public event EventHandler<DependencyChangedEventArgs>? DependencyTypeChanged;

    /// <summary>
    /// Returns false and changes nothing for a self-link, an unknown id, a pair already in the
    /// successor's list, or a link that would close a cycle.
    /// </summary>
    public bool AddDependency(int predecessorId, int successorId, DependencyType type,
        IList<GanttTask> allTasks, double lagHours = 0,
        DependencyLagConstraint lagConstraint = DependencyLagConstraint.Minimum)
    {
        // HasCycle would also report a self-link as a cycle, but returning here skips building the
        // graph.
        if (predecessorId == successorId) return false;

        var predecessor = FindTask(predecessorId, allTasks);
        var successor = FindTask(successorId, allTasks);

        if (predecessor == null || successor == null)
            return false;

        // Duplicate 검사
        if (successor.DependencyLinks.Any(d => d.PredecessorId == predecessorId && d.SuccessorId == successorId))
            return false;

        // Cycle 검사
        if (HasCycle(predecessorId, successorId, allTasks))
            return false;

        var link = new TaskDependency
        {
            PredecessorId = predecessorId,
            SuccessorId = successorId,
            Type = type,
            LagHours = lagHours,
            LagConstraint = lagConstraint
        };

        // The same instance goes into both lists, so a later in-place change such as setting
        // IsViolated is seen from either task.
        successor.DependencyLinks.Add(link);
        predecessor.DependencyLinks.Add(link);

        // Raised only after both lists hold the link, so handlers see the finished state.
        DependencyCreated?.Invoke(this, new DependencyChangedEventArgs { Link = link });
        return true;
    }

    /// <summary>
    /// Returns true if either list held the pair, which covers a link stored on only one side.
    /// </summary>
    public bool RemoveDependency(int predecessorId, int successorId, IList<GanttTask> allTasks)
    {
        var predecessor = FindTask(predecessorId, allTasks);
        var successor = FindTask(successorId, allTasks);

        if (predecessor == null || successor == null)
            return false;

        // 이벤트 발행에 쓸 링크 정보는 삭제 전에 보관합니다. 어떤(또는 심지어 같은) 목록에서
        // 찾았는지에 관계없이 같은 PredecessorId/SuccessorId 쌍이므로 어느 쪽이든 결과는 동일합니다.
        var removedLink = successor.DependencyLinks
                              .FirstOrDefault(d => d.PredecessorId == predecessorId && d.SuccessorId == successorId)
                          ?? predecessor.DependencyLinks
                              .FirstOrDefault(d => d.PredecessorId == predecessorId && d.SuccessorId == successorId);

        // RemoveAll clears every matching entry at once, so a pair listed twice in one list does
        // not survive.
        var removedFromSuccessor = successor.DependencyLinks.RemoveAll(
            d => d.PredecessorId == predecessorId && d.SuccessorId == successorId) > 0;

        var removedFromPredecessor = predecessor.DependencyLinks.RemoveAll(
            d => d.PredecessorId == predecessorId && d.SuccessorId == successorId) > 0;

        var removed = removedFromSuccessor || removedFromPredecessor;

        // 실제로 제거된 경우에만 이벤트를 발행합니다.
        if (removed && removedLink != null)
            DependencyDeleted?.Invoke(this, new DependencyChangedEventArgs { Link = removedLink });

        return removed;
    }

    /// <summary>
    /// Cleans surviving tasks' links that point at deleted tasks; the return counts removed list
    /// entries, while events are raised once per distinct pair.
    /// </summary>
    public int RemoveLinksReferencing(IReadOnlyCollection<int> removedTaskIds,
        IEnumerable<GanttTask> survivingTasks)
    {
        if (removedTaskIds == null || removedTaskIds.Count == 0 || survivingTasks == null)
            return 0;

        // An incoming HashSet is reused as-is; any other collection is copied once so each
        // Contains check is a hash lookup.
        var removed = removedTaskIds as HashSet<int> ?? new HashSet<int>(removedTaskIds);
        var removedCount = 0;

        // 살아남는 작업을 한 번만 순회하며, 한쪽 끝이라도 삭제 집합에 속하는 링크를 제거합니다.
        // 제거된 링크마다 (쌍 단위로 한 번) 삭제 이벤트를 발행합니다.
        var removedLinks = new Dictionary<(int PredecessorId, int SuccessorId), TaskDependency>();
        foreach (var survivor in survivingTasks)
        {
            foreach (var entry in survivor.DependencyLinks)
            {
                if (removed.Contains(entry.PredecessorId) || removed.Contains(entry.SuccessorId))
                    removedLinks.TryAdd((entry.PredecessorId, entry.SuccessorId), entry);
            }
            // Removal runs after the inner foreach because a List cannot be modified while it is
            // being enumerated.
            removedCount += survivor.DependencyLinks.RemoveAll(
                l => removed.Contains(l.PredecessorId) || removed.Contains(l.SuccessorId));
        }
        // Events are raised only after every surviving list is cleaned, so handlers never see a
        // half-updated graph.
        foreach (var link in removedLinks.Values)
            DependencyDeleted?.Invoke(this, new DependencyChangedEventArgs { Link = link });

        return removedCount;
    }

    /// <summary>
    /// ReplaceLinkType puts a new copy into each list instead of mutating the existing one, so
    /// after a change the two tasks hold separate but equal instances.
    /// </summary>
    public bool ChangeDependencyType(int predecessorId, int successorId, DependencyType newType,
        IList<GanttTask> allTasks)
    {
        var predecessor = FindTask(predecessorId, allTasks);
        var successor = FindTask(successorId, allTasks);

        if (predecessor == null || successor == null)
            return false;

        var updated = false;

        ReplaceLinkType(successor.DependencyLinks, predecessorId, successorId, newType, ref updated);
        ReplaceLinkType(predecessor.DependencyLinks, predecessorId, successorId, newType, ref updated);

        if (updated)
        {
            // The successor's copy is reported when present; First cannot throw here, because
            // updated is true only if at least one list held the pair.
            var link = successor.DependencyLinks
                           .FirstOrDefault(d => d.PredecessorId == predecessorId && d.SuccessorId == successorId)
                       ?? predecessor.DependencyLinks
                           .First(d => d.PredecessorId == predecessorId && d.SuccessorId == successorId);
            DependencyTypeChanged?.Invoke(this, new DependencyChangedEventArgs { Link = link });
        }

        return updated;
    }

    /// <summary>
    /// The proposed edge is added to a freshly built graph, not to the real lists. Example: with
    /// links 1→2 and 2→3, proposing 3→1 makes the DFS from 1 reach 3 and find 1 still gray, so the
    /// result is true. The whole graph is checked, so a cycle already present elsewhere also yields
    /// true.
    /// </summary>
    public bool HasCycle(int predecessorId, int successorId, IList<GanttTask> allTasks)
    {
        var adjacency = BuildAdjacencyList(allTasks);

        if (!adjacency.ContainsKey(predecessorId))
            adjacency[predecessorId] = [];

        adjacency[predecessorId].Add(successorId);

        // Colors follow DfsCycleDetect: 0 unvisited, 1 on the current path, 2 finished; seeding
        // from task ids as well covers tasks with no links.
        var color = new Dictionary<int, int>();
        foreach (var key in adjacency.Keys)
            color[key] = 0;
        foreach (var task in allTasks)
        {
            if (!color.ContainsKey(task.Id))
                color[task.Id] = 0;
        }

        // DfsCycleDetect can add new keys to color, so the loop runs over a snapshot.
        foreach (var node in color.Keys.ToList())
        {
            if (color[node] == 0 && DfsCycleDetect(node, adjacency, color))
                return true;
        }

        return false;
    }

    /// <summary>
    /// 태스크 컬렉션 전체에서 중복을 제거한 의존성 목록을 반환합니다.
    /// </summary>
    public List<TaskDependency> GetAllDependencies(IList<GanttTask> allTasks)
    {
        // The first instance of each pair wins, in task-list order.
        var seen = new HashSet<(int PredecessorId, int SuccessorId)>();
        var links = new List<TaskDependency>();
        foreach (var task in allTasks)
        {
            foreach (var dep in task.DependencyLinks)
            {
                var key = (dep.PredecessorId, dep.SuccessorId);
                if (seen.Add(key))
                    links.Add(dep);
            }
        }
        return links;
    }

    /// <summary>
    /// FS/SS/FF/SF 의존성에 따른 Schedule 재계산을 수행합니다.
    /// movedTask부터 시작하여 영향을 받은 모든 후행 Task를 반환합니다.
    /// </summary>
    public List<GanttTask> PropagateSchedule(
        GanttTask movedTask,
        IList<GanttTask> allTasks,
        Func<GanttTask, IWorkCalendarService> calendarResolver)
    {
        // Tasks only ever move later: a successor is shifted only when it starts before the latest
        // date its predecessors allow. Example: A ends Monday 10:00 with an FS link and 2 lag
        // hours to B, which starts Monday 09:00; the constraint is 12:00, so B's start becomes the
        // calendar's next working time from 12:00, and its end is recomputed.
        var changed = new List<GanttTask>();

        // 모든 의존성 링크 수집(중복 제거)
        var allDeps = GetAllDependencies(allTasks);

        if (allDeps.Count == 0)
            return changed;

        // 정방향 인접 리스트(선행 -> 후행) 및 역방향(후행 -> TaskDependency) 구축
        var forwardLinks = new Dictionary<int, List<TaskDependency>>();
        var reverseLinks = new Dictionary<int, List<TaskDependency>>();

        foreach (var dep in allDeps)
        {
            if (!forwardLinks.TryGetValue(dep.PredecessorId, out var fwd))
                forwardLinks[dep.PredecessorId] = fwd = [];
            fwd.Add(dep);

            if (!reverseLinks.TryGetValue(dep.SuccessorId, out var rev))
                reverseLinks[dep.SuccessorId] = rev = [];
            rev.Add(dep);
        }

        // movedTask에 후행 링크가 없으면 영향을 받는 Task가 없습니다.
        if (!forwardLinks.ContainsKey(movedTask.Id))
            return changed;

        // 위상 정렬: 인과 관계 순서대로 모든 Task 처리
        var sorted = TopologicalSort(allTasks, allDeps);
        // A cycle returns an empty list and changes no task.
        if (sorted == null)
        {
            // 유효하지 않은 의존성(순환) - Propagation 과정에서 무한 Loop를 방지하기 위해 건너뜁니다.
            return changed;
        }

        // 도달 가능 집합: movedTask에서 도달할 수 있는 모든 후행 Task(전이 폐쇄)
        var affected = CollectDescendants(movedTask.Id, forwardLinks);

        var taskMap = allTasks.ToDictionary(t => t.Id);

        // Walking in topological order means each predecessor has already been moved before its
        // successors are checked, so one pass cascades a shift down a whole chain.
        foreach (var taskId in sorted)
        {
            if (!affected.Contains(taskId))
                continue;
            if (!taskMap.TryGetValue(taskId, out var task))
                continue;
            if (!reverseLinks.TryGetValue(taskId, out var inLinks) || inLinks.Count == 0)
                continue;

            // Compute earliest valid start from all predecessors
            var earliestStart = DateTime.MinValue;

            foreach (var dep in inLinks)
            {
                if (!taskMap.TryGetValue(dep.PredecessorId, out var pred))
                    continue;

                DateTime constraintDate;
                switch (dep.Type)
                {
                    case DependencyType.FS:
                        constraintDate = pred.EndDate;
                        break;
                    case DependencyType.SS:
                        constraintDate = pred.StartDate;
                        break;
                    case DependencyType.FF:
                        // FF asks for a start that makes the successor finish with the
                        // predecessor: if the predecessor ends at 17:00 and task.Duration is 3
                        // hours, the start is 14:00.
                        constraintDate = pred.EndDate - task.Duration;
                        break;
                    case DependencyType.SF:
                        constraintDate = pred.StartDate - task.Duration;
                        break;
                    default:
                        constraintDate = pred.EndDate;
                        break;
                }

                // A negative lag moves the constraint earlier.
                if (dep.LagHours != 0)
                    constraintDate = constraintDate.AddHours(dep.LagHours);

                if (constraintDate > earliestStart)
                    earliestStart = constraintDate;
            }

            // Skips the task when no predecessor was found in taskMap (the sentinel is unchanged)
            // or when it already starts at or after the constraint.
            if (earliestStart <= DateTime.MinValue || task.StartDate >= earliestStart)
                continue;

            // Snap to next working date, then recompute EndDate per SchedulingMode
            var calendar = calendarResolver(task);
            // The span is read before StartDate is overwritten, so ComputeEndDate gets the task's
            // original span.
            var duration = task.EndDate - task.StartDate;
            var newStart = calendar.SnapToNextWorking(earliestStart);
            task.StartDate = newStart;
            task.EndDate = TaskScheduleCalculator.ComputeEndDate(
                task.Mode, newStart, duration, task.EffortHours, task.WorkingDuration, calendar);
            // After the end is recomputed, the mode's derived quantity is refreshed from the
            // calendar: WorkingDuration for FixedWorking, EffortHours for FixedDuration.
            if (task.Mode == SchedulingMode.FixedWorking)
                task.WorkingDuration = calendar.GetWorkingDuration(task.StartDate, task.EndDate);
            else if (task.Mode == SchedulingMode.FixedDuration)
                task.EffortHours = calendar.GetEffortHoursBetween(task.StartDate, task.EndDate);
            changed.Add(task);
        }

        return changed;
    }

    public void UpdateConflictStates(IList<GanttTask> allTasks)
    {
        // Uses the built-in lag rule as the evaluator.
        UpdateConflictStates(allTasks, LagConstraintViolationEvaluator.Instance);
    }

    /// <summary>
    /// 모든 Task의 `IsViolated`를 <paramref name="evaluator">판정기</paramref>로 다시 계산합니다. 같은 선행/후행
    /// 쌍에는 한 번만 판정한 결과를 사용합니다.
    /// </summary>
    public void UpdateConflictStates(IList<GanttTask> allTasks, IDependencyViolationEvaluator evaluator)
    {
        // A null evaluator throws before any IsViolated value is touched.
        ArgumentNullException.ThrowIfNull(evaluator);

        // The map is built only when the first link is met, so a task list with no links costs
        // nothing extra.
        Dictionary<int, GanttTask>? taskMap = null;
        var resultCache = new Dictionary<(int PredecessorId, int SuccessorId), bool>();

        foreach (var task in allTasks)
        {
            foreach (var dep in task.DependencyLinks)
            {
                var pair = (dep.PredecessorId, dep.SuccessorId);
                // A link stored on both endpoints is judged once, and both copies get the same
                // value.
                if (!resultCache.TryGetValue(pair, out var violated))
                {
                    taskMap ??= BuildTaskMap(allTasks);
                    // A link whose endpoint is not in the task list is treated as not violated.
                    violated = taskMap.TryGetValue(dep.PredecessorId, out var predecessor)
                               && taskMap.TryGetValue(dep.SuccessorId, out var successor)
                               && evaluator.IsViolated(dep, predecessor, successor);
                    resultCache[pair] = violated;
                }

                dep.IsViolated = violated;
            }
        }
    }

    public DependencyConflictResult CollectConflicts(IList<GanttTask> allTasks,
        Func<TaskDependency, GanttTask, GanttTask, string> describeViolation)
    {
        ArgumentNullException.ThrowIfNull(describeViolation);

        var links = GetAllDependencies(allTasks);
        if (links.Count == 0)
            return DependencyConflictResult.Empty;

        var taskMap = BuildTaskMap(allTasks);
        List<DependencyConflict>? conflicts = null;

        foreach (var link in links)
        {
            // Reads IsViolated as it stands without recomputing it, and skips links whose
            // endpoints are not in the list.
            if (!link.IsViolated
                || !taskMap.TryGetValue(link.PredecessorId, out var predecessor)
                || !taskMap.TryGetValue(link.SuccessorId, out var successor))
            {
                continue;
            }

            // The dates always come from the built-in definition, whichever evaluator set
            // IsViolated.
            var (actual, required) = LagConstraintViolationEvaluator.GetConstraintDates(link, predecessor, successor);

            // The list is allocated only for the first conflict; otherwise the shared Empty result
            // is returned.
            conflicts ??= new List<DependencyConflict>();
            conflicts.Add(new DependencyConflict
            {
                Link = link,
                ActualDate = actual,
                RequiredDate = required,
                Description = describeViolation(link, predecessor, successor)
            });
        }

        return conflicts != null ? new DependencyConflictResult(conflicts) : DependencyConflictResult.Empty;
    }

    public int ApplyViolationStates(IEnumerable<DependencyViolationState> states, IList<GanttTask> allTasks)
    {
        ArgumentNullException.ThrowIfNull(states);

        // 원격 상태를 인덱스하기 쉬운 형태로 먼저 모읍니다.
        var stateByPair = new Dictionary<(int PredecessorId, int SuccessorId), bool>();
        foreach (var state in states)
            stateByPair[(state.PredecessorId, state.SuccessorId)] = state.IsViolated;

        if (stateByPair.Count == 0)
            return 0;

        var applied = new HashSet<(int PredecessorId, int SuccessorId)>();
        foreach (var task in allTasks)
        {
            foreach (var dep in task.DependencyLinks)
            {
                // Links whose pair is absent from states keep their current IsViolated.
                if (!stateByPair.TryGetValue((dep.PredecessorId, dep.SuccessorId), out var violated))
                    continue;

                dep.IsViolated = violated;
                applied.Add((dep.PredecessorId, dep.SuccessorId));
            }
        }

        // Counts distinct pairs found among the tasks, not list entries or supplied states.
        return applied.Count;
    }

    /// <summary>
    /// Recomputes with the built-in rule, then collects conflicts with the detailed describer.
    /// </summary>
    public DependencyConflictResult DetectAllConflicts(IList<GanttTask> allTasks)
    {
        UpdateConflictStates(allTasks);
        return CollectConflicts(allTasks, DependencyViolationDescriber.Describe);
    }

    // ========================================================================
    // 헬퍼 메서드
    // ========================================================================

    private static Dictionary<int, GanttTask> BuildTaskMap(IList<GanttTask> allTasks)
    {
        var map = new Dictionary<int, GanttTask>(allTasks.Count);
        foreach (var task in allTasks)
        {
            // Indexer assignment means a repeated Id keeps the last task instead of throwing.
            map[task.Id] = task;
        }

        return map;
    }

    private static void ReplaceLinkType(List<TaskDependency> links,
        int predecessorId, int successorId, DependencyType newType, ref bool changed)
    {
        for (var i = 0; i < links.Count; i++)
        {
            var d = links[i];
            if (d.PredecessorId == predecessorId && d.SuccessorId == successorId)
            {
                // `with` makes a copy, so the list slot must be reassigned; changed is passed by
                // ref, so two calls accumulate into one flag.
                links[i] = d with { Type = newType };
                changed = true;
            }
        }
    }

    private static GanttTask? FindTask(int taskId, IList<GanttTask> allTasks)
    {
        // A linear scan that returns the first task with the id.
        foreach (var t in allTasks)
            if (t.Id == taskId)
                return t;
        return null;
    }

    /// <summary>
    /// An iterative DFS over outgoing links. A successor is marked when first pushed, so each id is
    /// pushed once even when several paths reach it. Example: links 1→2, 2→3 and 1→3 from start 1
    /// give {2, 3}.
    /// </summary>
    private static HashSet<int> CollectDescendants(int startId, Dictionary<int, List<TaskDependency>> forwardLinks)
    {
        var visited = new HashSet<int>();
        var stack = new Stack<int>();
        stack.Push(startId);

        while (stack.Count > 0)
        {
            var current = stack.Pop();
            if (!forwardLinks.TryGetValue(current, out var links))
                continue;

            foreach (var link in links)
            {
                if (visited.Add(link.SuccessorId))
                    stack.Push(link.SuccessorId);
            }
        }

        return visited;
    }

    /// <summary>
    /// 모든 Task의 의존성 목록으로 인접 리스트를 구축합니다. 같은 링크가 선행/후행 Task 양쪽의
    /// `DependencyLinks`에 존재할 수 있으므로 PredecessorId-SuccessorId 쌍 단위로
    /// 중복을 제거해 링크 하나당 간선을 정확히 한 번만 생성합니다.
    /// </summary>
    private Dictionary<int, List<int>> BuildAdjacencyList(IList<GanttTask> allTasks)
    {
        var adjacency = new Dictionary<int, List<int>>();
        var seen = new HashSet<(int PredecessorId, int SuccessorId)>();

        foreach (var task in allTasks)
        {
            foreach (var dep in task.DependencyLinks)
            {
                var key = (dep.PredecessorId, dep.SuccessorId);
                if (!seen.Add(key))
                    continue;

                // Only ids with outgoing links become keys; pure successors appear only inside the
                // lists.
                if (!adjacency.ContainsKey(dep.PredecessorId))
                    adjacency[dep.PredecessorId] = [];

                adjacency[dep.PredecessorId].Add(dep.SuccessorId);
            }
        }

        return adjacency;
    }

    /// <summary>
    /// DFS 기반 순환 감지. 순환이 있으면 `true`를 반환합니다.
    /// 회색=처리 중, 검정색=완료됨.
    /// </summary>
    private static bool DfsCycleDetect(int node,
        Dictionary<int, List<int>> adj,
        Dictionary<int, int> color)
    {
        color[node] = 1; // 회색: 처리 중

        if (adj.TryGetValue(node, out var neighbors))
        {
            foreach (var neighbor in neighbors)
            {
                // A successor with no task and no outgoing link has no color yet.
                if (!color.ContainsKey(neighbor))
                    color[neighbor] = 0;

                // A gray neighbor is on the current recursion path, so the edge closes a cycle.
                if (color[neighbor] == 1) // 회색 -> Back Edge -> Cycle
                    return true;

                // Black neighbors were fully explored without a cycle and are skipped.
                if (color[neighbor] == 0 && DfsCycleDetect(neighbor, adj, color))
                    return true;
            }
        }

        color[node] = 2; // 검은색(완료됨)
        return false;
    }

    /// <summary>
    /// 중복을 제거한 의존성에 대한 Kahn 알고리즘. 순환이 존재하는 경우 `null`을 반환합니다.
    /// </summary>
    private static List<int>? TopologicalSort(IList<GanttTask> allTasks, List<TaskDependency> allDeps)
    {
        var inDegree = new Dictionary<int, int>();
        var forwardLinks = new Dictionary<int, List<int>>();

        foreach (var task in allTasks)
        {
            // Every task starts at in-degree 0 with an empty list, so tasks without links still
            // appear in the order.
            inDegree[task.Id] = 0;
            forwardLinks[task.Id] = [];
        }

        var seen = new HashSet<(int PredecessorId, int SuccessorId)>();
        foreach (var dep in allDeps)
        {
            var key = (dep.PredecessorId, dep.SuccessorId);
            if (!seen.Add(key))
                continue;

            if (!forwardLinks.ContainsKey(dep.PredecessorId))
                forwardLinks[dep.PredecessorId] = [];
            forwardLinks[dep.PredecessorId].Add(dep.SuccessorId);

            // Ids named only by links still count as nodes, so they take part in the final size
            // check.
            if (!inDegree.ContainsKey(dep.SuccessorId))
                inDegree[dep.SuccessorId] = 0;
            inDegree[dep.SuccessorId]++;
        }

        var queue = new Queue<int>();
        foreach (var kvp in inDegree)
        {
            if (kvp.Value == 0)
                queue.Enqueue(kvp.Key);
        }

        var sorted = new List<int>();
        while (queue.Count > 0)
        {
            var node = queue.Dequeue();
            sorted.Add(node);

            if (forwardLinks.TryGetValue(node, out var neighbors))
            {
                foreach (var neighbor in neighbors)
                {
                    inDegree[neighbor]--;
                    if (inDegree[neighbor] == 0)
                        queue.Enqueue(neighbor);
                }
            }
        }

        // Nodes caught in a cycle never reach in-degree 0. Example: with 1→2 and 2→1, both start
        // at 1, the queue stays empty, and 0 of 2 sorted nodes gives null.
        return sorted.Count == inDegree.Count ? sorted : null;
    }
}
