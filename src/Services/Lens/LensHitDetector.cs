using SkiaSharp;
using SyncGantt.Components;
using System;
using System.Collections.Generic;

namespace SyncGantt.Services.Lens;

/// <summary>
/// Pure Lens trigger stateless evaluation helper. Has no dependency on SunnyUI or SkiaSharp.Views.
/// 
/// Receives <see cref="IReadOnlyDictionary{TKey, TValue}"/> to stay compatible with existing callers while
/// providing an overload with <see cref="TaskBarHits"/> to avoid directly dealing with <c>KeyValuePair</c>
/// in new call sites (avoid allocations and assignment-vs-declaration issues from deconstructing).
/// </summary>
public static class LensHitDetector
{
    private static Result Empty => new Result(false, Array.Empty<int>(), SKRect.Empty);

    /// <summary>
    /// Evaluates the current mouse position against <paramref name="taskBounds"/> and returns
    /// whether the Lens trigger conditions are met plus clustered result.
    /// </summary>
    /// <param name="mouseX">Mouse canvas X coordinate (already DPI normalized by caller).</param>
    /// <param name="mouseY">Mouse canvas Y coordinate.</param>
    /// <param name="taskBounds">Mapping from taskId to canvas bounds.</param>
    /// <param name="settings">Current Lens settings.</param>
    public static Result Detect(
        float mouseX,
        float mouseY,
        IReadOnlyDictionary<int, SKRect> taskBounds,
        Models.LensPreviewSettings settings)
    {
        // An empty map short-circuits before any list is allocated; every non-triggered outcome
        // shares the same shape of false, no ids and SKRect.Empty.
        if (taskBounds.Count == 0)
            return Empty;

        List<KeyValuePair<int, SKRect>>? matches = null;

        foreach (var kvp in taskBounds)
        {
            if (!IsCandidate(kvp.Value, mouseX, mouseY, settings))
                continue;

            // The list is created lazily so a mouse move that hits nothing allocates nothing; a
            // null list is treated by Build as zero matches.
            matches ??= new List<KeyValuePair<int, SKRect>>();
            matches.Add(kvp);
        }

        return Build(matches, settings);
    }

    /// <summary>
    /// Optimized overload using <see cref="TaskBarHits"/> list to reduce intermediate allocation and
    /// avoid <c>KeyValuePair</c> deconstruction.
    /// </summary>
    internal static Result Detect(
        float mouseX,
        float mouseY,
        TaskBarHits taskBars,
        Models.LensPreviewSettings settings)
    {
        var bars = taskBars.Bars;
        if (bars.Count == 0)
            return Empty;

        List<KeyValuePair<int, SKRect>>? matches = null;

        for (int i = 0; i < bars.Count; i++)
        {
            var hit = bars[i];
            if (!IsCandidate(hit.Rect, mouseX, mouseY, settings))
                continue;

            // A task may appear as several bars in this list, so the same id is kept once, with
            // the rect of its first matching bar.
            matches ??= new List<KeyValuePair<int, SKRect>>();
            // Avoid duplicate adds for same taskId
            if (!ContainsTask(matches, hit.TaskId))
            {
                matches.Add(new KeyValuePair<int, SKRect>(hit.TaskId, hit.Rect));
            }
        }

        return Build(matches, settings);
    }

    /// <summary>
    /// Linear scan; this is fine while the number of bars under the trigger span stays small.
    /// </summary>
    private static bool ContainsTask(List<KeyValuePair<int, SKRect>> matches, int taskId)
    {
        foreach (var kvp in matches)
        {
            if (kvp.Key == taskId) return true;
        }
        return false;
    }

    /// <summary>
    /// A bar qualifies only if the mouse Y lies within its vertical extent (edges inclusive), its
    /// centre lies within TriggerSpanPx of the mouse X on either side, and it is no wider than
    /// TriggerThresholdPx. For example, with a span of 20 and the mouse at X=100, centres from 80
    /// to 120 pass.
    /// </summary>
    private static bool IsCandidate(SKRect rect, float mouseX, float mouseY, Models.LensPreviewSettings settings)
    {
        if (mouseY < rect.Top || mouseY > rect.Bottom)
            return false;

        if (rect.MidX < mouseX - settings.TriggerSpanPx
            || rect.MidX > mouseX + settings.TriggerSpanPx)
            return false;

        return rect.Width <= settings.TriggerThresholdPx;
    }

    private static Result Build(List<KeyValuePair<int, SKRect>>? matches, Models.LensPreviewSettings settings)
    {
        // Fewer than TriggerMinCount narrow bars do not trigger; when the minimum is zero or less,
        // the null check still rejects an empty hit set.
        if (matches is null || matches.Count < settings.TriggerMinCount)
            return Empty;

        // Sort by midX ascending for stable output across task data order.
        matches.Sort((a, b) =>
        {
            // Ties on MidX fall back to the task id, so the id order is deterministic; the
            // controller compares ids position by position to decide whether the group changed.
            var c = a.Value.MidX.CompareTo(b.Value.MidX);
            return c != 0 ? c : a.Key.CompareTo(b.Key);
        });

        var ids = new int[matches.Count];
        // SourceBounds is the union of every matched rect, seeded from the first one so that no
        // empty rect drags the union toward the origin.
        float left = matches[0].Value.Left, right = matches[0].Value.Right, top = matches[0].Value.Top, bot = matches[0].Value.Bottom;
        for (int i = 0; i < matches.Count; i++)
        {
            ids[i] = matches[i].Key;
            var r = matches[i].Value;
            if (r.Left < left) left = r.Left;
            if (r.Right > right) right = r.Right;
            if (r.Top < top) top = r.Top;
            if (r.Bottom > bot) bot = r.Bottom;
        }

        return new Result(
            IsTriggered: true,
            TaskIds: ids,
            SourceBounds: new SKRect(left, top, right, bot));
    }

    /// <summary>Trigger evaluation result.</summary>
    public readonly record struct Result(
        bool IsTriggered,
        IReadOnlyList<int> TaskIds,
        SKRect SourceBounds);
}
