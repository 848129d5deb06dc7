using SyncGantt.Models;

namespace SyncGantt.Components;

/// <summary>
/// 같은 행 바들 사이에서 동시에 진행되는 개수가 자원 수량을 넘는 구간.
/// 바의 시작/끝 이벤트 스윕으로 '동시에 겹치는 개수'가 바뀌는 지점만 경계로 잡고,
/// 그 구간을 각 바의 범위로 잘라 바별 OverlapSpan으로 돌려준다.
/// 자원 수량을 넘어 생기는 초과 겹침만 Overlap으로 취급한다.
/// </summary>
internal sealed class RowOverlapIntervalCalculator {
    private readonly List<GanttTask> _candidates = new();
    private readonly List<(DateTime at, int delta)> _events = new();
    private readonly List<(DateTime start, DateTime end)> _regions = new();

    public void Compute(IReadOnlyList<GanttTask> rowTasks, List<OverlapSpan> into, int quantity = 1) {
        ArgumentNullException.ThrowIfNull(into);
        into.Clear();
        // Excess means more tasks than quantity at once; quantity 2 needs depth 3. Quantity below
        // 1 is treated as 1.
        int excessDepth = Math.Max(1, quantity) + 1;
        // Fewer tasks than excessDepth can never exceed the quantity, so the sweep is skipped.
        if (rowTasks == null || rowTasks.Count < excessDepth) return;

        CollectCandidates(rowTasks);
        // Re-checked after filtering summaries, milestones and zero-width bars.
        if (_candidates.Count < excessDepth) return;

        CollectOverlapRegions(excessDepth);
        if (_regions.Count == 0) return;

        // Output is grouped by task in candidate order, then by region start.
        foreach (GanttTask task in _candidates) {
            foreach ((DateTime regionStart, DateTime regionEnd) in _regions) {
                // start 오름차순 정렬 덕분에 병합된 region들은 서로 겹치지 않고
                // 시작 시각도 단조 증가한다. 바 종료 이후 시작하는 region은 더 볼 필요가 없음.
                if (regionStart >= task.EndDate) break;

                // 경계가 정확히 맞닿는 구간(시작=다른 바의 끝)은 겹침이 아니다.
                if (regionEnd <= task.StartDate) continue;

                DateTime start = regionStart > task.StartDate ? regionStart : task.StartDate;
                DateTime end = regionEnd < task.EndDate ? regionEnd : task.EndDate;
                // Region and task only touching at a boundary produce no span.
                if (start < end) into.Add(new OverlapSpan(task.Id, start, end));
            }
        }
    }

    private void CollectCandidates(IReadOnlyList<GanttTask> rowTasks) {
        _candidates.Clear();
        for (int i = 0; i < rowTasks.Count; i++) {
            GanttTask task = rowTasks[i];
            // Null, summary and effective-milestone tasks are excluded from overlap counting.
            if (task == null || task.IsSummary || task.IsMilestoneEffective) continue;
            if (task.EndDate <= task.StartDate) continue; // zero-width 바는 overlap interval 후보 아님
            _candidates.Add(task);
        }
    }

    /// <summary>
    /// 동시 진행 개수가 excessDepth 이상인 연속 구간을 모아 _regions에 채운다.
    /// 구간 경계는 바의 시작/끝 이벤트가 생기는 지점에서만 바뀌므로 O(n log n).
    /// </summary>
    private void CollectOverlapRegions(int excessDepth) {
        _events.Clear();
        _regions.Clear();

        foreach (GanttTask task in _candidates) {
            _events.Add((task.StartDate, 1));  // 시작: 동시 진행 개수 증가
            _events.Add((task.EndDate, -1));   // 끝: 끝나는 순간 개수 감소
        }
        // 동일 시각의 종료(-1)를 시작(+1)보다 먼저 처리해 두 바가 딱 맞닿는 경계에서 거짓 겹침을 만들지 않는다.
        _events.Sort((a, b) => {
            int cmp = a.at.CompareTo(b.at);
            // Ties on time sort -1 before +1, which is what keeps touching bars from counting as
            // overlap.
            return cmp != 0 ? cmp : a.delta.CompareTo(b.delta);
        });

        int depth = 0;
        DateTime regionStart = DateTime.MinValue;
        bool open = false;

        for (int i = 0; i < _events.Count; i++) {
            (DateTime at, int delta) = _events[i];
            depth += delta;

            // 같은 시각에 이어지는 이벤트를 모두 반영한 뒤 상태를 판정하는 배치 처리.
            while (i + 1 < _events.Count && _events[i + 1].at == at)
                depth += _events[++i].delta;

            // State is judged only after all events at one instant are applied, so a region never
            // opens and closes at the same time.
            if (!open && depth >= excessDepth) {
                regionStart = at;
                open = true;
            } else if (open && depth < excessDepth) {
                AddRegion(regionStart, at);
                open = false;
            }
        }
        // 모든 구간이 닫히므로 시퀀스 끝에서는 항상 open = false.
    }

    /// <summary>
    /// 구간을 추가하되 직전 region과 겹치거나 맞닿으면 병합한다(start 오름차순 유지).
    /// </summary>
    private void AddRegion(DateTime start, DateTime end) {
        // Zero-length regions are discarded.
        if (end <= start) return;
        if (_regions.Count > 0) {
            var last = _regions[^1];
            // Touching regions (last end equals new start) are merged into one.
            if (last.end >= start) {
                _regions[^1] = (last.start, end > last.end ? end : last.end);
                return;
            }
        }
        _regions.Add((start, end));
    }
}
