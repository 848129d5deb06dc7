/*
 * Tracks one edge-drag resize of a task bar. TryStartResize saves the task, the edge, the mouse X,
 * the original dates, the working duration, the effort and the modifier keys. UpdateResizeOffset
 * keeps the pixel distance moved. GetPreviewDates turns that distance into a new start or end,
 * which can be snapped to a time step and is moved onto working time. CommitResize writes the
 * result to the task and passes tasks that share a resource to conflict resolution, which can
 * restore the saved values.
 */
using System.Windows.Forms;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Controls;

/// <summary>
/// 작업 일정 resize(양끝 드래그) 상태·미리보기·커밋 로직.
/// </summary>
internal sealed class TaskResizeHandler
{
    public bool IsResizing { get; private set; }
    public GanttTask? ResizeTask { get; private set; }
    public ResizeEdge Edge { get; private set; } = ResizeEdge.None;
    public int ResizeStartMouseX { get; private set; }
    public int CurrentResizeOffset { get; private set; }

    public DateTime OriginalStart { get; private set; }
    public DateTime OriginalEnd { get; private set; }
    /// <summary>
    /// Saved together with the original dates so the manual-conflict callback in CommitResize can
    /// put the task back exactly.
    /// </summary>
    private TimeSpan _originalWorkingDuration;
    private double _originalEffortHours;
    /// <summary>
    /// Keeps the keys held when the drag began, while _activeModifiers follows later changes made
    /// through TryUpdateModifiers.
    /// </summary>
    public Keys GestureModifiers { get; private set; }

    private bool IsTimeSnapActive()
    {
        // Snapping needs the currently held keys to trigger it, and on the left edge it also needs
        // ApplyToLeftEdge.
        return (Edge != ResizeEdge.Left || TimeSnapSettings.ApplyToLeftEdge)
            && TimeSnapSettings.IsTriggeredBy(_activeModifiers);
    }

    private DateTime ProposeEdgeDate(
        SyncGantt.Components.GanttChartRenderer renderer,
        IWorkCalendarService calendarService,
        DateTime anchor,
        double deltaUnit)
    {
        // Goes through chart units and back, so a delta is added in units. For example, an anchor
        // at unit 10 plus 2.5 gives the date at unit 12.5.
        var rawDate = renderer.UnitsToDateTime(renderer.DateTimeToUnits(anchor) + deltaUnit);
        if (IsTimeSnapActive())
        {
            rawDate = TimeStepSnapMath.SnapToStep(rawDate, anchor, TimeSnapSettings.StepMinutes);
        }
        // A date that lands in non-working time is pushed forward to the next working time.
        return calendarService.IsWorking(rawDate) ? rawDate : calendarService.SnapToNextWorking(rawDate);
    }

    public ResizeTimeSnapSettings TimeSnapSettings { get; set; } = new();
    private Keys _activeModifiers;

    /// <summary>
    /// Returns true only when the key change turns snapping on or off, which tells the caller the
    /// preview must be redrawn. It returns false when no resize is active or the keys are
    /// unchanged.
    /// </summary>
    public bool TryUpdateModifiers(Keys modifiers)
    {
        if (!IsResizing || _activeModifiers == modifiers)
        {
            return false;
        }

        var wasActive = IsTimeSnapActive();
        _activeModifiers = modifiers;
        return IsTimeSnapActive() != wasActive;
    }

    /// <summary>
    /// Overwrites any earlier state; the values captured here are the ones restored on a manual
    /// conflict.
    /// </summary>
    public void TryStartResize(GanttTask task, int mouseX, ResizeEdge edge, Keys modifiers)
    {
        IsResizing = true;
        ResizeTask = task;
        Edge = edge;
        ResizeStartMouseX = mouseX;
        CurrentResizeOffset = 0;
        OriginalStart = task.StartDate;
        OriginalEnd = task.EndDate;
        _originalWorkingDuration = task.WorkingDuration;
        _originalEffortHours = task.EffortHours;
        _activeModifiers = modifiers;
        GestureModifiers = modifiers;
    }

    public void UpdateResizeOffset(int mouseX)
    {
        // Signed distance: pressing at 200 and moving to 170 gives -30, which moves the edge left.
        CurrentResizeOffset = mouseX - ResizeStartMouseX;
    }

    /// <summary>미리보기용 시작/종료. 오프셋이 픽셀 5 미만이어도 계산은 가능.</summary>
    public (DateTime Start, DateTime End) GetPreviewDates(
        GanttChartRenderer renderer,
        IWorkCalendarService calendarService)
    {
        // The scale is floored at 1 so it never divides by zero. For example, 30 px at 10 px per
        // unit gives 3 units.
        var pixelsPerU = Math.Max(1, renderer.EffectivePixelsPerUnit);
        var deltaUnit = (double)CurrentResizeOffset / pixelsPerU;

        DateTime newStart, newEnd;
        if (Edge == ResizeEdge.Left)
        {
            newStart = ProposeEdgeDate(renderer, calendarService, OriginalStart, deltaUnit);
            newEnd = OriginalEnd;
            // The start may not reach or pass the end; dragging the left edge past it leaves the
            // start one hour before the end.
            if (newStart >= newEnd)
            {
                newStart = newEnd.AddHours(-1);
            }
        }
        else
        {
            newStart = OriginalStart;
            newEnd = ProposeEdgeDate(renderer, calendarService, OriginalEnd, deltaUnit);
            // Same rule for the right edge: the end stays at least one hour after the start.
            if (newEnd <= newStart)
            {
                newEnd = newStart.AddHours(1);
            }
        }

        return (newStart, newEnd);
    }

    /// <summary>
    /// ResizeTask 일정을 적용하고 충돌·전파 처리. 미커밋 시 원래 일정으로 복원하며 false.
    /// 성공 시 내부 상태를 리셋한다(후속 처리 중 예외 없음이 전제).
    /// </summary>
    public bool CommitResize(TaskDragCommitContext context)
    {
        if (!IsResizing || ResizeTask == null)
        {
            return false;
        }

        // 5픽셀 미만 드래그 무시
        if (Math.Abs(CurrentResizeOffset) < 5)
        {
            // A drag under 5 px either way, such as -4, counts as a click: the state is cleared
            // and the task is not touched.
            CancelResize();
            return false;
        }

        // Copied to locals because ResetState below clears the handler's properties, while the
        // restore closure must still see these values.
        var originalStart = OriginalStart;
        var originalEnd = OriginalEnd;
        var originalWorkingDuration = _originalWorkingDuration;
        var originalEffortHours = _originalEffortHours;
        var resizeTask = ResizeTask;

        // The task's own calendar gives both the final dates and the working duration and effort
        // derived from them.
        var calendar = context.ResolveCalendar(ResizeTask);
        var (newStart, newEnd) = GetPreviewDates(context.Renderer, calendar);

        ResizeTask.StartDate = newStart;
        ResizeTask.EndDate = newEnd;
        ResizeTask.WorkingDuration = calendar.GetWorkingDuration(newStart, newEnd);
        ResizeTask.EffortHours = calendar.GetEffortHoursBetween(newStart, newEnd);

        // Only other displayed tasks that share at least one assigned resource are candidates; a
        // task without resources gets an empty list.
        var conflictCandidates = context.DisplayTasks
            .Where(t => t.Id != ResizeTask.Id && t.AssignedResourceIds.Any(rid => ResizeTask.AssignedResourceIds.Contains(rid)))
            .ToList();
        context.ResolveConflictsAndPropagate(
            ResizeTask,
            conflictCandidates,
            calendar,
            onManualConflict: () =>
            {
                resizeTask.StartDate = originalStart;
                resizeTask.EndDate = originalEnd;
                resizeTask.WorkingDuration = originalWorkingDuration;
                resizeTask.EffortHours = originalEffortHours;
            });

        // State is reset and true returned even when the conflict callback restored the original
        // schedule.
        ResetState();
        return true;
    }

    public void CancelResize()
    {
        ResetState();
    }

    /// <summary>
    /// The original dates, duration, effort and start X are not cleared here; the next
    /// TryStartResize overwrites them.
    /// </summary>
    private void ResetState()
    {
        IsResizing = false;
        ResizeTask = null;
        Edge = ResizeEdge.None;
        CurrentResizeOffset = 0;
        GestureModifiers = Keys.None;
    }
}
