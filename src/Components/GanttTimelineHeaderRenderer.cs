/*
 * Draws a two-row timeline header onto a Skia canvas for one zoom level. Render walks the visible
 * time units left to right, and a per-level strategy aligns the first unit, steps to the next one
 * and supplies the labels. Each unit may get a day tint, then a bottom-row label (or a queued
 * time-series cell), sub-ticks and a share of a top-row group. Time-series levels place their
 * labels and ticks afterwards in RenderTimeLabelsAndTicks, and RenderTopGroups draws the merged
 * top-row groups last. Paints, a text-width cache and reusable lists live in fields that each
 * Render call changes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Models.Timeline.Strategies;
using SyncGantt.Utils;

namespace SyncGantt.Components;

/// <summary>
/// Renders zoom-level-specific timeline headers using Strategy objects.
/// </summary>
internal sealed class GanttTimelineHeaderRenderer : System.IDisposable
{
    /// <summary>
    /// Strategies keyed by zoom level; Render uses a GenericFormatStrategy for any level missing
    /// from this map.
    /// </summary>
    private readonly Dictionary<SyncGantt.Models.ZoomLevel, IHeaderUnitStrategy> _strategies;
    /// <summary>
    /// Semi-bold typeface set on the text paint at construction; ApplyFont may later give the paint
    /// a typeface held in _ownedTypeface.
    /// </summary>
    private readonly SKTypeface _typeface;
    private readonly SKPaint _textPaint;
    private readonly SKPaint _borderPaint;
    /// <summary>
    /// One fill paint shared by every background rectangle; its colour is set right before each
    /// DrawRect, so nothing may rely on its previous colour.
    /// </summary>
    private readonly SKPaint _cellBgPaint = new() { Style = SKPaintStyle.Fill };
    private readonly SKPaint _subTickPaint = new() { StrokeWidth = 1 };
    private readonly SKPaint _tickPaint = new() { StrokeWidth = 1 };
    /// <summary>
    /// Measured widths keyed by text, valid only for the text paint's current typeface and size,
    /// which is why ApplyFont and a zoom change clear it.
    /// </summary>
    private readonly Dictionary<string, float> _textWidthCache = new();
    /// <summary>
    /// Refilled on each Render with the time-series cells that RenderTimeLabelsAndTicks consumes
    /// after the unit loop.
    /// </summary>
    private readonly List<TimeCell> _timeCells = new();
    private readonly List<TimeAxisLabelLayout.Candidate> _labelCandidates = new();
    /// <summary>
    /// Parallel to _labelCandidates: entry i is the _timeCells index of candidate i, needed because
    /// cells without a primary label get no candidate.
    /// </summary>
    private readonly List<int> _labelCandidateCells = new();
    /// <summary>
    /// Starts at the enum default, so the first render at that level does not clear the (still
    /// empty) cache.
    /// </summary>
    private SyncGantt.Models.ZoomLevel _lastCacheZoomLevel;
    private SKTypeface? _ownedTypeface;

    public GanttTimelineHeaderRenderer()
    {
        _strategies = HeaderUnitStrategyFactory.CreateAll();
        _typeface = GanttFonts.CreateSemiBold();
        _textPaint = new SKPaint { IsAntialias = true, TextSize = 11, Typeface = _typeface, SubpixelText = true };
        _borderPaint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 1f };
    }

    /// <summary>
    /// Returns early when the built-in default is requested and no custom typeface was ever swapped
    /// in, since there is nothing to undo. Otherwise swaps the typeface, uses the requested size
    /// (11 when it is zero or less, matching the constructor) and drops the cached widths measured
    /// with the old font.
    /// </summary>
    internal void ApplyFont(in ResolvedFontStyle resolved)
    {
        if (resolved.IsBuiltInDefault && _ownedTypeface is null)
        {
            return;
        }

        _textPaint.SwapOwnedTypeface(ref _ownedTypeface, in resolved);
        _textPaint.TextSize = resolved.Size > 0 ? resolved.Size : 11f;
        _textWidthCache.Clear();
    }

    /// <summary>
    /// True when weekend tint should apply.
    /// </summary>
    private static bool IsWeekendTint(System.DateTime day, System.Func<System.DateTime, bool>? isAllDayNonWorking)
        => DayStyleSettings.IsWeekend(day) && (isAllDayNonWorking is null || isAllDayNonWorking(day));

    /// <summary>
    /// viewport is in canvas pixels, with a top row from Y to Y+24 and a bottom row from Y+24 to
    /// Y+HeaderHeight. scale, pixelsPerUnit and scrollX map dates to x; the optional callbacks and
    /// dayStyles only enable tinting and have no effect when null.
    /// </summary>
    public void Render(SKCanvas canvas, Rectangle viewport, ITimelineScale scale,
        System.DateTime viewStart, System.DateTime viewEnd, int scrollX, int pixelsPerUnit,
        ZoomLevelInfo settings, SyncGantt.Models.ZoomLevel level,
        SKColor textColor, SKColor gridColor,
        System.Func<System.DateTime, CalendarExceptionType?>? dateTypeResolver = null,
        DayStyleSettings? dayStyles = null,
        bool drawCenterDivider = true,
        System.DateTime? todayCircleDate = null,
        System.Func<System.DateTime, bool>? isAllDayNonWorking = null)
    {
        if (!_strategies.TryGetValue(level, out var strategy))
        {
            strategy = new GenericFormatStrategy();
        }

        // Clearing on each level change keeps the cache from accumulating label texts from every
        // zoom level visited.
        if (_lastCacheZoomLevel != level)
        {
            _textWidthCache.Clear();
            _lastCacheZoomLevel = level;
        }

        _textPaint.Color = textColor;
        _borderPaint.Color = gridColor;

        // Full-width separator between the two header rows, unless the caller
        // suppresses it.
        if (drawCenterDivider)
        {
            // Drawn first, so the tint bands below start one pixel under this line (bandTop is
            // Y+25).
            canvas.DrawLine(viewport.X, viewport.Y + 24f, viewport.X + viewport.Width, viewport.Y + 24f, _borderPaint);
        }

        // These thresholds, derived from the unit width, decide which cells are too narrow to
        // bother with, to label, or to own a separator line, and how close lines may sit.
        var thresholds = TimelineUnitThresholds.For(pixelsPerUnit);

        // Negative infinity means no separator has been drawn yet in this pass.
        float lastVerticalLineX = float.NegativeInfinity;

        // Time-series levels defer their labels and ticks to a separate
        // placement pass after the unit loop.
        var timeSeries = TimeAxisTickMath.IsTimeSeries(level);

        // Cells collected for the deferred time label pass.
        _timeCells.Clear();

        // Over-scan so a label just past the boundary still takes part in
        // label placement.
        var over = timeSeries ? GanttConstants.HeaderLabelLayoutMarginPx : 0f;

        // Find the first time unit that is at least partially visible.
        // This is O(1) with the mathematical scale.
        var firstVisibleUnitPos = System.Math.Max(0d, ((double)scrollX - over) / System.Math.Max(1, pixelsPerUnit));
        // Maps scrollX back to a fractional unit index, e.g. scrollX 500, no over-scan and 50 px
        // per unit give 10.0; Max(1, …) guards a zero unit width and Max(0, …) clamps a negative
        // result.
        var approxFirstStart = scale.UnitPositionToDateTime(firstVisibleUnitPos);
        // The aligned start can lie left of the viewport; such a cell is skipped by the endX check
        // below unless it reaches into view.
        var current = strategy.AlignToUnitStart(scale, approxFirstStart);

        // Top-row groups, one per group key, each widened as more units with the same key are
        // visited.
        var topGroups = new List<(string? Key, float StartX, float EndX, CalendarExceptionType? DateType, bool IsWeekend)>();

        var bandTop = viewport.Y + 24f + 1f;
        var bandHeight = 23f;
        // The walk also ends early through the break below once a cell starts past the right edge
        // plus the over-scan.
        while (current < viewEnd)
        {
            var next = strategy.GetNextUnit(scale, current);

            var startX = scale.DateToPixel(current, viewport.X, pixelsPerUnit, scrollX);
            var endX = scale.DateToPixel(next, viewport.X, pixelsPerUnit, scrollX);
            float width = endX - startX;

            // Only cells within the over-scan margin beyond the right edge are still kept.
            if (startX > viewport.X + viewport.Width + over)
            {
                break;
            }

            // Cells wholly left of the margin, or too narrow to matter at this scale, are skipped
            // without drawing or grouping, but current still advances.
            if (endX < viewport.X - over || thresholds.IsNegligible(width))
            {
                current = next;
                continue;
            }

            // Off-screen time-series cells still take part in label placement
            // but draw nothing themselves.
            if (timeSeries)
            {
                // A cell in the margin but not on screen is queued with Offscreen set, so
                // neighbouring labels make room for it; it gets no tint, sub-ticks or group share.
                if (startX > viewport.X + viewport.Width || endX <= viewport.X)
                {
                    var hidden = TimeAxisTickMath.IsUnitStartHidden(scale, current);
                    var (primaryLabel, fallbackLabel) = TimeLabelTexts(scale, strategy, settings, level, current, hidden);
                    _timeCells.Add(new TimeCell(startX, width, TimeAxisTier.Unit, primaryLabel, fallbackLabel, Offscreen: true));
                    current = next;
                    continue;
                }
            }

            SKColor? cellTextOverride = null;
            // Only the Day level marks today, comparing the unit's date with the local current
            // date.
            var isTodayCell = level == SyncGantt.Models.ZoomLevel.Day && current.Date == System.DateTime.Today;

            // At most one tint per cell, by priority: today first, then a calendar exception type,
            // then weekend.
            if (level == SyncGantt.Models.ZoomLevel.Day && dayStyles is not null)
            {
                var type = dateTypeResolver?.Invoke(current);
                if (isTodayCell)
                {
                    // Today gets fixed fill and text colours that do not depend on dayStyles.
                    var rect = SKRect.Create(startX, bandTop, width, bandHeight);
                    _cellBgPaint.Color = SKColor.Parse("#E5484D");
                    canvas.DrawRect(rect, _cellBgPaint);
                    cellTextOverride = SKColor.Parse("#FFFFFF");
                }
                else if (type is not null)
                {
                    var rect = SKRect.Create(startX, bandTop, width, bandHeight);
                    _cellBgPaint.Color = dayStyles.GetHeaderBg(type.Value);
                    canvas.DrawRect(rect, _cellBgPaint);
                    cellTextOverride = dayStyles.GetHeaderText(type.Value);
                }
                else if (IsWeekendTint(current, isAllDayNonWorking))
                {
                    var rect = SKRect.Create(startX, bandTop, width, bandHeight);
                    _cellBgPaint.Color = dayStyles.WeekendHeaderBg;
                    canvas.DrawRect(rect, _cellBgPaint);
                    cellTextOverride = dayStyles.WeekendHeaderText;
                }
            }

            // Tick/label tier for time-series units.
            var tier = timeSeries ? TimeAxisTickMath.TierFor(level, current) : TimeAxisTier.Unit;

            // Collapse marker: where a unit's start is hidden by a gapped
            // collapsed scale, paint a small block so the gap is visible.
            var startHidden = timeSeries && TimeAxisTickMath.IsUnitStartHidden(scale, current);
            // The marker is drawn only for a gapped collapsed scale; its width is capped at 5 px
            // and it spans from Y+40 to the header bottom.
            if (startHidden && scale is GappedCollapsedWorkingTimelineScale)
            {
                _cellBgPaint.Color = SKColor.Parse("#E7E9EF");
                var markW = System.Math.Min(width, 5f);
                var markTop = viewport.Y + 40f;
                canvas.DrawRect(SKRect.Create(startX, markTop, markW, viewport.Y + GanttConstants.HeaderHeight - markTop), _cellBgPaint);
            }

            // The circled date's label is suppressed unless it is the tinted today cell.
            var suppressBottom = !isTodayCell && todayCircleDate.HasValue && current.Date == todayCircleDate.Value;

            // Deferred path (time-series only): queue the unit label and tick
            // for placement after the loop.
            if (timeSeries)
            {
                string? cellPrimary;
                string? cellFallback;
                // A suppressed cell is still queued with null labels, so pass 2 can give it a tick
                // when it is wide enough to own a separator.
                if (suppressBottom)
                {
                    cellPrimary = null;
                    cellFallback = null;
                }
                else
                {
                    (cellPrimary, cellFallback) = TimeLabelTexts(scale, strategy, settings, level, current, startHidden);
                }
                _timeCells.Add(new TimeCell(startX, width, tier, cellPrimary, cellFallback, Offscreen: false));
            }
            else
            {
                if (!suppressBottom)
                {
                    // cellTextOverride carries the text colour of the tint chosen above, or null
                    // to keep the header text colour.
                    RenderDateBottomLabel(canvas, viewport, strategy, settings, current, startX, width, thresholds.MinLabelWidth, cellTextOverride);
                }

                // Unit separator — ownership (cell must bear a label at least this
                // wide) and last-line cancellation, so adjacent marks can't crowd
                // when zoomed out.
                if (thresholds.CanOwnSeparator(width) && thresholds.ClearsLastLine(startX, lastVerticalLineX))
                {
                    canvas.DrawLine(startX, viewport.Y + 24f, startX, viewport.Y + GanttConstants.HeaderHeight, _borderPaint);
                    lastVerticalLineX = startX;
                }
            }

            // Runs for both paths; RenderSubTicks itself ignores levels other than Hour8, Hour6,
            // Minute and Second.
            RenderSubTicks(canvas, viewport, scale, level, current, next, startX, endX, pixelsPerUnit, scrollX, gridColor);

            CalendarExceptionType? groupDateType = null;
            bool groupIsWeekend = false;
            // Relies on the enum order: only levels from Hour8 to Second have top groups that span
            // days and can be tinted.
            if (level is >= SyncGantt.Models.ZoomLevel.Hour8 and <= SyncGantt.Models.ZoomLevel.Second)
            {
                if (dayStyles is not null && dateTypeResolver is not null)
                {
                    groupDateType = dateTypeResolver(current);
                    // Weekend counts only when no exception type applies, the same priority as the
                    // bottom-row cells.
                    if (groupDateType is null)
                    {
                        groupIsWeekend = IsWeekendTint(current, isAllDayNonWorking);
                    }
                }
            }

            // Must run for each drawn unit so the group's x range covers all of its visible units.
            UpdateGroupRange(topGroups, strategy, settings, current, startX, endX, groupDateType, groupIsWeekend);
            current = next;
        }

        if (timeSeries)
        {
            // Runs only after the loop, because placement needs every queued cell, including
            // off-screen neighbours.
            RenderTimeLabelsAndTicks(canvas, viewport, thresholds, gridColor);
        }

        // Drawn last, after all bottom-row work, using the ranges gathered during the walk.
        RenderTopGroups(canvas, viewport, strategy, settings, topGroups, dayStyles);
    }

    public void Dispose()
    {
        // Only strategies that implement IDisposable are disposed.
        foreach (var strategy in _strategies.Values.OfType<System.IDisposable>())
        {
            strategy.Dispose();
        }

        _textPaint?.Dispose();
        _ownedTypeface?.Dispose();
        _borderPaint?.Dispose();
        _cellBgPaint?.Dispose();
        _subTickPaint?.Dispose();
        _tickPaint?.Dispose();
    }

    private void RenderDateBottomLabel(SKCanvas canvas, Rectangle viewport,
        IHeaderUnitStrategy strategy, ZoomLevelInfo settings,
        System.DateTime current, float startX, float width, float minLabelWidth,
        SKColor? textColorOverride)
    {
        // Cells narrower than the threshold get no bottom label at all.
        if (width < minLabelWidth)
        {
            return;
        }

        var bottomLabel = strategy.GetBottomLabel(settings, current);
        if (string.IsNullOrEmpty(bottomLabel))
        {
            return;
        }

        // The colour is restored in finally so a tint override never leaks into later labels.
        var original = _textPaint.Color;
        _textPaint.Color = textColorOverride ?? original;
        try
        {
            var bWidth = MeasureCached(bottomLabel);
            // Centres the text in the cell, e.g. a 60 px cell and 20 px text give an offset of 20;
            // the clip cuts text wider than the cell to the bottom row.
            var bX = startX + (width - bWidth) / 2;
            using (new ClipScope(canvas, SKRect.Create(
                startX,
                viewport.Y + 24f,
                width,
                24f)))
            {
                canvas.DrawText(bottomLabel, bX, viewport.Y + GanttConstants.HeaderBottomTextBaselineY, _textPaint);
            }
        }
        finally
        {
            _textPaint.Color = original;
        }
    }

    /// <summary>
    /// Returns the text to try first and the one to fall back to. When the unit's start is hidden
    /// by the scale, both come from the displayed time: the exact text becomes primary and the
    /// formatted one the fallback. If there is no exact text, the formatted one is used alone, and
    /// an empty label yields (null, null).
    /// </summary>
    private static (string? Primary, string? Fallback) TimeLabelTexts(
        ITimelineScale scale,
        IHeaderUnitStrategy strategy,
        ZoomLevelInfo settings,
        SyncGantt.Models.ZoomLevel level,
        System.DateTime start,
        bool startHidden)
    {
        var primary = strategy.GetBottomLabel(settings, start);
        string? fallback = null;
        if (startHidden)
        {
            // Hidden starts are labelled with the time the scale actually shows instead of the
            // strategy's label for the nominal start.
            var displayStart = TimeAxisTickMath.LabelTimeFor(scale, start, true);
            primary = displayStart.ToString(settings.BottomFormat);
            fallback = TimeAxisTickMath.ExactLabelFor(level, displayStart);
        }

        if (string.IsNullOrEmpty(primary))
            return (null, null);
        return fallback is null ? (primary, null) : (fallback, primary);
    }

    /// <summary>
    /// Consumes the _timeCells filled by Render, so it is only valid straight after the unit loop.
    /// </summary>
    private void RenderTimeLabelsAndTicks(SKCanvas canvas, Rectangle viewport,
        TimelineUnitThresholds thresholds, SKColor gridColor)
    {
        // Pass 1: labels. Each labelled cell becomes a box candidate with its
        // primary and optional fallback width, so a narrow slot downgrades to
        // the fallback text instead of clipping mid-glyph. Each drawn label is
        // clipped to its own box.
        var cells = _timeCells;
        _labelCandidates.Clear();
        _labelCandidateCells.Clear();
        for (int i = 0; i < cells.Count; i++)
        {
            var cell = cells[i];
            if (cell.Primary is null)
            {
                continue;
            }

            _labelCandidates.Add(new TimeAxisLabelLayout.Candidate(
                cell.StartX,
                cell.Width,
                MeasureCached(cell.Primary),
                cell.Fallback is null ? null : MeasureCached(cell.Fallback)));
            _labelCandidateCells.Add(i);
        }
        // Returns one choice per candidate, in candidate order, keeping at least 3 px between
        // placed labels.
        var choices = TimeAxisLabelLayout.Place(_labelCandidates, 3f);
        // Indexed by cell, not candidate, so pass 2 can test each cell directly.
        var drawn = new bool[cells.Count];
        var timeColor = _textPaint.Color;
        try
        {
            for (int i = 0; i < choices.Length; i++)
            {
                var choice = choices[i];
                if (choice == TimeAxisLabelLayout.Choice.None)
                {
                    continue;
                }
                int ci = _labelCandidateCells[i];
                var cell = cells[ci];
                // Off-screen cells only held space in the layout and are never drawn.
                if (cell.Offscreen)
                {
                    continue;
                }
                bool primary = choice == TimeAxisLabelLayout.Choice.Primary;
                var text = primary ? cell.Primary : cell.Fallback;
                var textWidth = primary ? _labelCandidates[i].PrimaryWidth : _labelCandidates[i].FallbackWidth!.Value;
                // Labels are centred on the tick at the cell's left edge, not on the cell middle:
                // StartX 100 and a 40 px text give labelX 80.
                var labelX = cell.StartX - textWidth / 2;
                // A label that would start left of the viewport is dropped if it was already the
                // fallback. A primary label is retried with the fallback when the cell is at least
                // 3 px wider than that text, and is dropped if even that would still start left of
                // the viewport.
                if (labelX < viewport.X)
                {
                    if (!primary)
                        continue;
                    if (cell.Fallback is not { } humanText)
                        continue;
                    if (_labelCandidates[i].CellWidth < _labelCandidates[i].FallbackWidth!.Value + 3f)
                        continue;
                    text = humanText;
                    textWidth = _labelCandidates[i].FallbackWidth!.Value;
                    labelX = cell.StartX - textWidth / 2;
                    if (labelX < viewport.X)
                        continue;
                }
                // Colour depends on the cell's tier; the original colour is restored in finally.
                _textPaint.Color = TimeAxisTickMath.LabelColor(cell.Tier, timeColor);
                // The clip box is the label box plus 1 px on each side, within the bottom row.
                using (new ClipScope(canvas, SKRect.Create(
                    labelX - 1f,
                    viewport.Y + 24f,
                    textWidth + 2f,
                    24f)))
                {
                    canvas.DrawText(text!, labelX, viewport.Y + GanttConstants.HeaderBottomTextBaselineY, _textPaint);
                }
                drawn[ci] = true;
            }
        }
        finally
        {
            _textPaint.Color = timeColor;
        }

        // Pass 2: ticks (one line-draw per unit). A cell gets a tick when its
        // label was drawn or it is wide enough to own a separator.
        _tickPaint.Color = gridColor;
        var rowBottom = viewport.Y + GanttConstants.HeaderHeight;
        var lastTickX = float.NegativeInfinity;
        for (int i = 0; i < cells.Count; i++)
        {
            var cell = cells[i];
            // A tick needs a drawn label or a cell wide enough to own a separator; off-screen
            // cells never get one.
            if (cell.Offscreen || !(drawn[i] || thresholds.CanOwnSeparator(cell.Width)))
            {
                continue;
            }
            // Skips ticks too close to the last tick actually drawn, so crowded units at coarse
            // zoom don't merge into a solid bar.
            if (!thresholds.ClearsLastLine(cell.StartX, lastTickX))
            {
                continue;
            }
            // Ticks rise from the header bottom by a tier-dependent length.
            canvas.DrawLine(cell.StartX, rowBottom - TimeAxisTickMath.LengthFor(cell.Tier), cell.StartX, rowBottom, _tickPaint);
            lastTickX = cell.StartX;
        }
    }

    /// <summary>
    /// Measures with the current text paint and stores the result, so each distinct text is
    /// measured only once until the cache is cleared.
    /// </summary>
    private float MeasureCached(string text)
    {
        if (_textWidthCache.TryGetValue(text, out var width))
        {
            return width;
        }

        width = _textPaint.MeasureText(text);
        _textWidthCache[text] = width;
        return width;
    }

    /// <summary>Sub-ticks on the time-axis row for 8h/6h columns and minute/second views.</summary>
    private void RenderSubTicks(SKCanvas canvas, Rectangle viewport, ITimelineScale scale, SyncGantt.Models.ZoomLevel level,
        System.DateTime current, System.DateTime next,
        float startX, float endX, int pixelsPerUnit, int scrollX, SKColor gridColor)
    {
        if (level != SyncGantt.Models.ZoomLevel.Hour8 && level != SyncGantt.Models.ZoomLevel.Hour6 &&
            level != SyncGantt.Models.ZoomLevel.Minute && level != SyncGantt.Models.ZoomLevel.Second)
            return;

        var step = level switch
        {
            SyncGantt.Models.ZoomLevel.Hour8 => System.TimeSpan.FromHours(2),
            SyncGantt.Models.ZoomLevel.Hour6 => System.TimeSpan.FromHours(1),
            SyncGantt.Models.ZoomLevel.Minute => System.TimeSpan.FromMinutes(5),
            SyncGantt.Models.ZoomLevel.Second => System.TimeSpan.FromSeconds(5),
            _ => System.TimeSpan.Zero,
        };
        // Unreachable after the guard above, but it keeps a zero step from looping forever.
        if (step == System.TimeSpan.Zero) return;

        _subTickPaint.Color = gridColor;
        var rowBottom = viewport.Y + GanttConstants.HeaderHeight;
        var tickTop = rowBottom - GanttConstants.HeaderSubTickLength;
        float lastSubTickX = float.NegativeInfinity;
        const float minSubTickGap = GanttConstants.MinTickGapPx;
        // Starts one step after the unit start, which has its own tick or separator: an Hour8 unit
        // from 00:00 to 08:00 with a 2 h step probes 02:00, 04:00 and 06:00.
        var probe = current + step;
        while (probe < next)
        {
            var x = scale.DateToPixel(probe, viewport.X, pixelsPerUnit, scrollX);
            // Draws only inside the viewport (with 2 px slack) and strictly inside the cell, at
            // least 0.5 px from either edge.
            if (x > viewport.X - 2 && x < viewport.X + viewport.Width + 2 && x > startX + 0.5f && x < endX - 0.5f)
            {
                // Thins sub-ticks that fall closer than the minimum gap to the last one drawn.
                if (x - lastSubTickX >= minSubTickGap)
                {
                    canvas.DrawLine(x, tickTop, x, rowBottom, _subTickPaint);
                    lastSubTickX = x;
                }
            }
            probe = probe.Add(step);
        }
    }

    private void UpdateGroupRange(List<(string? Key, float StartX, float EndX, CalendarExceptionType? DateType, bool IsWeekend)> groups,
        IHeaderUnitStrategy strategy, ZoomLevelInfo settings, System.DateTime current,
        float startX, float endX, CalendarExceptionType? dateType = null, bool isWeekend = false)
    {
        var groupKey = strategy.GetTopGroupKey(settings, current);

        // A linear search; when no group matches, FirstOrDefault yields the default tuple, whose
        // Key is null.
        var existing = groups.FirstOrDefault(g => g.Key == groupKey);
        if (existing.Key is null)
        {
            groups.Add((groupKey, startX, endX, dateType, isWeekend));
        }
        else
        {
            var mergedIdx = groups.FindIndex(g => g.Key == groupKey);
            // The first non-null date type seen for the group is kept, and the weekend flag is set
            // if any unit in it was a weekend.
            var mergedType = existing.DateType ?? dateType;
            var mergedWeekend = existing.IsWeekend || isWeekend;
            // The group's x range grows to cover both the old range and this unit.
            groups[mergedIdx] = (groupKey, System.Math.Min(existing.StartX, startX), System.Math.Max(existing.EndX, endX), mergedType, mergedWeekend);
        }
    }

    private void RenderTopGroups(SKCanvas canvas, Rectangle viewport, IHeaderUnitStrategy strategy,
        ZoomLevelInfo settings, List<(string? Key, float StartX, float EndX, CalendarExceptionType? DateType, bool IsWeekend)> groups,
        DayStyleSettings? dayStyles = null)
    {
        foreach (var group in groups)
        {
            // Groups entirely outside the viewport are skipped.
            if (group.EndX < viewport.X || group.StartX > viewport.X + viewport.Width) continue;

            var groupWidth = group.EndX - group.StartX;

            SKColor? topTextOverride = null;
            if (dayStyles is not null)
            {
                if (group.DateType is not null)
                {
                    var rect = SKRect.Create(group.StartX, viewport.Y, groupWidth, 24f);
                    _cellBgPaint.Color = dayStyles.GetHeaderBg(group.DateType.Value);
                    canvas.DrawRect(rect, _cellBgPaint);
                    topTextOverride = dayStyles.GetHeaderText(group.DateType.Value);
                }
                else if (group.IsWeekend)
                {
                    var rect = SKRect.Create(group.StartX, viewport.Y, groupWidth, 24f);
                    _cellBgPaint.Color = dayStyles.WeekendHeaderBg;
                    canvas.DrawRect(rect, _cellBgPaint);
                    topTextOverride = dayStyles.WeekendHeaderText;
                }
            }

            var label = string.Empty;
            var labelWidth = 0f;
            // Tries the strategy's candidates in order and takes the first that fits with 4 px to
            // spare; if none fits, the group has no label but still gets its border.
            foreach (var candidate in strategy.GetTopLabelCandidates(settings, group.Key!))
            {
                if (string.IsNullOrEmpty(candidate)) continue;
                var candidateWidth = MeasureCached(candidate);
                if (candidateWidth + 4f > groupWidth) continue;
                label = candidate;
                labelWidth = candidateWidth;
                break;
            }

            if (!string.IsNullOrEmpty(label))
            {
                var original = _textPaint.Color;
                if (topTextOverride is not null)
                {
                    _textPaint.Color = topTextOverride.Value;
                }

                // Centres the text within the whole group's span, which can reach past the
                // viewport, and clips it to the group in the top row.
                var groupCenterX = group.StartX + (groupWidth - labelWidth) / 2;
                using (new ClipScope(canvas, SKRect.Create(group.StartX, viewport.Y, groupWidth, 24f)))
                {
                    canvas.DrawText(label, groupCenterX, viewport.Y + GanttConstants.HeaderTopTextBaselineY, _textPaint);
                }

                if (topTextOverride is not null)
                {
                    _textPaint.Color = original;
                }
            }
            // No left border for a group starting at or left of the viewport edge.
            if (group.StartX > viewport.X)
            {
                canvas.DrawLine(group.StartX, viewport.Y, group.StartX, viewport.Y + 24f, _borderPaint);
            }
        }
    }

    /// <summary>
    /// One unit cell on the time-series lower ruler. <c>StartX</c> is
    /// the unit's true left edge (tick position), independent of the label's
    /// clip margin. <c>Primary</c> is the label to try first (exact time when
    /// <c>Fallback</c> is set); the label pass falls back to the other text
    /// before omitting. <c>Offscreen</c> cells take part in label placement
    /// but contribute no ink.
    /// </summary>
    private readonly record struct TimeCell(float StartX, float Width, TimeAxisTier Tier, string? Primary, string? Fallback, bool Offscreen);
}
