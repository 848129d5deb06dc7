/*
 * Projects Gantt tasks from timeline dates to pixel rectangles and sends each one to a
 * sub-renderer. Render draws one bar per list row. RenderResourceLanes draws each resource's tasks
 * in lanes inside its row, then its deferred summaries, then optional overlap highlights. Both
 * entry points first bind a per-frame Date→X mapping, set the frame colours on the shared bar
 * painter, and record hit rectangles in TaskBarHits. Bars that cross non-working periods go to the
 * non-working renderer, which paints the bar itself; the caption and icons are then painted over
 * the returned envelope. Icon widths, row bar slots and several scratch buffers are kept across
 * calls as instance state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Services;
using SyncGantt.Models.Timeline;
using SyncGantt.Utils;

namespace SyncGantt.Components;

/// <summary>
/// 任务渲染协调器：管时间轴 → 像素的投影与各子渲染器的调度，不再自己画条/非工作段等细节。
/// 细节分别下沉到：
/// <list type="bullet">
///   <item><see cref="TaskBarPainter"/>           任务条</item>
///   <item><see cref="NonWorkingSegmentRenderer"/> 条内非工作段</item>
///   <item><see cref="TaskStatusIconRenderer"/>    任务状态小图标</item>
///   <item><see cref="TaskCaptionRenderer"/>       任务条文字</item>
///   <item><see cref="SummaryBarRenderer"/>        汇总/里程碑</item>
/// </list>
/// </summary>
internal sealed class TaskRenderer : IDisposable
{
    /// <summary>
    /// Set as the bar body colour at the start of each Render and RenderResourceLanes call.
    /// </summary>
    private static readonly SKColor TaskBodyBg       = SKColor.Parse("#EEF3FF");
    /// <summary>
    /// Colour of the 2-pixel accent strip on the left edge of the selected resource row.
    /// </summary>
    private static readonly SKColor Primary500       = SKColor.Parse("#3D6BFF");
    /// <summary>用于把半透明色“解算”成等效 α 合成，探测各处把 <see cref="SKColor.Empty"/> 目标当黑底的问题。</summary>
    private static readonly SKColor ChartSurface     = SKColor.Parse("#FFFFFF");

    /// <summary>
    /// Reused across frames. RenderResourceLanes recolours them on every call, and Dispose releases
    /// them.
    /// </summary>
    private readonly SKPaint _selectedPaint = new SKPaint { Style = SKPaintStyle.Fill };
    private readonly SKPaint _selectedRowAccentPaint = new SKPaint { Style = SKPaintStyle.Fill };
    /// <summary>
    /// Created once in the constructor and handed to SummaryBarRenderer. Task captions get their
    /// fonts from TaskCaptionRenderer instead.
    /// </summary>
    private readonly SKTypeface _typeface;

    /// <summary>
    /// One painter is shared by every task. Its colours are set per frame and changed per task, so
    /// any code that changes them must put them back before the next bar.
    /// </summary>
    private readonly TaskBarPainter _taskBarPainter = new TaskBarPainter
    {
        // 进度覆盖色按此底解算虚拟 α，否则会被内部的 SKColor.Empty 当黑底 → 进度变黑。
        ContrastBackdrop = ChartSurface
    };
    private readonly NonWorkingSegmentRenderer _nonWorkingRenderer = new NonWorkingSegmentRenderer();
    private readonly TaskStatusIconRenderer _taskStatusIconRenderer = new TaskStatusIconRenderer();
    private readonly TaskCaptionRenderer _taskCaptionRenderer;
    private readonly SummaryBarRenderer _summaryRenderer;
    /// <summary>
    /// Set by BeginFrameProjection at the top of both render entry points and read by
    /// TimeProjectionFor. It keeps the previous frame's mapping until the next entry point replaces
    /// it.
    /// </summary>
    private Func<DateTime, float>? _frameDateToX;

    /// <summary>
    /// 任务外挂小图标（错误、警告、文档）向右/左延伸的宽度，避免与相邻任务重叠。
    /// Key: 任务ID, Value: (右侧延伸宽度, 左侧延伸宽度)
    /// </summary>
    private readonly Dictionary<int, (float left, float right)> _outsideIconWidths = new();
    /// <summary>按任务 Id 记录文字/进度条正文的实际垂直占位（Relations Mode 用于连接线精确锚定；每帧 Render 前需调用 <see cref="ClearRowBarSlots"/>）。</summary>
    public IReadOnlyDictionary<int, RowBarSlot> RowBarSlots => _rowBarSlots;
    /// <summary>
    /// Written only by RenderResourceLanes, one entry per drawn row keyed by resource Id. Each
    /// entry holds the bar top relative to the row top, the visual bar height and the lane height.
    /// </summary>
    private readonly Dictionary<int, RowBarSlot> _rowBarSlots = new();
    public void ClearRowBarSlots() => _rowBarSlots.Clear();
    /// <summary>
    /// When Enabled, RenderResourceLanes collects the rectangles of each row's drawn bars and
    /// paints overlap spans over them after the row. Null or disabled skips that work.
    /// </summary>
    public OverlapHighlightSettings? OverlapHighlight { get; set; }
    public IReadOnlyDictionary<int, (float left, float right)> OutsideIconWidths => _outsideIconWidths;
    /// <summary>
    /// The status icon renderer owns this value; the property only forwards to it.
    /// </summary>
    public Func<GanttTask, IEnumerable<TaskIconInfo>>? TaskIconResolver { get => _taskStatusIconRenderer.IconResolver; set => _taskStatusIconRenderer.IconResolver = value; }
    public TaskBarStyle TaskBarStyle
    {
        get => _taskBarPainter.Style;
        // The painter keeps the value exactly as given, while the non-working renderer replaces
        // null with TaskBarStyle.Default. For non-null styles the two stay in step.
        set { _taskBarPainter.Style = value; _nonWorkingRenderer.TaskBarStyle = value ?? TaskBarStyle.Default; }
    }
    public ProgressBarLayout ProgressBarLayout
    {
        get => _taskBarPainter.ProgressBarLayout;
        // Both renderers get the same layout, because a bar is drawn by one or the other depending
        // on whether it crosses non-working periods.
        set { _taskBarPainter.ProgressBarLayout = value; _nonWorkingRenderer.ProgressBarLayout = value; }
    }
    public TaskStatusIconSettings TaskStatusIconSettings { get => _taskStatusIconRenderer.Settings; set => _taskStatusIconRenderer.Settings = value; }
    public TaskCaptionSettings TaskCaptionSettings { get => _taskCaptionRenderer.Settings; set => _taskCaptionRenderer.Settings = value; }
    /// <summary>
    /// 将任务条标注和编辑反馈虚拟时段用 0.5px 虚线（描边）高亮。
    /// 任务条本身不按真实 SF/FS 收缩（SF/FS 仍走虚线边框）；仅在编辑期内对端点外超出部分加虚线边框。
    /// </summary>
    public bool ShowPrepareTeardownDashedBorder { get; set; }
    public bool ShowSegmentEnvelopeOutline { get; set; }
    public BarFillMode BarFillMode { get; set; }
    public SummaryBarStyle SummaryBarStyle
    {
        get => _summaryRenderer.Style;
        // A null style becomes SummaryBarStyle.Default, so the summary renderer never holds null.
        set => _summaryRenderer.Style = value ?? SummaryBarStyle.Default;
    }

    /// <summary>按当前字体设置重建任务条/汇总条/里程碑文字所用的字体。</summary>
    public void ApplyFontSettings(GanttFontSettings settings)
    {
        // The caption renderer resolves its own fonts. Summary captions are resolved here for the
        // SummaryCaption scope and passed in by reference.
        _taskCaptionRenderer.ApplyFontSettings(settings);
        var summary = GanttFontResolver.Resolve(settings, GanttFontScope.SummaryCaption);
        _summaryRenderer.ApplyFont(in summary);
    }

    public TaskRenderer()
    {
        // The medium typeface is created before the summary renderer, which needs it in its
        // constructor.
        _typeface = GanttFonts.CreateMedium();
        _taskCaptionRenderer = new TaskCaptionRenderer();
        _summaryRenderer = new SummaryBarRenderer(_typeface);
    }

    public void SetNonWorkingStyle(NonWorkingSegmentStyle style) => _nonWorkingRenderer.SetStyle(style);

    public void SetTaskStatusVisualRules(IEnumerable<TaskStatusVisualRule> rules) => _taskStatusIconRenderer.SetRules(rules);

    public void ClearTaskStatusVisualRules() => _taskStatusIconRenderer.ClearRules();

    /// <summary>
    /// Extra height added below a row when it is tested against dirty bands, so a bar that hangs
    /// below its row is still repainted. Negative inputs count as zero; for example, a bar of 20
    /// and a margin of 4 give 24 px.
    /// </summary>
    private static int BarOverflowAllowance(int taskBarHeight, int taskBarMargin)
        => Math.Max(0, taskBarHeight) + Math.Max(0, taskBarMargin);

    /// <summary>
    /// Draws one task per row in list order, treating tasks[0] as the first visible row. Summaries
    /// are drawn as soon as they are reached. Each drawn task's rectangle is added to taskBounds
    /// with int.MinValue in the slot where lane rendering passes a resource Id.
    /// </summary>
    public void Render(
        SKCanvas canvas,
        Rectangle viewport,
        IList<GanttTask> tasks,
        ITimelineScale scale,
        DateTime viewStart,
        DateTime viewEnd,
        int scrollX,
        int scrollY,
        int pixelsPerUnit,
        int rowHeight,
        int taskBarHeight,
        int taskBarMargin,
        SKColor primaryColor,
        SKColor accentColor,
        TaskBarHits taskBounds,
        IWorkCalendarService? calendarService = null,
        ISet<int>? collapsedTaskIds = null,
        float? milestoneSize = null,
        RenderBandSet? partialRenderBands = null)
    {
        // With an empty list nothing is drawn, and neither the frame projection nor the icon width
        // cache is touched.
        if (tasks.Count == 0) return;

        // Must run before any TimeProjectionFor call in the loop below.
        BeginFrameProjection(scale, pixelsPerUnit, scrollX);

        float ms = milestoneSize ?? GanttConstants.MilestoneDiamondSize;

        // 只在全量重绘时清空；局部重绘时保留脏带之外的条宽度缓存，离屏行会被下面的荒废剔除一并清掉。
        if (partialRenderBands == null)
        {
            _outsideIconWidths.Clear();
        }

        // These are frame-level colours. Per-task overrides are applied and undone later by
        // WithTaskColors and RenderTaskVisual.
        _taskBarPainter.BarColor = TaskBodyBg;
        _taskBarPainter.AccentStripeColor = primaryColor;
        _taskBarPainter.ProgressColor = accentColor;

        // Max(1, …) guards against a zero row height. For example, scrollY 50 with rowHeight 24
        // gives firstVisibleRow 2.
        int firstVisibleRow = Math.Max(0, scrollY / Math.Max(1, rowHeight));
        // Two extra rows cover partly visible rows at the top and bottom. For example, a height of
        // 500 with rowHeight 24 gives 20 + 2 = 22.
        int visibleRowCount = viewport.Height / Math.Max(1, rowHeight) + 2;

        for (int i = 0; i < tasks.Count; i++)
        {
            // rowNumber is i plus firstVisibleRow, so this test skips only tasks whose index i is
            // greater than visibleRowCount.
            int rowNumber = i + firstVisibleRow;
            if (rowNumber < firstVisibleRow || rowNumber > firstVisibleRow + visibleRowCount) continue;

            // Only the remainder of scrollY within one row is subtracted. With scrollY 50 and
            // rowHeight 24, the remainder is 2, so tasks[0] starts 2 px above the viewport top.
            int rowTop = viewport.Y + i * rowHeight - scrollY % Math.Max(1, rowHeight);
            if (rowTop > viewport.Y + viewport.Height || rowTop + rowHeight < viewport.Y) continue;
            // During a partial redraw, a row is skipped unless its span, extended by
            // BarOverflowAllowance, touches a dirty band.
            if (partialRenderBands is { } bands0
                && !bands0.Intersects(rowTop, rowTop + rowHeight + BarOverflowAllowance(taskBarHeight, taskBarMargin)))
                continue;

            var task = tasks[i];
            bool isMilestone = task.IsMilestoneEffective;
            // Tasks wholly outside the view are dropped. All pixel maths below uses the clamped
            // dates, so bars are cut off at the view edges.
            if (!TaskBarSpanMath.TryClampToView(task.StartDate, task.EndDate, isMilestone, viewStart, viewEnd, out var clampedStart, out var clampedEnd)) continue;

            // On a gapped scale the band calculator is tried first. If it gives no rectangle, the
            // task falls through to the linear DateToPixel path below.
            if (scale is GappedCollapsedWorkingTimelineScale gapScale && GappedBandTaskRectCalculator.TryCalculate(
                    gapScale, scale, clampedStart, clampedEnd, pixelsPerUnit, scrollX,
                    viewport, rowTop + taskBarMargin, taskBarHeight) is { } bandRect)
            {
                // In this path summaries are drawn at once. The summary renderer returns its own
                // rectangle, which is recorded next to the band rectangle.
                if (task.IsSummary)
                {
                    var sumRect = _summaryRenderer.Render(canvas, viewport, task, bandRect,
                        collapsedTaskIds?.Contains(task.Id) == true);
                    taskBounds.Add(task.Id, int.MinValue, bandRect, sumRect);
                    continue;
                }

                // In band mode a milestone is centred on the band's middle X, while the linear
                // path anchors it at startX.
                var bandEnvelope = isMilestone
                    ? TaskBarShapeHelper.GetMilestoneRect(bandRect.MidX, bandRect.Top, bandRect.Height, ms)
                    : bandRect;
                // A null time projection is passed on purpose, so the pipeline falls back to
                // interval-based drawing as TimeProjectionFor describes.
                RenderTaskVisual(canvas, viewport, task, bandEnvelope, null, null, null);
                taskBounds.Add(task.Id, int.MinValue, bandEnvelope, default);
                continue;
            }

            float startX = scale.DateToPixel(clampedStart, 0, pixelsPerUnit, scrollX);
            float endX = scale.DateToPixel(clampedEnd, 0, pixelsPerUnit, scrollX);
            float width = endX - startX;
            // Bars narrower than 2 px are widened to 2 so that very short tasks still show.
            if (width < 2) width = 2;

            // The visibility test uses the raw startX and endX, not the widened width.
            if (!IsHorizontallyVisible(startX, endX, isMilestone, viewport)) continue;

            int taskY = rowTop + taskBarMargin;
            int taskH = taskBarHeight;

            SKRect renderedRect = isMilestone
                ? TaskBarShapeHelper.GetMilestoneRect(startX, taskY, taskH, ms)
                : SKRect.Create(startX, taskY, width, taskH);

            if (task.IsSummary)
            {
                var summaryRect = _summaryRenderer.Render(
                    canvas,
                    viewport,
                    task,
                    renderedRect,
                    collapsedTaskIds?.Contains(task.Id) == true);

                taskBounds.Add(task.Id, int.MinValue, renderedRect, summaryRect);
                continue;
            }

            // Splitting is only for non-milestones while the non-working renderer is enabled. The
            // scale's own periods are used first; the calendar service is asked only when the
            // scale reports none.
            if (!isMilestone && _nonWorkingRenderer.IsEnabled)
            {
                IReadOnlyList<(DateTime start, DateTime end)> nonWorking = scale.GetNonWorkingPeriods(clampedStart, clampedEnd);
                if (nonWorking.Count == 0 && calendarService != null)
                {
                    nonWorking = calendarService.GetNonWorkingPeriods(clampedStart, clampedEnd);
                }
                if (nonWorking.Count > 0)
                {
                    // WithTaskColors applies this task's colours while the non-working renderer
                    // paints with the painter's shared paints, and puts them back afterwards. The
                    // envelope it returns is used for hit bounds, and the caption and icons are
                    // drawn over it afterwards.
                    var renderedWithSegments = WithTaskColors(task, () => _nonWorkingRenderer.RenderTask(
                        canvas, scale, task, clampedStart, clampedEnd, nonWorking,
                        startX, endX, taskY, taskH, pixelsPerUnit, scrollX,
                        primaryColor, _taskBarPainter.BarPaint, _taskBarPainter.ProgressPaint));
                    taskBounds.Add(task.Id, int.MinValue, renderedWithSegments);
                    RenderSplitTaskCaptionAndIcons(canvas, viewport, task, renderedWithSegments);
                    continue;
                }
            }

            // On the plain path the bar gets the frame's time projection, which is built from the
            // task's unclamped start and end dates.
            RenderTaskVisual(canvas, viewport, task, renderedRect, null, null, TimeProjectionFor(task));

            taskBounds.Add(task.Id, int.MinValue, renderedRect);
        }
    }

    /// <summary>
    /// Draws resource rows in order. Each row's tasks are sorted and given lanes, then non-summary
    /// bars are drawn, then deferred summaries, then overlap highlights. Lanes come from the given
    /// layouts, from overlap mode, or from greedy assignment.
    /// </summary>
    public void RenderResourceLanes(
        SKCanvas canvas,
        Rectangle viewport,
        List<Resource> resources,
        Dictionary<int, List<GanttTask>> resourceTasks,
        ITimelineScale scale,
        DateTime viewStart,
        DateTime viewEnd,
        int scrollX,
        int scrollY,
        int pixelsPerUnit,
        int baseRowHeight,
        int taskBarHeight,
        int taskBarMargin,
        int selectedResourceIndex,
        SKColor primaryColor,
        SKColor accentColor,
        SKColor selectedRowColor,
        TaskBarHits taskBounds,
        IWorkCalendarService? calendarService = null,
        List<RowLayoutInfo>? rowLayouts = null,
        bool overlapMode = false,
        int? topTaskId = null,
        ISet<int>? collapsedTaskIds = null,
        float? milestoneSize = null,
        RenderBandSet? partialRenderBands = null)
    {
        if (resources.Count == 0) return;

        // Must run before any TimeProjectionFor call in the loops below.
        BeginFrameProjection(scale, pixelsPerUnit, scrollX);

        float ms = milestoneSize ?? GanttConstants.MilestoneDiamondSize;

        // The selection fill is computed by SelectionRowTint from the row colour with the argument
        // 120.
        _selectedPaint.Color = SelectionRowTint.SolveOverWhite(selectedRowColor, 120);
        _selectedRowAccentPaint.Color = Primary500;
        _taskBarPainter.BarColor = TaskBodyBg;
        _taskBarPainter.AccentStripeColor = primaryColor;
        _taskBarPainter.ProgressColor = accentColor;

        bool hasLayouts = rowLayouts != null && rowLayouts.Count > 0;
        for (int r = 0; r < resources.Count; r++)
        {
            var resource = resources[r];
            int rowTop;
            int rowHeight;
            int laneCount;
            Dictionary<int, int>? taskLane = null;
            RowLayoutInfo? resLayout = null;
            // A layout is used when one exists for this index; otherwise rows have the fixed
            // baseRowHeight and one lane. When LanesFollowMoveMode is set, the stored lanes are
            // discarded and recomputed below.
            if (hasLayouts && r < rowLayouts!.Count)
            {
                resLayout = rowLayouts[r];
                rowTop = viewport.Y + resLayout.RowTop - scrollY;
                rowHeight = resLayout.RowHeight;
                laneCount = resLayout.LaneCount;
                taskLane = resLayout.LanesFollowMoveMode ? null : resLayout.TaskLanes;
            }
            else
            {
                rowTop = viewport.Y + r * baseRowHeight - scrollY;
                rowHeight = baseRowHeight;
                laneCount = 1;
            }
            // Overlap mode stacks every task in a single lane unless the layout sets ForceLanes.
            if (overlapMode && resLayout?.ForceLanes != true) { laneCount = 1; taskLane = null; }

            // Rows are taken to run downward in order, so the first row below the viewport ends
            // the loop, while rows above it are only skipped.
            if (rowTop > viewport.Bottom) break;
            if (rowTop + rowHeight < viewport.Y) continue;

            if (partialRenderBands is { } bands)
            {
                // Rows at or past the lowest dirty band end the loop in the same way.
                if (rowTop >= bands.MaxBottom) break;
                if (!bands.Intersects(rowTop, rowTop + rowHeight + BarOverflowAllowance(taskBarHeight, taskBarMargin))) continue;
            }

            // Resources without tasks are skipped before the selection highlight, so an empty
            // selected row gets no tint.
            if (!resourceTasks.TryGetValue(resource.Id, out var tasksForResource) || tasksForResource.Count == 0) continue;

            if (selectedResourceIndex == r)
            {
                canvas.DrawRect(viewport.X, rowTop, viewport.Width, rowHeight, _selectedPaint);
                canvas.DrawRect(viewport.X, rowTop, 2, rowHeight, _selectedRowAccentPaint);
            }

            // The buffer is reused for every row. Tasks are sorted by start date, and on equal
            // start dates summaries come first. List.Sort is not stable, so other ties may come
            // out in any order.
            _sortedTasksBuffer.Clear();
            _sortedTasksBuffer.AddRange(tasksForResource);
            _sortedTasksBuffer.Sort((a, b) =>
            {
                int cmp = a.StartDate.CompareTo(b.StartDate);
                if (cmp == 0) return b.IsSummary.CompareTo(a.IsSummary);
                return cmp;
            });
            var ordered = _sortedTasksBuffer;

            // Moving the top task to the end makes it draw last, over the other tasks stacked in
            // the same lane.
            if (overlapMode && topTaskId.HasValue)
            {
                int ti = ordered.FindIndex(t => t.Id == topTaskId.Value);
                if (ti >= 0) { var top = ordered[ti]; ordered.RemoveAt(ti); ordered.Add(top); }
            }

            Dictionary<int, int> lanes;
            // Lanes given by the layout take priority. Overlap mode puts every task in lane 0;
            // otherwise lanes are assigned greedily below.
            if (taskLane != null) lanes = taskLane;
            else if (overlapMode)
            {
                _laneBuffer.Clear();
                foreach (var t in ordered) _laneBuffer[t.Id] = 0;
                lanes = _laneBuffer;
            }
            else
            {
                _laneBuffer.Clear();
                _laneEndTimesBuffer.Clear();
                // Each task takes the first lane whose last end is at or before its start, or
                // opens a new lane. For example, A 1–5 goes to lane 0, B 3–6 to lane 1, and C 5–8
                // back to lane 0, giving 2 lanes.
                foreach (var t in ordered)
                {
                    int laneIndex = -1;
                    for (int l = 0; l < _laneEndTimesBuffer.Count; l++)
                    {
                        if (t.StartDate >= _laneEndTimesBuffer[l]) { laneIndex = l; break; }
                    }
                    if (laneIndex == -1)
                    {
                        laneIndex = _laneEndTimesBuffer.Count;
                        _laneEndTimesBuffer.Add(t.EndDate);
                    }
                    else
                    {
                        _laneEndTimesBuffer[laneIndex] = t.EndDate;
                    }
                    _laneBuffer[t.Id] = laneIndex;
                }
                // The computed count replaces the layout's count and is at least 1.
                laneCount = Math.Max(1, _laneEndTimesBuffer.Count);
                lanes = _laneBuffer;
            }

            // LaneSlot gives the slot's top and the height of each lane. The bar height and its
            // offset are then fitted into one lane with a margin of at least 1 px.
            var (slotRowTop, laneHeight) = TaskBarSpanMath.LaneSlot(rowTop, rowHeight, laneCount, 0);
            int minBarMargin = Math.Max(1, taskBarMargin);
            // 视觉加高限制在【该行绘制预算】内，避免侵入下一行（迷你图/BI 等每行高度上限）
            float visualBarHeight = LaneBarFitMath.EffectiveBarHeight(laneHeight, taskBarHeight, minBarMargin);
            float barMarginTop = LaneBarFitMath.BarOffsetInLane(laneHeight, taskBarHeight, minBarMargin);
            _rowBarSlots[resource.Id] = new RowBarSlot(slotRowTop - rowTop + barMarginTop, visualBarHeight, laneHeight);

            // Outside caption bounds are computed only when some caption in the row may sit
            // outside its bar. The results are read per task from _captionBoundsBuffer.
            bool needsCaptionBounds = RowNeedsOutsideCaptionBounds(ordered, scale);
            if (needsCaptionBounds)
            {
                ComputeOutsideCaptionBounds(ordered, lanes, scale, viewStart, viewEnd, pixelsPerUnit, scrollX);
            }

            var orh = OverlapHighlight;
            bool overlapHighlightActive = orh is { Enabled: true };
            // Cleared per row, so overlap highlights only see bars drawn in this row.
            if (overlapHighlightActive) _rowTaskRects.Clear();

            foreach (var task in ordered)
            {
                bool isMilestone = task.IsMilestoneEffective;
                if (!TaskBarSpanMath.TryClampToView(task.StartDate, task.EndDate, isMilestone, viewStart, viewEnd, out var clampedStart, out var clampedEnd)) continue;

                // A task with no lane entry is drawn in lane 0.
                int lane = lanes.TryGetValue(task.Id, out var l) ? l : 0;

                if (scale is GappedCollapsedWorkingTimelineScale laneGapScale)
                {
                    float bandTaskTop = slotRowTop + lane * laneHeight + barMarginTop;
                    if (GappedBandTaskRectCalculator.TryCalculate(
                            laneGapScale, scale, clampedStart, clampedEnd, pixelsPerUnit, scrollX,
                            viewport, bandTaskTop, (int)visualBarHeight) is { } bandRect)
                    {
                        if (task.IsSummary)
                        {
                            // Summaries are deferred and drawn after all other bars in the row, so
                            // they paint over them.
                            _summaryDeferBuffer.Add((task, bandRect));
                            continue;
                        }

                        var bandEnvelope = isMilestone
                            ? TaskBarShapeHelper.GetMilestoneRect(bandRect.MidX, bandRect.Top, bandRect.Height, ms)
                            : bandRect;
                        // The default parameters mean no caption bounds and no time projection,
                        // the same interval-based drawing as in Render's band path.
                        RenderTaskVisual(canvas, viewport, task, bandEnvelope);
                        taskBounds.Add(task.Id, resource.Id, bandEnvelope);
                        if (overlapHighlightActive) _rowTaskRects[task.Id] = bandEnvelope;
                        continue;
                    }
                }

                float startX = scale.DateToPixel(clampedStart, 0, pixelsPerUnit, scrollX);
                float endX = scale.DateToPixel(clampedEnd, 0, pixelsPerUnit, scrollX);
                float width = endX - startX;
                if (width < 2) width = 2;

                if (!IsHorizontallyVisible(startX, endX, isMilestone, viewport))
                    continue;

                // For example, slotRowTop 100, lane 1, laneHeight 20 and barMarginTop 3 give taskY
                // 123.
                float taskY = slotRowTop + lane * laneHeight + barMarginTop;
                SKRect renderedRect = isMilestone
                    ? TaskBarShapeHelper.GetMilestoneRect(startX, taskY, visualBarHeight, ms)
                    : SKRect.Create(startX, taskY, width, visualBarHeight);

                if (task.IsSummary)
                {
                    _summaryDeferBuffer.Add((task, renderedRect));
                    continue;
                }

                float? captionLeftBound = null;
                float? captionRightBound = null;
                if (needsCaptionBounds && _captionBoundsBuffer.TryGetValue(task.Id, out var captionBounds))
                {
                    captionLeftBound = captionBounds.leftBound;
                    captionRightBound = captionBounds.rightBound;
                }

                if (!isMilestone && _nonWorkingRenderer.IsEnabled)
                {
                    IReadOnlyList<(DateTime start, DateTime end)> nonWorking = scale.GetNonWorkingPeriods(clampedStart, clampedEnd);
                    if (nonWorking.Count == 0 && calendarService != null)
                    {
                        nonWorking = calendarService.GetNonWorkingPeriods(clampedStart, clampedEnd);
                    }
                    if (nonWorking.Count > 0)
                    {
                        // visualBarHeight is cut to an int for the non-working renderer, as it is
                        // for the band calculator.
                        var renderedWithSegments = WithTaskColors(task, () => _nonWorkingRenderer.RenderTask(
                            canvas, scale, task, clampedStart, clampedEnd, nonWorking,
                            startX, endX, taskY, (int)visualBarHeight, pixelsPerUnit, scrollX,
                            primaryColor, _taskBarPainter.BarPaint, _taskBarPainter.ProgressPaint));
                        taskBounds.Add(task.Id, resource.Id, renderedWithSegments);
                        RenderSplitTaskCaptionAndIcons(canvas, viewport, task, renderedWithSegments, captionLeftBound, captionRightBound);
                        if (overlapHighlightActive) _rowTaskRects[task.Id] = renderedWithSegments;
                        continue;
                    }
                }

                RenderTaskVisual(canvas, viewport, task, renderedRect, captionLeftBound, captionRightBound, TimeProjectionFor(task));

                taskBounds.Add(task.Id, resource.Id, renderedRect);
                if (overlapHighlightActive) _rowTaskRects[task.Id] = renderedRect;
            }

            // The buffer is cleared after drawing, ready for the next row.
            if (_summaryDeferBuffer.Count > 0)
            {
                foreach (var (task, renderedRect) in _summaryDeferBuffer)
                {
                    var summaryRect = _summaryRenderer.Render(canvas, viewport, task, renderedRect,
                        collapsedTaskIds?.Contains(task.Id) == true);
                    taskBounds.Add(task.Id, resource.Id, renderedRect, summaryRect);
                }
                _summaryDeferBuffer.Clear();
            }

            // Runs after every bar in the row is drawn, so the highlights sit on top of the bars.
            if (overlapHighlightActive)
                RenderRowOverlapHighlights(canvas, viewport, ordered, resource.Quantity, scale, pixelsPerUnit, scrollX, viewStart, viewEnd, orh!);
        }
    }

    /// <summary>
    /// Paints the overlapping parts of tasks in one row over their already drawn bars, using the
    /// spans the overlap calculator reports for the resource's quantity.
    /// </summary>
    private void RenderRowOverlapHighlights(SKCanvas canvas, Rectangle viewport, List<GanttTask> ordered, int quantity, ITimelineScale scale, int pixelsPerUnit, int scrollX, DateTime viewStart, DateTime viewEnd, OverlapHighlightSettings settings)
    {
        _overlapCalculator.Compute(ordered, _overlapSpanBuffer, quantity);
        // When no spans are found, nothing is drawn.
        if (_overlapSpanBuffer.Count == 0) return;

        var laneGapScale = scale as GappedCollapsedWorkingTimelineScale;
        foreach (var span in _overlapSpanBuffer)
        {
            // Spans of tasks that were not drawn in this row have no rectangle and are skipped.
            if (!_rowTaskRects.TryGetValue(span.TaskId, out var taskRect)) continue;

            // Spans are clipped to the view, and any span left empty is dropped.
            var clippedStart = span.Start < viewStart ? viewStart : span.Start;
            var clippedEnd = span.End > viewEnd ? viewEnd : span.End;
            if (clippedStart >= clippedEnd) continue;

            float regionLeft;
            float regionRight;
            if (laneGapScale != null)
            {
                // Band mapping is recomputed at the bar's own top and height. A span that falls in
                // no band is dropped.
                var highlightBand = GappedBandTaskRectCalculator.TryCalculate(
                    laneGapScale, scale, clippedStart, clippedEnd, pixelsPerUnit, scrollX,
                    viewport, taskRect.Top, taskRect.Height);
                if (highlightBand is not { } bandRect) continue;
                regionLeft = bandRect.Left;
                regionRight = bandRect.Right;
            }
            else
            {
                regionLeft = scale.DateToPixel(clippedStart, 0, pixelsPerUnit, scrollX);
                regionRight = scale.DateToPixel(clippedEnd, 0, pixelsPerUnit, scrollX);
            }
            _overlapRenderer.Render(canvas, taskRect, regionLeft, regionRight, settings);
        }
    }

    /// <summary>
    /// 每帧 Render* 入口处绑定一个 Date→X 闭包，把核心渲染循环里 tasks.Count 规模的
    /// 闭包分配改成“每帧一次”的闭包分配。<paramref name="scale"/> 等参数在一帧内是稳定的。
    /// </summary>
    private void BeginFrameProjection(ITimelineScale scale, int pixelsPerUnit, int scrollX)
    {
        // The closure captures this frame's scale, pixelsPerUnit and scrollX, so one allocation
        // per frame serves every task.
        _frameDateToX = date => scale.DateToPixel(date, 0, pixelsPerUnit, scrollX);
    }

    /// <summary>把当前帧的 Date→X 映射附到任务渲染上；显式传入 null 可强制退回按区间 RectTo（离散斑块）。</summary>
    private TaskBarTimeProjection? TimeProjectionFor(GanttTask task)
    {
        var dateToX = _frameDateToX;
        return dateToX == null ? null : new TaskBarTimeProjection(task.StartDate, task.EndDate, dateToX);
    }

    /// <summary>
    /// Paints one bar, with its caption avoiding the status icons, through the shared pipeline,
    /// then draws the icons on top.
    /// </summary>
    private void RenderTaskVisual(
        SKCanvas canvas,
        Rectangle viewport,
        GanttTask task,
        SKRect taskRect,
        float? captionLeftBound = null,
        float? captionRightBound = null,
        TaskBarTimeProjection? timeProjection = null)
    {
        // Must run before painting: it finds the icon ranges the caption has to avoid and updates
        // this task's outside icon widths.
        List<(float left, float right)>? blockedRanges = ResolveIconsAndCaptionBlockedRanges(
            task, taskRect, viewport, out var statusInfos);

        // The pipeline recolours the shared painter for this bar. The frame colours are put back
        // afterwards, because a later bar on the non-working path paints with them.
        var (savedBody, savedProgress) = (_taskBarPainter.BarColor, _taskBarPainter.ProgressColor);
        TaskBarPaintingPipeline.Paint(
            canvas,
            task,
            taskRect,
            _taskBarPainter,
            _taskCaptionRenderer,
            blockedRanges,
            captionLeftBound,
            captionRightBound,
            ShowPrepareTeardownDashedBorder,
            BarFillMode,
            timeProjection,
            ShowSegmentEnvelopeOutline);
        (_taskBarPainter.BarColor, _taskBarPainter.ProgressColor) = (savedBody, savedProgress);

        // Icons are drawn after the bar and caption so they sit on top.
        if (statusInfos != null && statusInfos.Count > 0)
        {
            _taskStatusIconRenderer.Draw(canvas, statusInfos);
        }
    }

    /// <summary>
    /// Used after the non-working renderer has drawn a split bar. Only the caption and status icons
    /// are painted, laid over the envelope rectangle.
    /// </summary>
    private void RenderSplitTaskCaptionAndIcons(
        SKCanvas canvas,
        Rectangle viewport,
        GanttTask task,
        SKRect envelopeRect,
        float? captionLeftBound = null,
        float? captionRightBound = null)
    {
        List<(float left, float right)>? blockedRanges = ResolveIconsAndCaptionBlockedRanges(
            task, envelopeRect, viewport, out var statusInfos);

        TaskBarPaintingPipeline.PaintCaption(
            canvas, task, envelopeRect, _taskCaptionRenderer, blockedRanges, captionLeftBound, captionRightBound);

        if (statusInfos != null && statusInfos.Count > 0)
        {
            _taskStatusIconRenderer.Draw(canvas, statusInfos);
        }
    }

    /// <summary>
    /// Resolves the task's status icons, records how far they stick out of the bar, and returns the
    /// horizontal ranges the caption must avoid.
    /// </summary>
    private List<(float left, float right)>? ResolveIconsAndCaptionBlockedRanges(
        GanttTask task,
        SKRect taskRect,
        Rectangle viewport,
        out IReadOnlyList<TaskStatusIconRenderer.TaskStatusRenderInfo>? statusInfos)
    {
        // When TryResolve fails, statusInfos is null. The call below still runs and removes any
        // old width entry.
        statusInfos = _taskStatusIconRenderer.TryResolve(task, taskRect, viewport, out var resolved)
            ? resolved
            : null;

        RecordOutsideIconWidths(task.Id, taskRect, statusInfos);

        // The icon-aware region is inset 8 px on each side; for example, a bar from 100 to 300
        // gives 108 to 292.
        float awareLeft = taskRect.Left + 8f;
        float awareRight = taskRect.Right - 8f;
        var blockedRanges = TaskStatusIconRenderer.ComputeBlockedRanges(awareLeft, awareRight, statusInfos);
        // Placement depends on the bar's width, so the same task can switch between inside and
        // outside as the zoom changes.
        var placement = CaptionPlacementResolver.Resolve(task, _taskCaptionRenderer.SettingsRef, taskRect.Width);

        // 条内文字只需避让条内图标；外挂图标由 _outsideIconWidths + 外置文字边界处理（与文档/警告一致）
        if (!placement.IsInside && statusInfos is { Count: > 0 })
        {
            const float gap = 2f;
            foreach (var info in statusInfos)
            {
                if (IconPlacementHelper.IsInsidePlacement(info.Placement)) continue;
                // Each outside icon blocks its own span plus 2 px on each side; for example, an
                // icon from 100 to 112 blocks 98 to 114.
                blockedRanges.Add((info.IconRect.Left - gap, info.IconRect.Right + gap));
            }

            // Sorted by start because the outside icon ranges were appended after the computed
            // ones.
            blockedRanges.Sort((a, b) => a.Start.CompareTo(b.Start));
        }

        return blockedRanges;
    }

    /// <summary>
    /// Returns true when any caption in the row may be placed outside its bar, either from the
    /// global placement, a possible fallback, or a task's override. A gapped scale always returns
    /// false.
    /// </summary>
    private bool RowNeedsOutsideCaptionBounds(List<GanttTask> ordered, ITimelineScale scale)
    {
        if (scale is GappedCollapsedWorkingTimelineScale)
            return false; // 区间投影下条带无相邻条抢位，不需要 leftBound / rightBound

        if (_taskCaptionRenderer.Placement is not TaskCaptionPlacement.Inside)
            return true;

        if (CaptionPlacementResolver.MayFallBackOutside(_taskCaptionRenderer.SettingsRef))
            return true;

        foreach (var task in ordered)
        {
            var overridePlacement = task.CaptionOverride?.Placement;
            if (overridePlacement is not null and not TaskCaptionPlacement.Inside)
                return true;

            if (CaptionPlacementResolver.MayFallBackOutside(task.CaptionOverride))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Builds a pixel extent with its lane for each non-summary task in view, then lets the bounds
    /// calculator fill _captionBoundsBuffer by task Id.
    /// </summary>
    private void ComputeOutsideCaptionBounds(
        List<GanttTask> ordered,
        Dictionary<int, int> taskLane,
        ITimelineScale scale,
        DateTime viewStart,
        DateTime viewEnd,
        int pixelsPerUnit,
        int scrollX)
    {
        _captionExtentBuffer.Clear();
        foreach (var t in ordered)
        {
            if (t.IsSummary) continue;

            bool isMilestone = t.IsMilestoneEffective;
            if (!TaskBarSpanMath.TryClampToView(t.StartDate, t.EndDate, isMilestone, viewStart, viewEnd, out var cs, out var ce)) continue;

            float sx = scale.DateToPixel(cs, 0, pixelsPerUnit, scrollX);
            float ex = scale.DateToPixel(ce, 0, pixelsPerUnit, scrollX);

            float barLeft;
            float barRight;
            if (isMilestone)
            {
                // 里程碑包络相邻里程碑/条带排布，按菱形宽度参与左右边界计算
                const float milestoneHalf = 9f;
                barLeft = sx - milestoneHalf;
                barRight = sx + milestoneHalf;
            }
            else
            {
                float width = ex - sx;
                // Uses the same 2 px minimum width as drawing, so the extents match the bars that
                // are drawn.
                if (width < 2) width = 2;
                barLeft = sx;
                barRight = sx + width;
            }

            int lane = taskLane.TryGetValue(t.Id, out var l) ? l : 0;
            _captionExtentBuffer.Add(new OutsideCaptionBoundsCalculator.TaskExtent(t.Id, lane, barLeft, barRight));
        }

        _captionBoundsCalculator.Compute(_captionExtentBuffer, _captionBoundsBuffer);
    }

    private static bool IsHorizontallyVisible(float startX, float endX, bool isMilestone, Rectangle viewport)
        => TaskBarSpanMath.IsHorizontallyVisible(startX, endX, isMilestone, viewport.X, viewport.X + viewport.Width);

    /// <summary>
    /// Stores how far a task's outside icons stick out past the bar's left and right edges, keeping
    /// the largest value on each side.
    /// </summary>
    private void RecordOutsideIconWidths(
        int taskId,
        SKRect taskRect,
        IReadOnlyList<TaskStatusIconRenderer.TaskStatusRenderInfo>? statusInfos)
    {
        float left = 0f;
        float right = 0f;
        if (statusInfos is { Count: > 0 })
        {
            foreach (var info in statusInfos)
            {
                if (info.Placement == TaskStatusIconPlacement.OutsideRight)
                {
                    // For example, a bar ending at 200 with an icon ending at 218 sticks out 18
                    // px.
                    float expand = info.IconRect.Right - taskRect.Right;
                    if (expand > right) right = expand;
                }
                else if (info.Placement == TaskStatusIconPlacement.OutsideLeft)
                {
                    float expand = taskRect.Left - info.IconRect.Left;
                    if (expand > left) left = expand;
                }
            }
        }

        // When nothing sticks out, the entry is removed, so a task whose outside icons have gone
        // leaves no old width behind.
        if (left > 0f || right > 0f)
        {
            _outsideIconWidths[taskId] = (right, left);
        }
        else
        {
            _outsideIconWidths.Remove(taskId);
        }
    }

    /// <summary>
    /// Runs body with the task's own stripe and progress colours on the shared painter. The finally
    /// block puts the previous colours back even if body throws.
    /// </summary>
    private T WithTaskColors<T>(GanttTask task, Func<T> body)
    {
        var savedStripe = _taskBarPainter.AccentStripeColor;
        // The progress colour is read from the paint and put back through ProgressColor.
        var savedProgress = _taskBarPainter.ProgressPaint.Color;

        if (task.BarColor.HasValue)
            _taskBarPainter.AccentStripeColor = task.BarColor.Value;
        if (task.ProgressColor.HasValue)
            _taskBarPainter.ProgressColor = task.ProgressColor.Value;

        try
        {
            return body();
        }
        finally
        {
            _taskBarPainter.AccentStripeColor = savedStripe;
            _taskBarPainter.ProgressColor = savedProgress;
        }
    }

    /// <summary>
    /// Scratch buffers reused for every row so the lane loop does not allocate. Each one is cleared
    /// before use, and its contents hold only for the row being processed.
    /// </summary>
    private readonly List<GanttTask> _sortedTasksBuffer = new();
    private readonly Dictionary<int, int> _laneBuffer = new();
    private readonly List<DateTime> _laneEndTimesBuffer = new();
    private readonly List<(GanttTask task, SKRect rect)> _summaryDeferBuffer = new();

    private readonly OutsideCaptionBoundsCalculator _captionBoundsCalculator = new();
    private readonly List<OutsideCaptionBoundsCalculator.TaskExtent> _captionExtentBuffer = new();
    /// <summary>
    /// Filled by the bounds calculator and read in the lane loop only when needsCaptionBounds is
    /// true for the current row.
    /// </summary>
    private readonly Dictionary<int, (float? leftBound, float? rightBound)> _captionBoundsBuffer = new();

    private readonly RowOverlapIntervalCalculator _overlapCalculator = new();
    private readonly OverlapHighlightRenderer _overlapRenderer = new();
    private readonly List<OverlapSpan> _overlapSpanBuffer = new();

    /// <summary>
    /// Task Id to drawn rectangle for the current row; only RenderRowOverlapHighlights reads it.
    /// </summary>
    private readonly Dictionary<int, SKRect> _rowTaskRects = new();

    /// <summary>
    /// Releases the two selection paints and every sub-renderer this class created.
    /// </summary>
    public void Dispose()
    {
        _selectedPaint.Dispose();
        _selectedRowAccentPaint.Dispose();
        _taskBarPainter.Dispose();
        _nonWorkingRenderer.Dispose();
        _taskStatusIconRenderer.Dispose();
        _taskCaptionRenderer.Dispose();
        _summaryRenderer.Dispose();
        _overlapRenderer.Dispose();
    }
}
