/*
 * Drives one tooltip shared by four kinds of hover content: tasks, hidden timeline gaps,
 * dependency violations and guide lines. Each Handle method formats its text and calls ShowCore
 * only when something differs from what is already shown, so repeated calls for the same target do
 * not restart the tooltip. Hover handling is framed: BeginHoverFrame clears the claim, a Handle
 * call or KeepVisible during the frame claims it, and EndHoverFrame hides the tooltip if nothing
 * did. Counters record how often it was actually shown or hidden.
 */
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Services;

namespace SyncGantt.Controls;

/// <summary>
/// Manages tooltip display for tasks and timeline gaps.
/// </summary>
internal sealed class GanttTooltipManager : IDisposable
{
    private readonly GanttToolTip _toolTip;
    private readonly TaskTooltipContentService _contentService;
    private bool _tooltipVisible;
    private TooltipKind _tooltipKind;
    private string? _lastTooltipText;
    private DateTime _lastTooltipGapStart;
    private DateTime _lastTooltipGapEnd;
    private int? _lastTooltipTaskId;
    private Point _lastTooltipPoint = Point.Empty;
    /// <summary>
    /// Kind claimed during the current hover frame; None at the frame's end means no handler wanted
    /// a tooltip.
    /// </summary>
    private TooltipKind _frameClaim;
    /// <summary>
    /// EndHoverFrame acts only after a BeginHoverFrame, so an unpaired end is ignored.
    /// </summary>
    private bool _frameOpen;

    public GanttTooltipManager()
    {
        _toolTip = new GanttToolTip
        {
            InitialDelay = GanttConstants.TooltipInitialDelay,
            ReshowDelay = GanttConstants.TooltipReshowDelay,
            AutoPopDelay = GanttConstants.TooltipAutoPopDelay,
            ShowAlways = true,
            UseAnimation = false,
            UseFading = false
        };
        _contentService = new TaskTooltipContentService();
    }

    public void HandleHiddenGapTooltip(Control canvas, int mouseX, int mouseY, HiddenGap gap)
    {
        // Claimed before the comparison, so an unchanged gap still counts as handled in this
        // frame.
        _frameClaim = TooltipKind.HiddenGap;
        var tooltipText = TaskTooltipContentService.FormatHiddenGapTooltip(gap);

        var pt = new Point(mouseX + GanttConstants.TooltipOffsetX, mouseY + GanttConstants.TooltipOffsetY);
        var sameGap = _lastTooltipGapStart == gap.Start && _lastTooltipGapEnd == gap.End;
        var sameContent = string.Equals(_lastTooltipText, tooltipText, StringComparison.Ordinal);
        // The point counts as unchanged only if both axes moved less than TooltipMoveThreshold, so
        // a gap tooltip is re-shown and follows the mouse once it moves further.
        var samePoint = Math.Abs(pt.X - _lastTooltipPoint.X) < GanttConstants.TooltipMoveThreshold && Math.Abs(pt.Y - _lastTooltipPoint.Y) < GanttConstants.TooltipMoveThreshold;

        if (!_tooltipVisible || !sameGap || !sameContent || !samePoint)
        {
            ShowCore(canvas, tooltipText, pt, GanttConstants.TooltipGapAutoPopDelay, TooltipKind.HiddenGap);
            _lastTooltipGapStart = gap.Start;
            _lastTooltipGapEnd = gap.End;
        }
    }

    public void HandleDependencyViolationTooltip(Control canvas, int mouseX, int mouseY, string tooltipText)
    {
        ShowSimpleTooltip(canvas, mouseX, mouseY, tooltipText, TooltipKind.DependencyViolation);
    }

    private void ShowSimpleTooltip(Control canvas, int mouseX, int mouseY, string tooltipText, TooltipKind kind)
    {
        _frameClaim = kind;
        var pt = new Point(mouseX + GanttConstants.TooltipOffsetX, mouseY + GanttConstants.TooltipOffsetY);
        // Position is ignored here: the same kind and text stay where first shown while the mouse
        // moves.
        if (!_tooltipVisible || _tooltipKind != kind || !string.Equals(_lastTooltipText, tooltipText, StringComparison.Ordinal))
        {
            ShowCore(canvas, tooltipText, pt, GanttConstants.TooltipSimpleAutoPopDelay, kind);
        }
    }

    public void HandleTaskTooltip(Control canvas, int mouseX, int mouseY, GanttTask task, int taskId, in TaskTooltipRequest request)
    {
        var tooltipText = _contentService.FormatTaskTooltip(task, request.Settings, request.ContentResolver);
        // Blank text hides only a task tooltip and makes no claim, so EndHoverFrame can hide any
        // other kind still showing.
        if (string.IsNullOrWhiteSpace(tooltipText))
        {
            HideTaskTooltip(canvas);
            return;
        }

        _frameClaim = TooltipKind.Task;
        // The task id is compared as well as the text, because two tasks can format to the same
        // text.
        if (_lastTooltipTaskId == taskId && _tooltipKind == TooltipKind.Task
            && _tooltipVisible && string.Equals(_lastTooltipText, tooltipText, StringComparison.Ordinal))
        {
            return;
        }
        // Uses a fixed 15-pixel offset rather than the configured tooltip offsets.
        Point pt = new Point(mouseX + 15, mouseY + 15);
        ShowCore(canvas, tooltipText, pt, GanttConstants.TooltipAutoPopDelay, TooltipKind.Task);
        // Set after ShowCore, which clears it, so only a task tooltip leaves a remembered task id.
        _lastTooltipTaskId = taskId;
    }

    internal string? CurrentTaskTooltipText =>
        _tooltipVisible && _tooltipKind == TooltipKind.Task ? _lastTooltipText : null;

    internal int TaskTooltipShowCount { get; private set; }

    public void HandleGuideLineTooltip(Control canvas, int mouseX, int mouseY, string tooltipText)
    {
        ShowSimpleTooltip(canvas, mouseX, mouseY, tooltipText, TooltipKind.GuideLine);
    }

    internal string? CurrentGuideLineTooltipText =>
        _tooltipVisible && _tooltipKind == TooltipKind.GuideLine ? _lastTooltipText : null;

    public void Hide(Control canvas)
    {
        if (_tooltipVisible)
        {
            HideCore(canvas);
        }
        // The task id is cleared even when nothing is visible, so the next task hover always shows
        // again.
        _lastTooltipTaskId = null;
    }

    public void HideTaskTooltip(Control canvas)
    {
        if (_tooltipVisible && _tooltipKind == TooltipKind.Task)
        {
            HideCore(canvas);
        }
        // Other kinds stay visible; only the remembered task id is always reset.
        _lastTooltipTaskId = null;
    }

    public bool IsVisible => _tooltipVisible;

    public void BeginHoverFrame()
    {
        _frameOpen = true;
        _frameClaim = TooltipKind.None;
    }

    public void EndHoverFrame(Control canvas)
    {
        if (!_frameOpen)
        {
            return;
        }
        _frameOpen = false;
        if (_frameClaim == TooltipKind.None)
        {
            Hide(canvas);
        }
    }

    public void KeepVisible(TooltipKind kind)
    {
        // Claims only when that same kind is already showing, so it can keep a tooltip up but
        // never bring one back.
        if (_tooltipVisible && _tooltipKind == kind)
        {
            _frameClaim = kind;
        }
    }

    internal TooltipKind VisibleKind => _tooltipVisible ? _tooltipKind : TooltipKind.None;

    internal int ShowCount { get; private set; }

    internal int HideCount { get; private set; }

    private void ShowCore(Control canvas, string text, Point pt, int duration, TooltipKind kind)
    {
        _toolTip.Show(text, canvas, pt.X, pt.Y, duration);
        _tooltipVisible = true;
        _tooltipKind = kind;
        _lastTooltipText = text;
        _lastTooltipPoint = pt;
        // Cleared on every show; HandleTaskTooltip sets it again afterwards.
        _lastTooltipTaskId = null;
        ShowCount++;
        if (kind == TooltipKind.Task)
        {
            TaskTooltipShowCount++;
        }
    }

    private void HideCore(Control canvas)
    {
        _toolTip.Hide(canvas);
        _tooltipVisible = false;
        _tooltipKind = TooltipKind.None;
        // Clearing the text makes the next Handle call show again even with identical content.
        _lastTooltipText = null;
        HideCount++;
    }

    public void Dispose()
    {
        _toolTip.Dispose();
    }
}
