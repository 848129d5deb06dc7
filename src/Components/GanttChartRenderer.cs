using SyncGantt.Controls;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Services;
using SyncGantt.Utils;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;

namespace SyncGantt.Components;

/// <summary>
/// SkiaSharp-based Gantt chart renderer
/// </summary>
internal sealed class GanttChartRenderer : IDisposable
{
    /// <summary>Color theme used by the renderer (exposed for tests).</summary>
    internal ChartColorTheme ColorTheme => _colorTheme;

    #region Service/helper references

    private readonly IWorkCalendarService _calendarService;
    private readonly WorkingBackgroundRenderer _workingBackgroundRenderer;
    private readonly ILaneCalculationService _laneCalculationService;
    private readonly ChartColorTheme _colorTheme;
    private readonly TimelineScaleManager _scaleManager;
    private readonly TodayMarkerRenderer _todayMarkerRenderer;
    private readonly GuideLineRenderer _guideLineRenderer;
    private readonly GridRenderer _gridRenderer;
    private readonly TaskRenderer _taskRenderer;
    private readonly GanttTimelineHeaderRenderer _headerRenderer;
    private readonly GanttIconRenderer _iconRenderer;
    private readonly DependencyLinkRenderer _dependencyRenderer;
    private readonly ChartHitTester _hitTester;
    private readonly HiddenSeamRenderer _hiddenSeamRenderer;
    private readonly Subject<System.Drawing.Rectangle> _viewportChangedSubject = new();
    private readonly TaskBarHits _taskBars = new();
    private readonly SKPaint _dynamicGridPaint = new() { Style = SKPaintStyle.Stroke, StrokeWidth = GanttConstants.GridLineStrokeWidth, IsAntialias = true };
    private readonly SelectionOverlayRenderer _selectionOverlayRenderer = new();
    private readonly InteractionOverlayRenderer _interactionOverlayRenderer = new();
    private readonly SplitSetBorderRenderer _splitSetBorderRenderer = new();
    private readonly CampaignBandRenderer _campaignBandRenderer = new();
    private readonly BreakEditRenderer _breakEditRenderer = new();

    private readonly SKPaint _headerBackgroundPaint = new() { Style = SKPaintStyle.Fill };
    private readonly SKPaint _headerBorderPaint = new() { Style = SKPaintStyle.Stroke, StrokeWidth = 1 };
    private readonly SKPaint _bodyBackgroundPaint = new() { Style = SKPaintStyle.Fill };
    private System.Drawing.Rectangle _lastGuideLineViewport;
    private SKColor? _headerFontColor;

    #endregion

    #region Properties

    public DateTime ViewStart
    {
        get => _scaleManager.ViewStart;
        set => _scaleManager.ViewStart = value;
    }
    public DateTime ViewEnd
    {
        get => _scaleManager.ViewEnd;
        set => _scaleManager.ViewEnd = value;
    }
    public int ScrollX { get; set; }
    public int ScrollY { get; set; }
    /// <summary>Task bounds by task ID (for hit testing). Key = GanttTask.Id so it aligns with the data model.</summary>
    public IReadOnlyDictionary<int, SKRect> TaskBounds => _taskBars;
    internal TaskBarHits TaskBars => _taskBars;

    /// <summary>Expand/collapse toggle rect registry (representative key, toggle rect), exposed for testing.</summary>
    internal IReadOnlyDictionary<int, SKRect> ExpandToggleBounds => _taskBars.RepresentativeToggles;

    /// <summary>Per-row bar slots captured during the last render, exposed for testing.</summary>
    public IReadOnlyDictionary<int, RowBarSlot> RowBarSlots => _taskRenderer.RowBarSlots;
    /// <summary>Partial-render band set. When non-null the body render only touches rows intersecting the bands.
    /// null = full pass (default).</summary>
    internal RenderBandSet? PartialRenderBands { get; set; }

    private bool IsPartialRender => PartialRenderBands != null;


    /// <summary>Shifts the hit rects cached inside the renderer immediately after a buffer scroll shift.</summary>
    internal void ShiftHitDataForBufferShift(float dy, int bodyTop, int bufferHeight)
    {
        // Links are only shifted vertically here, because a buffer shift moves content along Y
        // alone.
        _taskBars.ShiftForBuffer(dy, bodyTop, bufferHeight);
        _dependencyRenderer.OffsetHitGeometryForScroll(0, dy);
    }

    /// <summary>Restricts dependency link rendering to the given set of visible links.</summary>
    public void SetDependencyVisibleFilter(ISet<(int Pred, int Succ)> keys)
        => _dependencyRenderer.SetVisibleLinkFilter(keys);

    internal ISet<(int, int)> DependencyVisibleFilter => _dependencyRenderer.VisibleLinkFilter;

    /// <summary>Shifts the task bar (_taskBars) and dependency link bounds immediately after a scroll, so the next
    /// MouseMove does not hit pre-shift coordinates.</summary>
    public void AdjustTaskBoundsForScroll(float dx, float dy)
    {
        // A zero offset is skipped so the cached geometry is not touched.
        if (dx == 0 && dy == 0) return;
        _taskBars.Offset(dx, dy);
        _dependencyRenderer.OffsetHitGeometryForScroll(dx, dy);
    }

    /// <summary>Selected task(s) ids (for rendering highlights)</summary>
    public ISet<int>? SelectedTaskIds { get; set; }

    /// <summary>Optional preview selection ids, takes precedence over SelectedTaskIds when set (e.g. shift+drag rubber band live highlight).</summary>
    public ISet<int>? PreviewSelectedIds { get; set; }

    /// <summary>Rubber band (drag) multi select hit mode</summary>
    public RectSelectMode RubberBandSelectMode { get; set; }

    /// <summary>Hide non work gaps (uses work calendar service when set)</summary>
    public bool HideNonWorking
    {
        get => _scaleManager.HideNonWorking;
        set => _scaleManager.HideNonWorking = value;
    }

    /// <summary>Fixed width of the collapse gap in pixels. Synced to ScaleManager.</summary>
    public int CollapsedFixedGapPixels
    {
        get => _scaleManager.CollapsedFixedGapPixels;
        set => _scaleManager.CollapsedFixedGapPixels = value;
    }

    /// <summary>Show hidden zone seam. Synced to ScaleManager.</summary>
    public bool ShowHiddenSeams
    {
        get => _scaleManager.ShowHiddenSeams;
        set => _scaleManager.ShowHiddenSeams = value;
    }

    /// <summary>How a collapsed span's width is sized.</summary>
    public CollapsedWidthPolicy CollapsedWidthPolicy
    {
        get => _scaleManager.CollapsedWidthPolicy;
        set => _scaleManager.CollapsedWidthPolicy = value;
    }

    /// <summary>Appearance of the hidden-span seam.</summary>
    public HiddenSeamMode HiddenSeamMode
    {
        get => _hiddenSeamRenderer.Mode;
        set
        {
            _hiddenSeamRenderer.Mode = value;
            // A mode change also refreshes the seam's calendar and day styles.
            SyncHiddenSeamBackgroundContext();
        }
    }

    /// <summary>Per-task calendar resolver. When set, each visible task row's background is filled with the calendar
    /// returned for that task. Null (or a resolver returning null) falls back to the lane-wide calendar.</summary>
    public Func<GanttTask, IWorkCalendarService?>? CalendarResolver { get; set; }

    /// <summary>Per-resource calendar resolver for the lane background (RenderResourceLanes): each resource's lane background is filled with ITS
    /// own calendar before the lane tasks render. Null = single lane-global calendar.</summary>
    public Func<Resource, IWorkCalendarService?>? ResourceCalendarResolver { get; set; }

    /// <summary>Set of task IDs whose children are collapsed. Empty = all expanded.</summary>
    public ISet<int>? CollapsedTaskIds { get; set; }

    /// <summary>Summary bar render style.</summary>
    public SummaryBarStyle SummaryBarStyle
    {
        get => _taskRenderer.SummaryBarStyle;
        set => _taskRenderer.SummaryBarStyle = value;
    }

    /// <summary>Task status indicator icon resolver (for rendering task specific icons at the bar right).</summary>
    public Func<GanttTask, IEnumerable<TaskIconInfo>>? TaskIconResolver
    {
        get => _taskRenderer.TaskIconResolver;
        set => _taskRenderer.TaskIconResolver = value;
    }

    /// <summary>Whether to display the non-working header band below the date header. Hidden by default.</summary>
    public bool ShowNonWorkingHeaderBand { get; set; } = false;

    /// <summary>Whether to display the today marker line/circle.</summary>
    public bool ShowTodayLine
    {
        get => _todayMarkerRenderer.ShowTodayLine;
        set => _todayMarkerRenderer.ShowTodayLine = value;
    }

    /// <summary>Whether to draw date boundary lines at period boundaries. Default false.</summary>
    public bool ShowDateBoundaryLines { get; set; } = false;

    /// <summary>Vertical guide line collection. Doesn't affect output when empty.</summary>
    public IList<GuideLine> GuideLines => _guideLines;

    /// <summary>Selection guide line render toggle. Independent of <see cref="ShowGuideLines"/>. Default false.</summary>
    public bool ShowSelectionGuideLines { get; set; }

    /// <summary>Skips selection guide lines in the base pass (when they are drawn by the overlay instead). Default false.</summary>
    public bool SuppressSelectionGuideLinesInBase { get; set; }

    /// <summary>Whether there are selection guide lines to render.</summary>
    public bool HasSelectionGuideLines => _selectionGuideLines.Count > 0;

    /// <summary>Replaces the selection guide line collection.</summary>
    public void SetSelectionGuideLines(IEnumerable<GuideLine> lines)
    {
        _selectionGuideLines.Clear();
        _selectionGuideLines.AddRange(lines);
    }

    private void RenderGuideLines(SKCanvas canvas, System.Drawing.Rectangle viewport, ITimelineScale scale, int ppu)
    {
        // Remembered so GetGuideLineAt can convert dates to pixels against the same viewport that
        // was drawn.
        _lastGuideLineViewport = viewport;
        if (ShowGuideLines && _guideLines.Count > 0)
        {
            _guideLineRenderer.Render(canvas, viewport, scale, ppu, ScrollX, ViewStart, ViewEnd, _guideLines, ShowGuideLineLabels);
        }
        // Selection lines are left out of the base pass when the overlay draws them, so they are
        // not drawn twice.
        if (ShowSelectionGuideLines && !SuppressSelectionGuideLinesInBase && _selectionGuideLines.Count > 0)
        {
            _guideLineRenderer.Render(canvas, viewport, scale, ppu, ScrollX, ViewStart, ViewEnd, _selectionGuideLines, ShowGuideLineLabels);
        }
    }

    /// <summary>Draws transient selection guide lines for the given range as a foreground overlay.</summary>
    public void RenderSelectionGuideLinesOverlay(SKCanvas canvas, System.Drawing.Rectangle viewport, DateTime start, DateTime end)
    {
        if (!ShowSelectionGuideLines) return;
        if (!SelectionGuideLineSettings.ShowWhileDragging) return;
        var scale = _scaleManager.Scale;
        if (scale == null) return;
        int ppu = _scaleManager.EffectivePixelsPerUnit;
        var lines = GuideLineFactory.CreateSelectionLines(start, end, SelectionGuideLineSettings);
        _guideLineRenderer.Render(canvas, viewport, scale, ppu, ScrollX, ViewStart, ViewEnd, lines, ShowGuideLineLabels);
    }

    /// <summary>Returns the guide line closest to the given canvas X within the tolerance, or null.</summary>
    public GuideLine? GetGuideLineAt(int canvasX, int canvasY, float tolerance = 4f)
    {
        var viewport = _lastGuideLineViewport;
        // The width stays zero until a guide line pass has run, so hits are refused before the
        // first render.
        if (viewport.Width <= 0) return null;
        // Clicks in the header band, including the optional non-working band, never hit a guide
        // line.
        if (canvasY < EffectiveHeaderHeight) return null;
        var scale = _scaleManager.Scale;
        if (scale == null) return null;
        int ppu = _scaleManager.EffectivePixelsPerUnit;
        // Selection guide lines are checked first, so one inside the tolerance wins over any
        // persisted line.
        return HitGuideLine(_selectionGuideLines, ShowSelectionGuideLines, viewport, scale, ppu, canvasX, tolerance)
            ?? HitGuideLine(_guideLines, ShowGuideLines, viewport, scale, ppu, canvasX, tolerance);
    }

    private GuideLine? HitGuideLine(List<GuideLine> lines, bool show, System.Drawing.Rectangle vp,
        ITimelineScale scale, int ppu, int canvasX, float tolerance)
    {
        if (!show) return null;
        GuideLine? best = null;
        // Starting at the tolerance means only lines within it can be returned.
        float bestDistance = tolerance;
        foreach (var line in lines)
        {
            // Lines dated outside the view are ignored even if their pixel would land near the
            // cursor.
            if (line.Date < ViewStart || line.Date > ViewEnd) continue;
            float x = scale.DateToPixel(line.Date, vp.X, ppu, ScrollX);
            float distance = Math.Abs(canvasX - x);
            // Uses <=, so when two lines are equally close the later one in the list wins.
            if (distance <= bestDistance)
            {
                bestDistance = distance;
                best = line;
            }
        }
        return best;
    }

    public SKColor HiddenSeamColor
    {
        get => _hiddenSeamRenderer.HiddenSeamColor;
        set => _hiddenSeamRenderer.HiddenSeamColor = value;
    }

    public float HiddenSeamStrokeWidth
    {
        get => _hiddenSeamRenderer.HiddenSeamStrokeWidth;
        set => _hiddenSeamRenderer.HiddenSeamStrokeWidth = value;
    }

    public bool HiddenSeamDashed
    {
        get => _hiddenSeamRenderer.HiddenSeamDashed;
        set => _hiddenSeamRenderer.HiddenSeamDashed = value;
    }

    public float HiddenSeamDashLength
    {
        get => _hiddenSeamRenderer.HiddenSeamDashLength;
        set => _hiddenSeamRenderer.HiddenSeamDashLength = value;
    }

    public float HiddenSeamDashGap
    {
        get => _hiddenSeamRenderer.HiddenSeamDashGap;
        set => _hiddenSeamRenderer.HiddenSeamDashGap = value;
    }

    /// <summary>Non work segment display mode</summary>
    public NonWorkingDisplayMode NonWorkingSegmentDisplayMode { get; set; }

    public DayStyleSettings DayStyles
    {
        get => _colorTheme.DayStyles;
        set
        {
            // Null resets to default styles. The seam renderer holds its own DayStyles reference,
            // so it is re-synced here.
            _colorTheme.DayStyles = value ?? new DayStyleSettings();
            SyncHiddenSeamBackgroundContext();
        }
    }

    public SKColor TaskBarFillColor
    {
        get => _colorTheme.PrimaryColor;
        set => _colorTheme.PrimaryColor = value;
    }

    public SKColor TaskProgressFillColor
    {
        get => _colorTheme.AccentColor;
        set => _colorTheme.AccentColor = value;
    }

    public TimelineZoomState ZoomState => _scaleManager.ZoomState;

    public int CurrentPixelsPerUnit => _scaleManager.CurrentPixelsPerUnit;

    public int EffectivePixelsPerUnit => _scaleManager.EffectivePixelsPerUnit;

    public ITimelineScale CurrentScale => _scaleManager.Scale;

    /// <summary>Header height including the optional non-working band.</summary>
    public int EffectiveHeaderHeight => GanttConstants.HeaderHeight + (ShowNonWorkingHeaderBand ? 8 : 0);

    public TaskBarStyle TaskBarStyle
    {
        get => _taskRenderer.TaskBarStyle;
        set => _taskRenderer.TaskBarStyle = value;
    }

    public TaskStatusIconSettings TaskStatusIconSettings
    {
        get => _taskRenderer.TaskStatusIconSettings;
        set => _taskRenderer.TaskStatusIconSettings = value;
    }

    public TaskCaptionSettings TaskCaptionSettings
    {
        get => _taskRenderer.TaskCaptionSettings;
        set => _taskRenderer.TaskCaptionSettings = value;
    }

    /// <summary>Opacity of the task bar layer (1 = opaque).</summary>
    public float TaskLayerOpacity { get; set; } = 1f;

    public int SelectedTaskIndex { get; set; } = -1;

    public bool ShowNonWorkingBackground { get; set; } = true;

    public bool ShowHolidayHeader { get; set; } = true;

    public bool ShowDependencyLinks { get; set; } = true;

    /// <summary>Persisted guide lines.</summary>
    private readonly List<GuideLine> _guideLines = new();

    /// <summary>Transient selection guide lines.</summary>
    private readonly List<GuideLine> _selectionGuideLines = new();
    /// <summary>Guide line display master toggle.</summary>
    public bool ShowGuideLines { get; set; } = true;

    /// <summary>Whether to display guide line labels.</summary>
    public bool ShowGuideLineLabels { get; set; } = true;

    /// <summary>Settings for selection guide lines.</summary>
    public SelectionGuideLineSettings SelectionGuideLineSettings { get; set; } = new();


    /// <summary>Non work segment zigzag line color (default #3D6BFF)</summary>
    public SKColor NonWorkingSegmentColor { get; set; } = SKColor.Parse("#3D6BFF");

    /// <summary>Non work segment zigzag line width (default 1f)</summary>
    public float NonWorkingSegmentStrokeWidth { get; set; } = 1f;

    /// <summary>Non work segment dash length (px, default 3f)</summary>
    public float NonWorkingSegmentDashLength { get; set; } = 3f;

    /// <summary>Non work segment dash spacing (px, default 3f)</summary>
    public float NonWorkingSegmentDashGap { get; set; } = 3f;

    /// <summary>Non work segment zigzag line alpha (0..255, default 255 = unchanged)</summary>
    public byte NonWorkingSegmentAlpha { get; set; } = 255;

    /// <summary>Non work segment zigzag line height ratio (default 0.2)</summary>
    public float NonWorkingSegmentHeightRatio { get; set; } = 0.2f;

    private GanttFontSettings _fontSettings = GanttFontSettings.Default;

    /// <summary>Global font/style settings (header, task bars, guide line labels)</summary>
    public GanttFontSettings FontSettings
    {
        get => _fontSettings;
        set
        {
            _fontSettings = value ?? GanttFontSettings.Default;
            _taskRenderer.ApplyFontSettings(_fontSettings);
            var headerStyle = GanttFontResolver.Resolve(_fontSettings, GanttFontScope.TimelineHeader);
            _headerRenderer.ApplyFont(headerStyle);
            // Kept so the header render can use it. A null color falls back to the theme text
            // color.
            _headerFontColor = headerStyle.Color;
            var guideLabelStyle = GanttFontResolver.Resolve(_fontSettings, GanttFontScope.GuideLineLabel);
            _guideLineRenderer.ApplyFont(guideLabelStyle);
        }
    }

    /// <summary>Whether to draw a dashed outline over the fill envelope when prep/teardown extension is on.</summary>
    public bool ShowPrepareTeardownDashedBorder
    {
        get => _taskRenderer.ShowPrepareTeardownDashedBorder;
        set => _taskRenderer.ShowPrepareTeardownDashedBorder = value;
    }

    /// <summary>Whether to draw a solid outline around the merged fill envelope of multi-segment split parents.</summary>
    public bool ShowSegmentEnvelopeOutline
    {
        get => _taskRenderer.ShowSegmentEnvelopeOutline;
        set => _taskRenderer.ShowSegmentEnvelopeOutline = value;
    }

    /// <summary>Task bar fill rendering mode.</summary>
    public BarFillMode BarFillMode
    {
        get => _taskRenderer.BarFillMode;
        set => _taskRenderer.BarFillMode = value;
    }

    /// <summary>Progress bar layout.</summary>
    public ProgressBarLayout ProgressBarLayout
    {
        get => _taskRenderer.ProgressBarLayout;
        set => _taskRenderer.ProgressBarLayout = value;
    }

    /// <summary>Overlap highlight settings.</summary>
    public OverlapHighlightSettings OverlapHighlight
    {
        get => _taskRenderer.OverlapHighlight;
        set => _taskRenderer.OverlapHighlight = value;
    }

    /// <summary>Tooltip body content resolver: <see cref="GanttTask"/> → tooltip text (multi line allowed).</summary>
    public Func<GanttTask, string?>? TaskTooltipContentResolver { get; set; }

    public TaskTooltipSettings TaskTooltipSettings { get; set; } = TaskTooltipSettings.Default;

    /// <summary>Tooltip request built from the tooltip settings and the content resolver.</summary>
    internal TaskTooltipRequest TaskTooltipRequest =>
        new TaskTooltipRequest(TaskTooltipSettings, TaskTooltipContentResolver);

    /// <summary>Row height (pixels) used for rendering and hit testing. Clamped to at least 1px.</summary>
    public int RowHeight
    {
        get => _rowHeight;
        set
        {
            // The dependency renderer keeps its own copy of the row height, so both are updated
            // together. Example: 0 or a negative value becomes 1.
            _rowHeight = Math.Max(1, value);
            _dependencyRenderer.RowHeight = _rowHeight;
        }
    }

    private int _rowHeight = GanttConstants.RowHeight;

    /// <summary>Dependency link line routing style.</summary>
    public DependencyLinkStyle DependencyLinkStyle
    {
        get => _dependencyRenderer.Style;
        set => _dependencyRenderer.Style = value;
    }

    /// <summary>Whether dependency violation highlighting is active.</summary>
    public bool ShowDependencyViolations
    {
        get => _dependencyRenderer.ShowViolations;
        set => _dependencyRenderer.ShowViolations = value;
    }
    #endregion

    #region constructor

    public GanttChartRenderer(
        IWorkCalendarService? calendarService = null,
        ILaneCalculationService? laneCalculationService = null,
        GridRenderer? gridRenderer = null,
        TaskRenderer? taskRenderer = null,
        GanttTimelineHeaderRenderer? headerRenderer = null,
        GanttIconRenderer? iconRenderer = null,
        DependencyLinkRenderer? dependencyRenderer = null)
    {
        _calendarService = calendarService ?? new WorkCalendarService();
        _laneCalculationService = laneCalculationService ?? new LaneCalculationService();
        _workingBackgroundRenderer = new WorkingBackgroundRenderer(_calendarService);
        _colorTheme = new ChartColorTheme();
        _scaleManager = new TimelineScaleManager(_calendarService);
        _todayMarkerRenderer = new TodayMarkerRenderer();
        _guideLineRenderer = new GuideLineRenderer();
        _gridRenderer = gridRenderer ?? new GridRenderer();
        _taskRenderer = taskRenderer ?? new TaskRenderer();
        _headerRenderer = headerRenderer ?? new GanttTimelineHeaderRenderer();
        _iconRenderer = iconRenderer ?? new GanttIconRenderer();
        _dependencyRenderer = dependencyRenderer ?? new DependencyLinkRenderer();
        _hiddenSeamRenderer = new HiddenSeamRenderer(_iconRenderer);
        // The hit tester shares the same TaskBarHits instance, so every render or shift of
        // _taskBars is seen by hit tests at once.
        _hitTester = new ChartHitTester(_taskBars);

        // Set icon colors
        _iconRenderer.FillColor = SKColors.DarkGray;
        _iconRenderer.StrokeColor = SKColors.Black;

        // The NonWorkingSegment* properties are plain auto-properties. Changing them has no effect
        // on drawing until this method is called again.
        SyncNonWorkingSegmentStyle();
    }

    public void SetCollapsedCalendarOverride(IWorkCalendarService? service)
    {
        _scaleManager.SetCollapsedCalendarOverride(service);
        // The override changes which calendar the seam renderer should use, so the context is
        // re-synced.
        SyncHiddenSeamBackgroundContext();
    }

    public bool IsNonWorkingCollapseEffective => _scaleManager.IsCollapseEffective;

    public ITimelineScale CreateMeasurementScale(ZoomLevel level) => _scaleManager.CreateMeasurementScale(level);

    internal int CollapsedScaleBuildCount => _scaleManager.CollapsedScaleBuildCount;

    public int ToEffectivePixelsPerUnit(ZoomLevel level, int basePixelsPerUnit)
        => _scaleManager.ToEffectivePixelsPerUnit(level, basePixelsPerUnit);

    public bool IsNonWorkingCollapseEffectiveFor(ZoomLevel level)
        => _scaleManager.IsCollapseEffectiveFor(level);

    public void SetCollapsedCalendars(IEnumerable<IWorkCalendarService> services) => _scaleManager.SetCollapsedCalendars(services);

    public void SetCalendar(WorkCalendar calendar)
    {
        _calendarService.SetCalendar(calendar);
    }

    public void SetTaskStatusVisualRules(IEnumerable<TaskStatusVisualRule>? rules)
    {
        _taskRenderer.SetTaskStatusVisualRules(rules);
    }

    public void ClearTaskStatusVisualRules()
    {
        _taskRenderer.ClearTaskStatusVisualRules();
    }

    public void SyncNonWorkingSegmentStyle()
    {
        _taskRenderer.SetNonWorkingStyle(new NonWorkingSegmentStyle
        {
            DisplayMode = NonWorkingSegmentDisplayMode,
            Color = NonWorkingSegmentColor,
            StrokeWidth = NonWorkingSegmentStrokeWidth,
            DashLength = NonWorkingSegmentDashLength,
            DashGap = NonWorkingSegmentDashGap,
            Alpha = NonWorkingSegmentAlpha,
            HeightRatio = NonWorkingSegmentHeightRatio
        });
    }

    #endregion

    #region Work hours conversion

    /// <summary>Unit (Minute/Hour/Day/Week) → DateTime</summary>
    public DateTime UnitsToDateTime(double units)
    {
        return _scaleManager.UnitsToDateTime(units);
    }
    
    /// <summary>DateTime → Unit</summary>
    public double DateTimeToUnits(DateTime dt)
    {
        return _scaleManager.DateTimeToUnits(dt);
    }

    #endregion

    #region Timeline scale sync

    /// <summary>Rebuilds the scale after changing the zoom state or the work calendar/option related properties.</summary>
    public void SyncScale()
    {
        _scaleManager.SyncScale();
    }
    #endregion

    #region Hidden section zone hit test

    public bool TryHitHiddenGapAt(int screenX,
        System.Drawing.Rectangle viewport, out HiddenGap gap,
        out float hitLeft, out float hitRight, out bool isCollapsedSeam)
    {
        // The scale is rebuilt first so the hit test uses the same gaps as the current settings.
        _scaleManager.SyncScale();
        return _hitTester.TryHitHiddenGapAt(screenX, viewport, _scaleManager.Scale, _scaleManager.EffectivePixelsPerUnit,
            ScrollX, HideNonWorking,
            out gap, out hitLeft, out hitRight, out isCollapsedSeam);
    }

    #endregion

    #region Dependency link hit/selection

    /// <summary>Hit-tests dependency link lines at the given screen pixel. Returns the predecessor/successor id on a hit.
    /// If <see cref="ShowDependencyLinks"/> is false, always misses.</summary>
    public bool TryHitDependency(float x, float y, out int predId, out int succId)
    {
        if (!ShowDependencyLinks)
        {
            // -1 ids with false mark a miss while links are hidden.
            predId = succId = -1;
            return false;
        }
        return _dependencyRenderer.TryHitDependency(x, y, out predId, out succId);
    }

    /// <summary>Sets the highlighted (selected) dependency link. <c>null</c> clears the highlight.</summary>
    public void SetSelectedDependency((int Pred, int Succ)? dependency)
        => _dependencyRenderer.SelectedDependency = dependency;

    #endregion

    #region Dependency badge hit test / preview overlay

    public bool TryHitDependencyBadge(float x, float y, out int taskId, out bool isPredecessorSide)
    {
        if (!ShowDependencyLinks)
        {
            // taskId 0 with false marks a miss while links are hidden.
            taskId = 0;
            isPredecessorSide = false;
            return false;
        }
        return _dependencyRenderer.TryHitBadge(x, y, out taskId, out isPredecessorSide);
    }

    /// <summary>Toggles the pin state of a badge.</summary>
    public void ToggleBadgePin(int taskId, bool isPredSide) => _dependencyRenderer.ToggleBadgePin(taskId, isPredSide);

    public void SetBadgeHover(int taskId, bool isPredSide) => _dependencyRenderer.SetBadgeHover(taskId, isPredSide);

    public bool ClearBadgeHoverIfNeeded() => _dependencyRenderer.ClearBadgeHoverIfNeeded();

    /// <summary>Clears the active badge. Returns true when there is a change.</summary>
    public bool ClearActiveBadge() => _dependencyRenderer.ClearActiveBadge();

    public int GetDependencyCount(int taskId, bool isPredSide) => _dependencyRenderer.GetDependencyCount(taskId, isPredSide);

    /// <summary>Draws a link creation preview line in canvas space.</summary>
    public void RenderDependencyPreviewLine(SKCanvas canvas, System.Drawing.Rectangle viewport,
        float startX, float startY, float endX, float endY)
        => _dependencyRenderer.RenderPreviewLine(canvas, viewport, startX, startY, endX, endY);
    #endregion

    #region Hit testing and overlays

    /// <summary>Task id at the given screen pixel (from TaskBounds hit).</summary>
    public bool TryHitTask(int x, int y, out int taskId) => _hitTester.TryHitTask(x, y, out taskId);

    /// <summary>Task id whose expand/collapse toggle is at the given screen pixel.</summary>
    public bool TryHitExpandToggle(int x, int y, out int taskId) => _hitTester.TryHitExpandToggle(x, y, out taskId);

    /// <summary>Task id and the hit rectangle at the given screen pixel.</summary>
    public bool TryHitTaskWithBounds(int x, int y, out int taskId, out SKRect bounds) => _hitTester.TryHitTaskWithBounds(x, y, out taskId, out bounds);

    public bool TryGetTaskBounds(int taskId, out SKRect bounds) => _hitTester.TryGetTaskBounds(taskId, out bounds);

    /// <summary>The task rectangle closest to (x, y) when a task has multiple visual rows.</summary>
    public bool TryGetTaskBoundsNearest(int taskId, float x, float y, out SKRect bounds) => _taskBars.TryGetNearest(taskId, x, y, out bounds);

    /// <summary>Which resize edge of a task bar is at pixel (x, y).</summary>
    public ResizeEdge GetResizeEdge(int x, int y, out int taskId) => _hitTester.GetResizeEdge(x, y, out taskId);

    /// <summary>Task rectangle lookup, or null when the task has no recorded bounds.</summary>
    public SKRect? TryGetTaskBounds(int taskId)
        => _taskBars.TryGetValue(taskId, out var r) ? r : null;

    /// <summary>The number of recorded task rectangles.</summary>
    public int GetAccessibleTaskCount() => _taskBars.Count;

    /// <summary>Currently available task ids in render/hit order.</summary>
    public IReadOnlyList<int> GetTaskIdsInHitOrder() => _taskBars.IdsInHitOrder;

    /// <summary>Task ids inside a rubber band rectangle by overlap/containment rules.</summary>
    public List<int> GetTaskIdsInRect(SKRect rect, RectSelectMode mode) => _hitTester.GetTaskIdsInRect(rect, mode);

    /// <summary>Draws a rubber band (drag) selection semitransparent fill + border. Preview only, no state change.</summary>
    public void RenderRubberBand(SKCanvas canvas, System.Drawing.Rectangle viewport, SKRect rect)
        => _interactionOverlayRenderer.RenderRubberBand(canvas, viewport, rect, _colorTheme.AccentColor);

    private void RenderTaskLayer(SKCanvas canvas, System.Drawing.Rectangle viewport, int totalContentHeight, Action renderPass)
    {
        // A fully opaque layer needs no offscreen group, so the pass draws straight to the canvas.
        if (TaskLayerOpacity >= 1f)
        {
            renderPass();
            return;
        }

        int contentTop = viewport.Y;
        // Content stops where the last row ends, measured after vertical scroll. Example: viewport
        // 0..400, content 300, ScrollY 50 gives contentBottom 250.
        int contentBottom = Math.Min(viewport.Bottom, viewport.Y + totalContentHeight - ScrollY);
        if (PartialRenderBands is RenderBandSet bands)
        {
            RenderTaskLayerBand(canvas, viewport, bands.Top1, bands.Bottom1, contentTop, contentBottom, renderPass);
            RenderTaskLayerBand(canvas, viewport, bands.Top2, bands.Bottom2, contentTop, contentBottom, renderPass);
            // RenderTaskLayerBand overwrites PartialRenderBands with a single-band set for each
            // pass, so the caller's two-band set is put back here and later code still sees the
            // full set.
            PartialRenderBands = bands;
            return;
        }
        // No visible content means there is nothing to group, so the pass runs without an opacity
        // layer.
        if (contentBottom <= contentTop)
        {
            renderPass();
            return;
        }

        var layerBounds = SKRect.Create(viewport.X, contentTop, viewport.Width, contentBottom - contentTop);
        using var opacityScope = new SyncGantt.Components.Skia.LayerOpacityScope(canvas, layerBounds, TaskLayerOpacity);
        renderPass();
    }

    /// <summary>Renders one partial-render band as its own opacity layer, intersected with real content.
    /// Empty content beyond the host bottom must not create a clipped group.</summary>
    private void RenderTaskLayerBand(SKCanvas canvas, System.Drawing.Rectangle viewport, int bandTop, int bandBottom,
        int contentTop, int contentBottom, Action renderPass)
    {
        // An empty band skips the pass entirely, so rows outside it are not drawn in this layer.
        if (bandBottom <= bandTop)
        {
            return;
        }

        int layerTop = Math.Max(bandTop, contentTop);
        int layerBottom = Math.Min(bandBottom, contentBottom);
        // Skipping a band that lies entirely below the content keeps the pass from creating an
        // empty clipped group.
        if (layerBottom <= layerTop)
        {
            return;
        }

        // Narrows the band set to this one band; the second band is made empty (top equals bottom)
        // so the render pass only touches rows inside the current opacity layer.
        PartialRenderBands = new RenderBandSet(bandTop, bandBottom, bandTop, bandTop);
        var layerBounds = SKRect.Create(viewport.X, layerTop, viewport.Width, layerBottom - layerTop);
        using var opacityScope = new SyncGantt.Components.Skia.LayerOpacityScope(canvas, layerBounds, TaskLayerOpacity);
        renderPass();
    }

    /// <summary>Draws resource break blocks for the given resources and row layouts.</summary>
    public void RenderBreakEditBlocks(SKCanvas canvas, System.Drawing.Rectangle viewport,
        IList<Resource> resources, List<RowLayoutInfo> rowLayouts,
        Func<int, IReadOnlyList<WorkBreak>> breaksOf,
        SyncGantt.Models.Events.ResourceBreakRef? selected,
        SyncGantt.Models.Events.ResourceBreakRef? gestureSource,
        SyncGantt.Models.BreakEditSettings settings)
    {
        // Clamped to at least 1 so date-to-pixel mapping never uses a zero scale.
        int ppu = Math.Max(1, EffectivePixelsPerUnit);
        var scale = CurrentScale;
        _breakEditRenderer.RenderBlocks(canvas, viewport, RowHeight, resources, rowLayouts, ScrollY,
            breaksOf, d => scale.DateToPixel(d, viewport.X, ppu, ScrollX), selected, gestureSource, settings);
    }

    /// <summary>Draws a break edit preview rectangle.</summary>
    public void RenderBreakEditPreview(SKCanvas canvas, System.Drawing.Rectangle viewport,
        SKRect rect, SyncGantt.Models.BreakEditSettings settings, DateTime start, DateTime end)
        => _breakEditRenderer.RenderPreview(canvas, viewport, rect, settings, start, end);

    /// <summary>Selected row background tint, drawn before the body task bar pass.</summary>
    public void RenderSelectionRowBackground(SKCanvas canvas, System.Drawing.Rectangle viewport, int rowHeight,
        IList<GanttTask> tasks, IReadOnlyList<RowLayoutInfo>? rowLayouts = null)
    {
        // Preview selection (rubber band live) takes precedence, otherwise the actual SelectedTaskIds.
        var ids = PreviewSelectedIds ?? SelectedTaskIds;
        _selectionOverlayRenderer.RenderSelectionRowBackground(canvas, viewport, rowHeight, ids,
            _taskBars, _colorTheme.SelectedRowColor, tasks, TaskBarStyle, ScrollY, rowLayouts);
    }

    /// <summary>Selection highlight overlay on top of the task bars.</summary>
    public void RenderSelectionOverlay(SKCanvas canvas, System.Drawing.Rectangle viewport, int selectedTaskIndex, IList<GanttTask> tasks)
    {
        // Same priority as RenderSelectionRowBackground (rubber band live highlight first).
        var ids = PreviewSelectedIds ?? SelectedTaskIds;
        // When a preview selection is set, the single selected index is not used (-1).
        int idx = PreviewSelectedIds != null ? -1 : selectedTaskIndex;
        _selectionOverlayRenderer.RenderSelectionOverlay(canvas, viewport, idx, tasks, ids, _taskBars, TaskBarStyle);
    }

    /// <summary>Draws the split-set border around the union of the given member bars.</summary>
    public void RenderSplitSetBorders(SKCanvas canvas, System.Drawing.Rectangle viewport,
        System.Collections.Generic.IReadOnlyList<GanttTask> members, SplitSetBorderSettings settings)
        => _splitSetBorderRenderer.Render(canvas, viewport, members, _taskBars, settings, TaskBarStyle);

    /// <summary>Draws campaign bands colored by category.</summary>
    public void RenderCampaignBands(SKCanvas canvas, System.Drawing.Rectangle viewport,
        IReadOnlyDictionary<int, CampaignBand> bands, Func<string, SKColor> colorOf, CampaignBandDock dock)
        => _campaignBandRenderer.Render(canvas, viewport, bands, _taskBars, colorOf, dock, RowBarSlots, RowBarSlot.Standard(RowHeight));

    /// <summary>Highlights the lanes of movable resources (optionally tinting non-movable ones).</summary>
    public void RenderMovableResourceHighlight(SKCanvas canvas, System.Drawing.Rectangle viewport, int rowHeight,
        ISet<int> movableResourceIds, IList<Resource> resources, List<RowLayoutInfo>? rowLayouts,
        bool tintNonMovable)
        => _interactionOverlayRenderer.RenderMovableResourceHighlight(canvas, viewport, rowHeight,
            movableResourceIds, resources, rowLayouts, ScrollY, tintNonMovable);

    #endregion

    /// <summary>Draws the task drag preview overlay at the new dates.</summary>
    public void RenderDragOverlay(SKCanvas canvas, System.Drawing.Rectangle viewport,
        GanttTask task, int dragOffsetY,
        DateTime newStart, DateTime newEnd,
        float originalBarTop, float originalBarHeight, float originalBarWidth)
        => _interactionOverlayRenderer.RenderDragOverlay(canvas, viewport, task, dragOffsetY, newStart, newEnd,
            originalBarTop, originalBarHeight, originalBarWidth, DateTimeToUnits, EffectivePixelsPerUnit, ScrollX,
            _colorTheme.PrimaryColor, _colorTheme.AccentColor, TaskBarStyle);

    /// <summary>Draws the task resize preview overlay for the given edge and new dates.</summary>
    public void RenderResizeOverlay(SKCanvas canvas, System.Drawing.Rectangle viewport,
        GanttTask task, ResizeEdge edge, DateTime newStart, DateTime newEnd)
        => _interactionOverlayRenderer.RenderResizeOverlay(canvas, viewport, task, edge, newStart, newEnd,
            _taskBars, DateTimeToUnits, EffectivePixelsPerUnit, _colorTheme.PrimaryColor, _colorTheme.AccentColor, TaskBarStyle);

    public void RenderTimelineHeader(SKCanvas canvas, System.Drawing.Rectangle viewport)
    {
        _scaleManager.SyncScale();
        var scale = _scaleManager.Scale;
        int ppu = _scaleManager.EffectivePixelsPerUnit;

        // Header background
        var headerRect = SKRect.Create(viewport.X, viewport.Y, viewport.Width, GanttConstants.HeaderHeight);
        _headerBackgroundPaint.Color = _colorTheme.HeaderColor;
        canvas.DrawRect(headerRect, _headerBackgroundPaint);

        // Border
        _headerBorderPaint.Color = _colorTheme.HeaderGridColor;
        var alignedRenderEnd = _scaleManager.GetAlignedViewEnd();
        float chartEndX = scale.DateToPixel(alignedRenderEnd, viewport.X, ppu, ScrollX);
        // Clamps the line's end to the viewport. Example: viewport X 0, width 800, chart end at
        // 1200 gives 800; an end at -50 gives 0.
        float chartRight = Math.Min(viewport.X + viewport.Width, Math.Max(viewport.X, chartEndX));
        canvas.DrawLine(viewport.X, viewport.Y + GanttConstants.HeaderHeight, chartRight, viewport.Y + GanttConstants.HeaderHeight, _headerBorderPaint);

        // Today (only in Day zoom with the today line shown)
        DateTime? todayInPeriod = _scaleManager.ZoomState.CurrentLevel == ZoomLevel.Day && ShowTodayLine
            ? DateTime.Now.Date
            : null;

        // The header fills the same extended surface as the scrollable pane, so its border/today terminate together.
        _headerRenderer.Render(canvas, viewport, scale, ViewStart, _scaleManager.GetAlignedViewEnd(),
            ScrollX, ppu, _scaleManager.ZoomState.CurrentSettings, _scaleManager.ZoomState.CurrentLevel, _headerFontColor ?? _colorTheme.TextColor,
            _colorTheme.HeaderGridColor,
            // Holiday date callback (null when the holiday header is off).
            ShowHolidayHeader ? (date => _calendarService.GetDateType(date)) : null,
            _colorTheme.DayStyles,
            todayCircleDate: todayInPeriod,
            isAllDayNonWorking: date => WorkingDayClassifier.IsAllDayNonWorking(_scaleManager.DisplayCalendars, date));

        // The seam is drawn in the header only when the band is hidden. Otherwise it is drawn
        // inside the band below.
        if (!ShowNonWorkingHeaderBand)
        {
            _hiddenSeamRenderer.RenderHeader(canvas, viewport, scale, ppu, ScrollX, HideNonWorking, ShowHiddenSeams,
                ShowNonWorkingHeaderBand, _scaleManager.ZoomState.CurrentLevel, _headerBorderPaint, _colorTheme.HeaderGridColor);
        }

        if (ShowNonWorkingHeaderBand)
        {
            int bandTop = viewport.Y + GanttConstants.HeaderHeight;
            var bandRect = SKRect.Create(viewport.X, bandTop, viewport.Width, 8);
            // The band reuses the header paint, whose color was just set to HeaderColor.
            canvas.DrawRect(bandRect, _headerBackgroundPaint);

            canvas.DrawLine(viewport.X, bandTop + 8, chartRight,
                bandTop + 8, _headerBorderPaint);
            _hiddenSeamRenderer.RenderInBand(canvas,
                new System.Drawing.Rectangle(viewport.X, bandTop, viewport.Width, 8),
                scale, ppu, ScrollX, HideNonWorking, ShowHiddenSeams);
        }

        // Day zoom marks today with a header circle; other zooms draw the line segment in the
        // header.
        if (_scaleManager.ZoomState.CurrentLevel == ZoomLevel.Day)
        {
            // Day zoom: only show circle marker at today column (header only)
            _todayMarkerRenderer.RenderCircle(canvas, viewport, scale, ppu, ScrollX, ViewStart, ViewEnd);
        }
        else
        {
            // View line only in header
            _todayMarkerRenderer.RenderLine(canvas, viewport, scale, ppu, ScrollX, ViewStart, ViewEnd, withTriangle: true);
        }
    }

    public void RenderGanttBody(SKCanvas canvas, System.Drawing.Rectangle viewport, List<GanttTask> tasks)
    {
        // A partial render keeps the hit rects and row slots of rows it does not redraw. Only a
        // full pass starts from empty.
        if (!IsPartialRender)
        {
            _taskBars.Clear();
            _taskRenderer.ClearRowBarSlots();
        }

        // The scale is rebuilt before it is read so the bars match the current zoom and calendar
        // settings.
        _scaleManager.SyncScale();
        var scale = _scaleManager.Scale;
        int ppu = _scaleManager.EffectivePixelsPerUnit;

        var clipRect = SKRect.Create(viewport.X, viewport.Y, viewport.Width, viewport.Height);
        canvas.ClipRect(clipRect, SKClipOperation.Intersect, false);

        _bodyBackgroundPaint.Color = SKColors.White;
        canvas.DrawRect(viewport.X, viewport.Y, viewport.Width, viewport.Height, _bodyBackgroundPaint);

        // Only the rows visible after vertical scrolling are rendered.
        int firstVisibleRow = Math.Max(0, ScrollY / Math.Max(1, RowHeight));
        // The extra 2 rows cover partly visible rows at the top and bottom. Example: height 100,
        // RowHeight 24 gives 4 + 2 = 6 rows.
        int maxVisibleRows = viewport.Height / Math.Max(1, RowHeight) + 2;
        var visibleTasks = tasks.Skip(firstVisibleRow).Take(maxVisibleRows).ToList();

        // Non-working background first, under the grid.
        if (ShowNonWorkingBackground)
        {
            // The shaded background also fills the extended surface, not just the date region.
            var alignedViewEndForBackground = _scaleManager.GetAlignedViewEnd();
            // Without a resolver, one background pass covers the whole viewport rather than each
            // row.
            if (CalendarResolver == null)
            {
                // Single calendar: one background for all visible rows.
                _workingBackgroundRenderer.Render(canvas, viewport,
                    ViewStart, alignedViewEndForBackground,
                    ScrollX, ppu, scale, _scaleManager.ZoomState.CurrentLevel,
                    _colorTheme.DayStyles);
            }
            else
            {
                // Mixed calendars: each visible task row gets the background of its own calendar.
                for (int i = 0; i < visibleTasks.Count; i++)
                {
                    var task = visibleTasks[i];
                    // visibleTasks starts at firstVisibleRow, so only the sub-row part of the
                    // scroll is subtracted. Example: RowHeight 24, ScrollY 50 gives first row 2
                    // and offset 2, so row i=0 starts 2px above viewport.Y.
                    int rowTop = viewport.Y + i * RowHeight - ScrollY % Math.Max(1, RowHeight);
                    if (IsPartialRender && PartialRenderBands is RenderBandSet bandSet
                        && !bandSet.Intersects(rowTop, rowTop + RowHeight))
                    {
                        continue;
                    }

                    var cal = CalendarResolver?.Invoke(task);
                    var rowBg = new System.Drawing.Rectangle(viewport.X, rowTop, viewport.Width, RowHeight);
                    _workingBackgroundRenderer.Render(canvas, rowBg,
                        ViewStart, alignedViewEndForBackground,
                        ScrollX, ppu, scale, _scaleManager.ZoomState.CurrentLevel,
                        _colorTheme.DayStyles, cal);
                }
            }
        }

        // Dynamic grid lines: Apply project height to cover entire viewport.
        var alignedViewEnd = _scaleManager.GetAlignedViewEnd();
        _gridRenderer.Render(canvas, viewport,
            scale, ViewStart, alignedViewEnd,
            ScrollX, ScrollY, ppu, tasks.Count, RowHeight, _colorTheme.GridColor,
            ShowDateBoundaryLines);

        _hiddenSeamRenderer.RenderBody(canvas, viewport, scale, ppu, ScrollX, HideNonWorking, ShowHiddenSeams);

        // Date boundary lines after the grid.
        RenderDateBoundaries(canvas, viewport, scale, ppu);

        _todayMarkerRenderer.RenderLine(canvas, viewport, scale, ppu, ScrollX, ViewStart, ViewEnd, withTriangle: false);

        // Guide lines — drawn after background/grid, before the tasks.
        RenderGuideLines(canvas, viewport, scale, ppu);

        // Bar geometry from the row height.
        var barMetrics = RowBarMetricsMath.Resolve(RowHeight);
        // The content height counts every task row, because RenderTaskLayer subtracts the full
        // vertical scroll; this limits the opacity layer to where rows end.
        RenderTaskLayer(canvas, viewport, tasks.Count * Math.Max(1, RowHeight), () =>
            _taskRenderer.Render(canvas, viewport, visibleTasks,
                scale, ViewStart, ViewEnd,
                ScrollX, ScrollY, ppu,
                RowHeight, barMetrics.BarHeight, barMetrics.BarMargin,
                _colorTheme.PrimaryColor, _colorTheme.AccentColor,
                _taskBars,
                _calendarService, CollapsedTaskIds,
                barMetrics.MilestoneSize,
                PartialRenderBands));

        // Dependency links — drawn after the task bars.
        if (ShowDependencyLinks)
        {
            // This must run after the task pass, because link endpoints come from the
            // representative rects recorded by that pass.
            _dependencyRenderer.Render(canvas, viewport, tasks, _taskBars.RepresentativeRects, _taskRenderer.OutsideIconWidths);
        }
        else
        {
            // With links hidden, the stale hit geometry is dropped so a click cannot select an
            // invisible link.
            _dependencyRenderer.ClearHitGeometry();
        }

        // Top viewport boundary line.
        DrawHeaderBorderLine(canvas, viewport, scale, ppu);
    }

    /// <summary>
    /// Resource-based Gantt body render: one lane per resource (or per row layout when given).
    /// </summary>
    public void RenderResourceLanes(SKCanvas canvas, System.Drawing.Rectangle viewport,
        List<Resource> resources,
        Dictionary<int, List<GanttTask>> resourceTasks,
        List<RowLayoutInfo>? rowLayouts = null,
        bool overlapMode = false,
        int? topTaskId = null)
    {
        if (!IsPartialRender)
        {
            _taskBars.Clear();
            _taskRenderer.ClearRowBarSlots();
        }

        _scaleManager.SyncScale();
        var scale = _scaleManager.Scale;
        int ppu = _scaleManager.EffectivePixelsPerUnit;

        var clipRect = SKRect.Create(viewport.X, viewport.Y, viewport.Width, viewport.Height);
        canvas.ClipRect(clipRect, SKClipOperation.Intersect, false);

        _bodyBackgroundPaint.Color = SKColors.White;
        canvas.DrawRect(viewport.X, viewport.Y, viewport.Width, viewport.Height, _bodyBackgroundPaint);

        bool hasLayouts = rowLayouts != null && rowLayouts.Count > 0;
        int defaultRowH = RowHeight;
        // Layouts can have varying row heights, so their total comes from the lane service.
        // Without layouts it is a uniform count × row height.
        int totalContentHeight = hasLayouts
            ? _laneCalculationService.GetTotalContentHeight(rowLayouts!)
            : resources.Count * defaultRowH;

        if (ShowNonWorkingBackground)
        {
            // The lane background also fills the extended surface so lane content has a continuous backing.
            var alignedViewEndForBack = _scaleManager.GetAlignedViewEnd();
            // Without a resolver, one background pass covers the whole viewport rather than each
            // lane.
            if (ResourceCalendarResolver == null)
            {
                // Single calendar — one background for the whole viewport.
                _workingBackgroundRenderer.Render(canvas, viewport,
                    ViewStart, alignedViewEndForBack,
                    ScrollX, ppu, scale, _scaleManager.ZoomState.CurrentLevel,
                    _colorTheme.DayStyles);
            }
            else
            {
                // Lane background filled with each resource's own calendar.
                if (hasLayouts)
                {
                    // If two resources share an Id, the later one wins.
                    var resById = new Dictionary<int, Resource>(resources.Count);
                    foreach (var resource in resources)
                    {
                        resById[resource.Id] = resource;
                    }
                    foreach (var layout in rowLayouts!)
                    {
                        int rowTop = viewport.Y + layout.RowTop - ScrollY;
                        // Assumes the layouts are ordered by RowTop. Once a row starts below the
                        // viewport, every later row does too.
                        if (rowTop > viewport.Bottom) break;
                        if (rowTop + layout.RowHeight < viewport.Y) continue;
                        if (IsPartialRender && PartialRenderBands is RenderBandSet bandSet
                            && !bandSet.Intersects(rowTop, rowTop + layout.RowHeight))
                        {
                            continue;
                        }
                        var rowBg = new System.Drawing.Rectangle(viewport.X, rowTop,
                            viewport.Width, layout.RowHeight);
                        // A layout whose resource is not in the list gets a null calendar, which
                        // falls back to the lane-wide calendar.
                        var cal = resById.TryGetValue(layout.ResourceId, out var lr)
                            ? ResourceCalendarResolver(lr) : null;
                        _workingBackgroundRenderer.Render(canvas, rowBg,
                            ViewStart, alignedViewEndForBack,
                            ScrollX, ppu, scale, _scaleManager.ZoomState.CurrentLevel,
                            _colorTheme.DayStyles, cal);
                    }
                }
                else
                {
                    int firstVisible = Math.Max(0, ScrollY / Math.Max(1, defaultRowH));
                    int maxVisible = viewport.Height / Math.Max(1, defaultRowH) + 2;
                    int lastVisible = Math.Min(firstVisible + maxVisible, resources.Count);
                    for (int r = firstVisible; r < lastVisible; r++)
                    {
                        // Here r is an absolute row index, so the full ScrollY is subtracted. This
                        // differs from the per-task loop, which subtracts only ScrollY %
                        // RowHeight.
                        int rowTop = viewport.Y + r * defaultRowH - ScrollY;
                        if (IsPartialRender && PartialRenderBands is RenderBandSet bandSet
                            && !bandSet.Intersects(rowTop, rowTop + defaultRowH))
                        {
                            continue;
                        }
                        var rowBg = new System.Drawing.Rectangle(viewport.X, rowTop,
                            viewport.Width, defaultRowH);
                        var cal = ResourceCalendarResolver(resources[r]);
                        _workingBackgroundRenderer.Render(canvas, rowBg,
                            ViewStart, alignedViewEndForBack,
                            ScrollX, ppu, scale, _scaleManager.ZoomState.CurrentLevel,
                            _colorTheme.DayStyles, cal);
                    }
                }
            }
        }

        // Dynamic grid + hidden seams + date boundaries, on top of the background.
        var alignedViewEndForGridResource = _scaleManager.GetAlignedViewEnd();
        RenderDynamicGrid(canvas, viewport, resources.Count, rowLayouts, scale, ppu, alignedViewEndForGridResource);
        _hiddenSeamRenderer.RenderBody(canvas, viewport, scale, ppu, ScrollX, HideNonWorking, ShowHiddenSeams);
        RenderDateBoundaries(canvas, viewport, scale, ppu);

        _todayMarkerRenderer.RenderLine(canvas, viewport, scale, ppu, ScrollX, ViewStart, ViewEnd, withTriangle: false);

        // Guide lines — drawn behind the lane task bars.
        RenderGuideLines(canvas, viewport, scale, ppu);

        RowBarMetrics laneBarMetrics = RowBarMetricsMath.Resolve(RowHeight);
        RenderTaskLayer(canvas, viewport, totalContentHeight, () =>
            _taskRenderer.RenderResourceLanes(canvas, viewport, resources,
                resourceTasks, scale, ViewStart, ViewEnd,
                ScrollX, ScrollY, ppu,
                RowHeight, laneBarMetrics.BarHeight, laneBarMetrics.BarMargin,
                -1,
                _colorTheme.PrimaryColor, _colorTheme.AccentColor,
                _colorTheme.SelectedRowColor,
                _taskBars,
                _calendarService,
                rowLayouts, overlapMode, topTaskId, CollapsedTaskIds,
                laneBarMetrics.MilestoneSize,
                PartialRenderBands));

        // Dependency links — drawn after the task bars.
        if (ShowDependencyLinks)
        {
            // As in RenderGanttBody, this reads bar rects recorded by the lane pass just above.
            _dependencyRenderer.Render(canvas, viewport, resourceTasks, _taskBars.RepresentativeRects, _taskRenderer.OutsideIconWidths);
        }
        else
        {
            // Drops link hit geometry so hidden links cannot be hit.
            _dependencyRenderer.ClearHitGeometry();
        }

        // Top viewport boundary line.
        DrawHeaderBorderLine(canvas, viewport, scale, ppu);
    }

    /// <summary>Draws a dynamic grid that covers the content area height</summary>
    private void RenderDynamicGrid(SKCanvas canvas, System.Drawing.Rectangle viewport, int resourceCount,
        List<RowLayoutInfo>? rowLayouts, ITimelineScale scale, int ppu, DateTime alignedViewEnd)
    {
        // Lane layouts with their own row heights draw per-row lines here. Otherwise the uniform
        // grid renderer is used.
        if (rowLayouts is { Count: > 0 })
        {
            // Row-based grid until viewport content height
            var gridPaint = _dynamicGridPaint;
            gridPaint.Color = _colorTheme.GridColor;

            // Cut off the horizontal grid to the width of the timeline area.
            float chartEndX = scale.DateToPixel(alignedViewEnd, viewport.X, ppu, ScrollX);
            // Clamps the right end of the horizontal lines to the viewport, as in the header
            // border.
            float chartRight = Math.Min(viewport.X + viewport.Width, Math.Max(viewport.X, chartEndX));

            foreach (var layout in rowLayouts!)
            {
                int rowBottom = viewport.Y + layout.RowTop + layout.RowHeight - ScrollY;
                // A row whose bottom edge is above the viewport draws no grid line, but the loop
                // keeps going because later rows may be visible.
                if (rowBottom < viewport.Y) continue;
                // Stops when a row starts below the viewport height. Like the background loop,
                // this relies on layouts being ordered by RowTop.
                if (layout.RowTop - ScrollY > viewport.Height) break;

                canvas.DrawLine(viewport.X, rowBottom, chartRight, rowBottom, gridPaint);
            }

            // Vertical time grid only when date boundary lines are enabled.
            if (ShowDateBoundaryLines)
                _gridRenderer.RenderTimeGrid(canvas, viewport, scale, alignedViewEnd, ScrollX, ppu, _colorTheme.GridColor);
        }
        else
        {
            _gridRenderer.Render(canvas, viewport,
                scale, ViewStart, alignedViewEnd,
                ScrollX, ScrollY, ppu, resourceCount, RowHeight, _colorTheme.GridColor,
                ShowDateBoundaryLines);
        }
    }

    /// <summary>Calculate row layout (considering overflow mode).</summary>
    public List<RowLayoutInfo> CalculateRowLayouts(List<Resource> resources, Dictionary<int, List<GanttTask>> resourceTasks,
        ISet<int>? alwaysLanedResourceIds = null, IReadOnlyList<RowLayoutInfo>? previousLayouts = null) =>
        _laneCalculationService.CalculateRowLayouts(resources, resourceTasks, RowHeight, alwaysLanedResourceIds, previousLayouts);

    public int GetTotalContentHeight(List<RowLayoutInfo> rowLayouts) =>
        _laneCalculationService.GetTotalContentHeight(rowLayouts);

    /// <summary>Task id at point (<paramref name="x"/>, <paramref name="y"/>), or null.</summary>
    public int? GetTaskAt(int x, int y) => _hitTester.GetTaskAt(x, y);

    /// <summary>Zoom in.</summary>
    public bool ZoomIn(float factor = 1.2f) => _scaleManager.ZoomIn(factor);

    /// <summary>Zoom out.</summary>
    public bool ZoomOut(float factor = 0.8f) => _scaleManager.ZoomOut(factor);

    /// <summary>Renders date boundary lines (only when <see cref="ShowDateBoundaryLines"/> is true).</summary>
    private void RenderDateBoundaries(SKCanvas canvas, System.Drawing.Rectangle viewport, ITimelineScale scale, int ppu)
    {
        if (!ShowDateBoundaryLines) return;
        _gridRenderer.RenderDateBoundaries(canvas, viewport, scale, _scaleManager.GetAlignedViewEnd(), ScrollX, ppu,
            boundaryColor: _colorTheme.DateBoundaryLine,
            unitColor: _colorTheme.DateUnitLine);
    }

    /// <summary>Draws the border line at the top of the body viewport, up to the end of the timeline.</summary>
    private void DrawHeaderBorderLine(SKCanvas canvas, System.Drawing.Rectangle viewport, ITimelineScale scale, int ppu)
    {
        _headerBorderPaint.Color = _colorTheme.HeaderGridColor;
        // Uses the aligned view end so the border stops where the header and grid stop.
        var alignedViewEnd = _scaleManager.GetAlignedViewEnd();
        float chartEndX = scale.DateToPixel(alignedViewEnd, viewport.X, ppu, ScrollX);
        float chartRight = Math.Min(viewport.X + viewport.Width, Math.Max(viewport.X, chartEndX));
        canvas.DrawLine(viewport.X, viewport.Y, chartRight, viewport.Y, _headerBorderPaint);
    }

    private void SyncHiddenSeamBackgroundContext()
    {
        // A collapsed-calendar override takes precedence over the base calendar for seam
        // backgrounds.
        _hiddenSeamRenderer.CalendarService = _scaleManager.CollapsedCalendarOverride ?? _calendarService;
        _hiddenSeamRenderer.DayStyles = _colorTheme.DayStyles;
    }

    public void Dispose()
    {
        // Disposing the subject completes nothing for subscribers; it only releases it.
        _viewportChangedSubject.Dispose();
        _taskBars.Clear();
        _scaleManager.Dispose();
        _headerBackgroundPaint.Dispose();
        _headerBorderPaint.Dispose();
        _bodyBackgroundPaint.Dispose();
        _dynamicGridPaint.Dispose();
        _selectionOverlayRenderer.Dispose();
        _interactionOverlayRenderer.Dispose();
        _splitSetBorderRenderer.Dispose();
        _campaignBandRenderer.Dispose();
        _breakEditRenderer.Dispose();
        _gridRenderer.Dispose();
        _taskRenderer.Dispose();
        _headerRenderer.Dispose();
        _workingBackgroundRenderer.Dispose();
        _iconRenderer.Dispose();
        _dependencyRenderer.Dispose();
        _hiddenSeamRenderer.Dispose();
        _todayMarkerRenderer.Dispose();
        _guideLineRenderer.Dispose();
    }

    public void SetZoom(ZoomLevel level)
    {
        _scaleManager.SetZoom(level);
    }
}
