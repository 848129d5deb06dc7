/*
 * Hosts a read-only auxiliary chart under a header that names the currently selected task, with
 * settings, guide lines and selection pushed in from the shared context. OnInitialize builds the
 * chart and header panel. OnSyncData reloads tasks, timeline and selection, while SyncSelection
 * refreshes selection alone. Guide lines are held in a host-owned list and visibility flag that
 * are re-applied on every change, so values set before the chart exists still take effect. The
 * inner splitter copies the main splitter's distance, guarded by a gate passed in by the caller.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

/// <summary>
/// Read-only order gantt aux host. Reuses the Design 1/2 lifecycle (visibility sync, selection sync,
/// splitter sync, flicker-free refresh) but renders a single placeholder card under a read-only note
/// header. Outside the designated main-gantt areas it intentionally has no tasks, no drag, no selection,
/// no keyboard/context-menu/RowDelete, and no menu click behavior.
/// Aux Host does not own AdjustGanttHeight; it only redistributes space under a fixed outer height.
/// </summary>
internal sealed class OrderGanttHost : HeaderedAuxGanttHostBase
{
    /// <summary>
    /// The caller supplies this gate; while IsSyncing is set, nested SyncInnerSplitter calls return
    /// at once.
    /// </summary>
    private readonly SplitterSyncGate _splitterGate;
    private readonly List<GuideLine> _guideLines = new();
    /// <summary>
    /// Guide lines start visible, and this flag is kept even before the chart exists.
    /// </summary>
    private bool _showGuideLines = true;

    public OrderGanttHost(
        IAuxGanttHostContext context,
        SplitContainer panelSplit,
        SplitContainer innerSplit,
        SplitterSyncGate splitterGate)
        : base(context, panelSplit, innerSplit, defaultHeight: GanttConstants.OrderGanttDefaultHeight, minHeight: GanttConstants.OrderGanttMinHeight)
    {
        _splitterGate = splitterGate;
    }

    public IList<GuideLine> GuideLines => _guideLines;

    public void SetGuideLines(IEnumerable<GuideLine>? lines)
    {
        // The call replaces the list rather than merging into it; a null argument leaves the list
        // empty, which clears the chart's guide lines.
        _guideLines.Clear();
        if (lines != null)
            _guideLines.AddRange(lines);
        ApplyGuideLines();
    }

    /// <summary>Re-applies <see cref="GuideLines"/> + visibility without clearing (e.g. after a label-offset change).</summary>
    public void RefreshGuideLines()
        => ApplyGuideLines();

    public void SetGuideLinesVisible(bool show)
    {
        _showGuideLines = show;
        ApplyGuideLines();
    }

    private void ApplyGuideLines()
    {
        // There is no chart before initialization, so the stored list and flag are applied later
        // by the ApplyGuideLines call in OnInitialize.
        if (Chart == null)
            return;
        Chart.GuideLines = _guideLines;
        Chart.ShowGuideLines = _showGuideLines;
        // The invalidation comes after both assignments, so the redraw uses the new list and the
        // new flag together.
        Chart.InvalidateBaseLayer();
    }

    /// <summary>Swaps the chart's active renderer, then re-applies the shared caption / message / font /
    /// progress / bar settings. Data is resynced via <see cref="SyncData"/> only while the host is visible.</summary>
    public void SetRenderer(IAuxChartRenderer renderer)
    {
        // Initialization must come first because the chart is dereferenced with the null-forgiving
        // operator on the next line.
        EnsureInitialized();
        Chart!.ActiveRenderer = renderer;
        // The settings are re-applied after the swap because each Apply method writes only to a
        // DependencyPathStripRenderer, so a newly set renderer would otherwise lack them.
        ApplyCaptionSettings();
        ApplyMessages();
        ApplyFontSettings();
        ApplyProgressBarLayout();
        ApplyTaskBarStyle();
        // While the host is hidden, data is not pushed here and the renderer waits for the next
        // sync.
        if (IsVisible)
            SyncData();
    }

    protected override void OnInitialize()
    {
        Chart = new AuxChartControl
        {
            Dock = DockStyle.Fill,
            DrawNonWorkingBackgroundEnabled = false,
            AccessibleName = "오더 간트 차트",
            AccessibleDescription = "선택된 작업의 선행/후행 의존성 체인을 표시하는 읽기 전용 간트 차트",
            AccessibleRole = AccessibleRole.Graphic,
        };
        InnerSplit.Panel2.Controls.Add(Chart);

        InnerSplit.Panel1.BackColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
        InnerSplit.Panel1.AccessibleName = "오더 간트 헤더 패널";
        InnerSplit.Panel1.AccessibleRole = AccessibleRole.Grouping;

        // Any earlier label is disposed before a new one is created, so repeated initialization
        // leaves no stray label.
        HeaderLabel?.Dispose();
        HeaderLabel = CreateHeaderLabel(
            Context.Messages.OrderGanttPlaceholderHeaderText,
            "오더 간트 선택 작업 헤더",
            "현재 선택된 작업의 이름을 표시");

        InnerSplit.Panel1.Controls.Add(HeaderLabel);

        PanelSplit.AccessibleName = "오더 간트 영역";
        PanelSplit.AccessibleRole = AccessibleRole.Grouping;

        WireUnhandledWheel(Chart);
        // This applies guide lines stored before the chart existed, then aligns the inner splitter
        // with the main one.
        ApplyGuideLines();
        SyncInnerSplitter();
    }

    public override void UpdateHeaderLabel()
    {
        if (HeaderLabel == null)
            return;

        var selectedTask = Context.SelectionService.SelectedTask;
        // With no selection, the header shows the placeholder text without emphasis; otherwise it
        // shows the task name with emphasis.
        if (selectedTask == null)
        {
            HeaderLabel.Text = Context.Messages.OrderGanttPlaceholderHeaderText;
            HeaderLabel.Emphasis = false;
            HeaderLabel.AccessibleDescription = "선택된 작업 없음";
            return;
        }

        HeaderLabel.Text = Context.Messages.GetOrderSelectedTaskHeaderText(selectedTask.Name);
        HeaderLabel.Emphasis = true;
        HeaderLabel.AccessibleDescription = "선택된 작업: " + selectedTask.Name;
    }

    public override void SyncInnerSplitter()
    {
        // The method returns early while a sync is in progress, so a sync triggered by the
        // assignment below cannot re-enter.
        if (_splitterGate.IsSyncing)
            return;

        _splitterGate.IsSyncing = true;
        try
        {
            // An exception from the distance setter, such as a value outside the panel's allowed
            // range, is swallowed, and finally always resets the gate.
            InnerSplit.SplitterDistance = Context.MainSplitContainer.SplitterDistance;
        }
        catch
        {
        }
        finally
        {
            _splitterGate.IsSyncing = false;
        }
    }

    protected override void OnSyncData()
    {
        // Capacities are passed as null. The timeline, selection and a data-changed push then
        // follow in order, and the header is refreshed last from the same selection.
        State.UpdateData(
            Context.ResourceView,
            Context.GetCurrentDisplayTasks(),
            Context.CalendarService,
            resourceCapacities: null);
        ApplyCurrentTimeline();
        State.UpdateSelection(Context.SelectionService.SelectedTask);
        Push(dataChanged: true);
        UpdateHeaderLabel();
    }

    public void SyncSelection()
    {
        // This is skipped while the host is hidden or before initialization; OnSyncData applies
        // the selection again on the next data sync.
        if (Chart == null || !IsVisible)
            return;

        State.UpdateSelection(Context.SelectionService.SelectedTask);
        Push(dataChanged: false);
        UpdateHeaderLabel();
    }

    public void ApplyCaptionSettings()
    {
        // Each of these Apply methods does nothing unless the active renderer is a
        // DependencyPathStripRenderer.
        if (Chart?.ActiveRenderer is DependencyPathStripRenderer placeholder)
            placeholder.TaskCaptionSettings = Context.Renderer.TaskCaptionSettings;
    }

    public void ApplyTaskBarStyle()
    {
        if (Chart?.ActiveRenderer is DependencyPathStripRenderer placeholder)
            placeholder.TaskBarStyle = Context.Renderer.TaskBarStyle;
    }

    public void ApplyProgressBarLayout()
    {
        if (Chart?.ActiveRenderer is DependencyPathStripRenderer placeholder)
            placeholder.ProgressBarLayout = Context.Renderer.ProgressBarLayout;
    }

    public void ApplyMessages()
    {
        if (Chart?.ActiveRenderer is DependencyPathStripRenderer placeholder)
            placeholder.Messages = Context.Messages;
    }

    public void ApplyFontSettings()
    {
        if (Chart == null)
            return;
        if (Chart.ActiveRenderer is DependencyPathStripRenderer placeholder)
            placeholder.ApplyFontSettings(Context.FontSettings);
        // The guide-line font is applied whatever the renderer type, and the base layer is then
        // invalidated so the next draw uses it.
        Chart.ApplyGuideLineFont(GanttFontResolver.Resolve(Context.FontSettings, GanttFontScope.GuideLineLabel));
        Chart.InvalidateBaseLayer();
    }
}
