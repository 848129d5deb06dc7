using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Utils;

namespace SyncGantt.Components;

/// <summary>
/// Renders the predecessor / successor dependency count badges (small rounded labels) that
/// appear at a task bar's two ends when it has many dependency links, and answers hit-tests
/// against them. Split out of DependencyLinkRenderer so the badge SKPaints / typeface / the
/// per-task rect maps are not mixed in with link drawing's caches.
/// </summary>
internal sealed class DependencyBadgeRenderer : IDisposable
{
    private SkiaSharp.SKPaint _badgeBgPaint = null!;
    private SkiaSharp.SKPaint _badgeExpandedBgPaint = null!;
    private SkiaSharp.SKPaint _badgeTextPaint = null!;
    private SkiaSharp.SKTypeface _typeface = null!;

    // SKPaint.MeasureText / FontMetrics are expensive native calls; the badge text height and
    // per-badge text width are cached so a frame does not re-measure the same "5"/"12" strings
    // for every badge.
    private float _cachedTextYOffset;
    private readonly Dictionary<int, float> _textWidthCache = new();

    // Per-task badge rects from the last render, used for badge hit-testing. Keyed by task id.
    private readonly Dictionary<int, SkiaSharp.SKRect> _predBadgeRects = new();
    private readonly Dictionary<int, SkiaSharp.SKRect> _succBadgeRects = new();

    public DependencyBadgeRenderer()
    {
        // Default style must render even if the control never calls ApplyStyle.
        ApplyStyle(_style);
    }

    /// <summary>
    /// This initializer runs before the constructor body, so ApplyStyle gets the default style.
    /// </summary>
    private SyncGantt.Models.DependencyLinkStyle _style = SyncGantt.Models.DependencyLinkStyle.Default;

    /// <summary>
    /// (Re)creates the badge SKPaints and typeface for <paramref name="style"/>, and recomputes
    /// the cached text-Y offset.
    /// </summary>
    public void ApplyStyle(SyncGantt.Models.DependencyLinkStyle style)
    {
        _style = style;
        // The old paints are disposed before new ones are built; the typeface is not disposed
        // here.
        DisposePaints();

        _typeface = GanttFonts.CreateDefault();
        _badgeBgPaint = new SkiaSharp.SKPaint { Style = SkiaSharp.SKPaintStyle.Fill, IsAntialias = true, Color = _style.BadgeBackgroundColor };
        _badgeExpandedBgPaint = new SkiaSharp.SKPaint { Style = SkiaSharp.SKPaintStyle.Fill, IsAntialias = true, Color = _style.SelectedColor };
        _badgeTextPaint = new SkiaSharp.SKPaint
        {
            Style = SkiaSharp.SKPaintStyle.Fill,
            IsAntialias = true,
            Color = _style.BadgeTextColor,
            TextSize = _style.BadgeTextSize,
            Typeface = _typeface,
            TextAlign = SkiaSharp.SKTextAlign.Center
        };

        // The cache must track the paint's text size and typeface, so it goes with the paint.
        _textWidthCache.Clear();
        // The text baseline is the same for every badge (the badge itself is centred on its task
        // bar); cache the vertical offset instead of re-reading FontMetrics per badge per frame.
        var metrics = _badgeTextPaint.FontMetrics;
        // Half of ascent plus descent lowers the baseline so the glyphs sit vertically centred on
        // cy. Ascent is negative in Skia.
        _cachedTextYOffset = -(metrics.Ascent + metrics.Descent) / 2;
    }

    /// <summary>
    /// Forgets the badge hit rects of the previous render. Called at the start of a full render;
    /// the next <see cref="RenderBadges"/> pass repopulates them.
    /// </summary>
    public void Clear()
    {
        _predBadgeRects.Clear();
        _succBadgeRects.Clear();
    }

    /// <summary>
    /// Draws each listed badge and records its rect for hit-testing. A badge is only drawn when
    /// its count reaches <see cref="SyncGantt.Models.DependencyLinkStyle.BadgeThreshold"/>.
    /// </summary>
    /// <param name="activeBadge">Identity of the badge whose popup is currently open, drawn with the emphasized background.</param>
    /// <param name="outsideIconWidths">
    /// Per-task (predWidth, succWidth) extra outward offset so a badge sitting past the
    /// predecessor / successor indicator is pushed further out and does not overlap it. Either
    /// member may be 0 when there is no indicator on that side (the renderer reads whichever
    /// member it needs).
    /// </param>
    public void RenderBadges(
        SkiaSharp.SKCanvas canvas,
        Dictionary<int, SkiaSharp.SKRect> taskBounds,
        IReadOnlyList<int> predBadgeTaskIds,
        IReadOnlyList<int> succBadgeTaskIds,
        IReadOnlyDictionary<int, int> predDepCount,
        IReadOnlyDictionary<int, int> succDepCount,
        (int taskId, bool isPred)? activeBadge = null,
        IReadOnlyDictionary<int, (float predWidth, float succWidth)>? outsideIconWidths = null)
    {
        if (!_style.BadgeEnabled) return;

        int threshold = _style.BadgeThreshold;

        foreach (int taskId in predBadgeTaskIds)
        {
            // Missing counts and counts below the threshold draw no badge and leave no hit rect.
            if (!predDepCount.TryGetValue(taskId, out int count) || count < threshold) continue;
            // A task with no recorded bounds, for example one off screen, gets no badge.
            if (!taskBounds.TryGetValue(taskId, out var taskRect)) continue;

            // Extra outward offset so a badge on a side that also has a predecessor / successor
            // indicator sits past the indicator. A plain task with a badge on that side is
            // unaffected — the member is non-zero only with an indicator.
            float extra = 0f;
            if (outsideIconWidths != null && outsideIconWidths.TryGetValue(taskId, out var iconWidths))
                extra = iconWidths.predWidth;
            DrawBadge(canvas, taskRect, count, isPredSide: true, taskId, activeBadge, extra);
        }

        foreach (int taskId in succBadgeTaskIds)
        {
            if (!succDepCount.TryGetValue(taskId, out int count) || count < threshold) continue;
            if (!taskBounds.TryGetValue(taskId, out var taskRect)) continue;

            float extra = 0f;
            if (outsideIconWidths != null && outsideIconWidths.TryGetValue(taskId, out var iconWidths))
                extra = iconWidths.succWidth;
            DrawBadge(canvas, taskRect, count, isPredSide: false, taskId, activeBadge, extra);
        }
    }

    /// <summary>
    /// Draws one dependency count badge beside the task bar and records its rect for hit-testing.
    /// </summary>
    private void DrawBadge(
        SkiaSharp.SKCanvas canvas,
        SkiaSharp.SKRect taskRect,
        int count,
        bool isPredSide,
        int taskId,
        (int taskId, bool isPred)? activeBadge,
        float extraOffset = 0f)
    {
        float radius = _style.BadgeRadius;
        float offset = _style.BadgeOffsetX + extraOffset;

        // Keyed by the count value, so each distinct number is measured once per style.
        if (!_textWidthCache.TryGetValue(count, out float textWidth))
        {
            textWidth = _badgeTextPaint.MeasureText(count.ToString());
            _textWidthCache[count] = textWidth;
        }

        // 4 px of padding on each side of the text, but never narrower than a circle. With radius
        // 8 and text 5 wide the badge is 16 wide.
        float badgeW = Math.Max(textWidth + 8f, radius * 2f);
        float badgeH = radius * 2f;

        // The predecessor badge sits to the right of the bar and the successor badge to the left,
        // each pushed out by the offset plus any indicator width.
        float cx = isPredSide
            ? taskRect.Right + offset + badgeW / 2f
            : taskRect.Left - offset - badgeW / 2f;
        float cy = taskRect.MidY;

        var badgeRect = new SkiaSharp.SKRect(cx - badgeW / 2f, cy - badgeH / 2f, cx + badgeW / 2f, cy + badgeH / 2f);

        // Emphasized only when both the task and the side match the open popup.
        var bgPaint = activeBadge.HasValue && activeBadge.Value.taskId == taskId && activeBadge.Value.isPred == isPredSide
            ? _badgeExpandedBgPaint
            : _badgeBgPaint;

        canvas.DrawRoundRect(badgeRect, radius, radius, bgPaint);

        // _cachedTextYOffset is refreshed by ApplyStyle, so it always matches the BadgeTextSize
        // in play; never compute FontMetrics per badge per frame.
        float textY = cy + _cachedTextYOffset;
        canvas.DrawText(count.ToString(), cx, textY, _badgeTextPaint);

        // A later badge for the same task and side overwrites the earlier rect.
        if (isPredSide)
            _predBadgeRects[taskId] = badgeRect;
        else
            _succBadgeRects[taskId] = badgeRect;
    }

    /// <summary>
    /// Shifts every recorded badge hit rect by the same visual offset the content receives
    /// for the current pan view. Must run before badge hit testing.
    /// </summary>
    public void OffsetHitBounds(float dx, float dy)
    {
        // Offsets are added to the stored rects, so each call accumulates; with no Clear in
        // between, the rects drift.
        if (dx == 0f && dy == 0f) return;
        OffsetRects(_predBadgeRects, dx, dy);
        OffsetRects(_succBadgeRects, dx, dy);
    }

    private static void OffsetRects(Dictionary<int, SkiaSharp.SKRect> rects, float dx, float dy)
    {
        if (rects.Count == 0) return;
        // The keys are copied first, because assigning to the dictionary while enumerating it
        // would throw.
        foreach (int key in rects.Keys.ToList())
        {
            var r = rects[key];
            rects[key] = new SkiaSharp.SKRect(r.Left + dx, r.Top + dy, r.Right + dx, r.Bottom + dy);
        }
    }

    /// <summary>
    /// Whether the screen point is over a dependency badge recorded by the last render. The
    /// out-params identify the owning task and which side (predecessor / successor) of it.
    /// </summary>
    public bool TryHitBadge(float x, float y, out int taskId, out bool isPredecessorSide)
    {
        // Predecessor badges are checked first, so where badges overlap the predecessor side wins.
        foreach (var (id, rect) in _predBadgeRects)
        {
            if (rect.Contains(x, y))
            {
                taskId = id;
                isPredecessorSide = true;
                return true;
            }
        }
        foreach (var (id, rect) in _succBadgeRects)
        {
            if (rect.Contains(x, y))
            {
                taskId = id;
                isPredecessorSide = false;
                return true;
            }
        }
        // On a miss taskId is 0 here, unlike the -1 the other hit testers use.
        taskId = 0;
        isPredecessorSide = false;
        return false;
    }

    /// <summary>
    /// Looks up the badge rect drawn for a task on the given side during the last render, so
    /// the hover popup can anchor to the exact badge instead of a fixed offset from the bar.
    /// </summary>
    internal bool TryGetBadgeRect(int taskId, bool isPredSide, out SkiaSharp.SKRect rect)
        => (isPredSide ? _predBadgeRects : _succBadgeRects).TryGetValue(taskId, out rect);

    private void DisposePaints()
    {
        _badgeBgPaint?.Dispose();
        _badgeExpandedBgPaint?.Dispose();
        _badgeTextPaint?.Dispose();
    }

    public void Dispose()
    {
        DisposePaints();
    }
}
