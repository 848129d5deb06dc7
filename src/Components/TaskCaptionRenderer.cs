/*
 * Draws a Gantt task's caption text with SkiaSharp, either stacked inside the bar (Draw) or as a
 * single line beside it (DrawOutside). Draw turns each caption item into one or more line entries
 * (ResolvedCaptionItem). It then picks horizontal ranges that avoid the blocked spans, groups the
 * entries by alignment pair and stacks each group vertically. All measuring and drawing share one
 * SKPaint, so each path sets its typeface, size and color before the fit, measure and draw helpers
 * use it. Typefaces are cached per family, bold and italic, and the cache is rebuilt when settings
 * or global fonts change. A state prefix can be drawn as a separate run in a fallback typeface.
 */
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Services;
using SyncGantt.Utils;

namespace SyncGantt.Components;

/// <summary>
/// Renders task text captions inside and beside task bars.
/// </summary>
internal sealed class TaskCaptionRenderer : IDisposable
{
    /// <summary>
    /// Vertical gap between stacked lines, also used as the inset from the bar's top or bottom
    /// edge.
    /// </summary>
    private const float LineSpacingPx = 2f;

    /// <summary>
    /// Keyed by family, bold and italic; the renderer owns these typefaces and disposes them on
    /// rebuild and in Dispose.
    /// </summary>
    private readonly Dictionary<(string Family, bool Bold, bool Italic), SKTypeface> _typefaceCache = new();
    /// <summary>
    /// Shared paint whose Typeface, TextSize and Color carry over between calls, so every path
    /// resets them before measuring.
    /// </summary>
    private readonly SKPaint _captionPaint = new() { IsAntialias = true, SubpixelText = true };

    /// <summary>
    /// Replaced only through the Settings setter, which also rebuilds the typeface cache.
    /// </summary>
    private TaskCaptionSettings _captionSettings = TaskCaptionSettings.Default;

    private readonly CaptionPrefixGlyphFallback _prefixFallback = new();

    /// <summary>
    /// Global caption font (family, size, weight, italic), resolved from null settings until
    /// ApplyFontSettings supplies real ones.
    /// </summary>
    private ResolvedFontStyle _resolvedCaption = GanttFontResolver.Resolve(null, GanttFontScope.TaskCaption);

    /// <summary>
    /// Used for outside captions whose color is missing, unparsable or nearly white.
    /// </summary>
    private static readonly SKColor OutsideCaptionFallbackColor = SKColor.Parse("#0F172A");

    public TaskCaptionSettings Settings
    {
        // Returns a copy, so a caller's edits do not reach the renderer.
        get => _captionSettings.Clone();
        set
        {
            // Null resets to the defaults; a copy is stored and the cache is rebuilt because item
            // fonts may differ.
            _captionSettings = value?.Clone() ?? TaskCaptionSettings.Default;
            RebuildTypefaceCache();
        }
    }

    public TaskCaptionPlacement Placement => _captionSettings.Placement;

    /// <summary>
    /// Live instance without copying; changes made through it affect later draws but do not rebuild
    /// the cache, which then fills lazily in GetOrCreateTypeface.
    /// </summary>
    internal TaskCaptionSettings SettingsRef => _captionSettings;

    public void ApplyFontSettings(GanttFontSettings settings)
    {
        // The resolved family, weight and italic feed MapItemStyle and the default family, so
        // typefaces built from the old values must be discarded.
        _resolvedCaption = GanttFontResolver.Resolve(settings, GanttFontScope.TaskCaption);
        RebuildTypefaceCache();
    }

    /// <summary>
    /// Draws the captions inside taskRect, keeping text away from the horizontal spans in
    /// blockedRanges; allowNarrow skips the minimum-width check.
    /// </summary>
    public void Draw(
        SKCanvas canvas,
        GanttTask task,
        SKRect taskRect,
        List<(float Left, float Right)> blockedRanges,
        SKColor? stateTextColor = null,
        string? statePrefix = null,
        bool allowNarrow = false)
    {
        // A per-task override wins over the shared settings, and it also drops the state color so
        // the override's own item colors show.
        var settings = task.CaptionOverride ?? _captionSettings;
        if (task.CaptionOverride is not null)
            stateTextColor = null;
        if (!settings.Enabled || settings.Items.Count == 0)
            return;

        var overflowMode = settings.OverflowMode;

        // 축소: 막대가 허용 최소 폭 이하이면 캡션을 건너뜀
        if (!allowNarrow && taskRect.Width <= settings.NarrowBar.MinInsideWidthPx)
            return;

        // In Clip mode the inset is capped at a quarter of the bar width, so a 20px bar keeps at
        // least a 10px text zone.
        var horizontalInset = GanttConstants.TaskTextPaddingX;
        if (overflowMode == CaptionOverflowMode.Clip)
            horizontalInset = Math.Min(horizontalInset, taskRect.Width / 4f);
        var zoneLeft = taskRect.Left + horizontalInset;
        var zoneRight = taskRect.Right - horizontalInset;

        // Collect caption items grouped by alignment columns
        // 가로정렬별 세로 쌓임 그리기
        List<ResolvedCaptionItem> items = new();
        // The state prefix goes onto the first item that yields text; items that resolve empty do
        // not use it up.
        var prefixApplied = false;
        foreach (var captionItem in settings.Items.OrderBy(i => i.Order))
        {
            var text = ResolveCaption(task, captionItem);
            if (string.IsNullOrEmpty(text))
                continue;

            // 상태 접두만 본문과 분리된 단일 폴백 런으로 그린다(본문에는 합성하지 않음).
            var prefixLength = 0;
            if (!prefixApplied && !string.IsNullOrEmpty(statePrefix))
            {
                text = statePrefix + text;
                prefixApplied = true;
                prefixLength = statePrefix.Length;
            }

            // 항목별 폰트 해석(빈 값 → 전역 Task Caption). 폴백은 본문에 합성하지 않고
            // 접두 런(CaptionPrefixRun)으로만 분리한다.
            var (itemTypeface, itemFamily) = ResolveItemTypeface(captionItem);
            // A fallback run is resolved only for the item that actually received the prefix.
            var prefixRun = prefixLength > 0
                ? _prefixFallback.Resolve(itemTypeface, statePrefix!)
                : CaptionPrefixRun.None;
            // A font size of zero or less falls back to the global caption size.
            var fontSize = captionItem.FontSize > 0 ? captionItem.FontSize : _resolvedCaption.Size;

            // 글씨색 우선순위: 상태색(stateTextColor) > 캡션 항목 글씨색 > 흰색.
            var textColor = stateTextColor
                ?? TryParseHexColor(captionItem.ColorHex, SKColors.White);

            // Rich and template text, with the prefix already included, is parsed into lines of
            // segments. Each line becomes its own entry with empty Text, and only the first line
            // carries the prefix run.
            if (captionItem.EnableRichText || captionItem.IsTemplateMode)
            {
                var lines = RichTextMarkupParser.Parse(
                    text,
                    captionItem.IsBold,
                    captionItem.IsItalic,
                    captionItem.ColorHex,
                    fontSize);

                var isFirst = true;
                foreach (var lineSegs in lines)
                {
                    items.Add(new ResolvedCaptionItem(
                        Text: string.Empty,
                        Segments: lineSegs,
                        HorizontalAlignment: captionItem.HorizontalAlignment,
                        VerticalAlignment: captionItem.VerticalAlignment,
                        Typeface: itemTypeface,
                        FontFamily: itemFamily,
                        FontSize: fontSize,
                        Color: textColor,
                        BaseBold: captionItem.IsBold,
                        BaseItalic: captionItem.IsItalic,
                        Order: captionItem.Order,
                        PrefixRun: isFirst ? prefixRun : CaptionPrefixRun.None));
                    isFirst = false;
                }
            }
            else if (GanttText.HasLineBreak(text))
            {
                // Plain multi-line text becomes one entry per line with trailing empty lines
                // dropped; a split of ["A","B",""] yields two entries.
                var lines = GanttText.SplitLines(text);
                var count = SignificantLineCount(lines);
                for (var li = 0; li < count; li++)
                {
                    items.Add(new ResolvedCaptionItem(
                        Text: lines[li],
                        Segments: null,
                        HorizontalAlignment: captionItem.HorizontalAlignment,
                        VerticalAlignment: captionItem.VerticalAlignment,
                        Typeface: itemTypeface,
                        FontFamily: itemFamily,
                        FontSize: fontSize,
                        Color: textColor,
                        BaseBold: captionItem.IsBold,
                        BaseItalic: captionItem.IsItalic,
                        Order: captionItem.Order,
                        PrefixRun: li == 0 ? prefixRun : CaptionPrefixRun.None));
                }
            }
            else
            {
                // Single plain line: one entry carrying the prefix run, if any.
                items.Add(new ResolvedCaptionItem(
                    Text: text,
                    Segments: null,
                    HorizontalAlignment: captionItem.HorizontalAlignment,
                    VerticalAlignment: captionItem.VerticalAlignment,
                    Typeface: itemTypeface,
                    FontFamily: itemFamily,
                    FontSize: fontSize,
                    Color: textColor,
                    BaseBold: captionItem.IsBold,
                    BaseItalic: captionItem.IsItalic,
                    Order: captionItem.Order,
                    PrefixRun: prefixRun));
            }
        }

        if (items.Count == 0)
            return;

        // Distinct 가로정렬을 비교
        var distinctHAlign = new HashSet<TaskCaptionHorizontalAlignment>();
        // The number of distinct horizontal alignments decides between the single-range layout and
        // the three-column layout.
        foreach (var item in items)
            distinctHAlign.Add(item.HorizontalAlignment);

        var fullWidth = zoneRight - zoneLeft;

        // 세로쌓임 강제: 잘림 모드에서 폭이 60px 미만이면 쌓인 텍스트가 경계를 넘어가므로
        // distinctHAlign 2개 이상이더라도 강제로 단일 가로정렬 경로를 사용
        var forceStackFallback = overflowMode == CaptionOverflowMode.Clip && fullWidth < 60f;

        float col0Left, col0Right, col1Left, col1Right, col2Left, col2Right;

        // With a single alignment, or when forced, all three columns share the widest unblocked
        // gap of the whole zone, so every alignment positions within the same span.
        if (distinctHAlign.Count == 1 || forceStackFallback)
        {
            // Single / 전체 너비
            var (rawLeft, rawRight) = ComputeAvailableRange(zoneLeft, zoneRight, blockedRanges);
            col0Left = col1Left = col2Left = rawLeft;
            col0Right = col1Right = col2Right = rawRight;
        }
        else
        {
            // Three equal columns, each then shrunk to its widest free gap; a zone from 0 to 90
            // splits into 0–30, 30–60 and 60–90.
            var third = fullWidth / 3;
            col0Left = zoneLeft;
            col0Right = zoneLeft + third;
            col1Left = zoneLeft + third;
            col1Right = zoneLeft + third * 2;
            col2Left = zoneLeft + third * 2;
            col2Right = zoneRight;

            // 열별로 blocked 구간을 피한 가장 넓은 빈 구간을 사용한다.
            (col0Left, col0Right) = ComputeAvailableRange(col0Left, col0Right, blockedRanges);
            (col1Left, col1Right) = ComputeAvailableRange(col1Left, col1Right, blockedRanges);
            (col2Left, col2Right) = ComputeAvailableRange(col2Left, col2Right, blockedRanges);
        }

        // Clips to the text zone horizontally and the bar vertically; Clip overflow relies on this
        // to cut off text, and the scope is disposed when Draw returns.
        using var _ = new ClipScope(canvas, SKRect.Create(zoneLeft, taskRect.Top, fullWidth, taskRect.Height));

        // Entries sharing both alignments form one vertical stack.
        foreach (var group in items
            .GroupBy(c => (c.HorizontalAlignment, c.VerticalAlignment))
            .ToList())
        {
            var (hAlign, vAlign) = group.Key;

            float gLeft;
            float gRight;
            // Maps Left, Center and Right onto columns 0, 1 and 2.
            switch (hAlign)
            {
                case TaskCaptionHorizontalAlignment.Center:
                    gLeft = col1Left;
                    gRight = col1Right;
                    break;
                case TaskCaptionHorizontalAlignment.Right:
                    gLeft = col2Left;
                    gRight = col2Right;
                    break;
                default: // Left
                    gLeft = col0Left;
                    gRight = col0Right;
                    break;
            }

            // 잘림 모드는 최소 1px, 그 외 모드는 최소 20px 폭이 있어야 그린다.
            var groupMinAvail = overflowMode == CaptionOverflowMode.Clip ? 1f : 20f;

            var width = gRight - gLeft;

            // Groups whose column is narrower than the minimum are skipped entirely.
            if (width < groupMinAvail)
                continue;

            // OrderBy is stable, so the lines split from one item keep their order within the same
            // Order value.
            var groupItems = group.OrderBy(c => c.Order).ToList();

            // Calculate total height of stacked text lines
            // 세로쌓임 그리기
            float totalH = 0;
            // The stack height is the sum of line heights plus spacing between lines; two 12px
            // lines give 12 + 2 + 12 = 26.
            for (var gi = 0; gi < groupItems.Count; gi++)
            {
                totalH += GetLineHeight(groupItems[gi]);
                if (gi < groupItems.Count - 1)
                    totalH += LineSpacingPx;
            }

            // Top starts 2px below the top, Bottom ends 2px above the bottom, and Center splits
            // the slack; a 30px bar with a 26px stack centers at Top + 2.
            var currentY = vAlign switch
            {
                TaskCaptionVerticalAlignment.Top => taskRect.Top + LineSpacingPx,
                TaskCaptionVerticalAlignment.Bottom => taskRect.Bottom - LineSpacingPx - totalH,
                _ => taskRect.Top + (taskRect.Height - totalH) / 2f   // Center
            };

            foreach (var itemText in groupItems)
            {
                var lineH = GetLineHeight(itemText);

                // Rich lines are drawn segment by segment; plain lines use the paint configured
                // below.
                if (itemText.Segments is { Count: > 0 })
                {
                    DrawRichSegments(canvas, itemText, hAlign, gLeft, gRight, width, currentY, lineH, overflowMode);
                }
                else
                {
                    // The paint must be set before FitRuns and MeasureRuns, because both measure
                    // with the shared paint.
                    _captionPaint.Typeface = itemText.Typeface;
                    _captionPaint.TextSize = itemText.FontSize;
                    _captionPaint.Color = itemText.Color;
                    var fitted = FitRuns(
                        itemText.Text, width, overflowMode,
                        itemText.Typeface, itemText.PrefixRun);

                    if (!string.IsNullOrEmpty(fitted))
                    {
                        // Measures with the same prefix/body split used for drawing, so the
                        // alignment matches what is drawn.
                        var runsWidth = MeasureRuns(fitted, itemText.Typeface, itemText.PrefixRun);

                        float x = hAlign switch
                        {
                            TaskCaptionHorizontalAlignment.Center => gLeft + (width - runsWidth) / 2f,
                            TaskCaptionHorizontalAlignment.Right => gRight - runsWidth,
                            _ => gLeft  // Left
                        };

                        var xClamped = x;
                        // Oversized text, which Clip mode returns unshortened, is pinned so it
                        // starts at the column's left edge rather than left of it under Center or
                        // Right.
                        if (runsWidth > width)
                            xClamped = Math.Max(gLeft, xClamped);

                        // The fit and measure helpers leave the body typeface set, so these
                        // metrics belong to the body font.
                        var metrics = _captionPaint.FontMetrics;
                        var baseline = CenteredBaseline(
                            currentY + lineH / 2f, metrics.Ascent, metrics.Descent);
                        DrawRuns(canvas, fitted, xClamped, baseline,
                            itemText.Typeface, itemText.PrefixRun);
                    }
                }

                // Advances by the line's height plus spacing to the next line's top.
                currentY += lineH + LineSpacingPx;
            }
        }
    }

    /// <summary>
    /// Right-side shortcut with no window bounds and no fallback to the left side.
    /// </summary>
    public void DrawOutsideRight(
        SKCanvas canvas,
        GanttTask task,
        SKRect anchorRect,
        List<(float Left, float Right)> blockedRanges,
        SKColor? stateTextColor = null,
        string? statePrefix = null)
    {
        DrawOutside(
            canvas, task, anchorRect,
            TaskCaptionPlacement.OutsideRight, blockedRanges,
            stateTextColor: stateTextColor, statePrefix: statePrefix);
    }

    /// <summary>
    /// 막대 밖 캡션(Outside) 한 줄을 그린다. outside-right·outside-left 공용이다.
    /// allowOppositeSide가 true이고 요청된 placement 슬롯에 공간이 없으면
    /// 반대편 외부 슬롯을 확인하여, 폭이 있으면 그쪽에 그린다.
    /// placement가 None이거나 슬롯 폭이 0 이하이면 그리지 않고 false를 반환한다.
    /// </summary>
    public bool DrawOutside(
        SKCanvas canvas,
        GanttTask task,
        SKRect anchorRect,
        TaskCaptionPlacement placement,
        List<(float Left, float Right)> blockedRanges,
        float? leftBound = null,
        float? rightBound = null,
        SKColor? stateTextColor = null,
        string? statePrefix = null,
        bool allowOppositeSide = false)
    {
        if (placement == TaskCaptionPlacement.None)
            return false;

        // Same override rule as Draw: an override replaces the settings and discards the state
        // color.
        var settings = task.CaptionOverride ?? _captionSettings;
        if (task.CaptionOverride is not null)
            stateTextColor = null;
        if (!settings.Enabled || settings.Items.Count == 0)
            return false;

        // Every item is merged into one line; the returned item supplies the font and color.
        var outsideData = BuildOutsideCaptionText(settings, task, statePrefix);
        if (outsideData is null)
            return false;
        var (outsideText, item) = outsideData.Value;

        var (slotLeft, slotRight) = FindOutsideSlot(
            placement, anchorRect, blockedRanges, leftBound, rightBound);

        var availW = slotRight - slotLeft;

        // If the requested side has no room, the opposite side is tried. The slot is replaced even
        // when that side is also empty, and the check below then returns false.
        if (availW <= 0f && allowOppositeSide)
        {
            var oppositePlacement = placement == TaskCaptionPlacement.OutsideRight
                ? TaskCaptionPlacement.OutsideLeft
                : TaskCaptionPlacement.OutsideRight;
            var (oppositeLeft, oppositeRight) = FindOutsideSlot(
                oppositePlacement, anchorRect, blockedRanges, leftBound, rightBound);
            slotLeft = oppositeLeft;
            slotRight = oppositeRight;
            availW = slotRight - slotLeft;
            if (availW > 0f)
                placement = oppositePlacement;
        }

        if (availW <= 0f)
            return false;

        var itemTypeface = ResolveItemTypeface(item).Typeface;
        var textColor = ResolveOutsideColor(stateTextColor, item.ColorHex);
        var itemFontSize = item.FontSize > 0 ? item.FontSize : _resolvedCaption.Size;

        _captionPaint.Typeface = itemTypeface;
        _captionPaint.TextSize = itemFontSize;
        _captionPaint.Color = textColor;
        var prefixRun = string.IsNullOrEmpty(statePrefix)
            ? CaptionPrefixRun.None
            : _prefixFallback.Resolve(itemTypeface, statePrefix!);
        // Outside captions always use ellipsis, whatever overflow mode the settings name.
        var finalText = FitRuns(
            outsideText, availW, CaptionOverflowMode.Ellipsis,
            itemTypeface, prefixRun);

        if (string.IsNullOrEmpty(finalText))
            return false;

        var runsWidth = MeasureRuns(
            finalText, itemTypeface, prefixRun);
        // Right-side text starts at the slot's left edge and left-side text ends at its right
        // edge, so both sit next to the bar.
        var drawX = placement == TaskCaptionPlacement.OutsideRight
            ? slotLeft
            : slotRight - runsWidth;

        var metrics = _captionPaint.FontMetrics;
        // The line is vertically centered on the anchor's middle.
        var baseline = CenteredBaseline(anchorRect.MidY, metrics.Ascent, metrics.Descent);

        DrawRuns(
            canvas, finalText, drawX, baseline,
            itemTypeface, prefixRun);

        return true;
    }

    /// <summary>
    /// anchorRect 양옆 허용 슬롯(오른쪽 또는 왼쪽)을 계산한다.
    /// blockedRanges는 task 파일 타일 구간 목록, leftBound/rightBound는 선택적 윈도우 경계다.
    /// </summary>
    private static (float Left, float Right) FindOutsideSlot(
        TaskCaptionPlacement placement,
        SKRect anchorRect,
        List<(float Left, float Right)> blockedRanges,
        float? leftBound,
        float? rightBound)
    {
        // For a bar ending at x = 100, the right window spans 106–306, and its right end is
        // further limited to rightBound − 6.
        const float outsideGapPx = 6f;
        const float outsideMaxExtentPx = 200f;

        float windowLeft, windowRight;
        bool anchorIsRight;
        if (placement == TaskCaptionPlacement.OutsideRight)
        {
            windowLeft = anchorRect.Right + outsideGapPx;
            windowRight = windowLeft + outsideMaxExtentPx;
            if (rightBound.HasValue)
                windowRight = Math.Min(windowRight, rightBound.Value - outsideGapPx);
            anchorIsRight = true;
        }
        else
        {
            windowRight = anchorRect.Left - outsideGapPx;
            windowLeft = windowRight - outsideMaxExtentPx;
            if (leftBound.HasValue)
                windowLeft = Math.Max(windowLeft, leftBound.Value + outsideGapPx);
            anchorIsRight = false;
        }
        // The search starts from the bar side of the window, so the chosen gap is the free space
        // nearest the bar.
        return FindNearestGapToAnchor(windowLeft, windowRight, blockedRanges, anchorIsRight);
    }

    /// <summary>
    /// stateTextColor가 있으면 그 색을 우선한다.
    /// ColorHex가 비어 있거나 거의 흰색(R·G·B 모두 240 이상)이면 #0F172A 로 대체한다.
    /// </summary>
    internal static SKColor ResolveOutsideColor(SKColor? stateTextColor, string? colorHex)
    {
        if (stateTextColor.HasValue)
            return stateTextColor.Value;

        var parsed = TryParseHexColor(colorHex, OutsideCaptionFallbackColor);
        // A color with R = G = B = 245 counts as nearly white and is replaced.
        if (parsed.Red >= 240 && parsed.Green >= 240 && parsed.Blue >= 240)
            return OutsideCaptionFallbackColor;

        return parsed;
    }

    /// <summary>
    /// Outside 항목을 한 줄로 합치고, 첫 항목을 폰트·색상 참고용으로 넘긴다.
    /// </summary>
    private (string Text, TaskCaptionItem Item)? BuildOutsideCaptionText(
        TaskCaptionSettings settings,
        GanttTask task,
        string? statePrefix)
    {
        TaskCaptionItem? firstItem = null;
        var sb = new System.Text.StringBuilder();

        foreach (var item in settings.Items.OrderBy(i => i.Order))
        {
            var text = ResolveCaption(task, item);
            if (string.IsNullOrEmpty(text))
                continue;

            // Rich or template markup is flattened to plain text; other text is normalized to a
            // single line.
            if (item.EnableRichText || item.IsTemplateMode)
            {
                text = FlattenRichText(text, item);
            }
            else
            {
                text = GanttText.NormalizeSingleLine(text);
            }

            if (string.IsNullOrEmpty(text))
                continue;

            // Only the first item that yields text sets the font and color; later items contribute
            // text joined by single spaces.
            firstItem ??= item;
            if (sb.Length > 0)
                sb.Append(' ');
            sb.Append(text);
        }

        if (firstItem is null)
            return null;

        // 라벨 접두사(LabelName:)는 최종 표시 문자열의 첫 항목 앞에 한 번만 삽입한다
        // (본문의 첫 항목으로 치환하지 않음).
        if (!string.IsNullOrEmpty(statePrefix))
            sb.Insert(0, statePrefix);

        return (sb.ToString(), firstItem);
    }

    /// <summary>
    /// The font size passed is 0 because only the segment text is kept. Segments within a line are
    /// concatenated and lines are joined by a space, so lines "a" and "b" give "a b".
    /// </summary>
    private static string FlattenRichText(string markup, TaskCaptionItem item)
    {
        var lines = RichTextMarkupParser.Parse(
            markup, item.IsBold, item.IsItalic, item.ColorHex, 0f);

        var sb = new System.Text.StringBuilder();
        foreach (var lineSegs in lines)
        {
            foreach (var seg in lineSegs)
            {
                if (!string.IsNullOrEmpty(seg.Text))
                    sb.Append(seg.Text);
            }
            sb.Append(' ');
        }

        return sb.ToString().Trim();
    }

    private (SKTypeface Typeface, string Family) ResolveItemTypeface(TaskCaptionItem item)
    {
        // The family comes from the item, else the global caption font, else a fixed default
        // family.
        var baseFamily = _resolvedCaption.Family ?? "Pretendard";
        var family = item.FontFamily ?? baseFamily;

        var typeface = GetOrCreateTypeface(family, item.IsBold, item.IsItalic);
        return (typeface, family);
    }

    /// <summary>
    /// On a cache miss, the style is disposed right after resolving, while the typeface is kept and
    /// owned by the cache.
    /// </summary>
    private SKTypeface GetOrCreateTypeface(string family, bool bold, bool italic)
    {
        var key = (family, bold, italic);
        if (_typefaceCache.TryGetValue(key, out var cached))
            return cached;

        using var style = MapItemStyle(bold, italic);
        var typeface = GanttFonts.Resolve(family, style);
        _typefaceCache[key] = typeface;
        return typeface;
    }

    /// <summary>
    /// Works in two passes: first it measures the whole line to place its start, then it draws
    /// segments left to right, each fitted to the width that remains.
    /// </summary>
    private void DrawRichSegments(
        SKCanvas canvas,
        ResolvedCaptionItem caption,
        TaskCaptionHorizontalAlignment hAlign,
        float zoneLeft,
        float zoneRight,
        float zoneWidth,
        float currentY,
        float lineHeight,
        CaptionOverflowMode overflowMode)
    {
        var segments = caption.Segments!;

        float totalWidth = 0;
        var firstSegForMeasure = true;
        foreach (var seg in segments)
        {
            if (string.IsNullOrEmpty(seg.Text))
                continue;

            var segTypeface = ConfigurePaintForSegment(seg, caption);
            // The first segment is measured with the prefix run, because the prefix sits at the
            // start of its text.
            totalWidth += firstSegForMeasure
                ? MeasureRuns(seg.Text, segTypeface, caption.PrefixRun)
                : _captionPaint.MeasureText(seg.Text);
            firstSegForMeasure = false;
        }

        if (totalWidth <= 0)
            return;

        // The width used for alignment is capped at the zone width, so an overflowing line starts
        // at zoneLeft under Right alignment and is held inside the zone under Center.
        var drawX = hAlign switch
        {
            TaskCaptionHorizontalAlignment.Center => zoneLeft + (zoneWidth - Math.Min(totalWidth, zoneWidth)) / 2f,
            TaskCaptionHorizontalAlignment.Right => zoneRight - Math.Min(totalWidth, zoneWidth),
            _ => zoneLeft
        };

        var remaining = zoneWidth;
        var isFirst = true;
        foreach (var seg in segments)
        {
            if (string.IsNullOrEmpty(seg.Text) || remaining <= 0)
                continue;

            var segTypeface = ConfigurePaintForSegment(seg, caption);
            var segPrefixRun = isFirst ? caption.PrefixRun : CaptionPrefixRun.None;
            isFirst = false;
            // Each segment is fitted to the remaining width; an empty result means nothing more
            // fits, so drawing stops.
            var fitted = FitRuns(seg.Text, remaining, overflowMode, segTypeface, segPrefixRun);
            if (string.IsNullOrEmpty(fitted))
                break;

            var metrics = _captionPaint.FontMetrics;
            var baseline = CenteredBaseline(currentY + lineHeight / 2f, metrics.Ascent, metrics.Descent);
            DrawRuns(canvas, fitted, drawX, baseline, segTypeface, segPrefixRun);

            // Advances by the width actually drawn, including any prefix run.
            var segWidth = MeasureRuns(fitted, segTypeface, segPrefixRun);
            drawX += segWidth;
            remaining -= segWidth;
        }
    }

    // 접두 폴백 런 헬퍼(CaptionPrefixRun). 접두는 본문에서 분리된 단일 폴백 런 계약을 따른다.
    private static bool HasPrefixRun(string? text, in CaptionPrefixRun run)
    {
        // The split applies only when a fallback exists and the text is at least as long as the
        // prefix; otherwise the whole text uses the body typeface.
        return run.HasFallback && text is not null && text.Length >= run.Length;
    }

    /// <summary>
    /// Swaps in the fallback typeface only for this measurement and restores the body typeface,
    /// which callers expect to stay set.
    /// </summary>
    private float MeasurePrefixRun(string prefix, SKTypeface bodyTypeface, SKTypeface prefixTypeface)
    {
        // 접두 런 폭은 폴백 typeface로만 측정한다(본문/정상 폰트와 합산하지 않음).
        _captionPaint.Typeface = prefixTypeface;
        var width = _captionPaint.MeasureText(prefix);
        _captionPaint.Typeface = bodyTypeface;
        return width;
    }

    private string FitRuns(
        string text,
        float availableWidth,
        CaptionOverflowMode mode,
        SKTypeface bodyTypeface,
        in CaptionPrefixRun run)
    {
        if (!HasPrefixRun(text, run))
            return FitTextToWidth(text, availableWidth, _captionPaint, mode);

        var prefix = text.Substring(0, run.Length);
        var prefixWidth = MeasurePrefixRun(prefix, bodyTypeface, run.Typeface);
        // The prefix is never shortened; if it alone is too wide, nothing is drawn.
        if (prefixWidth > availableWidth)
            return string.Empty;

        // The body gets what the prefix leaves: 100px available minus a 20px prefix leaves 80px.
        var fittedBody = FitTextToWidth(
            text[run.Length..], availableWidth - prefixWidth, _captionPaint, mode);
        return prefix + fittedBody;
    }

    private float MeasureRuns(string text, SKTypeface bodyTypeface, in CaptionPrefixRun run)
    {
        if (!HasPrefixRun(text, run))
            return _captionPaint.MeasureText(text);

        var prefix = text.Substring(0, run.Length);
        return MeasurePrefixRun(prefix, bodyTypeface, run.Typeface)
            + _captionPaint.MeasureText(text[run.Length..]);
    }

    /// <summary>
    /// Draws the prefix in the fallback typeface, then the body offset by the prefix width, and
    /// leaves the body typeface on the paint.
    /// </summary>
    private void DrawRuns(
        SKCanvas canvas, string text, float x, float baseline,
        SKTypeface bodyTypeface, in CaptionPrefixRun run)
    {
        if (!HasPrefixRun(text, run))
        {
            canvas.DrawText(text, x, baseline, _captionPaint);
            return;
        }

        var prefix = text.Substring(0, run.Length);
        _captionPaint.Typeface = run.Typeface;
        canvas.DrawText(prefix, x, baseline, _captionPaint);

        var prefixWidth = _captionPaint.MeasureText(prefix);
        _captionPaint.Typeface = bodyTypeface;
        canvas.DrawText(text[run.Length..], x + prefixWidth, baseline, _captionPaint);
    }

    /// <summary>
    /// Segment bold and italic pick the typeface. Size and color fall back to the item's when a
    /// segment has none, and an unparsable segment color also falls back.
    /// </summary>
    private SKTypeface ConfigurePaintForSegment(RichTextSegment seg, ResolvedCaptionItem caption)
    {
        var bold = seg.IsBold;
        var italic = seg.IsItalic;

        var typeface = GetOrCreateTypeface(caption.FontFamily, bold, italic);
        _captionPaint.Typeface = typeface;
        _captionPaint.TextSize = seg.FontSize ?? caption.FontSize;
        _captionPaint.Color = seg.ColorHex is not null
            ? TryParseHexColor(seg.ColorHex, caption.Color)
            : caption.Color;

        return typeface;
    }

    /// <summary>
    /// Bold maps to the Bold weight; otherwise the global weight is used, or Medium if none. Italic
    /// applies if either the item or the global font is italic.
    /// </summary>
    private SKFontStyle MapItemStyle(bool bold, bool italic)
    {
        var weight = bold ? SKFontStyleWeight.Bold : (_resolvedCaption.Weight ?? SKFontStyleWeight.Medium);
        var slant = italic || _resolvedCaption.Italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright;
        return new SKFontStyle(weight, SKFontStyleWidth.Normal, slant);
    }

    /// <summary>
    /// Disposes every cached typeface, then preloads one for each shared-settings item; typefaces
    /// for override items load lazily.
    /// </summary>
    private void RebuildTypefaceCache()
    {
        foreach (var tf in _typefaceCache.Values)
            tf.Dispose();
        _typefaceCache.Clear();

        foreach (var item in _captionSettings.Items)
        {
            var family = item.FontFamily ?? _resolvedCaption.Family ?? "Pretendard";
            GetOrCreateTypeface(family, item.IsBold, item.IsItalic);
        }
    }

    /// <summary>
    /// Resolves the display string for a single caption item.
    /// </summary>
    internal static string ResolveCaption(GanttTask task, TaskCaptionItem captionItem)
    {
        // Template mode uses the format template. Otherwise the prefix and suffix are added only
        // when the value is non-empty, so a missing value leaves no stray prefix or suffix.
        if (captionItem.IsTemplateMode)
            return TaskTooltipContentService.ResolveFormatTemplate(task, captionItem.FormatTemplate);

        var value = TaskTooltipContentService.ResolveCaptionValue(task, captionItem.Source);
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        return captionItem.Prefix + value + captionItem.Suffix;
    }

    /// <summary>
    /// Skia ascent is negative and descent is positive; a center of 50 with ascent −10 and descent
    /// 3 gives 50 − (−7 / 2) = 53.5.
    /// </summary>
    internal static float CenteredBaseline(float lineCenterY, float ascent, float descent)
        => lineCenterY - (ascent + descent) / 2f;

    /// <summary>
    /// Line height is approximated by font size; a rich line takes the largest segment size.
    /// </summary>
    internal static float GetLineHeight(ResolvedCaptionItem item)
    {
        if (item.Segments is not { Count: > 0 })
            return item.FontSize;

        var maxSize = item.FontSize;
        foreach (var seg in item.Segments)
        {
            if (seg.FontSize.HasValue && seg.FontSize.Value > maxSize)
                maxSize = seg.FontSize.Value;
        }

        return maxSize;
    }

    /// <summary>
    /// Drops trailing empty lines but always keeps at least one.
    /// </summary>
    internal static int SignificantLineCount(string[] lines)
    {
        var count = lines.Length;
        while (count > 1 && lines[count - 1].Length == 0)
            count--;
        return count;
    }

    /// <summary>
    /// Computes the single widest unblocked gap within [left, right],
    /// given a sorted list of blocked ranges. Used for 단일 구간 (하이브리드) 클리핑.
    /// </summary>
    internal static (float Left, float Right) ComputeAvailableRange(
        float left, float right,
        List<(float Left, float Right)> blockedRanges)
    {
        if (blockedRanges.Count == 0)
            return (left, right);

        // A fully blocked range keeps the zero-width result (left, left).
        var bestLeft = left;
        var bestRight = left;
        var bestGap = 0f;
        var cursor = left;

        // Scans the ranges in list order, so the gaps found are correct only when the ranges are
        // in ascending order.
        foreach (var (bLeft, bRight) in blockedRanges)
        {
            var clampedLeft = Math.Clamp(bLeft, left, right);
            var clampedRight = Math.Clamp(bRight, left, right);

            // A block ending at or before the cursor opens no new gap.
            if (clampedRight <= cursor)
                continue;

            if (clampedLeft > cursor)
            {
                var gap = clampedLeft - cursor;
                if (gap > bestGap)
                {
                    bestGap = gap;
                    bestLeft = cursor;
                    bestRight = clampedLeft;
                }
            }

            // Taking the max lets overlapping or nested blocks merge.
            cursor = Math.Max(cursor, clampedRight);
        }

        // The trailing gap is checked last; for 0–100 with blocks 10–20 and 50–60, the gaps are
        // 10, 30 and 40 wide, so 60–100 wins.
        if (cursor < right)
        {
            var gap = right - cursor;
            if (gap > bestGap)
            {
                bestLeft = cursor;
                bestRight = right;
            }
        }

        return (bestLeft, bestRight);
    }

    /// <summary>
    /// 슬롯 안에서 막대 쪽 끝부터 찾은 첫 빈 구간을 반환한다.
    /// fromLeft=true  → 슬롯 시작(windowLeft)에 가장 가까운 빈 구간(슬롯 왼쪽에 가장 인접한 빈 칸).
    /// fromLeft=false → 슬롯 끝(windowRight)에 가장 가까운 빈 구간(슬롯 오른쪽에 가장 인접한 빈 칸).
    /// </summary>
    internal static (float Left, float Right) FindNearestGapToAnchor(
        float windowLeft,
        float windowRight,
        List<(float Left, float Right)> blocked,
        bool fromLeft)
    {
        // An empty or inverted window yields a zero-width slot.
        if (windowRight <= windowLeft)
            return (windowLeft, windowLeft);

        if (fromLeft)
        {
            var cursor = windowLeft;
            foreach (var (bl, br) in blocked)
            {
                if (br <= cursor)
                    continue;
                if (bl >= windowRight)
                    break;
                // Returns the first gap reached from the window's left end; for window 0–200 with
                // block 30–50, that is 0–30.
                if (bl > cursor)
                    return (cursor, Math.Min(bl, windowRight));
                cursor = br;
                // If the blocks cover the window through its right end, the result is zero-width.
                if (cursor >= windowRight)
                    return (windowRight, windowRight);
            }

            // No block intervened, so the free space runs from the cursor to the window's end.
            return (cursor, windowRight);
        }
        else
        {
            var cursor = windowRight;
            for (var i = blocked.Count - 1; i >= 0; i--)
            {
                var (bl, br) = blocked[i];
                if (bl >= cursor)
                    continue;
                if (br <= windowLeft)
                    break;
                // Mirror of the forward scan, walking the blocks from the end of the list toward
                // the window's right end.
                if (br < cursor)
                    return (Math.Max(br, windowLeft), cursor);
                cursor = bl;
                if (cursor <= windowLeft)
                    return (windowLeft, windowLeft);
            }

            return (windowLeft, cursor);
        }
    }

    /// <summary>
    /// Returns the text unchanged if it fits, or in Clip mode so the canvas clip cuts it. Otherwise
    /// it binary-searches for the longest leading substring that still fits with "..." appended.
    /// </summary>
    internal static string FitTextToWidth(
        string text,
        float availableWidth,
        SKPaint paint,
        CaptionOverflowMode mode = CaptionOverflowMode.Ellipsis)
    {
        if (availableWidth <= 0) return string.Empty;
        if (paint.MeasureText(text) <= availableWidth) return text;

        // Clip mode: return text as-is for SKCanvas auto-clip
        if (mode == CaptionOverflowMode.Clip)
            return text;

        const string ellipsis = "...";
        var ellipsisWidth = paint.MeasureText(ellipsis);
        if (ellipsisWidth > availableWidth) return string.Empty;

        var lo = 0;
        var hi = text.Length;
        while (lo < hi)
        {
            // Rounding mid up guarantees progress when lo = hi − 1, because lo = mid then always
            // moves forward.
            var mid = (lo + hi + 1) / 2;
            var candidate = text[..mid] + ellipsis;
            if (paint.MeasureText(candidate) <= availableWidth)
                lo = mid;
            else
                hi = mid - 1;
        }

        // When no character fits beside the ellipsis, the ellipsis alone is returned.
        return lo > 0 ? text[..lo] + ellipsis : ellipsis;
    }

    internal static SKColor TryParseHexColor(string? hex, SKColor fallback)
    {
        // Blank input and unparsable hex both return the given fallback color.
        if (string.IsNullOrWhiteSpace(hex)) return fallback;
        return SKColor.TryParse(hex, out var color) ? color : fallback;
    }

    /// <summary>
    /// Releases the paint, the prefix fallback resolver and every cached typeface.
    /// </summary>
    public void Dispose()
    {
        _captionPaint.Dispose();
        _prefixFallback.Dispose();
        foreach (var tf in _typefaceCache.Values)
            tf.Dispose();
        _typefaceCache.Clear();
    }

    /// <summary>
    /// One drawable caption line: plain Text, or rich Segments with empty Text, plus resolved font,
    /// color, alignment and order.
    /// </summary>
    internal readonly record struct ResolvedCaptionItem(
        string Text,
        List<RichTextSegment>? Segments,
        TaskCaptionHorizontalAlignment HorizontalAlignment,
        TaskCaptionVerticalAlignment VerticalAlignment,
        SKTypeface Typeface,
        string FontFamily,
        float FontSize,
        SKColor Color,
        bool BaseBold,
        bool BaseItalic,
        int Order,
        // 본문 typeface로 그릴 수 없는 문자(이모지·기호)용 접두 폴백 런.
        // 본문에 합성하지 않으며 HasFallback=false면 전체 본문 typeface 경로 유지.
        CaptionPrefixRun PrefixRun = default);
}
