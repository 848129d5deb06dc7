/*
 * Resolves the colours for one task from its own overrides and from state presets, then draws the
 * task as a milestone, as a bar split into prepare/main/teardown segments, or as a single bar,
 * followed by its caption. Paint derives the state and preset once and sets colour and stripe
 * properties on the shared painter. It then picks the drawing path and passes the caption to
 * PaintCaptionCore, which chooses between drawing inside or outside the bar. PaintThreeSegments
 * changes the painter's BarColor and EnableLeftAccentStripe for each segment and restores them in
 * a finally block. The static paints and the empty range list are shared by every call.
 */
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Utils;

namespace SyncGantt.Components;

/// <summary>
/// 单条任务条绘制编排：语义色解析 + 分段几何 + painter 透传 + caption 内/外两路。
/// 入口 <see cref="Paint"/>。
/// </summary>
internal static class TaskBarPaintingPipeline
{
    #region 语义色每帧解析（resolver）

    /// <summary>
    /// 解析 task 的条主区色：优先 task.BarColor，否则取状态预设（未传入时按 task 推导的
    /// <see cref="TaskBarStatePresets.Light"/> 预设）的 Body。
    /// </summary>
    internal static SKColor ResolveBodyColor(GanttTask task, TaskBarStateStyle? preset = null) =>
        task.BarColor ?? (preset ?? TaskBarStatePresets.Light[TaskBarStatePresets.DeriveState(task)]).Body;

    /// <summary>
    /// 解析 task 的里程碑着色：优先 task.BarColor → <paramref name="state"/> 非
    /// <see cref="TaskBarState.Default"/> 时取该态 Accent → 默认 <see cref="MilestoneDefaultColor"/>。
    /// <paramref name="state"/> 为 null 时按 task 推导状态。
    /// </summary>
    internal static SKColor ResolveMilestoneColor(GanttTask task, TaskBarState? state = null)
    {
        // An explicit BarColor wins over any state, including one passed in by the caller.
        if (task.BarColor is { } c)
        {
            return c;
        }

        // Paint passes the state it already derived; a null state is derived here. Only the
        // Default state uses the fixed milestone colour instead of the preset Accent.
        var resolved = state ?? TaskBarStatePresets.DeriveState(task);
        return resolved == TaskBarState.Default
            ? MilestoneDefaultColor
            : TaskBarStatePresets.Light[resolved].Accent;
    }

    /// <summary>
    /// 解析 task 的进度段颜色：优先 task.ProgressColor → task.BarColor.Blend(Black, 0.3f) →
    /// 状态预设 Accent 加 alpha 31。
    /// </summary>
    internal static SKColor ResolveProgressColor(GanttTask task, TaskBarStateStyle? preset = null)
    {
        // Precedence is: an explicit ProgressColor is used as is; otherwise BarColor is darkened
        // toward black; otherwise the preset Accent is made translucent.
        if (task.ProgressColor is { } c) { return c; }
        if (task.BarColor is { } b) { return b.Blend(SKColors.Black, GanttConstants.ProgressDarkenFactor); }
        return (preset ?? TaskBarStatePresets.Light[TaskBarStatePresets.DeriveState(task)])
            .Accent.WithAlpha(GanttConstants.ProgressAccentAlpha);
    }

    /// <summary>
    /// 解析 task 的左侧强调线颜色：优先 task.AccentStripeColor，否则取状态预设的 Accent。
    /// </summary>
    internal static SKColor ResolveAccentStripeColor(GanttTask task, TaskBarStateStyle? preset = null) =>
        task.AccentStripeColor ?? (preset ?? TaskBarStatePresets.Light[TaskBarStatePresets.DeriveState(task)]).Accent;

    /// <summary>
    /// prepare/teardown 段的静音色：Body 与 <see cref="GanttConstants.PrepareTeardownMuteTarget"/> 按 0.5 混合。
    /// </summary>
    internal static SKColor ResolvePrepareTeardownTone(SKColor bodyColor) =>
        bodyColor.Blend(GanttConstants.PrepareTeardownMuteTarget, GanttConstants.PrepareTeardownMuteFactor);

    #endregion

    /// <summary>
    /// 填充模式解析：task 级覆盖优先，否则回退全局 <see cref="BarFillMode"/>。
    /// </summary>
    internal static BarFillMode ResolveBarFillMode(GanttTask task, BarFillMode globalMode) =>
        task.BarFillModeOverride ?? globalMode;

    #region 统一绘制编排

    /// <summary>
    /// 统一绘制任务条：按任务语义分派绘制路径（里程碑 / 三分段条 / 单条），随后绘制 caption。
    /// </summary>
    public static void Paint(SKCanvas canvas, GanttTask task, SKRect taskRect, TaskBarPainter painter,
        TaskCaptionRenderer captionRenderer, List<(float start, float end)>? blockedRanges = null,
        float? captionLeftBound = null, float? captionRightBound = null, bool showPrepareTeardownDashedBorder = false,
        BarFillMode globalBarFillMode = BarFillMode.Full,
        TaskBarTimeProjection? timeProjection = null,
        bool showSegmentEnvelopeOutline = false)
    {
        // The state is derived once so the preset, text colour, prefix and milestone colour all
        // agree for this frame.
        var state = TaskBarStatePresets.DeriveState(task);
        var barStatePreset = TaskBarStatePresets.Light[state];
        // A null blockedRanges becomes the shared empty list, so the caption calls never receive
        // null.
        var ranges = blockedRanges ?? EmptyBlockedRanges;
        var statePrefix = TaskBarStatePresets.GetStatePrefix(state);

        // Placement is resolved from the full bar width before any path is chosen; the milestone
        // path uses only its Placement and ignores IsInside.
        var placement = CaptionPlacementResolver.Resolve(
            task,
            captionRenderer.SettingsRef,
            taskRect.Width);

        // Milestones return early and draw the caption outside with the opposite-side flag false,
        // so there is no inside retry.
        if (task.IsMilestoneEffective)
        {
            painter.BarColor = ResolveMilestoneColor(task, state);
            painter.DrawMilestone(canvas, taskRect);
            captionRenderer.DrawOutside(canvas, task, taskRect, placement.Placement, ranges, captionLeftBound,
                captionRightBound, barStatePreset.Text, statePrefix, false);
            return;
        }

        // These painter properties must be set before either bar path runs, because
        // PaintThreeSegments treats BarColor and EnableLeftAccentStripe as the baseline it
        // restores.
        painter.BarColor = ResolveBodyColor(task, barStatePreset);
        painter.AccentStripeColor = ResolveAccentStripeColor(task, barStatePreset);
        // The left stripe is enabled only when the task override, or else the global mode,
        // resolves to AccentStripe.
        painter.EnableLeftAccentStripe = ResolveBarFillMode(task, globalBarFillMode) == BarFillMode.AccentStripe;
        painter.ProgressColor = ResolveProgressColor(task, barStatePreset);

        // 有效分段窗口含 Prepare/Teardown 时直接走三分段；否则按 PrepareDuration / TeardownDuration 判定
        var effectiveWindows = task.EffectiveSegmentWindows;
        // The && clauses bind before ||, so segments are used when either window exists or either
        // duration is strictly positive; a zero or negative duration alone does not split the bar.
        var hasPrepareOrTeardown = effectiveWindows is { Prepare: not null } or { Teardown: not null }
            || task.PrepareDuration is { } pd && pd > TimeSpan.Zero
            || task.TeardownDuration is { } td && td > TimeSpan.Zero;

        if (hasPrepareOrTeardown)
        {
            PaintThreeSegments(
                canvas,
                task,
                taskRect,
                painter,
                showPrepareTeardownDashedBorder,
                timeProjection,
                showSegmentEnvelopeOutline);
        }
        else
        {
            PaintSingleBar(canvas, task, taskRect, painter);
        }

        // The caption is drawn after the bar so it lies on top of it.
        PaintCaptionCore(canvas, task, taskRect, captionRenderer, placement, ranges, captionLeftBound,
            captionRightBound, barStatePreset.Text, statePrefix);
    }

    /// <summary>
    /// 仅绘制任务 caption（不绘制任务条），以 <paramref name="captionRect"/> 的宽度解析内/外放置。
    /// </summary>
    internal static void PaintCaption(
        SKCanvas canvas,
        GanttTask task,
        SKRect captionRect,
        TaskCaptionRenderer captionRenderer,
        List<(float start, float end)>? blockedRanges = null,
        float? captionLeftBound = null,
        float? captionRightBound = null)
    {
        // Only the caption is drawn, so the state is derived here, and placement uses
        // captionRect's width, which may differ from the bar's.
        var state = TaskBarStatePresets.DeriveState(task);
        var placement = CaptionPlacementResolver.Resolve(
            task,
            captionRenderer.SettingsRef,
            captionRect.Width);

        PaintCaptionCore(
            canvas,
            task,
            captionRect,
            captionRenderer,
            placement,
            blockedRanges ?? EmptyBlockedRanges,
            captionLeftBound,
            captionRightBound,
            TaskBarStatePresets.Light[state].Text,
            TaskBarStatePresets.GetStatePrefix(state));
    }
    #endregion

    #region caption 内/外分派

    /// <summary>
    /// A single instance is shared by every call that passes no ranges, so any mutation would be
    /// seen by later calls.
    /// </summary>
    private static readonly List<(float start, float end)> EmptyBlockedRanges = new(capacity: 0);

    /// <summary>
    /// Used only when the task has no BarColor and its state is Default.
    /// </summary>
    private static readonly SKColor MilestoneDefaultColor = SKColor.Parse("#0F172A");

    /// <summary>
    /// A 1-pixel antialiased dashed stroke, drawn between the prepare, main and teardown segments.
    /// </summary>
    private static readonly OwnedDashedPaint PrepareTeardownDivider = new(
        new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = GanttConstants.PrepareTeardownBorderColor,
            StrokeWidth = 1f,
            IsAntialias = true,
        },
        new float[] { GanttConstants.PrepareTeardownDashLength, GanttConstants.PrepareTeardownDashGap });

    /// <summary>
    /// The envelope stroke is built with an empty dash array.
    /// </summary>
    private static readonly OwnedDashedPaint SegmentEnvelopeOutline = new(
        new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = GanttConstants.SegmentEnvelopeOutlineColor,
            StrokeWidth = GanttConstants.SegmentEnvelopeOutlineWidth,
            IsAntialias = true,
        },
        default(ReadOnlySpan<float>));

    /// <summary>
    /// caption 内/外分派；窄条回退时外侧绘制失败则退回条内绘制。
    /// </summary>
    private static void PaintCaptionCore(SKCanvas canvas, GanttTask task, SKRect taskRect,
        TaskCaptionRenderer captionRenderer, CaptionPlacementResolver.CaptionPlacementDecision decision,
        List<(float start, float end)> ranges, float? captionLeftBound, float? captionRightBound,
        SKColor? stateTextColor, string? statePrefix)
    {
        // For an inside caption, the last argument is false, which marks this as not the
        // narrow-bar retry.
        if (decision.IsInside)
        {
            captionRenderer.Draw(canvas, task, taskRect, ranges, stateTextColor, statePrefix, false);
            return;
        }

        // Drawing on the opposite side is requested only when the decision came from the
        // narrow-bar fallback and the settings allow it.
        var outsideDrawn = captionRenderer.DrawOutside(canvas, task, taskRect, decision.Placement, ranges,
            captionLeftBound, captionRightBound, stateTextColor, statePrefix,
            decision.FromNarrowBarFallback && OppositeSideAllowed(task, captionRenderer));

        // When an outside draw fails, the caption goes back inside the bar only for narrow-bar
        // fallbacks; any other failed outside draw leaves no caption.
        if (!outsideDrawn && decision.FromNarrowBarFallback)
        {
            captionRenderer.Draw(canvas, task, taskRect, ranges, stateTextColor, statePrefix, true);
        }
    }

    /// <summary>
    /// The task's CaptionOverride settings replace the renderer's settings as a whole.
    /// </summary>
    private static bool OppositeSideAllowed(GanttTask task, TaskCaptionRenderer captionRenderer) =>
        (task.CaptionOverride ?? captionRenderer.SettingsRef).NarrowBar.AllowOppositeSide;
    #endregion

    #region 绘制路径

    /// <summary>
    /// 单条绘制：基色填充 + 进度条覆盖层。
    /// </summary>
    private static void PaintSingleBar(SKCanvas canvas, GanttTask task, SKRect taskRect, TaskBarPainter painter)
    {
        // The full bar is filled first, and the progress overlay is drawn over it.
        painter.DrawTaskBar(canvas, taskRect, taskRect.Height, task.BarStyleOverride, null);
        // When the stripe is on, its width is kept out of the progress area so progress starts to
        // the right of it.
        var accentW = painter.EnableLeftAccentStripe ? GanttConstants.TaskBarLeftAccentWidth : 0f;
        // Progress at or below zero draws nothing, and so does a bar no wider than the stripe.
        if (task.Progress > 0 && taskRect.Width > accentW)
        {
            var progressLeft = taskRect.Left + accentW;
            var progressAvail = Math.Max(0f, taskRect.Width - accentW);
            // For example, with no stripe and a width of 100, Progress 40 gives 40 px, and
            // Progress 250 is clamped to 100 px.
            var progressWidth = Math.Clamp((float)(progressAvail * (task.Progress / 100.0)), 0f, progressAvail);
            var progressRect = SKRect.Create(progressLeft, taskRect.Top, progressWidth, taskRect.Height);
            painter.DrawProgressBar(canvas, progressRect, taskRect.Height, task.BarStyleOverride, null, taskRect);
        }
    }

    /// <summary>
    /// 三段分段绘制：几何计算委托 <see cref="TaskBarSegmentGeometry"/>，本方法仅负责绘制编排。
    /// <paramref name="timeProjection"/> 非空时按其投影切分各段。
    /// </summary>
    private static void PaintThreeSegments(SKCanvas canvas, GanttTask task, SKRect taskRect, TaskBarPainter painter,
        bool showDashedBorder, TaskBarTimeProjection? timeProjection = null, bool showEnvelopeOutline = false)
    {
        // All segment rectangles come from the geometry helper; a non-null projection and the
        // effective windows change where the cuts fall.
        var segments = TaskBarSegmentGeometry.Compute(
            taskRect,
            task.Duration,
            task.PrepareDuration,
            task.TeardownDuration,
            timeProjection,
            task.EffectiveSegmentWindows);

        // prepare/teardown 段使用静音色；强调线在 prepare 足够宽时画在 prepare 段，否则画在主段
        var originalBarColor = painter.BarColor;
        // The muted tone is taken from the body colour before any segment changes
        // painter.BarColor.
        var mutedSegmentColor = ResolvePrepareTeardownTone(originalBarColor);
        var originalStripe = painter.EnableLeftAccentStripe;
        // The stripe goes on the prepare segment only when that segment is strictly wider than the
        // stripe itself.
        var stripeOnPrepare = segments.HasPrepare && segments.PrepareRect.Width > GanttConstants.TaskBarLeftAccentWidth;

        // The finally block restores the painter even if a draw throws, so later tasks do not
        // inherit segment colours or stripe flags.
        try
        {
            if (segments.HasPrepare)
            {
                painter.BarColor = mutedSegmentColor;
                // At most one segment gets the stripe: prepare when stripeOnPrepare is true, main
                // otherwise, and teardown never.
                painter.EnableLeftAccentStripe = stripeOnPrepare && originalStripe;
                painter.DrawTaskBar(canvas, segments.PrepareRect, segments.PrepareRect.Height, task.BarStyleOverride, null);
            }

            if (segments.HasMain)
            {
                painter.BarColor = originalBarColor;
                painter.EnableLeftAccentStripe = !stripeOnPrepare && originalStripe;
                painter.DrawTaskBar(canvas, segments.MainRect, segments.MainRect.Height, task.BarStyleOverride, null);
            }

            if (segments.HasTeardown)
            {
                painter.BarColor = mutedSegmentColor;
                painter.EnableLeftAccentStripe = false;
                painter.DrawTaskBar(canvas, segments.TeardownRect, segments.TeardownRect.Height, task.BarStyleOverride, null);
            }
        }
        finally
        {
            painter.BarColor = originalBarColor;
            painter.EnableLeftAccentStripe = originalStripe;
        }

        // 段间虚线分隔线：仅在存在 prepare/teardown 段时绘制
        if (showDashedBorder && (segments.HasPrepare || segments.HasTeardown))
        {
            // The inset is capped at 15% of the bar height; for example, a 20 px bar is inset at
            // most 3 px at top and bottom.
            var borderInset = Math.Min(GanttConstants.PrepareTeardownDividerInset, taskRect.Height * 0.15f);
            var borderTop = taskRect.Top + borderInset;
            var borderBottom = taskRect.Bottom - borderInset;
            var borderPaint = PrepareTeardownDivider.Paint;

            if (segments.HasPrepare)
            {
                // The divider sits on the right edge of the prepare segment.
                canvas.DrawLine(segments.PrepareRect.Right, borderTop,
                    segments.PrepareRect.Right, borderBottom, borderPaint);
            }

            // With a prepare segment but no main segment, only the prepare-edge line is drawn.
            if (segments.HasTeardown && (!segments.HasPrepare || segments.HasMain))
            {
                canvas.DrawLine(segments.TeardownRect.Left, borderTop,
                    segments.TeardownRect.Left, borderBottom, borderPaint);
            }
        }

        // 进度覆盖仅画于主段，扣除主段上的强调线宽度
        var progressAccentShrink = originalStripe && !stripeOnPrepare ? GanttConstants.TaskBarLeftAccentWidth : 0f;
        // Progress is drawn only over the main segment, and the stripe is deducted only when the
        // stripe was drawn on main.
        if (task.Progress > 0 && segments.HasMain)
        {
            if (segments.MainRect.Width > progressAccentShrink)
            {
                // progressLeft is an offset from MainRect.Left, not an absolute x.
                var progressLeft = progressAccentShrink;
                var progressAvail = Math.Max(0f, segments.MainRect.Width - progressAccentShrink);
                var progressWidth = Math.Clamp((float)(progressAvail * (task.Progress / 100.0)), 0f, progressAvail);
                var progressRect = SKRect.Create(segments.MainRect.Left + progressLeft, segments.MainRect.Top,
                    progressWidth, segments.MainRect.Height);
                painter.DrawProgressBar(canvas, progressRect, segments.MainRect.Height, task.BarStyleOverride, null,
                    segments.MainRect);
            }
        }

        if (showEnvelopeOutline)
        {
            // The task's style override takes precedence, and the painter's style is used
            // otherwise.
            DrawEnvelopeOutline(canvas, taskRect, task.BarStyleOverride ?? painter.Style);
        }
    }

    /// <summary>
    /// 整体包络矩形细描边：向内收缩半像素后按 <paramref name="effectiveStyle"/> 描边，过小的矩形不绘制。
    /// </summary>
    private static void DrawEnvelopeOutline(SKCanvas canvas, SKRect taskRect, TaskBarStyle effectiveStyle)
    {
        var half = 0.5f;
        // Rects 1 px or smaller in either dimension are skipped, because the half-pixel inset on
        // both sides would leave no positive size.
        if (taskRect.Width <= 1f || taskRect.Height <= 1f)
        {
            return;
        }

        // Each edge moves in by half a pixel; for example, a 100×20 rect becomes 99×19 starting
        // 0.5 px in from the original top-left.
        var inset = new SKRect(
            taskRect.Left + half,
            taskRect.Top + half,
            taskRect.Right - half,
            taskRect.Bottom - half);

        TaskBarShapeHelper.DrawStyledRect(canvas, inset, SegmentEnvelopeOutline.Paint, effectiveStyle);
    }
    #endregion
}
