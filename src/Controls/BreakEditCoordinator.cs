using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Services;

namespace SyncGantt.Controls;

/// <summary>
/// 차트의 휴식구간 편집 상호작용(hit test/선택/제스처/프리뷰) 상태를 들고 있다.
/// 리소스별 명시 공급 휴식구간과 캘린더 휴식구간을 따로 저장하고, 둘을 합친 병합 목록을
/// 탐색·히트테스트·그리기에 쓴다.
/// </summary>
internal sealed class BreakEditCoordinator
{
    /// <summary>
    /// Shared empty result so lookups for resources without breaks allocate nothing; callers must
    /// not cast and mutate it.
    /// </summary>
    private static readonly IReadOnlyList<WorkBreak> NoBreaks = Array.Empty<WorkBreak>();

    private ResourceBreakRef? _selected;
    private BreakGestureKind _gesture;
    private BreakEditRowTarget? _target;
    private ResourceBreakRef? _gestureBreak;
    private int _startX;
    private int _currentX;
    private DateTime _anchorTime;
    private DateTime _currentTime;

    private readonly Dictionary<int, List<WorkBreak>> _breaks = new Dictionary<int, List<WorkBreak>>();
    private readonly Dictionary<int, List<WorkBreak>> _calendarBreaks = new Dictionary<int, List<WorkBreak>>();
    /// <summary>
    /// Merged list is supplied breaks followed by calendar breaks, rebuilt per resource by
    /// RebuildMerged; hit testing and FindBreakAt scan it in that order, so supplied breaks win
    /// overlaps.
    /// </summary>
    private readonly Dictionary<int, List<WorkBreak>> _merged = new Dictionary<int, List<WorkBreak>>();
    private readonly HashSet<int> _suppliedResources = new HashSet<int>();
    private readonly HashSet<int> _calendarManaged = new HashSet<int>();

    /// <summary>편집 설정 — 차트가 외부에서 밀어 넣는다.</summary>
    private BreakEditSettings _settings = BreakEditSettings.Default;
    public BreakEditSettings Settings => _settings;

    /// <summary>휴식구간 편집 허용 여부. 기본 꺼짐 = 읽기 전용.</summary>
    public bool IsEnabled { get; private set; }

    /// <summary>BreakEditSettings를 복사해 적용한다. 값이 바뀌었으면 true.</summary>
    public bool ApplySettings(BreakEditSettings settings)
    {
        // Settings are cloned so later changes to the caller's object cannot alter this
        // coordinator without going through ApplySettings.
        BreakEditSettings next = settings?.Clone() ?? BreakEditSettings.Default;
        if (next.ValueEquals(_settings))
            return false;
        _settings = next;
        return true;
    }

    /// <summary>편집 허용을 켜거나 끈다. 끌 때는 진행 중인 제스처와 선택을 함께 취소한다. 바뀌었으면 true.</summary>
    public bool SetEnabled(bool enabled)
    {
        if (IsEnabled == enabled)
            return false;
        IsEnabled = enabled;
        if (!enabled)
        {
            // Cancel runs before ClearSelection so no gesture is left pointing at a break that is
            // no longer selected.
            Cancel();
            ClearSelection();
        }
        return true;
    }

    /// <summary>리소스의 병합된 휴식구간들(입력 순서). 없으면 빈 목록.</summary>
    public IReadOnlyList<WorkBreak> GetBreaks(int resourceId)
        => _merged.TryGetValue(resourceId, out List<WorkBreak>? list) ? list : NoBreaks;

    /// <summary>명시 공급한 리소스별 휴식구간(입력 순서). 없으면 빈 목록.</summary>
    public IReadOnlyList<WorkBreak> GetSuppliedBreaks(int resourceId)
        => _breaks.TryGetValue(resourceId, out List<WorkBreak>? list) ? list : NoBreaks;

    /// <summary>명시 공급 목록이 있는 리소스인가 — GetSuppliedBreaks는 없을 때도 빈 목록을 돌려주므로 따로 구분한다.</summary>
    public bool HasSuppliedList(int resourceId) => _suppliedResources.Contains(resourceId);

    /// <summary>리소스의 명시 공급 휴식구간을 설정한다. 비어 있으면 제거한다. breaks는 정렬·병합 없이 저장한다.
    /// calendarManaged는 그 리소스의 휴식구간이 캘린더 옵션에서 왔는지를 기록한다.
    /// 병합 결과로 선택이 해제되면 true.</summary>
    public bool SetBreaks(int resourceId, IEnumerable<WorkBreak> breaks, bool calendarManaged)
    {
        // Materialized once so an empty or lazy sequence is enumerated a single time.
        List<WorkBreak> list = breaks.ToList();
        if (list.Count == 0)
        {
            _breaks.Remove(resourceId);
            _suppliedResources.Remove(resourceId);
        }
        else
        {
            _breaks[resourceId] = list;
            _suppliedResources.Add(resourceId);
        }
        // The calendar-managed flag is updated even when the list is empty, so clearing breaks can
        // still mark the resource as calendar-managed.
        if (calendarManaged)
            _calendarManaged.Add(resourceId);
        else
            _calendarManaged.Remove(resourceId);
        return RebuildMerged(resourceId);
    }

    /// <summary>리소스의 캘린더 휴식구간 슬롯을 교체한다. 비어 있으면 슬롯을 비운다 — 명시 공급 슬롯은 건드리지 않는다.
    /// 병합 결과로 선택이 해제되면 true.</summary>
    public bool SetCalendarBreaks(int resourceId, IEnumerable<WorkBreak> breaks)
    {
        // 명시 공급 구간과 시작·끝이 모두 같은 캘린더 구간은 뺀다.
        IReadOnlyList<WorkBreak> supplied = GetSuppliedBreaks(resourceId);
        // Only exact Start and End matches are dropped; a calendar break that merely overlaps a
        // supplied one stays and both appear in the merged list.
        List<WorkBreak> calendarOnly = breaks
            .Where(c => !supplied.Any(s => s.Start == c.Start && s.End == c.End))
            .ToList();
        if (calendarOnly.Count == 0)
            _calendarBreaks.Remove(resourceId);
        else
            _calendarBreaks[resourceId] = calendarOnly;
        return RebuildMerged(resourceId);
    }

    /// <summary>캘린더 휴식구간이 있는 리소스 ID 스냅샷 — 순회 중에 슬롯이 지워져도 안전하다.</summary>
    public IReadOnlyList<int> CalendarBreakResourceIds => _calendarBreaks.Keys.ToList();

    /// <summary>캘린더 휴식구간 슬롯을 모두 비우고 리소스별로 다시 병합한다. 그 결과로 선택이 해제되면 true.</summary>
    public bool ClearCalendarBreaks()
    {
        bool anyChanged = false;
        // Keys are copied first because Remove inside the loop would otherwise invalidate the
        // enumerator.
        foreach (int resourceId in _calendarBreaks.Keys.ToList())
        {
            _calendarBreaks.Remove(resourceId);
            anyChanged |= RebuildMerged(resourceId);
        }
        return anyChanged;
    }

    /// <summary>병합 목록을 명시 슬롯+캘린더 슬롯으로 다시 만든다. 선택이 해제되면 true.</summary>
    private bool RebuildMerged(int resourceId)
    {
        IReadOnlyList<WorkBreak> supplied = _breaks.TryGetValue(resourceId, out List<WorkBreak>? listSupplied) ? listSupplied : NoBreaks;
        IReadOnlyList<WorkBreak> calendar = _calendarBreaks.TryGetValue(resourceId, out List<WorkBreak>? listCalendar) ? listCalendar : NoBreaks;
        // The merged entry is removed rather than left empty so HasAnyBreaks can rely on
        // _merged.Count.
        if (supplied.Count == 0 && calendar.Count == 0)
            _merged.Remove(resourceId);
        else
            _merged[resourceId] = supplied.Concat(calendar).ToList();

        // 선택한 휴식구간이 병합 목록에서 사라졌으면 선택을 해제한다.
        if (_selected != null && _selected.Resource.Id == resourceId && !GetBreaks(resourceId).Contains(_selected.Break))
        {
            _selected = null;
            return true;
        }
        return false;
    }

    /// <summary>리소스의 휴식구간이 캘린더 옵션에서 관리되는가.</summary>
    public bool IsCalendarManaged(int resourceId) => _calendarManaged.Contains(resourceId);

    /// <summary>리소스 중 하나라도 휴식구간이 있는가 — 아니면 hit test를 통째로 건너뛴다.</summary>
    public bool HasAnyBreaks => _merged.Count > 0;

    /// <summary>해당 리소스의 휴식구간 중 time을 포함하는 구간(없으면 null).</summary>
    public WorkBreak? FindBreakAt(int resourceId, DateTime time)
    {
        foreach (WorkBreak b in GetBreaks(resourceId))
            if (b.Start <= time && time < b.End)
                return b;
        return null;
    }

    /// <summary>(리소스,시간,x) 위치가 어떤 휴식구간 위인가. 입력 순서대로 먼저 맞은 구간을 돌려준다.
    /// 양 끝선 근처(edgeZonePx)면 ResizeStart/ResizeEnd, 구간 내부면 Move. 폭이 edgeZonePx*3보다 좁은
    /// 구간은 Move만 허용한다. dateToX는 차트의 좌표 변환을 넘긴다.</summary>
    public BreakHit? HitTest(int resourceId, DateTime time, float x,
        Func<DateTime, float> dateToX, float edgeZonePx)
    {
        foreach (WorkBreak b in GetBreaks(resourceId))
        {
            float startX = dateToX(b.Start);
            float endX = dateToX(b.End);
            bool timeInside = b.Start <= time && time < b.End;

            // Below three edge zones the two resize zones would cover the whole break and hide the
            // move zone. For example, with edgeZonePx 4, a break narrower than 12 px only moves.
            if (endX - startX < edgeZonePx * 3)
            {
                // 짧은 구간: 시간 내부이거나 끝선 여유 안이면 Move, 리사이즈는 허용하지 않는다.
                if (timeInside || (x >= startX - edgeZonePx && x <= endX + edgeZonePx))
                    return new BreakHit(b, BreakGestureKind.Move);
                continue;
            }

            // Start edge is tested before end edge, so on a tie at the boundary ResizeStart wins.
            if (Math.Abs(x - startX) <= edgeZonePx) return new BreakHit(b, BreakGestureKind.ResizeStart);
            if (Math.Abs(x - endX) <= edgeZonePx) return new BreakHit(b, BreakGestureKind.ResizeEnd);
            if (timeInside) return new BreakHit(b, BreakGestureKind.Move);
        }
        return null;
    }

    /// <summary>현재 선택된 휴식구간(없으면 null).</summary>
    public ResourceBreakRef? SelectedBreak => _selected;

    /// <summary>선택을 바꾼다. 바뀌었으면 true.</summary>
    public bool Select(ResourceBreakRef? target)
    {
        if (Equals(_selected, target))
            return false;
        _selected = target;
        return true;
    }

    public bool ClearSelection() => Select(null);

    /// <summary>선택된 휴식구간의 리소스가 보이는 리소스에 없으면 선택을 해제한다. 해제했으면 true.</summary>
    public bool ReleaseSelectionOutside(IReadOnlyCollection<int> visibleResourceIds)
    {
        ResourceBreakRef? selected = _selected;
        if (selected is null || visibleResourceIds.Contains(selected.Resource.Id))
            return false;
        return ClearSelection();
    }

    public BreakGestureKind Gesture => _gesture;

    public bool IsDragging => _gesture != BreakGestureKind.None;

    public BreakEditRowTarget? DragTarget => _target;

    public Resource? DragResource => _target?.Resource;

    public ResourceBreakRef? GestureBreak => _gestureBreak;

    public int CurrentX => _currentX;

    public DateTime RangeStart => ProposedRange().Start;

    public DateTime RangeEnd => ProposedRange().End;

    /// <summary>빈 곳에서 새 휴식구간 만들기 제스처를 시작한다.</summary>
    public void Begin(BreakEditRowTarget target, int x, DateTime time)
        => BeginGesture(BreakGestureKind.Create, target, null, x, time);

    /// <summary>기존 휴식구간 이동 제스처를 시작한다.</summary>
    public void BeginMove(BreakEditRowTarget target, ResourceBreakRef breakRef, int x, DateTime time)
        => BeginGesture(BreakGestureKind.Move, target, breakRef, x, time);

    /// <summary>기존 휴식구간 리사이즈 제스처를 시작한다. edge는 ResizeStart/ResizeEnd만 받는다.</summary>
    public void BeginResize(BreakEditRowTarget target, ResourceBreakRef breakRef, BreakGestureKind edge, int x, DateTime time)
    {
        if (edge != BreakGestureKind.ResizeStart && edge != BreakGestureKind.ResizeEnd)
            throw new ArgumentOutOfRangeException(nameof(edge), edge, "리사이즈 가장자리는 ResizeStart/ResizeEnd만 가능하다");
        BeginGesture(edge, target, breakRef, x, time);
    }

    private void BeginGesture(BreakGestureKind kind, BreakEditRowTarget target, ResourceBreakRef? breakRef, int x, DateTime time)
    {
        _gesture = kind;
        _target = target;
        _gestureBreak = breakRef;
        // Both positions start equal so a click with no movement measures zero distance and fails
        // the threshold.
        _startX = _currentX = x;
        _anchorTime = _currentTime = time;
    }

    /// <summary>드래그 중이면 현재 위치를 갱신한다.</summary>
    public void Update(int x, DateTime time)
    {
        if (!IsDragging)
            return;
        _currentX = x;
        _currentTime = time;
    }

    /// <summary>드래그 거리가 최소 거리에 닿았는가. 만들기 제스처는 제안 범위의 픽셀 폭으로도 판정한다.</summary>
    public bool HasReachedThreshold(int minDistancePx, float rangeSpanPx = 0f)
    {
        if (!IsDragging)
            return false;
        if (Math.Abs(_currentX - _startX) >= minDistancePx)
            return true;
        // A Create near a snap boundary can show a range wider than the mouse travel, so its pixel
        // span also counts toward the threshold.
        return _gesture == BreakGestureKind.Create && rangeSpanPx >= minDistancePx;
    }

    /// <summary>제스처를 끝내고 확정할 결과를 돌려준다. 거리 미달·빈 범위·변화 없음이면 null. 제스처 상태는 항상 비운다.</summary>
    public BreakGestureCommit? TryCommit(int minDistancePx, float rangeSpanPx = 0f)
    {
        if (_target is not BreakEditRowTarget target)
            return null;

        BreakGestureKind kind = _gesture;
        ResourceBreakRef? breakRef = _gestureBreak;
        bool reached = HasReachedThreshold(minDistancePx, rangeSpanPx);
        (DateTime start, DateTime end) = ProposedRange();
        // The gesture is cleared on every path, including the rejections below.
        Cancel();

        if (!reached)
            return null;

        if (kind == BreakGestureKind.Create)
            return start == end ? null : new BreakGestureCommit(kind, target, null, start, end);

        if (breakRef is null || (start == breakRef.Break.Start && end == breakRef.Break.End))
            return null;
        return new BreakGestureCommit(kind, target, breakRef, start, end);
    }

    /// <summary>진행 중인 제스처를 취소한다. 취소했으면 true.</summary>
    public bool Cancel()
    {
        if (!IsDragging)
            return false;
        _gesture = BreakGestureKind.None;
        _target = null;
        _gestureBreak = null;
        return true;
    }

    /// <summary>드래그 중인 행에서 프리뷰 사각형을 계산한다. 드래그 중이 아니면 null.</summary>
    public SKRect? GetPreviewRect(float startX, float endX, int headerHeight, int scrollY)
    {
        if (_target is not BreakEditRowTarget target)
            return null;
        int top = headerHeight + target.RowTop - scrollY;
        return new SKRect(startX, top, endX, top + target.RowHeight);
    }

    /// <summary>리사이즈로 줄일 수 있는 최소 길이 — 스냅 간격(최소 1분).</summary>
    private TimeSpan MinDuration => TimeSpan.FromMinutes(Math.Max(1, _settings.SnapStepMinutes));

    /// <summary>제안 범위를 차트가 보정하는 콜백(리소스, 제스처, 대상 휴식구간, 시작, 끝).</summary>
    public Func<Resource, BreakGestureKind, WorkBreak?, DateTime, DateTime, (DateTime Start, DateTime End)>? ClampProposal { get; set; }

    private (DateTime Start, DateTime End) ProposedRange()
    {
        (DateTime Start, DateTime End) raw = RawProposedRange();
        if (ClampProposal == null || _target is not BreakEditRowTarget target)
            return raw;

        (DateTime start, DateTime end) = ClampProposal(target.Resource, _gesture, _gestureBreak?.Break, raw.Start, raw.End);
        // An inverted clamp result collapses to zero length at start. A Create then commits
        // nothing, because start equals end.
        return end < start ? (start, start) : (start, end);
    }

    private (DateTime Start, DateTime End) RawProposedRange()
    {
        int step = _settings.SnapStepMinutes;
        TimeSpan delta = _currentTime - _anchorTime;
        ResourceBreakRef? breakRef = _gestureBreak;

        if (breakRef != null)
        {
            WorkBreak original = breakRef.Break;
            switch (_gesture)
            {
                case BreakGestureKind.Move:
                {
                    DateTime start = Snap(original.Start + delta, step);
                    // Move snaps only the start and keeps the original length, so the end may fall
                    // off the snap grid.
                    return (start, start + (original.End - original.Start));
                }
                case BreakGestureKind.ResizeStart:
                {
                    // The start can reach at most End minus one snap step. For example, with a
                    // 15-minute step and a break ending at 12:00, the start stops at 11:45.
                    DateTime latestStart = original.End - MinDuration;
                    DateTime start = Snap(original.Start + delta, step);
                    return (start > latestStart ? latestStart : start, original.End);
                }
                case BreakGestureKind.ResizeEnd:
                {
                    DateTime earliestEnd = original.Start + MinDuration;
                    DateTime end = Snap(original.End + delta, step);
                    return (original.Start, end < earliestEnd ? earliestEnd : end);
                }
            }
        }

        // Create snaps both ends independently and orders them, so dragging leftward works. Both
        // ends on one step gives an empty range that TryCommit rejects.
        DateTime anchor = Snap(_anchorTime, step);
        DateTime current = Snap(_currentTime, step);
        return anchor <= current ? (anchor, current) : (current, anchor);
    }

    /// <summary>time을 그 날 0시 기준 stepMinutes 간격에 맞춘다.</summary>
    public static DateTime Snap(DateTime time, int stepMinutes)
        => TimeStepSnapMath.SnapToStep(time, time.Date, stepMinutes);
}
