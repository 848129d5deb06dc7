/*
 * Works out which status icons a Gantt task shows and draws them with SkiaSharp. TryResolve merges
 * icons from the stored rules that match the task's status with icons from the optional
 * IconResolver callback, orders them by priority, keeps up to five SVG or Material icons, has the
 * layout engine place them and drops those outside the viewport. Draw renders that result, and
 * ComputeBlockedRanges tells label drawing which horizontal spans the inside-placed icons cover.
 * The list TryResolve hands back is a reused field that the next call clears, so draw or copy it
 * first. Dispose releases the cached paints and images.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Components;

internal sealed class TaskStatusIconRenderer : IDisposable
{
    private readonly TaskIconImageCache _taskIconImageCache = new();
    private readonly SKPaint _iconImagePaint = new()
    {
        IsAntialias = true,
        FilterQuality = SKFilterQuality.High
    };
    private readonly List<TaskStatusVisualRule> _taskStatusVisualRules = new();
    private readonly IconLayoutEngine _layoutEngine = new();
    /// <summary>
    /// One paint per tint colour, created on first use by GetOrCreateTintPaint and disposed, with
    /// its colour filter, in Dispose.
    /// </summary>
    private readonly Dictionary<SKColor, SKPaint> _tintPaintCache = new();
    /// <summary>
    /// Buffers cleared and refilled on each TryResolve call instead of allocating new lists;
    /// _reusableInfos is the list returned through the out parameter.
    /// </summary>
    private readonly List<TaskStatusRenderInfo> _reusableInfos = new();
    private readonly List<PendingStatusIcon> _reusablePendingIcons = new();
    private readonly List<TaskIconInfo> _reusableIconInfos = new();

    private TaskStatusIconSettings _taskStatusIconSettings = TaskStatusIconSettings.Default;

    internal readonly record struct TaskStatusRenderInfo(
        TaskIconInfo IconInfo,
        TaskStatusIconPlacement Placement,
        SKRect IconRect);

    internal readonly record struct PendingStatusIcon(
        TaskIconInfo IconInfo,
        TaskStatusIconPlacement Placement);

    /// <summary>
    /// Both accessors go through Clone, so the renderer and its callers hold separate settings
    /// objects; assigning null restores Default.
    /// </summary>
    public TaskStatusIconSettings Settings
    {
        get => _taskStatusIconSettings.Clone();
        set => _taskStatusIconSettings = value?.Clone() ?? TaskStatusIconSettings.Default;
    }

    /// <summary>
    /// Optional per-task source of extra icons; TryResolve skips null entries and entries whose
    /// IsUsable is false.
    /// </summary>
    public Func<GanttTask, IEnumerable<TaskIconInfo>?>? IconResolver { get; set; }

    /// <summary>
    /// Replaces every stored rule; null and unusable rules are dropped and each kept rule is stored
    /// as a clone, not the caller's object.
    /// </summary>
    public void SetRules(IEnumerable<TaskStatusVisualRule>? rules)
    {
        _taskStatusVisualRules.Clear();
        if (rules is null)
        {
            return;
        }

        foreach (var rule in rules)
        {
            if (rule is null || !rule.IsUsable)
            {
                continue;
            }

            _taskStatusVisualRules.Add(rule.Clone());
        }
    }

    public void ClearRules()
    {
        _taskStatusVisualRules.Clear();
    }

    /// <summary>
    /// Returns true only when at least one laid-out icon overlaps the viewport; on false the out
    /// list may be empty but is never null.
    /// </summary>
    public bool TryResolve(
        GanttTask task,
        SKRect taskRect,
        Rectangle viewport,
        out List<TaskStatusRenderInfo> infos)
    {
        _reusableInfos.Clear();
        infos = _reusableInfos;

        _reusableIconInfos.Clear();
        // int.MaxValue asks for every matching rule; the resolver has already removed duplicates
        // and ordered them.
        var resolvedRules = TaskStatusRuleResolver.ResolveRules(_taskStatusVisualRules, task.Status, int.MaxValue);
        foreach (var rule in resolvedRules)
        {
            _reusableIconInfos.Add(TaskIconInfo.FromRule(rule));
        }

        var legacyIconInfos = IconResolver?.Invoke(task);
        if (legacyIconInfos is not null)
        {
            foreach (var legacyInfo in legacyIconInfos)
            {
                if (legacyInfo is null || !legacyInfo.IsUsable)
                {
                    continue;
                }

                _reusableIconInfos.Add(legacyInfo);
            }
        }

        if (_reusableIconInfos.Count == 0)
        {
            return false;
        }

        if (_reusableIconInfos.Count > 1)
        {
            // Highest Priority first, which mixes rule-derived and callback icons into a single
            // order before the five-slot cut.
            _reusableIconInfos.Sort((a, b) => b.Priority.CompareTo(a.Priority));
        }

        const int maxStatusIconSlots = 5;
        // A per-task scale override wins over the default; NaN or infinite values fall back, then
        // the ratio is clamped to 0.2–2.0. Example: height 20 and ratio 0.6 give 12 px, then
        // clamped to MinIconPx..MaxIconPx.
        var scaleRatio = task.IconScaleOverride ?? _taskStatusIconSettings.DefaultScaleRatio;
        if (float.IsNaN(scaleRatio) || float.IsInfinity(scaleRatio))
        {
            scaleRatio = _taskStatusIconSettings.DefaultScaleRatio;
        }

        scaleRatio = Math.Clamp(scaleRatio, 0.2f, 2.0f);
        var targetIconPx = Math.Clamp(
            taskRect.Height * scaleRatio,
            _taskStatusIconSettings.MinIconPx,
            _taskStatusIconSettings.MaxIconPx);

        if (targetIconPx <= 0)
        {
            return false;
        }

        _reusablePendingIcons.Clear();
        var statusCount = 0;
        foreach (var iconInfo in _reusableIconInfos)
        {
            // Only icons that pass the source-type filter use up one of the five slots.
            if (statusCount >= maxStatusIconSlots)
            {
                break;
            }

            if (iconInfo.SourceType is not TaskStatusIconSourceType.Svg and not TaskStatusIconSourceType.Material)
            {
                continue;
            }

            // Placement precedence is task override, then the icon's own placement, then the
            // settings default, after which older outside placements are normalized.
            var placement = IconPlacementHelper.NormalizeLegacyOutsidePlacement(
                task.IconPlacementOverride ?? iconInfo.Placement ?? _taskStatusIconSettings.DefaultPlacement);
            _reusablePendingIcons.Add(new PendingStatusIcon(iconInfo, placement));
            statusCount++;
        }

        if (_reusablePendingIcons.Count == 0)
        {
            return false;
        }

        var iconLayouts = _layoutEngine.BuildStatusIconLayout(taskRect, _reusablePendingIcons, targetIconPx, _taskStatusIconSettings);
        if (iconLayouts.Count == 0)
        {
            return false;
        }

        var viewportRect = SKRect.Create(viewport.X, viewport.Y, viewport.Width, viewport.Height);

        foreach (var iconLayout in iconLayouts)
        {
            var iconRect = iconLayout.IconRect;
            // Strict comparisons mean an icon that only touches a viewport edge counts as
            // off-screen and is skipped.
            if (iconRect.Right <= viewportRect.Left ||
                iconRect.Left >= viewportRect.Right ||
                iconRect.Bottom <= viewportRect.Top ||
                iconRect.Top >= viewportRect.Bottom)
            {
                continue;
            }

            infos.Add(iconLayout);
        }

        return infos.Count > 0;
    }

    public void Draw(SKCanvas canvas, IReadOnlyList<TaskStatusRenderInfo> infos)
    {
        foreach (var info in infos)
        {
            DrawTaskStatusIcon(canvas, info);
        }
    }

    /// <summary>
    /// Returns the spans of [labelLeft, labelRight] covered by inside-placed icons, each widened by
    /// 2 px and clipped to the label, with overlapping spans merged. Example: label 10–100 and
    /// icons at 20–32 and 30–40 give 18–34 and 28–42, merged to 18–42.
    /// </summary>
    public static List<(float Start, float End)> ComputeBlockedRanges(
        float labelLeft,
        float labelRight,
        IReadOnlyList<TaskStatusRenderInfo> statusInfos)
    {
        var ranges = new List<(float Start, float End)>();
        if (statusInfos is null || statusInfos.Count <= 0)
        {
            return ranges;
        }

        const float inflatePx = 2f;
        foreach (var statusInfo in statusInfos)
        {
            if (!IconPlacementHelper.IsInsidePlacement(statusInfo.Placement))
            {
                continue;
            }

            var start = Math.Max(labelLeft, statusInfo.IconRect.Left - inflatePx);
            var end = Math.Min(labelRight, statusInfo.IconRect.Right + inflatePx);
            if (end > start)
            {
                ranges.Add((start, end));
            }
        }

        if (ranges.Count <= 1)
        {
            return ranges;
        }

        ranges.Sort((a, b) => a.Start.CompareTo(b.Start));

        var merged = new List<(float Start, float End)>(ranges.Count);
        foreach (var range in ranges)
        {
            if (merged.Count == 0)
            {
                merged.Add(range);
                continue;
            }

            var last = merged[^1];
            // A range that starts exactly where the last one ends is merged too, so touching spans
            // become one.
            if (range.Start <= last.End)
            {
                merged[^1] = (last.Start, Math.Max(last.End, range.End));
                continue;
            }

            merged.Add(range);
        }

        return merged;
    }

    private void DrawTaskStatusIcon(SKCanvas canvas, TaskStatusRenderInfo info)
    {
        if (info.IconInfo.SourceType is not TaskStatusIconSourceType.Svg and not TaskStatusIconSourceType.Material)
        {
            return;
        }

        // Image size requested from the cache is the larger side rounded up, at least 1; a 15.2×14
        // rect asks for 16 px.
        var desiredPixelSize = Math.Max(1, (int)Math.Ceiling(Math.Max(info.IconRect.Width, info.IconRect.Height)));
        var image = _taskIconImageCache.GetOrLoad(info.IconInfo.Source, desiredPixelSize);
        if (image is null)
        {
            return;
        }

        // Keeps the image's aspect ratio and centres it; a 32×16 image in a 16×16 rect becomes
        // 16×8, offset 4 px from the top.
        var drawRect = CalculateFittedImageRect(image, info.IconRect);
        if (TryParseTintColor(info.IconInfo.TintColorHex, out var tintColor))
        {
            // SrcIn blending keeps the icon's alpha shape and replaces its colours with the tint.
            canvas.DrawImage(image, drawRect, GetOrCreateTintPaint(tintColor));
        }
        else
        {
            canvas.DrawImage(image, drawRect, _iconImagePaint);
        }
    }

    /// <summary>
    /// Degenerate image or target sizes, and a non-finite scale, fall back to stretching into the
    /// full target rect.
    /// </summary>
    private static SKRect CalculateFittedImageRect(SKImage image, SKRect targetRect)
    {
        if (image.Width <= 0 || image.Height <= 0 || targetRect.Width <= 0 || targetRect.Height <= 0)
        {
            return targetRect;
        }

        var scaleX = targetRect.Width / image.Width;
        var scaleY = targetRect.Height / image.Height;
        var scale = Math.Min(scaleX, scaleY);
        if (scale <= 0 || float.IsNaN(scale) || float.IsInfinity(scale))
        {
            return targetRect;
        }

        var drawWidth = image.Width * scale;
        var drawHeight = image.Height * scale;
        var left = targetRect.MidX - (drawWidth / 2f);
        var top = targetRect.MidY - (drawHeight / 2f);
        return SKRect.Create(left, top, drawWidth, drawHeight);
    }

    private static bool TryParseTintColor(string? tintText, out SKColor tintColor)
    {
        tintColor = SKColors.Empty;
        if (string.IsNullOrWhiteSpace(tintText))
        {
            return false;
        }

        var normalized = tintText.Trim();
        // Adds the leading '#' so bare hex text such as "FF8800" parses like "#FF8800".
        if (!normalized.StartsWith('#'))
        {
            normalized = "#" + normalized;
        }

        return SKColor.TryParse(normalized, out tintColor);
    }

    private SKPaint GetOrCreateTintPaint(SKColor tintColor)
    {
        if (_tintPaintCache.TryGetValue(tintColor, out var paint))
        {
            return paint;
        }

        var colorFilter = SKColorFilter.CreateBlendMode(tintColor, SKBlendMode.SrcIn);
        var tintPaint = new SKPaint
        {
            IsAntialias = true,
            FilterQuality = SKFilterQuality.High,
            ColorFilter = colorFilter
        };

        _tintPaintCache[tintColor] = tintPaint;
        return tintPaint;
    }

    public void Dispose()
    {
        _iconImagePaint.Dispose();
        _taskIconImageCache.Dispose();
        foreach (var tintPaint in _tintPaintCache.Values)
        {
            tintPaint.ColorFilter?.Dispose();
            tintPaint.Dispose();
        }

        _tintPaintCache.Clear();
    }
}
