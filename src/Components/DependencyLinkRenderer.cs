/*
 * Draws dependency arrows between task rectangles on a Skia canvas, draws badges on tasks with
 * many links, and keeps hit geometry for later pointer queries. A Render overload first brings the
 * link index up to date from the task data. RenderCore then collects links whose two ends both
 * have bounds, skips those far off-screen or outside the optional filter, and hands each remaining
 * link to the routing strategy chosen by the style. That strategy draws the link and records hit
 * segments through a per-frame drawing context. Links tied to an unpinned active badge are held
 * back and drawn together in one translucent layer, and badges are drawn last. The paint pool is
 * rebuilt on every Style assignment, and the badge hover and pin state set between frames changes
 * what the next render draws.
 */
using SkiaSharp;
using SyncGantt.Components.DependencyRouting;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SyncGantt.Components;

/// <summary>
/// 依赖连线渲染器。
/// 负责在 Skia Canvas 上直接绘制依赖箭头连线。
/// 读取 taskBounds 缓存的矩形区域，不重复计算布局。
///
/// 路由策略分发写法约定：
/// - DependencyLinkRenderer 持有三个静态单例策略：StraightStrategy / BezierStrategy / OrthogonalStrategy
/// - Render 直接拿 GetRoutingStrategy() 返回的静态单例
/// - 路由几何计算面向接口声明，不从使用方 switch(RoutingStyle) 直接分发
/// - 新增路由策略：扩展 DependencyRoutingStyle 枚举 + 实现 IDependencyRoutingStrategy + 注册静态单例
/// </summary>
public sealed class DependencyLinkRenderer : IDisposable
{
    #region 路由策略接口分发
    // 三个策略单例（无状态）—— 用 switch+枚举映射（DependencyRoutingStyle 全集封闭、用户不可扩展）。
    private static readonly IDependencyRoutingStrategy StraightStrategy = new StraightRoutingStrategy();
    private static readonly IDependencyRoutingStrategy BezierStrategy = new BezierRoutingStrategy();
    /// <summary>
    /// GetRoutingStrategy resolves any RoutingStyle other than Bezier or Straight to this
    /// orthogonal instance, including values outside the named members.
    /// </summary>
    private static readonly IDependencyRoutingStrategy OrthogonalStrategy = new OrthogonalRoutingStrategy();

    /// <summary>按当前 RoutingStyle 取得对应的路由策略单例（单一入口）。</summary>
    private IDependencyRoutingStrategy GetRoutingStrategy() => _style.RoutingStyle switch
    {
        DependencyRoutingStyle.Bezier => BezierStrategy,
        DependencyRoutingStyle.Straight => StraightStrategy,
        _ => OrthogonalStrategy,
    };
    #endregion

    // Paint 池（由 ApplyStyle 构造 / 重建）
    private OwnedDashedPaint _linePaint = null!;
    /// <summary>
    /// The normal and selected lines share the style's dash pattern, the preview line always uses a
    /// fixed 6-on, 3-off dash, and the violated line follows ConflictLinePattern instead.
    /// </summary>
    private OwnedDashedPaint _selectedLinePaint = null!;
    private SKPaint _arrowPaint = null!;
    private SKPaint _selectedArrowPaint = null!;
    /// <summary>
    /// The open variants stroke the arrow outline while the plain ones fill it; GetArrowPaint and
    /// PrepareArrowDrawing choose between them by ArrowStyle.
    /// </summary>
    private SKPaint _openArrowPaint = null!;
    private SKPaint _selectedOpenArrowPaint = null!;
    private OwnedDashedPaint _previewLinePaint = null!;
    /// <summary>
    /// The preview arrow has a single paint whose fill or stroke mode is fixed from ArrowStyle when
    /// it is built, unlike the other arrow paints, which come in pairs.
    /// </summary>
    private SKPaint _previewArrowPaint = null!;
    private OwnedDashedPaint _violatedLinePaint = null!;
    private SKPaint _violatedArrowPaint = null!;
    /// <summary>
    /// Unlike the normal open arrow, this paint's stroke is widened by ConflictStrokeWidthDelta to
    /// match the violated line.
    /// </summary>
    private SKPaint _violatedOpenArrowPaint = null!;

    // 当前渲染帧的任务矩形缓存（仅在 RenderCore 期间有效）
    private Dictionary<int, SKRect>? _currentTaskBounds;

    // Badge 排序比较器
    private readonly Comparison<int> _predBadgeOrder;
    /// <summary>
    /// Both comparers index the rank tables directly by task id with no fallback, so they order the
    /// badge lists by the index's rank for each task.
    /// </summary>
    private readonly Comparison<int> _succBadgeOrder;

    // 当前 active badge（hover 预览或左键锁定）
    private (int TaskId, bool IsPred)? _activeBadge;
    /// <summary>
    /// The two fields give three states: null with false means no active badge, a value with false
    /// means hover preview, and a value with true means pinned by a click.
    /// </summary>
    private bool _activeBadgePinned;

    // 依赖连线样式：从 DependencyLinkStyle.Default 取首版默认值
    // init → setter，支持运行时切换样式（触发 Paint 池重建）
    private DependencyLinkStyle _style = DependencyLinkStyle.Default;
    /// <summary>
    /// Every assignment rebuilds the whole paint pool, even when the same style object is assigned
    /// again.
    /// </summary>
    public DependencyLinkStyle Style
    {
        get => _style;
        set
        {
            // A null assignment falls back to the default style, so _style is never null.
            _style = value ?? DependencyLinkStyle.Default;
            ApplyStyle();
        }
    }

    // 冲突显示开关（独立于 Style）
    public bool ShowViolations { get; set; } = true;

    /// <summary>当前选中的依赖（前置任务 Id, 后置任务 Id）；为 null 表示未选中。</summary>
    public (int Pred, int Succ)? SelectedDependency { get; set; }

    // 测试用：上次渲染时可见任务的出链总数
    internal int LastRenderCandidateLinkCount { get; private set; }
    /// <summary>
    /// A key appears in the hit tester once PrepareArrowDrawing runs for that link, and RenderCore
    /// clears all keys at its start, so this set reflects only the most recent frame.
    /// </summary>
    internal IEnumerable<(int Pred, int Succ)> LastDrawnLinkKeys => _hitTester.Segments.Keys;
    internal int IndexRebuildCount => _linkIndex.RebuildCount;

    /// <summary>测试：读单 key 的命中段</summary>
    internal SKRect[] HitSegmentsForTest((int Pred, int Succ) key) =>
        _hitTester.Segments.TryGetValue(key, out var segs) ? segs.ToArray() : Array.Empty<SKRect>();

    // 行高（像素）：矩形路由使用，行高变化时自动跟随
    internal int RowHeight { get; set; } = GanttConstants.RowHeight;

    // 增量 Fan-out / Fan-in 索引 + 已排序 Links + 候选缓冲
    private readonly DependencyLinkIndex _linkIndex = new();
    /// <summary>
    /// Holds indices into _linkIndex.Links rather than dependencies, and is refilled on each frame.
    /// </summary>
    private readonly List<int> _candidateLinks = new();
    /// <summary>
    /// The badge id lists are reused across frames and refilled by CollectBadgeTargets only when
    /// badges are enabled.
    /// </summary>
    private readonly List<int> _predBadgeIds = new();
    private readonly List<int> _succBadgeIds = new();
    private readonly DependencyBadgeRenderer _badgeRenderer = new();
    /// <summary>
    /// Deferred hover links, each stored with its two rectangles so that the overlay pass does not
    /// look them up again.
    /// </summary>
    private readonly List<(TaskDependency Dep, SKRect PredRect, SKRect SuccRect)> _hoverDeps = new();
    /// <summary>
    /// When passed to SaveLayer, this paint's alpha of 100 out of 255 composites the whole hover
    /// group at about 39% opacity.
    /// </summary>
    private readonly SKPaint _hoverLayerPaint = new SKPaint { Color = SKColors.Black.WithAlpha(100) };
    private readonly DependencyHitTester _hitTester = new();

    public DependencyLinkRenderer()
    {
        // 排序比较器引用实例字段，须在构造函数中创建
        _predBadgeOrder = (a, b) => _linkIndex.PredecessorRank[a].CompareTo(_linkIndex.PredecessorRank[b]);
        _succBadgeOrder = (a, b) => _linkIndex.SuccessorRank[a].CompareTo(_linkIndex.SuccessorRank[b]);
        // The paint fields start as null!, and DisposePaints uses null-conditional calls, so this
        // first ApplyStyle skips disposal and simply builds the pool.
        ApplyStyle();  // 首版启动时构造 Paint 池
    }

    /// <summary>根据 _style 构造 / 重建所有 Paint 缓存</summary>
    private void ApplyStyle()
    {
        // Releases the previous native paints before replacing them, because each Style assignment
        // builds a complete new set.
        DisposePaints();
        // A default span means no dash at construction; the shared dash pattern is applied further
        // down only when the style yields one.
        _linePaint = new OwnedDashedPaint(new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = _style.StrokeWidth,
            IsAntialias = true,
            Color = _style.LineColor,
        }, default(ReadOnlySpan<float>));
        _selectedLinePaint = new OwnedDashedPaint(new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = _style.StrokeWidth + _style.SelectedStrokeWidthDelta,
            IsAntialias = true,
            Color = _style.SelectedColor,
        }, default(ReadOnlySpan<float>));
        _arrowPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            IsAntialias = true,
            Color = _style.LineColor,
        };
        _selectedArrowPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            IsAntialias = true,
            Color = _style.SelectedColor,
        };
        _openArrowPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = _style.StrokeWidth,
            IsAntialias = true,
            Color = _style.LineColor,
        };
        _selectedOpenArrowPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = _style.StrokeWidth,
            IsAntialias = true,
            Color = _style.SelectedColor,
        };
        // The preview dash is fixed at 6 on and 3 off, whatever line pattern the style sets.
        _previewLinePaint = new OwnedDashedPaint(new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = _style.StrokeWidth,
            IsAntialias = true,
            Color = _style.PreviewColor,
        }, new float[] { 6f, 3f });
        // An open arrow strokes with the line width, while a filled arrow gets a stroke width of 0
        // because only its fill is drawn.
        _previewArrowPaint = new SKPaint
        {
            Style = _style.ArrowStyle == ArrowHeadStyle.Open ? SKPaintStyle.Stroke : SKPaintStyle.Fill,
            StrokeWidth = _style.ArrowStyle == ArrowHeadStyle.Open ? _style.StrokeWidth : 0f,
            IsAntialias = true,
            Color = _style.PreviewColor,
        };
        _violatedLinePaint = new OwnedDashedPaint(new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = _style.StrokeWidth + _style.ConflictStrokeWidthDelta,
            IsAntialias = true,
            Color = _style.ConflictColor,
        }, default(ReadOnlySpan<float>));
        _violatedArrowPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            IsAntialias = true,
            Color = _style.ConflictColor,
        };
        _violatedOpenArrowPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = _style.StrokeWidth + _style.ConflictStrokeWidthDelta,
            IsAntialias = true,
            Color = _style.ConflictColor,
        };
        // 把 style 交给 BadgeRenderer，它会构造自己的 Paint
        _badgeRenderer.ApplyStyle(_style);

        // 普通 / 选中连线的虚线模式
        float[]? dashPattern = _style.GetDashPattern();
        // A null pattern leaves both paints solid, as they were built without a dash.
        if (dashPattern != null)
        {
            _linePaint.SetDash(dashPattern, 0f);
            _selectedLinePaint.SetDash(dashPattern, 0f);
        }

        // 冲突连线的线型
        float[]? conflictPattern = _style.ConflictLinePattern switch
        {
            DependencyLinePattern.Dashed => new[] { _style.DashLength, _style.DashGap },
            DependencyLinePattern.Dotted => new[] { 2f, 2f },
            _ => null,
        };
        // Dashed uses the style's DashLength and DashGap, for example 4 and 2 giving [4, 2];
        // Dotted always uses 2 and 2; any other pattern keeps the violated line solid.
        if (conflictPattern != null)
        {
            _violatedLinePaint.SetDash(conflictPattern, 0f);
        }
    }

    #region 分发钩子委托
    // 所有覆盖范围内的绘制方法都先取当前策略单例，再把必要的 paint/style 传给策略。
    // 路由几何由 strategy 计算，ArrowHeadDrawer 只接收 tip + dir 做最终填充。

    /// <summary>
    /// 为依赖箭头准备样式参数：选中/冲突/普通三态的 line paint + arrow paint + hitKey + 命中容差。
    /// 三个路由策略只调一次即可拿到完整参数。
    /// </summary>
    private (SKPaint LinePaint, SKPaint ArrowPaint, (int Pred, int Succ) HitKey, float StrokeWidth)
        PrepareArrowDrawing(TaskDependency dep, bool isSelected)
    {
        // The order of precedence is selected, then violated, then normal, so a selected link that
        // also violates its constraint still draws in the selected color.
        SKPaint linePaint;
        SKPaint arrowPaint;
        if (isSelected)
        {
            linePaint = _selectedLinePaint.Paint;
            arrowPaint = GetArrowPaint(true);
        }
        else if (ShowViolations && dep.IsViolated)
        {
            // Violated styling applies only when ShowViolations is on; otherwise a violated link
            // falls through to the normal paints.
            linePaint = _violatedLinePaint.Paint;
            arrowPaint = _style.ArrowStyle == ArrowHeadStyle.Open ? _violatedOpenArrowPaint : _violatedArrowPaint;
        }
        else
        {
            linePaint = _linePaint.Paint;
            arrowPaint = GetArrowPaint(false);
        }
        // EnsureKey registers the link's key before the strategy records hit segments under it;
        // the fourth tuple item, named StrokeWidth, carries the style's HitTolerance.
        var hitKey = (Pred: dep.PredecessorId, Succ: dep.SuccessorId);
        _hitTester.EnsureKey(hitKey);
        return (linePaint, arrowPaint, hitKey, _style.HitTolerance);
    }

    /// <summary>
    /// Built once per frame after _currentTaskBounds is set, which is why the null-forgiving
    /// operator holds; the arrow-head callback ignores its last two arguments and always uses the
    /// style's size and head shape.
    /// </summary>
    private DependencyDrawingContext CreateDrawingContext() => new(
        style: _style,
        currentTaskBounds: _currentTaskBounds!,
        predDepIndex: _linkIndex.FanOutIndex,
        predDepCount: _linkIndex.PredecessorCounts,
        hitSegments: _hitTester.Segments,
        prepareArrowDrawing: PrepareArrowDrawing,
        drawArrowHead: (canvas, tipX, tipY, dirX, dirY, arrowPaint, _, _) =>
            ArrowHeadDrawer.Draw(canvas, tipX, tipY, dirX, dirY, _style.ArrowSize, _style.ArrowStyle, arrowPaint)
    ) { RowHeight = RowHeight };

    /// <summary>
    /// 取对应箭头头笔刷（选中专属笔 vs 默认笔），按 ArrowStyle 区分实心 / 空心。
    /// </summary>
    private SKPaint GetArrowPaint(bool isSelected) => isSelected
        ? (_style.ArrowStyle == ArrowHeadStyle.Open ? _selectedOpenArrowPaint : _selectedArrowPaint)
        : (_style.ArrowStyle == ArrowHeadStyle.Open ? _openArrowPaint : _arrowPaint);
    #endregion

    #region Paint 池释放
    /// <summary>
    /// Disposes only the rebuildable pool; the hover layer paint and the badge renderer live for
    /// the whole renderer and are released in Dispose.
    /// </summary>
    private void DisposePaints()
    {
        _linePaint?.Dispose();
        _selectedLinePaint?.Dispose();
        _arrowPaint?.Dispose();
        _selectedArrowPaint?.Dispose();
        _openArrowPaint?.Dispose();
        _selectedOpenArrowPaint?.Dispose();
        _previewLinePaint?.Dispose();
        _previewArrowPaint?.Dispose();
        _violatedLinePaint?.Dispose();
        _violatedArrowPaint?.Dispose();
        _violatedOpenArrowPaint?.Dispose();
    }

    private bool _disposed;
    public void Dispose()
    {
        // The flag makes repeated Dispose calls return early, so the paints and the badge renderer
        // are released only once.
        if (_disposed) return;
        _disposed = true;
        DisposePaints();
        _hoverLayerPaint.Dispose();
        _badgeRenderer.Dispose();
    }
    #endregion

    #region 渲染管线
    /// <summary>主渲染入口（任务列表模式）</summary>
    /// <param name="tasks">完整任务列表</param>
    /// <param name="taskBounds">任务矩形缓存（taskId → SKRect），直接复用，避免重复计算布局。</param>
    /// <param name="outsideIconWidths">
    /// 每个任务左右两侧标记集合宽度（taskId → (leftIconsWidth, rightIconsWidth)），供 badge 定位使用；可为 null。
    /// </param>
    public void Render(SKCanvas canvas, Rectangle viewport, IList<GanttTask> tasks, Dictionary<int, SKRect> taskBounds, IReadOnlyDictionary<int, (float L, float R)>? outsideIconWidths = null)
    {
        // Updates the fan-out and fan-in index for this task list before the shared pass that both
        // overloads use.
        _linkIndex.EnsureBuilt(tasks);
        RenderCore(canvas, viewport, taskBounds, outsideIconWidths);
    }

    /// <summary>
    /// 渲染入口（按资源分组的任务集合）。
    /// 只负责建索引，渲染逻辑与任务列表模式共用 RenderCore。
    /// </summary>
    public void Render(SKCanvas canvas, Rectangle viewport, IReadOnlyDictionary<int, List<GanttTask>> tasksByResource, Dictionary<int, SKRect> taskBounds, IReadOnlyDictionary<int, (float L, float R)>? outsideIconWidths = null)
    {
        _linkIndex.EnsureBuilt(tasksByResource);
        RenderCore(canvas, viewport, taskBounds, outsideIconWidths);
    }

    /// <summary>两条 Render 重载共享的核心渲染流程。</summary>
    /// <param name="canvas">SKCanvas 绘制目标</param>
    /// <param name="viewport">当前视口（受限绘制区域）</param>
    /// <param name="taskBounds">任务矩形缓存（taskId → SKRect）</param>
    /// <param name="outsideIconWidths">按 taskId 查询左右标记集合宽度，可为 null。</param>
    private void RenderCore(SKCanvas canvas, Rectangle viewport, Dictionary<int, SKRect> taskBounds, IReadOnlyDictionary<int, (float L, float R)>? outsideIconWidths)
    {
        // Clears hit geometry first, so that segments and badges from the previous frame no longer
        // answer hits, even when the method returns early below.
        ClearHitGeometry();
        _currentTaskBounds = taskBounds;

        // 已排序的依赖连线
        var sortedLinks = _linkIndex.Links;
        // With no links at all, nothing is drawn, the candidate count is reset, and the frame's
        // bounds reference is dropped.
        if (sortedLinks.Count == 0)
        {
            LastRenderCandidateLinkCount = 0;
            _currentTaskBounds = null;
            return;
        }

        CollectVisibleCandidates(taskBounds);
        var routingStrategy = GetRoutingStrategy();
        var drawingContext = CreateDrawingContext();

        // The clip scope lasts until the method returns, so it covers normal arrows, the hover
        // layer and the badges.
        using var clipScope = new ClipScope(canvas, viewport);

        // Hover 预览（未锁定的 active badge）：与 active badge 相连的连线先收集，
        // 最后用 SaveLayer 作为一组半透明 overlay 统一绘制。
        bool hoverTransient = _activeBadge.HasValue && !_activeBadgePinned;

        // 所有绘制都在 ClipScope 内部 —— 依赖箭头与标记统一被裁剪。
        _hoverDeps.Clear();
        // An active link filter turns badges off for the whole frame.
        bool badgeEnabled = _style.BadgeEnabled && _visibleLinkFilter is null;
        foreach (int linkIdx in _candidateLinks)
        {
            TaskDependency dep = sortedLinks[linkIdx];
            // Both indexer lookups succeed because CollectVisibleCandidates keeps only links whose
            // predecessor and successor both have bounds.
            SKRect predRect = taskBounds[dep.PredecessorId];
            SKRect succRect = taskBounds[dep.SuccessorId];

            // 优化水平滚动卡顿 - 视口裁剪优化
            // 如果依赖关系完全在视口外，跳过渲染
            if (IsFullyOutsideViewport(predRect, succRect, viewport)) continue;

            bool selected = SelectedDependency is { } selection
                && selection.Pred == dep.PredecessorId
                && selection.Succ == dep.SuccessorId;
            var isPredBadged = badgeEnabled && IsBadged(_linkIndex.PredecessorCounts, dep.PredecessorId);
            var isSuccBadged = badgeEnabled && IsBadged(_linkIndex.SuccessorCounts, dep.SuccessorId);
            // A predecessor-side badge matches links leaving its task, and a successor-side badge
            // matches links entering it.
            var isActivePred = _activeBadge.HasValue && _activeBadge.GetValueOrDefault().IsPred
                               && dep.PredecessorId == _activeBadge.GetValueOrDefault().TaskId;
            var isActiveSucc = _activeBadge.HasValue && !_activeBadge.GetValueOrDefault().IsPred
                               && dep.SuccessorId == _activeBadge.GetValueOrDefault().TaskId;

            // The filter test runs after the badge flags are computed, but a link outside the
            // filter is skipped before any drawing or hit registration.
            if (_visibleLinkFilter is not null
                && !_visibleLinkFilter.Contains((dep.PredecessorId, dep.SuccessorId))) continue;
            // spotlight 裁剪：BadgeHidesLines 时隐藏 badge 任务的连线（选中 / active badge 相关的除外）
            if (_style.BadgeHidesLines && (isPredBadged || isSuccBadged) && !selected && !isActivePred && !isActiveSucc) continue;

            // Only links tied to an unpinned badge are deferred; a selected link is always drawn
            // inline at full opacity, and the links of a pinned badge are drawn inline as well.
            if (hoverTransient && (isActivePred || isActiveSucc) && !selected)
            {
                _hoverDeps.Add((dep, predRect, succRect));
            }
            else
            {
                routingStrategy.DrawArrow(canvas, predRect, succRect, dep, selected, drawingContext);
            }
        }

        // 一次 SaveLayer 整组压 hover 箭头（图层 alpha 100）。
        if (_hoverDeps.Count > 0)
        {
            // The whole group is composited once at the layer paint's alpha, so overlapping hover
            // arrows do not build up darker where they cross.
            canvas.SaveLayer(_hoverLayerPaint);
            foreach (var (dep, predRect, succRect) in _hoverDeps)
            {
                // This passes false for selection because selected links are never added to the
                // hover list.
                routingStrategy.DrawArrow(canvas, predRect, succRect, dep, false, drawingContext);
            }
            canvas.Restore();
        }

        // badge 标记渲染
        if (badgeEnabled)
        {
            // Badge targets are collected from all bounded tasks, not just those whose links were
            // drawn, so a badge can still appear when its lines are hidden.
            CollectBadgeTargets(taskBounds);
            _badgeRenderer.RenderBadges(canvas, taskBounds, _predBadgeIds, _succBadgeIds,
                                        _linkIndex.PredecessorCounts, _linkIndex.SuccessorCounts,
                                        _activeBadge, outsideIconWidths);
        }
        // Drops the bounds reference so that it is not held between frames.
        _currentTaskBounds = null;
    }

    /// <summary>收集两端任务都在 taskBounds 中的连线索引（升序），并记录可见任务的出链总数。</summary>
    private void CollectVisibleCandidates(Dictionary<int, SKRect> taskBounds)
    {
        // Each bounded task contributes all of its outgoing links to the count; for example, a
        // task with 3 outgoing links, 2 of whose successors have bounds, adds 3 to the total but
        // only 2 candidates.
        _candidateLinks.Clear();
        int outgoingTotal = 0;
        foreach (int taskId in taskBounds.Keys)
        {
            if (!_linkIndex.TryGetOutgoing(taskId, out var outgoing)) continue;
            outgoingTotal += outgoing.Count;
            foreach (int linkIdx in outgoing)
            {
                if (taskBounds.ContainsKey(_linkIndex.Links[linkIdx].SuccessorId))
                {
                    _candidateLinks.Add(linkIdx);
                }
            }
        }
        LastRenderCandidateLinkCount = outgoingTotal;
        // Sorting restores the index's link order whatever order the dictionary enumerates its
        // keys in, which keeps the drawing order stable between frames.
        _candidateLinks.Sort();
    }
    #endregion

    #region 随行 Badge 渲染
    /// <summary>扫出前置 / 后置两侧 BadgeTargets 并按 Rank 排序，复用实例 List 零 alloc</summary>
    private void CollectBadgeTargets(Dictionary<int, SKRect> taskBounds)
    {
        // Both lists are refilled from scratch on each call, so a task whose count falls below the
        // threshold drops out.
        _predBadgeIds.Clear();
        _succBadgeIds.Clear();
        foreach (int id in taskBounds.Keys)
        {
            if (IsBadged(_linkIndex.PredecessorCounts, id)) _predBadgeIds.Add(id);
            if (IsBadged(_linkIndex.SuccessorCounts, id))   _succBadgeIds.Add(id);
        }
        // Each side is ordered by its own rank table from the link index.
        _predBadgeIds.Sort(_predBadgeOrder);
        _succBadgeIds.Sort(_succBadgeOrder);
    }

    /// <summary>某侧依赖数达到 BadgeThreshold 时显示 badge</summary>
    private bool IsBadged(IReadOnlyDictionary<int, int> counts, int taskId) =>
        counts.TryGetValue(taskId, out int count) && count >= _style.BadgeThreshold;
    #endregion

    /// <summary>视口裁剪优化：判断依赖关系是否完全在视口外</summary>
    private static bool IsFullyOutsideViewport(SKRect predRect, SKRect succRect, Rectangle viewport)
    {
        // 视口左右边界
        float viewLeft = viewport.X;
        float viewRight = viewport.X + viewport.Width;
        // 视口上下边界
        float viewTop = viewport.Y;
        // A link is skipped only when both ends lie more than 100 pixels past the same edge; for
        // example, with viewLeft at 500, right edges of 350 and 420 become 450 and 520, and 520 is
        // not below 500, so the link is still drawn.
        float viewBottom = viewport.Y + viewport.Height;

        // 如果前置任务和后置任务都在视口左侧，跳过渲染
        // 扩大边界 100px，避免边界情况下的频繁跳过
        if (predRect.Right + 100f < viewLeft &&
            succRect.Right + 100f < viewLeft)
        {
            return true;
        }

        // 如果前置任务和后置任务都在视口右侧，跳过渲染
        if (predRect.Left - 100f > viewRight &&
            succRect.Left - 100f > viewRight)
        {
            return true;
        }

        // 如果前置任务和后置任务都在视口上方，跳过渲染
        if (predRect.Bottom + 100f < viewTop &&
            succRect.Bottom + 100f < viewTop)
        {
            return true;
        }

        // 如果前置任务和后置任务都在视口下方，跳过渲染
        if (predRect.Top - 100f > viewBottom &&
            succRect.Top - 100f > viewBottom)
        {
            return true;
        }

        // A link whose ends lie past different edges, or straddle the viewport, is kept, because
        // its line may cross the visible area.
        return false;
    }

    /// <summary>
    /// 在滚动后平移依赖连线与 badge 的命中几何缓存，避免等下一次完整渲染才更新命中路径。
    /// </summary>
    public void OffsetHitGeometryForScroll(float dx, float dy)
    {
        // Shifts cached link segments and badge bounds by the scroll delta, so hits line up with
        // the scrolled content before the next full render rebuilds them.
        _hitTester.OffsetAll(dx, dy);
        _badgeRenderer.OffsetHitBounds(dx, dy);
    }

    /// <summary>
    /// 清除上一次绘制产生的依赖连线与 badge 命中几何缓存。
    /// </summary>
    public void ClearHitGeometry()
    {
        // RenderCore calls this on every frame, so callers only need it to drop hits outside a
        // render.
        _hitTester.Clear();
        _badgeRenderer.Clear();
    }

    /// <summary>
    /// 预览绘制。箭头尖端按 _style.ArrowPosition 对齐线端点，
    /// 与 Render 主路径视觉一致。
    /// </summary>
    public void RenderPreviewLine(SKCanvas canvas, Rectangle viewport, float startX, float startY, float endX, float endY)
    {
        // The preview is clipped to the viewport and never records hit geometry.
        using var clipScope = new ClipScope(canvas, viewport);

        canvas.DrawLine(startX, startY, endX, endY, _previewLinePaint.Paint);

        // The helper returns the tip and direction for the style's ArrowPosition, so the preview
        // arrow sits where a straight link's arrow would.
        var (tipX, tipY, dirX, dirY) = ArrowPositionHelper.GetStraightArrowPosition(
            startX, startY, endX, endY, _style.ArrowPosition, _style.ArrowSize);
        ArrowHeadDrawer.Draw(canvas, tipX, tipY, dirX, dirY, _style.ArrowSize, _style.ArrowStyle, _previewArrowPaint);
    }

    /// <summary>尝试命中依赖关系</summary>
    public bool TryHitDependency(float x, float y, out int predId, out int succId) =>
        _hitTester.TryHit(x, y, out predId, out succId);

    /// <summary>尝试命中 badge 标记像素</summary>
    public bool TryHitBadge(float x, float y, out int taskId, out bool isPredecessorSide) =>
        _badgeRenderer.TryHitBadge(x, y, out taskId, out isPredecessorSide);

    /// <summary>切换 badge 锁定状态（左键点击 badge）</summary>
    public void ToggleBadgePin(int taskId, bool isPredSide)
    {
        // Clicking the same pinned badge again unpins it and clears it; any other click pins the
        // clicked badge, which also turns a hovered badge into a pinned one.
        if (_activeBadge.HasValue && _activeBadgePinned
            && _activeBadge.GetValueOrDefault().TaskId == taskId && _activeBadge.GetValueOrDefault().IsPred == isPredSide)
        {
            _activeBadge = null;
            _activeBadgePinned = false;
        }
        else
        {
            _activeBadge = (taskId, isPredSide);
            _activeBadgePinned = true;
        }
    }

    /// <summary>
    /// 悬停预览高亮（不锁定）。
    /// 若已 Pin（左键锁定），跳过此调用，避免盖住已锁定的 badge。
    /// </summary>
    public void SetBadgeHover(int taskId, bool isPredSide)
    {
        // A pinned badge is left untouched by hover.
        if (_activeBadgePinned)
        {
            return;
        }
        // With hover preview turned off, the call leaves any current active badge as it is.
        if (!_style.BadgeHoverPreview)
        {
            return;
        }
        _activeBadge = (taskId, isPredSide);
    }

    /// <summary>
    /// 移出后清除 hover 预览状态（仅在非 Pin 时）。
    /// 返回是否有状态变化；调用方据此决定是否触发重绘。
    /// </summary>
    public bool ClearBadgeHoverIfNeeded()
    {
        // A pinned badge, or no badge at all, leaves the state unchanged and returns false, so the
        // caller can skip a repaint.
        if (_activeBadgePinned || _activeBadge is null)
        {
            return false;
        }
        _activeBadge = null;
        return true;
    }

    /// <summary>清除当前 active badge（外部模式切换时调用）。返回是否变化以便调用方触发重绘。</summary>
    public bool ClearActiveBadge()
    {
        // Reports a change whenever a badge or a pin existed, and resets both fields together.
        var hadBadge = _activeBadge is not null || _activeBadgePinned;
        _activeBadge = null;
        _activeBadgePinned = false;
        return hadBadge;
    }

    /// <summary>返回某侧依赖数量（无记录时为 0）</summary>
    public int GetDependencyCount(int taskId, bool isPredSide)
    {
        // A task with no entry on the chosen side counts as 0 rather than throwing.
        var counts = isPredSide ? _linkIndex.PredecessorCounts : _linkIndex.SuccessorCounts;
        return counts.GetValueOrDefault(taskId, 0);
    }

    /// <summary>可见连线过滤集合：非 null 时只绘制集合内的连线，并关闭 badge 渲染</summary>
    private ISet<(int Pred, int Succ)>? _visibleLinkFilter;

    /// <summary>设置可见连线过滤集合；传 null 取消过滤。下一次 Render 生效。</summary>
    public void SetVisibleLinkFilter(ISet<(int Pred, int Succ)>? keys)
        => _visibleLinkFilter = keys;

    /// <summary>测试用只读暴露：重构时字段名变化会编译失败</summary>
    internal ISet<(int Pred, int Succ)>? VisibleLinkFilter => _visibleLinkFilter;
}
