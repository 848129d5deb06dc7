/*
 * Hosts the auxiliary chart of parked, unassigned tasks, either above the main chart in PanelSplit
 * or docked in the second panel of _rightSplit. SetPlacement moves InnerSplit between these two
 * parents and switches the renderer's list mode. When docked right, visibility and width go
 * through _rightSplit; otherwise height and visibility are handled by the base class. SetRenderer
 * copies the main renderer's settings into a newly set UnassignedTasksRenderer. A left click
 * selects a parked task and clears the main selection, and the change is reported through
 * UnassignedSelectionNotifier.
 */
using System.Drawing;
using System.Windows.Forms;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Models.Events;

namespace SyncGantt.Controls;

internal sealed class UnassignedGanttHost : HeaderedAuxGanttHostBase
{
    /// <summary>
    /// The task store behind this panel; its Count feeds the header and its Changed event drives
    /// selection cleanup and redraws.
    /// </summary>
    private readonly UnassignedTaskParking _parking;
    private readonly Action _onInitialized;
    private readonly Action? _onSelectionStateChanged;
    private readonly UnassignedSelectionNotifier _selectionNotifier;
    private readonly SplitContainer _rightSplit;
    /// <summary>
    /// Starts at the enum's default value; SetPlacement ignores a request for the current
    /// placement.
    /// </summary>
    private UnassignedGanttPlacement _placement;
    /// <summary>
    /// Kept unscaled: ScaleLength is applied before setting the splitter, and UnscaleLength when
    /// reading the panel back.
    /// </summary>
    private int _width = GanttConstants.UnassignedGanttDefaultWidth;
    /// <summary>
    /// Set by OnRightSplitterMoving and cleared by OnRightSplitterMoved, so only a user drag
    /// updates the stored width.
    /// </summary>
    private bool _userDraggingWidth;

    public UnassignedGanttHost(
        IAuxGanttHostContext context,
        SplitContainer panelSplit,
        SplitContainer innerSplit,
        SplitContainer rightSplit,
        UnassignedTaskParking parking,
        Action onInitialized,
        Action<UnassignedTaskSelectionChangedEventArgs> raiseSelectionChanged,
        Action? onSelectionStateChanged = null)
        : base(context, panelSplit, innerSplit, defaultHeight: GanttConstants.UnassignedGanttDefaultHeight, minHeight: GanttConstants.UnassignedGanttMinHeight)
    {
        _rightSplit = rightSplit;
        _parking = parking;
        _onInitialized = onInitialized;
        _onSelectionStateChanged = onSelectionStateChanged;
        // The notifier reads the selection through this closure. A null id, or an id that is no
        // longer parked, raises the event with Task set to null.
        _selectionNotifier = new UnassignedSelectionNotifier(
            () => _selectedTaskId,
            taskId => raiseSelectionChanged(new UnassignedTaskSelectionChangedEventArgs
            {
                TaskId = taskId,
                Task = taskId.HasValue ? _parking.Find(taskId.Value)?.Task : null
            }));
    }

    public UnassignedGanttPlacement Placement => _placement;
    public int PanelWidth => _width;

    /// <summary>
    /// When docked right, the panel counts as visible when _rightSplit's second panel is not
    /// collapsed.
    /// </summary>
    public override bool IsVisible => _placement == UnassignedGanttPlacement.Right
        ? !_rightSplit.Panel2Collapsed
        : base.IsVisible;

    public int? SelectedTaskId => _selectedTaskId;

    public bool SingleRowMode => _singleRowMode;

    /// <summary>
    /// Single-row mode allows a lower minimum height than the base class.
    /// </summary>
    protected override int MinHeight => _singleRowMode ? GanttConstants.UnassignedGanttSingleRowMinHeight : base.MinHeight;

    private int? _selectedTaskId;
    private bool _singleRowMode;
    /// <summary>
    /// Height saved on entering single-row mode and restored on leaving it; used only in the top
    /// placement.
    /// </summary>
    private int _heightBeforeSingleRow;

    public void SetSingleRowMode(bool enabled)
    {
        if (_singleRowMode == enabled)
        {
            return;
        }
        _singleRowMode = enabled;
        ApplySingleRowMode();
        // Height changes apply only on top; the right dock is sized by width instead.
        if (_placement != UnassignedGanttPlacement.Right)
        {
            if (enabled)
            {
                _heightBeforeSingleRow = Height;
                SetHeight(GanttConstants.UnassignedGanttSingleRowFitHeight);
            }
            else
            {
                SetHeight(_heightBeforeSingleRow);
            }
        }
        Chart?.InvalidateChart(true);
    }

    public void ApplySingleRowMode()
    {
        // Only an UnassignedTasksRenderer receives the flag; any other renderer is left unchanged,
        // and the other Apply methods follow the same rule.
        if (Chart?.ActiveRenderer is UnassignedTasksRenderer rendererRef)
        {
            rendererRef.SingleRowMode = _singleRowMode;
        }
    }

    public void SetPlacement(UnassignedGanttPlacement placement)
    {
        if (_placement == placement)
        {
            return;
        }

        EnsureInitialized();
        // Read before _placement changes, because IsVisible checks a different split for each
        // placement; SetVisible then applies the same state to the new place.
        var wasVisible = IsVisible;
        _placement = placement;

        if (placement == UnassignedGanttPlacement.Right)
        {
            MoveToRightDock();
        }
        else
        {
            MoveToTop();
        }

        ApplyListMode();
        SetVisible(wasVisible);
        Context.RefreshMainLayoutAfterAuxChange();
    }

    private void MoveToRightDock()
    {
        // The old host panel is collapsed first. Layout is suspended on both panels during the
        // move, and the header panel is collapsed for the right dock.
        PanelSplit.Panel1Collapsed = true;
        PanelSplit.Panel1.SuspendLayout();
        _rightSplit.Panel2.SuspendLayout();
        InnerSplit.Panel1Collapsed = true;
        // Adding the control to another panel's Controls moves InnerSplit; the check avoids adding
        // it again to its current parent.
        if (InnerSplit.Parent != _rightSplit.Panel2)
        {
            _rightSplit.Panel2.Controls.Add(InnerSplit);
        }
        _rightSplit.Panel2.ResumeLayout();
        PanelSplit.Panel1.ResumeLayout();
    }

    private void MoveToTop()
    {
        // Mirror of MoveToRightDock, except the header panel is shown and the splitter is aligned
        // with the main chart afterwards.
        _rightSplit.Panel2Collapsed = true;
        _rightSplit.Panel2.SuspendLayout();
        PanelSplit.Panel1.SuspendLayout();
        InnerSplit.Panel1Collapsed = false;
        if (InnerSplit.Parent != PanelSplit.Panel1)
        {
            PanelSplit.Panel1.Controls.Add(InnerSplit);
        }
        PanelSplit.Panel1.ResumeLayout();
        _rightSplit.Panel2.ResumeLayout();
        SyncInnerSplitter();
    }

    public void SetWidth(int width)
    {
        // The width is clamped and stored even when not applied; ApplyWidth uses it later once the
        // panel is docked right and visible.
        _width = Math.Max(GanttConstants.UnassignedGanttMinWidth, width);
        if (_placement == UnassignedGanttPlacement.Right && IsVisible)
        {
            ApplyWidth();
        }
    }

    private void ApplyWidth()
    {
        if (_rightSplit.Panel2Collapsed)
        {
            return;
        }

        // Setting the minimum size throws when the split is too narrow; the clamp below then works
        // with whatever minimum is already in place.
        try
        {
            _rightSplit.Panel2MinSize = ScaleLength(GanttConstants.UnassignedGanttMinWidth);
        }
        catch (InvalidOperationException)
        {
            // 보조 창 자리가 더 좁아 무력화됨 → SplitterDistance를 직접 조정.
        }

        var desired = ScaleLength(_width);
        // Returns the splitter distance to use, or null, in which case the splitter is left where
        // it is.
        var clamped = SplitLayoutMath.ClampPanel2Distance(
            desired,
            _rightSplit.Width,
            _rightSplit.Panel1MinSize,
            _rightSplit.Panel2MinSize,
            _rightSplit.SplitterWidth);
        if (!clamped.HasValue)
        {
            return;
        }

        // Any exception from setting the distance is ignored, which leaves the current layout.
        try
        {
            _rightSplit.SplitterDistance = clamped.Value;
        }
        catch
        {
        }
    }

    protected override void ApplyPanelSize()
    {
        if (_placement != UnassignedGanttPlacement.Right)
        {
            base.ApplyPanelSize();
            return;
        }

        if (IsVisible)
        {
            ApplyWidth();
        }
    }

    /// <summary>우측 도킹 Splitter 드래그 완료 시 SplitterMoved에서 호출. 폭을 저장한다.</summary>
    public void OnRightSplitterMoved()
    {
        // The flag tells a user drag apart from splitter moves made in code, such as those in
        // ApplyWidth, which would otherwise overwrite the stored width.
        if (!_userDraggingWidth)
        {
            // 프로그램적 이동은 무시함.
            return;
        }
        _userDraggingWidth = false;

        if (_placement != UnassignedGanttPlacement.Right || _rightSplit.Panel2Collapsed)
        {
            return;
        }

        // The panel width is converted back to unscaled units; a non-positive result is ignored,
        // and anything else is clamped to the minimum.
        var pixelWidth = UnscaleLength(_rightSplit.Panel2.Width);
        if (pixelWidth > 0)
        {
            _width = Math.Max(GanttConstants.UnassignedGanttMinWidth, pixelWidth);
        }
    }

    public void OnRightSplitterMoving()
    {
        _userDraggingWidth = true;
    }

    public void ReapplyPlacementLayout()
    {
        if (_placement == UnassignedGanttPlacement.Right && IsVisible)
        {
            ApplyWidth();
        }
    }

    public void ApplyListMode()
    {
        if (Chart?.ActiveRenderer is UnassignedTasksRenderer rendererRef)
        {
            // List mode is on exactly when the panel is docked right.
            rendererRef.ListMode = _placement == UnassignedGanttPlacement.Right;
        }
    }

    public override void SetVisible(bool visible)
    {
        if (_placement == UnassignedGanttPlacement.Right)
        {
            EnsureInitialized();
            // Showing the panel applies the stored width and reloads data; in both cases the main
            // layout is refreshed.
            _rightSplit.Panel2Collapsed = !visible;
            if (visible)
            {
                ApplyWidth();
                SyncData();
            }

            Context.RefreshMainLayoutAfterAuxChange();
            return;
        }

        base.SetVisible(visible);
    }

    /// <summary>
    /// A newly set renderer receives every setting this host keeps, including selection and modes;
    /// data is loaded only when the panel is visible.
    /// </summary>
    public void SetRenderer(IAuxChartRenderer renderer)
    {
        EnsureInitialized();
        Chart.ActiveRenderer = renderer;

        ApplyCaptionSettings();
        ApplyMessages();
        ApplyTooltipContentResolver();
        ApplyFontSettings();
        ApplySelection();
        ApplySingleRowMode();
        ApplyListMode();
        ApplyProgressBarLayout();
        ApplyTaskBarStyle();
        if (IsVisible)
        {
            SyncData();
        }
    }

    protected override void OnInitialize()
    {
        Chart = new AuxChartControl
        {
            Dock = DockStyle.Fill,
            // 미할당 보조 영역은 작업/연결선만 그리며 배경 후처리를 하지 않는다.
            DrawNonWorkingBackgroundEnabled = false,
            AccessibleName = "미할당 간트 차트",
            AccessibleRole = AccessibleRole.Graphic,
            AccessibleDescription = "보관 중인 작업 목록"
        };
        // The chart fills the lower panel of InnerSplit, and the header label sits in the upper
        // panel.
        InnerSplit.Panel2.Controls.Add(Chart);
        InnerSplit.Panel1.BackColor = ColorTranslator.FromHtml("#FFFFFF");
        InnerSplit.Panel1.AccessibleName = "미할당 간트 헤더 패널";
        InnerSplit.Panel1.AccessibleRole = AccessibleRole.Pane;

        // Any earlier label is disposed before it is replaced.
        HeaderLabel?.Dispose();
        HeaderLabel = CreateHeaderLabel(Context.Messages.UnassignedGanttPlaceholderHeaderText, "미할당 간트 헤더");
        InnerSplit.Panel1.Controls.Add(HeaderLabel);
        PanelSplit.AccessibleName = "미할당 간트 영역";
        PanelSplit.AccessibleRole = AccessibleRole.Pane;

        WireUnhandledWheel(Chart);
        Chart.DragSurface.MouseClick += OnCanvasMouseClick;
        _parking.Changed += (_, _) =>
        {
            // A selected task that left parking is deselected even while the panel is hidden; the
            // redraw only happens when the panel is visible.
            if (_selectedTaskId is { } sel && !_parking.Contains(sel))
            {
                SetSelectedTask(null);
            }
            if (!IsVisible || Chart == null)
            {
                return;
            }
            UpdateHeaderLabel();
            Chart.InvalidateChart(true);
        };
        SyncInnerSplitter();
        // Runs after the chart, header and event hooks exist, so the callback sees a complete
        // panel.
        _onInitialized();
    }

    public override void UpdateHeaderLabel()
    {
        if (HeaderLabel == null)
        {
            return;
        }

        var count = _parking.Count;
        HeaderLabel.Text = Context.Messages.GetUnassignedHeaderText(count);
        // The header is emphasised while at least one task is parked.
        HeaderLabel.Emphasis = count > 0;
        HeaderLabel.AccessibleDescription = $"보관 중 {count}건";
    }

    public override void SyncInnerSplitter()
    {
        // In the right dock the header panel is collapsed, so there is no splitter to align.
        if (_placement == UnassignedGanttPlacement.Right)
        {
            return;
        }

        if (InnerSplit == null || Context.MainSplitContainer == null)
        {
            return;
        }
        // InnerSplit's splitter follows the main split container's distance; a failed assignment
        // is dropped and retried on the next call.
        if (InnerSplit.SplitterDistance != Context.MainSplitContainer.SplitterDistance)
        {
            try
            {
                InnerSplit.SplitterDistance = Context.MainSplitContainer.SplitterDistance;
            }
            catch (InvalidOperationException)
            {
                // 보조 창 폭이 더 좁아 적용할 수 없음. 다음 호출에서 재시도됨.
            }
        }
    }

    protected override void OnSyncData()
    {
        // Reloads the resource view, current display tasks and calendar, then the timeline, pushes
        // a redraw and updates the header count.
        State.UpdateData(
            Context.ResourceView,
            Context.GetCurrentDisplayTasks(),
            Context.CalendarService,
            null);
        ApplyCurrentTimeline();
        Push(true);
        UpdateHeaderLabel();
    }

    public void ApplyCaptionSettings()
    {
        if (Chart?.ActiveRenderer is UnassignedTasksRenderer rendererRef)
        {
            rendererRef.TaskCaptionSettings = Context.Renderer.TaskCaptionSettings;
        }
    }

    public void ApplyTooltipContentResolver()
    {
        if (Chart?.ActiveRenderer is UnassignedTasksRenderer rendererRef)
        {
            rendererRef.TooltipContentResolver = Context.Renderer.TaskTooltipContentResolver;
        }
    }

    public void ApplyTaskBarStyle()
    {
        if (Chart?.ActiveRenderer is UnassignedTasksRenderer rendererRef)
        {
            rendererRef.TaskBarStyle = Context.Renderer.TaskBarStyle;
        }
    }

    public void ApplyProgressBarLayout()
    {
        if (Chart?.ActiveRenderer is UnassignedTasksRenderer rendererRef)
        {
            rendererRef.ProgressBarLayout = Context.Renderer.ProgressBarLayout;
        }
    }

    public void ApplyMessages()
    {
        if (Chart?.ActiveRenderer is UnassignedTasksRenderer rendererRef)
        {
            rendererRef.Messages = Context.Messages;
        }
    }

    public void ApplyFontSettings()
    {
        if (Chart?.ActiveRenderer is UnassignedTasksRenderer rendererRef)
        {
            rendererRef.ApplyFontSettings(Context.FontSettings);
            Chart.InvalidateChart(dataChanged: false);
        }
    }

    private void OnCanvasMouseClick(object? sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left || Chart?.ActiveRenderer is not UnassignedTasksRenderer rendererRef)
        {
            return;
        }

        var logical = Chart.ToLogical(e.Location);
        // The hit test runs in logical coordinates with the chart's viewport, sync state and
        // vertical scroll. A miss gives null, which clears the selection.
        var taskId = rendererRef.GetTaskIdAt(logical.X, logical.Y, Chart.LogicalViewport, Chart.CurrentSyncState, Chart.CurrentScrollY);
        // While deferred, the event is raised at most once, at scope end, and only if the
        // selection differs from the one at entry. Clicking the task that is already selected
        // raises nothing.
        using (_selectionNotifier.Defer())
        {
            SetSelectedTask(taskId);
            if (taskId != null)
            {
                // The main selection is cleared only when a parked task was hit, so the two
                // selections do not coexist.
                Context.SelectionService.ClearSelection();
            }
        }
    }

    public void SyncSelection()
    {
        // Any selection in the main chart drops the parked selection; this is the other side of
        // the click handler's rule.
        if (Context.SelectionService.SelectedTaskIds.Count > 0)
        {
            SetSelectedTask(null);
        }
    }

    public void SetSelectedTask(int? taskId)
    {
        // Setting the same id does nothing, so no redraw or notification happens.
        if (_selectedTaskId == taskId)
        {
            return;
        }

        _selectedTaskId = taskId;
        ApplySelection();
        _onSelectionStateChanged?.Invoke();
        Chart?.InvalidateBaseLayer();
        _selectionNotifier.Notify(taskId);
    }

    public void ApplySelection()
    {
        if (Chart?.ActiveRenderer is UnassignedTasksRenderer rendererRef)
        {
            rendererRef.SelectedTaskId = _selectedTaskId;
        }
    }
}
