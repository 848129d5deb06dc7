/*
 * Hosts the auxiliary chart band: it builds a legend panel and an AuxChartControl inside the
 * second split container, fills the shared AuxChartSyncState from the host context, and reports
 * chart clicks and series-visibility changes through the callbacks given to its constructor. Data
 * comes in through the Load methods and filter properties, which store the values and call
 * SyncData only while the band is shown. OnSyncData writes data first and timeline second into
 * State, then repaints chart and legend. Timeline syncs compare a bucket key and force a data
 * rebuild only when it changed. The inner splitter follows the main split container's distance,
 * guarded by a SplitterSyncGate against re-entrant updates.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Windows.Forms;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Services;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

/// <summary>资源直方图 / 库存图 / 资源用量网格图面板的收口宿主。
/// 拥有第二分割容器及其专属的两个容器：AuxLegendPanel（标签）
/// 与 AuxChartControl（图形）。
/// </summary>
internal sealed class AuxChartHost : AuxGanttPanelHostBase
{
    private readonly SplitContainer _outerSplit;
    private readonly SplitContainer _auxSplit;
    /// <summary>
    /// While this gate's IsSyncing flag is true, SyncSplitterDistance returns at once, so an
    /// assignment that leads back into it does not recurse.
    /// </summary>
    private readonly SplitterSyncGate _splitterGate;
    private readonly Action<AuxChartClickedEventArgs> _raiseChartClicked;
    private readonly Action<AuxChartSeriesVisibilityChangedEventArgs> _raiseSeriesVisibilityChanged;
    private AuxLegendPanel? _legendPanel;
    /// <summary>
    /// Bucket key of State at the last data or timeline push; while it is null, the next
    /// OnSyncTimeline forces a data rebuild.
    /// </summary>
    private AuxChartBucketKey? _lastBucketKey;
    private InventoryValueScale _inventoryValueScale;
    /// <summary>
    /// Left null until set through the matching property; passed unchanged into State's Update
    /// calls.
    /// </summary>
    private IReadOnlyCollection<InventoryItemType> _inventoryEnabledItemTypes;
    private IReadOnlyCollection<string> _subResourceVisibleCodes;
    private IReadOnlyCollection<string> _humanResourceVisibleCodes;
    private IReadOnlyCollection<string> _inventoryVisibleItemCodes;
    private bool _filterResourceHistogramBySelection;
    /// <summary>
    /// Kept here so a value set before initialization reaches the legend panel when OnInitialize
    /// creates it.
    /// </summary>
    private bool _legendSeriesToggleEnabled = true;
    /// <summary>
    /// Empty arrays rather than null, so OnSyncData and PruneMissing can enumerate these before any
    /// Load call.
    /// </summary>
    private IReadOnlyList<ResourceCapacityPoint> _resourceCapacities = Array.Empty<ResourceCapacityPoint>();
    private IReadOnlyList<SubResource> _subResources = Array.Empty<SubResource>();
    private IReadOnlyList<SubResourceUsagePoint> _subResourceUsages = Array.Empty<SubResourceUsagePoint>();
    private IReadOnlyList<HumanResource> _humanResources = Array.Empty<HumanResource>();
    private IReadOnlyList<HumanResourceUsagePoint> _humanResourceUsages = Array.Empty<HumanResourceUsagePoint>();
    private IReadOnlyList<HumanResourceCapacityPoint> _humanResourceCapacities = Array.Empty<HumanResourceCapacityPoint>();
    private IReadOnlyList<InventoryItem> _inventoryItems = Array.Empty<InventoryItem>();
    private IReadOnlyList<InventoryTrendPoint> _inventoryTrendPoints = Array.Empty<InventoryTrendPoint>();
    /// <summary>
    /// When false, ApplySelectionState passes nulls into State, so no selection is highlighted.
    /// </summary>
    private bool _highlightSelection = true;

    public AuxChartHost(IAuxGanttHostContext context,
                        SplitContainer outerSplit,
                        SplitContainer auxSplit,
                        SplitterSyncGate splitterGate,
                        Action<AuxChartClickedEventArgs> raiseChartClicked,
                        Action<AuxChartSeriesVisibilityChangedEventArgs> raiseSeriesVisibilityChanged)
        : base(context)
    {
        _outerSplit = outerSplit;
        _auxSplit = auxSplit;
        _splitterGate = splitterGate;
        _raiseChartClicked = raiseChartClicked;
        _raiseSeriesVisibilityChanged = raiseSeriesVisibilityChanged;
    }

    public override bool IsVisible => !_outerSplit.Panel2Collapsed;

    public void SetVisible(bool visible)
    {
        // Initialization comes first because SyncData returns early while Chart is null.
        EnsureInitialized();
        _outerSplit.Panel2Collapsed = !visible;
        if (visible)
        {
            // 辅助面板默认占 150 逻辑像素，按缩放折算后设置分割条位置。
            int available = _outerSplit.Height;
            // If the default were 150 at zoom 1.5 in a 600-pixel split, ScaleLength gives 225 and
            // the splitter moves to 375.
            int desired = available - ScaleLength(GanttConstants.AuxChartDefaultHeight);
            // Skipped when the split has no height yet or Panel1 would drop below its minimum; a
            // rejected distance is swallowed so the rest of SetVisible still runs.
            if (available > 0 && desired >= _outerSplit.Panel1MinSize)
            {
                try { _outerSplit.SplitterDistance = desired; }
                catch { }
            }
            // The inner splitter is realigned and data pushed only after the outer layout is set.
            SyncSplitterDistance();
            SyncData();
        }
    }

    protected override void OnApplyScaleFactor()
    {
        if (_legendPanel != null)
            _legendPanel.ScaleFactor = Context.ScaleFactor;
    }

    protected override void OnScaleChanged(float previousScale, float scale)
    {
        // Only a shown band is rescaled; a collapsed one gets its size from SetVisible when shown.
        if (IsVisible)
            RescaleBandHeight(previousScale, scale);
    }

    private void RescaleBandHeight(float previousScale, float scale)
    {
        // 折算回逻辑单位，避免连续缩放产生累积误差。
        int logical = Math.Max(1, (int)Math.Round(_outerSplit.Panel2.Height / previousScale));
        int? desired = SplitLayoutMath.ClampPanel2Distance(
            Math.Max(1, (int)Math.Round(logical * scale)),
            _outerSplit.Height,
            _outerSplit.Panel1MinSize,
            _outerSplit.Panel2MinSize,
            _outerSplit.SplitterWidth);
        // No value from the clamp means the target does not fit, so the splitter stays put.
        if (!desired.HasValue) return;
        try { _outerSplit.SplitterDistance = desired.Value; }
        catch { }
    }

    /// <summary>切换当前图形所用的渲染器 + 图表模式（
    /// 直方图 / 库存图 / 资源用量网格图）。</summary>
    public void SetRenderer(IAuxChartRenderer renderer, AuxChartMode mode)
    {
        EnsureInitialized();
        // Both are non-null after EnsureInitialized; fonts are reapplied because ApplyFontSettings
        // only reaches the renderer that is active at the time.
        Chart!.ActiveRenderer = renderer;
        _legendPanel!.ChartMode = mode;
        ApplyFontSettings();
        if (IsVisible) SyncData();
    }

    protected override void OnApplyColorTheme(ChartColorTheme theme)
    {
        base.OnApplyColorTheme(theme);
        _legendPanel?.ApplyTheme(theme);
    }

    protected override void OnInitialize()
    {
        // Runs once, from EnsureInitialized while Chart is null; the base applies theme and scale
        // afterwards. Any earlier legend is disposed before it is replaced.
        Chart = new AuxChartControl { Dock = DockStyle.Fill };
        _legendPanel?.Dispose();
        _legendPanel = new AuxLegendPanel
        {
            Dock = DockStyle.Fill,
            SeriesToggleEnabled = _legendSeriesToggleEnabled
        };
        _legendPanel.SeriesToggleRequested += OnLegendSeriesToggleRequested;

        // 标签容器与图形容器存放到第二分割的两个面板中
        _auxSplit.Panel1.Controls.Add(_legendPanel);
        _auxSplit.Panel2.Controls.Add(Chart);

        // 图形容器竖向滚动 → 同步标签容器的竖向滚动
        Chart.ScrollYChanged += y => _legendPanel?.InvalidatePanel(State, y, forceFull: false);

        // Wheel events the chart does not handle go to the context.
        WireUnhandledWheel(Chart);

        // 图形画布点击翻译成时间点。
        Chart.CanvasMouseDown += e =>
        {
            // Mode falls back to ResourceHistogram if the legend panel is gone.
            DateTime? clicked = ComputeClickedTime(State, Chart.ScaleFactor, e.X,
                Context.Renderer.UnitsToDateTime);
            _raiseChartClicked(new AuxChartClickedEventArgs
            {
                Mode = _legendPanel?.ChartMode ?? AuxChartMode.ResourceHistogram,
                Button = e.Button,
                Location = e.Location,
                ClickedTime = clicked
            });
        };

        // 同步第二分割容器内部的分割条位置
        SyncSplitterDistance();
    }

    /// <summary>
    /// 把鼠标 X（设备像素）换算为逻辑位置，再按每单位像素数折算成时间点；
    /// 无时间尺度时返回 null。
    /// </summary>
    internal static DateTime? ComputeClickedTime(AuxChartSyncState state,
                                                 float scaleFactor,
                                                 int deviceX,
                                                 Func<double, DateTime> unitsToDateTime)
    {
        // Example: ScrollX 1000, a logical X of 200 and 40 pixels per unit give (1000 + 200) / 40
        // = 30 units, which the renderer turns into a time.
        if (state.Scale == null) return null;
        // The floor of 1 prevents division by zero when pixels-per-unit is 0 or negative.
        int ppu = Math.Max(1, state.EffectivePixelsPerUnit);
        int logicalX = ZoomFactorScaleMath.ToLogicalPosition(deviceX, scaleFactor);
        double units = (double)(state.ScrollX + logicalX) / ppu;
        return unitsToDateTime(units);
    }

    /// <summary>将第二分割容器的分割条置于与主分割容器相同的距离处。</summary>
    public void SyncSplitterDistance()
    {
        // Returns at once if a sync is already running, so splitter events raised by the
        // assignment below cannot re-enter.
        if (_splitterGate.IsSyncing) return;
        _splitterGate.IsSyncing = true;
        try
        {
            // Out-of-range distances are swallowed; the finally block always clears the gate.
            _auxSplit.SplitterDistance = Context.MainSplitContainer.SplitterDistance;
        }
        catch { }
        finally { _splitterGate.IsSyncing = false; }
    }

    protected override void OnSyncTimeline()
    {
        ApplyCurrentTimeline();
        // A rebuild is forced on the first sync or whenever the key differs from the last push;
        // otherwise only a repaint is requested.
        AuxChartBucketKey next = AuxChartBucketKey.From(State);
        bool force = _lastBucketKey == null || _lastBucketKey.Value != next;
        _lastBucketKey = next;
        Push(dataChanged: force);
        _legendPanel?.InvalidatePanel(State, Chart?.ScrollY ?? 0, forceFull: force);
    }

    protected override void OnSyncData()
    {
        // 先确保任务的资源分配与资源对象的关联已建立。
        Context.EnsureResourceAllocationsLinked();

        // 先埋入数据，再埋入时间尺度信息。
        // 埋入数据：资源视图 + 当前任务集合
        State.UpdateData(Context.ResourceView,
                         Context.GetCurrentDisplayTasks(),
                         Context.CalendarService,
                         _resourceCapacities,
                         ComputeSelectionResourceFilter(),
                         Context.ResourceCalendarResolver);

        // 子资源 / 人力资源 / 库存数据
        State.UpdateSubResourceData(_subResources, _subResourceUsages, _subResourceVisibleCodes);
        // Each data set is written with its own visible-code filter, so every chart mode is ready
        // in State.
        State.UpdateHumanResourceData(_humanResources, _humanResourceUsages,
                                       _humanResourceCapacities, _humanResourceVisibleCodes);
        State.UpdateInventoryData(_inventoryItems, _inventoryTrendPoints,
                                  _inventoryValueScale, _inventoryEnabledItemTypes,
                                  _inventoryVisibleItemCodes);
        // Selection is applied after the data so the highlight refers to the rebuilt series.
        ApplySelectionState();

        // 再埋入时间尺度信息
        ApplyCurrentTimeline();

        // Recording the key here stops the next OnSyncTimeline from forcing a second rebuild for
        // the same key.
        _lastBucketKey = AuxChartBucketKey.From(State);

        Push(dataChanged: true);
        _legendPanel?.InvalidatePanel(State, Chart?.ScrollY ?? 0, forceFull: true);
    }

    // --- 资源直方图数据外部接入点 ---
    public void LoadResourceCapacities(IEnumerable<ResourceCapacityPoint>? capacities)
    {
        // Null is treated as empty; ToList takes a snapshot, so later changes to the caller's
        // sequence are not seen.
        _resourceCapacities = capacities?.ToList() ?? (IReadOnlyList<ResourceCapacityPoint>)Array.Empty<ResourceCapacityPoint>();
        if (IsVisible) SyncData();
    }

    // --- 资源用量网格图数据外部接入点 ---
    public void LoadSubResourceUsage(IEnumerable<SubResource>? subResources,
                                     IEnumerable<SubResourceUsagePoint>? usages)
    {
        // Null inputs become empty arrays, which also prunes every hidden code for this mode.
        _subResources = subResources?.ToList() ?? (IReadOnlyList<SubResource>)Array.Empty<SubResource>();
        _subResourceUsages = usages?.ToList() ?? (IReadOnlyList<SubResourceUsagePoint>)Array.Empty<SubResourceUsagePoint>();
        // 先裁剪无法与当前数据匹配的隐藏状态，再同步图例与画布绘制。
        State.SeriesVisibility.PruneMissing(
            AuxChartMode.SubResourceHistogram,
            _subResources.Select(static subResource => subResource.Code));
        if (IsVisible) SyncData();
    }

    // --- 人力资源直方图数据外部接入点 ---
    public void LoadHumanResourceUsage(IEnumerable<HumanResource>? humanResources,
                                       IEnumerable<HumanResourceUsagePoint>? usages,
                                       IEnumerable<HumanResourceCapacityPoint>? capacities)
    {
        _humanResources = humanResources?.ToList() ?? (IReadOnlyList<HumanResource>)Array.Empty<HumanResource>();
        _humanResourceUsages = usages?.ToList() ?? (IReadOnlyList<HumanResourceUsagePoint>)Array.Empty<HumanResourceUsagePoint>();
        _humanResourceCapacities = capacities?.ToList() ?? (IReadOnlyList<HumanResourceCapacityPoint>)Array.Empty<HumanResourceCapacityPoint>();
        // Same pruning as for sub-resources, keyed by each human resource's Code.
        State.SeriesVisibility.PruneMissing(
            AuxChartMode.HumanResourceHistogram,
            _humanResources.Select(static humanResource => humanResource.Code));
        if (IsVisible) SyncData();
    }

    // --- 库存趋势图数据外部接入点 ---
    public void LoadInventoryTrend(IEnumerable<InventoryItem>? items,
                                   IEnumerable<InventoryTrendPoint>? points)
    {
        _inventoryItems = items?.ToList() ?? (IReadOnlyList<InventoryItem>)Array.Empty<InventoryItem>();
        _inventoryTrendPoints = points?.ToList() ?? (IReadOnlyList<InventoryTrendPoint>)Array.Empty<InventoryTrendPoint>();
        // Inventory series are keyed by ItemCode.
        State.SeriesVisibility.PruneMissing(
            AuxChartMode.InventoryTrend,
            _inventoryItems.Select(static item => item.ItemCode));
        if (IsVisible) SyncData();
    }

    /// <summary>库存价值金额的显示单位。</summary>
    public InventoryValueScale InventoryValueScale
    {
        get => _inventoryValueScale;
        set
        {
            // An equal value skips the resync.
            if (_inventoryValueScale == value) return;
            _inventoryValueScale = value;
            if (IsVisible) SyncData();
        }
    }

    /// <summary>库存趋势图的物品类型过滤。</summary>
    public IReadOnlyCollection<InventoryItemType> InventoryEnabledItemTypes
    {
        get => _inventoryEnabledItemTypes;
        set
        {
            // No equality check here, so assigning the same collection still causes a full resync.
            _inventoryEnabledItemTypes = value;
            if (IsVisible) SyncData();
        }
    }

    public IReadOnlyCollection<string> InventoryVisibleItemCodes
    {
        get => _inventoryVisibleItemCodes;
        set
        {
            _inventoryVisibleItemCodes = value;
            if (IsVisible) SyncData();
        }
    }

    public IReadOnlyCollection<string> HumanResourceVisibleCodes
    {
        get => _humanResourceVisibleCodes;
        set
        {
            _humanResourceVisibleCodes = value;
            if (IsVisible) SyncData();
        }
    }

    public IReadOnlyCollection<string> SubResourceVisibleCodes
    {
        get => _subResourceVisibleCodes;
        set
        {
            _subResourceVisibleCodes = value;
            if (IsVisible) SyncData();
        }
    }

    /// <summary>辅助图例序列的勾选是否可交互。</summary>
    public bool LegendSeriesToggleEnabled
    {
        get => _legendSeriesToggleEnabled;
        set
        {
            _legendSeriesToggleEnabled = value;
            // If the panel does not exist yet, OnInitialize picks up the stored field.
            if (_legendPanel != null)
                _legendPanel.SeriesToggleEnabled = value;
        }
    }

    /// <summary>以编程方式设置辅助图某个序列的可见性。</summary>
    public bool SetSeriesHidden(AuxChartMode mode, string code, bool hidden)
    {
        // When SetHidden reports no change, nothing is refreshed and no event is raised.
        if (!State.SeriesVisibility.SetHidden(mode, code, hidden)) return false;
        NotifySeriesVisibilityChanged(mode, code, hidden);
        return true;
    }

    public int ClearHiddenSeries(AuxChartMode mode)
    {
        // Codes are copied before Clear so the events can name the series that were hidden;
        // nothing is raised when none were cleared.
        string[] clearedCodes = State.SeriesVisibility.HiddenCodes(mode).ToArray();
        if (State.SeriesVisibility.Clear(mode) == 0) return 0;
        RefreshAfterVisibilityChange();
        foreach (string code in clearedCodes)
            _raiseSeriesVisibilityChanged(new AuxChartSeriesVisibilityChangedEventArgs
            {
                Mode = mode,
                Code = code,
                IsHidden = false
            });
        return clearedCodes.Length;
    }

    public IReadOnlyCollection<string> HiddenSeriesCodes(AuxChartMode mode)
        => State.SeriesVisibility.HiddenCodes(mode);

    private void OnLegendSeriesToggleRequested(AuxChartMode mode, string code)
    {
        // Toggles for modes without series toggling are ignored; Toggle returns the new hidden
        // state.
        if (!AuxChartSeriesVisibility.SupportsSeriesToggle(mode)) return;
        bool isHidden = State.SeriesVisibility.Toggle(mode, code);
        NotifySeriesVisibilityChanged(mode, code, isHidden);
    }

    private void NotifySeriesVisibilityChanged(AuxChartMode mode, string code, bool isHidden)
    {
        // The refresh is requested before the event is raised.
        RefreshAfterVisibilityChange();
        _raiseSeriesVisibilityChanged(new AuxChartSeriesVisibilityChangedEventArgs
        {
            Mode = mode,
            Code = code,
            IsHidden = isHidden
        });
    }

    private void RefreshAfterVisibilityChange()
    {
        // Skipped while hidden or uninitialized; the visibility stays in State and appears on the
        // next sync.
        if (Chart == null || !IsVisible) return;
        Push(dataChanged: true);
        _legendPanel?.InvalidatePanel(State, Chart.ScrollY, forceFull: true);
    }

    // --- 资源选择过滤外部接入点 ---
    public bool FilterResourceHistogramBySelection
    {
        get => _filterResourceHistogramBySelection;
        set
        {
            // The filter changes which resources are aggregated, so a full resync is needed.
            if (_filterResourceHistogramBySelection == value) return;
            _filterResourceHistogramBySelection = value;
            if (IsVisible) SyncData();
        }
    }

    /// <summary>
    /// 全局开关：是否在辅助面板上叠加当前选择高亮。
    /// </summary>
    public bool HighlightSelectionEnabled
    {
        get => _highlightSelection;
        set
        {
            if (_highlightSelection == value) return;
            _highlightSelection = value;
            // Reuses SyncSelection to apply or remove the highlight.
            SyncSelection();
        }
    }

    /// <summary>选择变化时额外调用一次——不修改数据，仅刷新灰色遮罩。</summary>
    public void SyncSelection()
    {
        // When filtering by selection, OnSyncData is called directly (visibility already checked)
        // because the aggregated data depends on the selection.
        if (Chart == null || !IsVisible) return;
        // 选择过滤会改变按资源聚合的数据；过滤开关关闭时仅刷新轻量遮罩。
        if (_filterResourceHistogramBySelection)
        {
            OnSyncData();
            return;
        }
        ApplySelectionState();
        Push(dataChanged: false);
    }

    private void ApplySelectionState()
    {
        TaskSelectionService selection = Context.SelectionService;
        State.UpdateSelection(
            _highlightSelection ? selection.SelectedTask : null,
            _highlightSelection ? selection.SelectedTaskIds : null);
    }

    private IReadOnlyCollection<int>? ComputeSelectionResourceFilter()
    {
        // Null means no resource filter.
        if (!_filterResourceHistogramBySelection) return null;
        // 直接引用当前选择集合，避免快照复制。
        ISet<int> selectedIds = Context.SelectionService.SelectedTaskIds;
        if (selectedIds.Count == 0) return null;  // 无选中时回退到全量
        // 用 AllTasks（全量任务列表）查选中任务的资源——当前显示的任务集合
        // 可能不含选中任务。
        HashSet<int> resIds = new HashSet<int>();
        // Example: selected tasks 3 and 7 with allocations to resources 10, 10 and 12 give {10,
        // 12}. Selected tasks without allocations yield an empty set, not null.
        foreach (GanttTask t in Context.AllTasks)
        {
            if (!selectedIds.Contains(t.Id)) continue;
            foreach (ResourceAllocation alloc in t.ResourceAllocations)
            {
                resIds.Add(alloc.ResourceId);
            }
        }
        return resIds;
    }

    // --- 字体设置 ---
    public void ApplyFontSettings()
    {
        // Only the histogram and grid renderers receive the font; the legend gets it whatever
        // renderer is active.
        ResolvedFontStyle fonts = GanttFontResolver.Resolve(Context.FontSettings, GanttFontScope.AuxLabel);
        if (Chart?.ActiveRenderer is ResourceHistogramRenderer histogramRenderer)
        {
            histogramRenderer.ApplyFont(in fonts);
            Chart.InvalidateChart(dataChanged: false);
        }
        else if (Chart?.ActiveRenderer is ResourceUsageGridRenderer gridRenderer)
        {
            gridRenderer.ApplyFont(in fonts);
            Chart.InvalidateChart(dataChanged: false);
        }
        _legendPanel?.ApplyFont(in fonts);
    }

    public override void Dispose()
    {
        // The base disposes the chart first, then the legend is released.
        base.Dispose();
        _legendPanel?.Dispose();
        _legendPanel = null;
    }
}
