/*
 * Draws the tasks held by an UnassignedTaskParking in an auxiliary chart area, and answers hit
 * tests, tooltips and bar rectangles for them, in one of three layouts chosen by ListMode and
 * SingleRowMode. ListMode takes precedence: it draws a header band above 40-pixel text rows, each
 * with a left accent. Otherwise bars are placed on the shared timeline from syncState.Scale,
 * either as one 52-pixel row per task or with all tasks centred in one band. Rendering, content
 * height, hit testing, tooltips and bar rectangles all index the same Parked list with the same
 * row arithmetic, so their geometry must change together. Single-row rendering records the
 * viewport height that later single-row hit tests and tooltips reuse, and paints and any owned
 * typefaces are released in Dispose.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Services;
using SyncGantt.Utils;

namespace SyncGantt.Components;

/// <summary>미배정 작업 영역 렌더러.</summary>
public sealed class UnassignedTasksRenderer : IAuxChartRenderer, IDisposable, IAuxThemeClient
{
    /// <summary>
    /// Height of each per-task row in the default layout; the bar is centred in it, leaving (52 −
    /// 26) / 2 = 13 pixels above and below.
    /// </summary>
    private const int RowHeight = 52;
    /// <summary>
    /// Both timeline layouts size every bar and milestone from this height, through ComputeBarRect
    /// and ToVisualRect.
    /// </summary>
    internal const int BarHeight = 26; // WorkingBackgroundRenderer 에서 사용

    private const float BarCornerRadius = 4f;
    /// <summary>
    /// Floor for bar width, so a task whose end maps to the same pixel as its start, or earlier,
    /// still draws 3 pixels wide.
    /// </summary>
    private const float MinBarWidth = 3f;
    /// <summary>미배정 행 높이(상수).</summary>
    public const int RowHeightConst = 52;

    // List mode geometry
    private const int ListRowHeight = 40;
    /// <summary>
    /// Rows start below a 30-pixel header and text begins 14 pixels from the left edge. The accent
    /// marker starts 6 pixels in, so its 4-pixel bar leaves a gap before the text, and the 8-pixel
    /// diamond ends exactly at the text inset (6 + 8 = 14).
    /// </summary>
    private const int ListHeaderHeight = 30;
    private const float ListAccentWidth = 4f;
    private const float ListMilestoneSize = 8f;
    private const float ListTextInsetX = 14f;
    private const float ListRowPaddingX = 6f;
    /// <summary>
    /// The renderer re-reads Parked on each call, so the list order is the row order and, in
    /// single-row mode, also the drawing order.
    /// </summary>
    private readonly UnassignedTaskParking _parking;

    private readonly SKPaint _placeholderPaint    = new() { Color = SKColor.Parse("#9AA0AC"), TextSize = 12, IsAntialias = true, TextAlign = SKTextAlign.Center };
    /// <summary>배경색 페인트 (ApplyTheme 반영)</summary>
    private readonly SKPaint _backgroundPaint     = new() { Color = SKColor.Parse("#FBFAFF"), Style = SKPaintStyle.Fill };
    private readonly SKPaint _rowSeparatorPaint   = new() { Color = SKColor.Parse("#F2F4F7"), Style = SKPaintStyle.Stroke, StrokeWidth = 0.5f };
    private readonly SKPaint _selectionRowPaint   = new() { Color = SelectionRowTint.SolveOverWhite(SKColor.Parse("#EEF3FF"), 120), Style = SKPaintStyle.Fill };
    /// <summary>선택 행 외곽선. 캐시만 보관, 매 프레임 생성하지 않는다.</summary>
    private readonly SKPaint _selectionBorderPaint = TaskSelectionBorderPainter.CreatePaint();
    private readonly SKPaint _listNamePaint       = new() { Color = SKColor.Parse("#1A1D23"), TextSize = 12f, IsAntialias = true, TextAlign = SKTextAlign.Left };
    private readonly SKPaint _listSubTextPaint    = new() { Color = SKColor.Parse("#5B6270"), TextSize = 9f, IsAntialias = true, TextAlign = SKTextAlign.Left };
    private readonly SKPaint _listAccentPaint     = new() { Style = SKPaintStyle.Fill, IsAntialias = true };
    private readonly SKPaint _listHeaderPaint     = new() { Color = SKColor.Parse("#1A1D23"), TextSize = 11f, IsAntialias = true, TextAlign = SKTextAlign.Left };
    /// <summary>
    /// Viewport height from the last single-row render, starting at one row height; the y-only hit
    /// test and the single-row tooltip use it because they receive no viewport of their own.
    /// </summary>
    private float _lastSingleRowViewportHeight = UnassignedTasksRenderer.RowHeight;
    private readonly TaskBarPainter _taskBarPainter;
    private readonly TaskCaptionRenderer _taskCaptionRenderer;
    /// <summary>
    /// Typefaces held through SwapOwnedTypeface when fonts are customised; Dispose releases any
    /// that are set.
    /// </summary>
    private SKTypeface? _ownedPlaceholderTypeface;
    private SKTypeface? _ownedListNameTypeface;
    private SKTypeface? _ownedListSubTypeface;
    private SKTypeface? _ownedListHeaderTypeface;
    private bool _disposed;

    public TaskCaptionSettings TaskCaptionSettings
    {
        get => _taskCaptionRenderer.Settings;
        set => _taskCaptionRenderer.Settings = value;
    }

    /// <summary>
    /// When set, FormatTooltip uses the text it returns instead of the built-in name and date
    /// range.
    /// </summary>
    public Func<GanttTask, string>? TooltipContentResolver { get; set; }

    public TaskBarStyle TaskBarStyle
    {
        get => _taskBarPainter.Style;
        set => _taskBarPainter.Style = value;
    }

    public ProgressBarLayout ProgressBarLayout
    {
        get => _taskBarPainter.ProgressBarLayout;
        set => _taskBarPainter.ProgressBarLayout = value;
    }

    /// <summary>선택된 작업 ID (행 하이라이트용). 스냅샷 소유.</summary>
    public int? SelectedTaskId { get; set; }

    /// <summary>
    /// 단일 공유 행 밴드 모드. false(기본 동작)이면 항목마다 별도 52px 행.
    /// true이면 Gantt 밴드에서 연속 시간축 픽셀로 모든 작업을 <strong>한 줄</strong>로 그린다.
    /// </summary>
    public bool SingleRowMode { get; set; }

    /// <summary>
    /// 세로 스크롤, 왼쪽 수직 강조 막대, 굵은/보조 2줄 텍스트가 있는 분리형 시간축 목록 레이아웃을 사용한다.
    /// 목록 높이 = ListHeaderHeight(30) + n × ListRowHeight(40).
    /// </summary>
    public bool ListMode { get; set; }

    /// <summary>
    /// Setting null falls back to AuxGanttMessageSettings.Default, so _messages is never null when
    /// the placeholder and header text are read.
    /// </summary>
    public AuxGanttMessageSettings Messages
    {
        get => _messages;
        set => _messages = value ?? AuxGanttMessageSettings.Default;
    }

    private AuxGanttMessageSettings _messages = AuxGanttMessageSettings.Default;

    /// <summary>폰트 설정을 적용한다.</summary>
    internal void ApplyFontSettings(GanttFontSettings settings)
    {
        // The auxiliary-label font is resolved once, and the body, small and header roles for each
        // paint are derived from it.
        ResolvedFontStyle ui = GanttFontResolver.Resolve(settings, GanttFontScope.AuxLabel);
        // 기본 폰트가 아니거나 소유 타입페이스를 보유한 경우 페인트 갱신
        if (!ui.IsBuiltInDefault || _ownedPlaceholderTypeface != null)
        {
            ResolvedFontStyle s = GanttTypography.WithRole(ui, GanttTypographyRole.Body);
            _placeholderPaint.SwapOwnedTypeface(ref _ownedPlaceholderTypeface, in s);
            _placeholderPaint.TextSize = s.Size;
            // Without a resolved font colour, the placeholder resets to its initial colour rather
            // than keeping a previous custom one.
            _placeholderPaint.Color = ui.Color ?? SKColor.Parse("#9AA0AC");
        }

        // The condition checks only _ownedListNameTypeface, yet the block also swaps the sub-text
        // and header typefaces, so these three paints are updated as a group.
        if (!ui.IsBuiltInDefault || _ownedListNameTypeface != null)
        {
            ResolvedFontStyle s = GanttTypography.WithRole(ui, GanttTypographyRole.Body);
            _listNamePaint.SwapOwnedTypeface(ref _ownedListNameTypeface, in s);
            _listNamePaint.TextSize = s.Size;
            // The list name keeps its theme colour unless the font settings carry a colour of
            // their own.
            if (ui.Color.HasValue)
                _listNamePaint.Color = ui.Color.Value;

            ResolvedFontStyle smallStyle = GanttTypography.WithRole(ui, GanttTypographyRole.Small);
            _listSubTextPaint.SwapOwnedTypeface(ref _ownedListSubTypeface, in smallStyle);
            _listSubTextPaint.TextSize = smallStyle.Size;

            ResolvedFontStyle headerStyle = GanttTypography.WithRole(ui, GanttTypographyRole.Header);
            _listHeaderPaint.SwapOwnedTypeface(ref _ownedListHeaderTypeface, in headerStyle);
            _listHeaderPaint.TextSize = headerStyle.Size;
            if (ui.Color.HasValue)
                _listHeaderPaint.Color = ui.Color.Value;
        }

        // Caption text drawn on the bars follows the same font settings through the caption
        // renderer.
        _taskCaptionRenderer.ApplyFontSettings(settings);
    }

    /// <summary>
    /// Recolours the background, separators and list text, while the selection and placeholder
    /// paints keep their own colours. A later ApplyFontSettings with a font colour overrides the
    /// list name and header colours set here, and the reverse holds too, so the last call wins.
    /// </summary>
    void IAuxThemeClient.ApplyTheme(ChartColorTheme theme)
    {
        _backgroundPaint.Color       = theme.UnassignedTint;
        _rowSeparatorPaint.Color     = theme.HeaderGridColor;
        _listNamePaint.Color         = theme.Text;
        _listSubTextPaint.Color      = theme.TextMuted;
        _listHeaderPaint.Color       = theme.Text;
    }

    /// <summary>
    /// These default typefaces are not stored in the owned fields, so Dispose does not release
    /// them.
    /// </summary>
    public UnassignedTasksRenderer(UnassignedTaskParking parking)
    {
        _parking = parking ?? throw new ArgumentNullException(nameof(parking));
        _placeholderPaint.Typeface = GanttFonts.CreateDefault();
        _listNamePaint.Typeface = GanttFonts.CreateDefault();
        _listSubTextPaint.Typeface = GanttFonts.CreateDefault();
        _listHeaderPaint.Typeface = GanttFonts.CreateSemiBold();
        _taskBarPainter = new TaskBarPainter();
        _taskCaptionRenderer = new TaskCaptionRenderer();
    }

    /// <summary>
    /// Fills the viewport, then dispatches. List mode draws even without a timeline scale, the
    /// placeholder shows when nothing is parked, and the bar layouts wait until syncState.Scale is
    /// set.
    /// </summary>
    public void Render(SKCanvas canvas, SKRect viewport, AuxChartSyncState syncState, int scrollY)
    {
        if (canvas == null) return;
        canvas.DrawRect(viewport, _backgroundPaint);
        // Gives the bar painter the area background as its contrast backdrop, so bars are judged
        // against the colour they actually sit on.
        _taskBarPainter.ContrastBackdrop = _backgroundPaint.Color;

        if (ListMode)
        {
            RenderList(canvas, viewport, scrollY);
            return;
        }

        IReadOnlyList<ParkedTask> parked = _parking.Parked;
        if (parked.Count == 0)
        {
            // An empty placeholder text skips drawing and leaves only the background.
            string placeholder = _messages.UnassignedGanttPlaceholderText;
            if (!string.IsNullOrEmpty(placeholder))
            {
                // The baseline sits 4 pixels below the vertical middle, so the text body lands
                // near the centre.
                canvas.DrawText(placeholder,
                    viewport.MidX, viewport.Top + viewport.Height / 2f + 4,
                    _placeholderPaint);
            }
            return;
        }

        // 공유 시간축 스케일 미설정 시, 먼저 설정될 때까지 작업 막대를 그리지 않는다.
        if (syncState.Scale == null) return;

        if (SingleRowMode)
        {
            RenderSingleRow(canvas, viewport, syncState);
            return;
        }

        // Row i starts at viewport.Top + i × 52 − scrollY; with scrollY = 100, row 2 starts at Top
        // + 4.
        for (int i = 0; i < parked.Count; i++)
        {
            GanttTask task = parked[i].Task;
            float rowTop = viewport.Top + i * RowHeight - scrollY;
            float rowBottom = rowTop + RowHeight;

            // Rows wholly above or below the viewport are skipped before any drawing.
            if (rowBottom < viewport.Top || rowTop > viewport.Bottom)
                continue;

            bool isSelected = SelectedTaskId == task.Id;
            canvas.DrawLine(viewport.Left, rowBottom, viewport.Right, rowBottom, _rowSeparatorPaint);

            SKRect barRect = ComputeBarRect(task, i, viewport, syncState, scrollY);
            // Bars outside the visible time range are not painted, but their row separator has
            // already been drawn.
            if (barRect.Right < viewport.Left || barRect.Left > viewport.Right) continue;

            // Milestones are painted and outlined in their diamond rect rather than the time-span
            // rect.
            SKRect drawRect = ToVisualRect(task, barRect);
            TaskBarPaintingPipeline.Paint(
                canvas,
                task,
                drawRect,
                _taskBarPainter,
                _taskCaptionRenderer,
                null,
                null,
                null,
                false,
                BarFillMode.Full);

            // The outline is drawn after the bar so that it sits on top.
            if (isSelected)
                DrawSelectionBorder(canvas, task, drawRect);
        }
    }

    /// <summary>
    /// <see cref="SingleRowMode"/>를 사용할 때의 모든 작업을 단일 행에 그린다.
    /// 각각의 정확한 시간 위치에 그려지며 겹칠 수 있다. 선택된 작업은 맨 위에 그려진다.
    /// </summary>
    private void RenderSingleRow(SKCanvas canvas, SKRect viewport, AuxChartSyncState syncState)
    {
        IReadOnlyList<ParkedTask> parked = _parking.Parked;
        // Recorded for GetTaskIdAt(y, scrollY) and GetSingleRowTooltipText, which judge hits
        // without a viewport.
        _lastSingleRowViewportHeight = viewport.Height;

        // 작업 페인터 1패스: 선택된 막대는 마지막에 그려 인접 막대 위에 올바르게 덧그린다.
        // 선택 외곽선은 별도 _selectionBorderPaint로 그린다.
        GanttTask? selectedTask = null;
        // Later parked tasks draw over earlier ones; the selected task is held back and drawn last
        // so it covers all others.
        for (int i = 0; i < parked.Count; i++)
        {
            GanttTask task = parked[i].Task;
            if (SelectedTaskId == task.Id)
            {
                selectedTask = task;
                continue;
            }
            DrawSingleRowBar(canvas, viewport, syncState, task, isSelected: false);
        }

        if (selectedTask != null)
            DrawSingleRowBar(canvas, viewport, syncState, selectedTask, isSelected: true);
    }

    private void DrawSingleRowBar(SKCanvas canvas, SKRect viewport, AuxChartSyncState syncState,
        GanttTask task, bool isSelected)
    {
        // Row index 0 and scroll 0 are passed because, in single-row mode, ComputeBarRect centres
        // the bar vertically and ignores both.
        SKRect barRect    = ComputeBarRect(task, 0, viewport, syncState, 0);
        if (barRect.Right < viewport.Left || barRect.Left > viewport.Right) return;
        SKRect drawRect   = ToVisualRect(task, barRect);
        TaskBarPaintingPipeline.Paint(
            canvas,
            task,
            drawRect,
            _taskBarPainter,
            _taskCaptionRenderer,
            null,
            null,
            null,
            false,
            BarFillMode.Full);

        if (isSelected)
            DrawSelectionBorder(canvas, task, drawRect);
    }

    /// <summary>ListMode 렌더를 분리하여 RenderSingleRow 와 섞이지 않게 한다.</summary>
    private void RenderList(SKCanvas canvas, SKRect viewport, int scrollY)
    {
        IReadOnlyList<ParkedTask> parked = _parking.Parked;
        // Rows start under the header band; scrolling moves the rows but not the header.
        float headerBottom = viewport.Top + ListHeaderHeight;

        for (int i = 0; i < parked.Count; i++)
        {
            GanttTask task = parked[i].Task;
            // Row i starts at Top + 30 + i × 40 − scrollY. With scrollY = 50, row 1 starts at Top
            // + 20, so its upper part lies behind the header.
            float rowTop = headerBottom + i * ListRowHeight - scrollY;
            float rowBottom = rowTop + ListRowHeight;
            // Rows ending above the header line are skipped; partly covered rows are drawn and
            // later hidden by the header.
            if (rowBottom < headerBottom || rowTop > viewport.Bottom) continue;

            bool isSelected = SelectedTaskId == task.Id;
            if (isSelected)
                canvas.DrawRect(new SKRect(viewport.Left, rowTop, viewport.Right, rowBottom), _selectionRowPaint);
            // The last row gets no separator beneath it.
            if (i < parked.Count - 1)
                canvas.DrawLine(viewport.Left, rowBottom, viewport.Right, rowBottom, _rowSeparatorPaint);

            DrawListRow(canvas, viewport, task, rowTop);
        }

        // With nothing parked, the placeholder sits 20 pixels below the header in the small
        // sub-text paint.
        if (parked.Count == 0)
        {
            string placeholder = _messages.UnassignedGanttPlaceholderText;
            if (!string.IsNullOrEmpty(placeholder))
            {
                canvas.DrawText(placeholder,
                    viewport.Left + ListTextInsetX,
                    headerBottom + 20,
                    _listSubTextPaint);
            }
        }

        // The header is drawn last so it paints over rows scrolled up under it; the parked count
        // feeds the header text.
        DrawListHeader(canvas, viewport, parked.Count);
    }

    /// <summary>
    /// ListMode 상단 헤더 밴드. 행을 그린 뒤 맨 위에 덧그린다.
    /// </summary>
    private void DrawListHeader(SKCanvas canvas, SKRect viewport, int count)
    {
        SKRect headerRect = new(viewport.Left, viewport.Top,
            viewport.Right, viewport.Top + ListHeaderHeight);

        // This fill hides any row content drawn beneath the band.
        canvas.DrawRect(headerRect, _backgroundPaint);
        canvas.DrawLine(headerRect.Left, headerRect.Bottom,
            headerRect.Right, headerRect.Bottom, _rowSeparatorPaint);

        float left = viewport.Left + ListTextInsetX;
        float right = viewport.Right - ListRowPaddingX;
        // A viewport narrower than the insets skips the text but keeps the band and its separator.
        if (right <= left) return;

        string header = GanttText.NormalizeSingleLine(_messages.GetUnassignedHeaderText(count));
        using ClipScope _ = new(canvas, new SKRect(left, headerRect.Top, right, headerRect.Bottom));
        // Adding a third of the text size to the middle line lowers the baseline so the text
        // roughly centres; at size 11 that offset is about 3.7 pixels.
        float baseline = headerRect.MidY + _listHeaderPaint.TextSize / 3f;
        canvas.DrawText(header, left, baseline, _listHeaderPaint);
    }

    /// <summary>ListMode에서 좌측 2차 분류 강조 막대 + 굵은/보조 텍스트를 함께 그린다.</summary>
    private void DrawListRow(SKCanvas canvas, SKRect viewport, GanttTask task, float rowTop)
    {
        // 좌측 2차 분류 강조 막대 (마일스톤은 마름모)
        if (task.IsMilestoneEffective)
        {
            // Milestones get a diamond 8 pixels across, centred 10 pixels from the left edge (6 +
            // 4) and on the row's vertical middle.
            _listAccentPaint.Color = TaskBarPaintingPipeline.ResolveMilestoneColor(task, null);
            float markerRadius = ListMilestoneSize / 2f;
            float markerCenterX = viewport.Left + ListRowPaddingX + markerRadius;
            float markerCenterY = rowTop + ListRowHeight / 2f;
            SKRect markerRect = new(
                markerCenterX - markerRadius, markerCenterY - markerRadius,
                markerCenterX + markerRadius, markerCenterY + markerRadius);
            canvas.DrawPath(TaskBarShapeHelper.CreateDiamondPath(markerRect), _listAccentPaint);
        }
        else
        {
            // Other tasks use their own bar colour or, without one, the accent of the light preset
            // for their derived state.
            TaskBarStateStyle sk = TaskBarStatePresets.Light[
                TaskBarStatePresets.DeriveState(task)];
            _listAccentPaint.Color = task.BarColor ?? sk.Accent;
            // The accent bar leaves 8 pixels above and below, making it 24 pixels tall in a
            // 40-pixel row, and its corner radius of half the width fully rounds the ends.
            SKRect accentRect = new(
                viewport.Left + ListRowPaddingX, rowTop + 8f,
                viewport.Left + ListRowPaddingX + ListAccentWidth, rowTop + ListRowHeight - 8f);
            canvas.DrawRoundRect(accentRect, ListAccentWidth / 2f, ListAccentWidth / 2f, _listAccentPaint);
        }

        float left = viewport.Left + ListTextInsetX;
        float right = viewport.Right - ListRowPaddingX;
        // A viewport narrower than the insets draws only the accent, not the text.
        if (right <= left) return;

        using ClipScope _ = new(canvas, new SKRect(left, rowTop, right, rowTop + ListRowHeight));
        // Baselines at 17 and 31 from the row top stack the name over the date line within the
        // 40-pixel row; a null name draws as empty.
        canvas.DrawText(GanttText.NormalizeSingleLine(task.Name ?? string.Empty), left, rowTop + 17f, _listNamePaint);
        canvas.DrawText(FormatListDateRange(task), left, rowTop + 31f, _listSubTextPaint);
    }

    /// <summary>
    /// Milestones show only their start; other tasks show start and end as month-day with 24-hour
    /// time and no year.
    /// </summary>
    private static string FormatListDateRange(GanttTask task)
    {
        if (!task.IsMilestoneEffective)
        {
            return $"{task.StartDate:MM-dd HH:mm} ~ {task.EndDate:MM-dd HH:mm}";
        }

        return $"{task.StartDate:MM-dd HH:mm}";
    }

    /// <summary>선택된 막대 주변에 외곽선을 그린다. 캐시된 페인트를 재사용한다.</summary>
    private void DrawSelectionBorder(SKCanvas canvas, GanttTask task, SKRect taskRect)
    {
        TaskSelectionBorderPainter.Draw(canvas, task, taskRect, _selectionBorderPaint, _taskBarPainter.Style);
    }

    private SKRect ComputeBarRect(
        GanttTask task, int rowIndex, SKRect viewport,
        AuxChartSyncState syncState, int scrollY)
    {
        // Single-row bars are centred in the whole viewport; otherwise the bar sits in row
        // rowIndex, 13 pixels below the row's scrolled top.
        float barY = SingleRowMode
            ? viewport.Top + (viewport.Height - BarHeight) / 2f
            : viewport.Top + rowIndex * RowHeight - scrollY + (RowHeight - BarHeight) / 2f;

        // Callers check Scale for null before reaching here, so this method assumes it is set.
        ITimelineScale scale = syncState.Scale!;
        double pixelsPerUnit = AuxChartProjection.GetPixelsPerUnit(syncState);

        float barX = scale.DateToPixel(task.StartDate, viewport.Left, pixelsPerUnit, syncState.ScrollX);
        // Width is the end pixel minus the start pixel, floored at MinBarWidth; for example, a
        // span from 100 to 101 gives 3 pixels.
        float barW = Math.Max(scale.DateToPixel(task.EndDate, viewport.Left, pixelsPerUnit, syncState.ScrollX) - barX, MinBarWidth);

        return new SKRect(barX, barY, barX + barW, barY + BarHeight);
    }

    /// <summary>
    /// 마일스톤은 마름모 치수,
    /// 일반 작업은 평면 직사각형 치수를 돌려준다.
    /// </summary>
    private static SKRect ToVisualRect(GanttTask task, SKRect flatRect)
    {
        // The milestone rect is built from the bar's top-left corner, BarHeight and the shared
        // diamond size, so its extent need not match the task's time span.
        if (!task.IsMilestoneEffective) return flatRect;
        return TaskBarShapeHelper.GetMilestoneRect(flatRect.Left, flatRect.Top, BarHeight, GanttConstants.MilestoneDiamondSize);
    }

    /// <inheritdoc />
    public int GetContentHeight(AuxChartSyncState syncState)
    {
        // ListMode: 헤더 + 행 개수 × ListRowHeight
        if (ListMode) return ListHeaderHeight + _parking.Parked.Count * ListRowHeight;
        // Single-row mode reports 0. The per-row layout reports at least one 52-pixel row even
        // when empty, so 0 tasks give 52 and 3 tasks give 156; list mode with 3 tasks gives 30 +
        // 120 = 150.
        return SingleRowMode ? 0 : Math.Max(RowHeight, _parking.Parked.Count * RowHeight);
    }

    /// <summary>X+Y 히트 테스트. 단일 행 모드에서는 선택된 작업을 우선한다.</summary>
    public int? GetTaskIdAt(int x, int y, SKRect viewport, AuxChartSyncState syncState, int scrollY)
    {
        // List mode and the per-row layout resolve a task by y alone; only single-row mode needs x
        // to separate overlapping bars.
        if (ListMode || !SingleRowMode)
            return GetTaskIdAt(y, scrollY);

        IReadOnlyList<ParkedTask> parked = _parking.Parked;
        if (parked.Count == 0 || syncState?.Scale == null)
            return null;

        // The selected task is tested first because it is drawn on top.
        if (SelectedTaskId is int selected)
        {
            GanttTask? selectedTask = FindParkedTask(selected);
            if (selectedTask != null && HitsVisualRect(selectedTask, x, y, viewport, syncState))
                return selected;
        }

        // The rest are tested from last to first, matching the drawing order in which later tasks
        // cover earlier ones.
        for (int i = parked.Count - 1; i >= 0; i--)
        {
            GanttTask task = parked[i].Task;
            if (SelectedTaskId is int sel && task.Id == sel)
                continue;
            if (HitsVisualRect(task, x, y, viewport, syncState))
                return task.Id;
        }

        return null;
    }

    public int? GetTaskIdAt(int y, int scrollY)
    {
        IReadOnlyList<ParkedTask> parked = _parking.Parked;
        if (parked.Count == 0) return null;

        if (ListMode)
        {
            // y is measured from the viewport top, so positions inside the 30-pixel header hit
            // nothing.
            if (y < ListHeaderHeight) return null;
            // For example, y = 95 with scrollY = 0 gives (95 − 30) / 40 = 1, the second task.
            int rowIndex = (y - ListHeaderHeight + scrollY) / ListRowHeight;
            if (rowIndex < 0 || rowIndex >= parked.Count) return null;
            return parked[rowIndex].Task.Id;
        }

        if (SingleRowMode)
        {
            // 단일 행에서 겹침 구분 불가 → 행 높이 범위 내이면 선택된 작업을, 선택이 없으면
            // 맨 위에 그려진 표시 작업(마지막 파킹 작업, 시각적으로 맨 위)을 대상으로 삼는다.
            // 특정 작업을 의도적으로 잡으려면 SelectedTaskId를 먼저 설정할 것.
            if (y < 0 || y >= _lastSingleRowViewportHeight) return null;
            // A selected id that is no longer parked is ignored, and the last parked task answers
            // instead.
            if (SelectedTaskId is int sel && _parking.Contains(sel))
                return sel;
            return parked[parked.Count - 1].Task.Id;
        }

        // For example, y = 60 with scrollY = 50 gives 110 / 52 = 2, the third task.
        int rowIndex2 = (y + scrollY) / RowHeight;
        if (rowIndex2 < 0 || rowIndex2 >= parked.Count) return null;
        return parked[rowIndex2].Task.Id;
    }

    private bool HitsVisualRect(GanttTask task, int x, int y, SKRect viewport, AuxChartSyncState syncState)
    {
        // This uses the single-row placement; both callers run only in single-row mode.
        SKRect barRect = ComputeBarRect(task, 0, viewport, syncState, 0);
        SKRect visualRect = ToVisualRect(task, barRect);
        return visualRect.Contains(x, y);
    }

    private GanttTask? FindParkedTask(int taskId)
    {
        IReadOnlyList<ParkedTask> parked = _parking.Parked;
        for (int i = 0; i < parked.Count; i++)
        {
            if (parked[i].Task.Id == taskId)
                return parked[i].Task;
        }
        return null;
    }

    /// <summary>
    /// 지정된 주차 작업의 바 클라이언트 사각형을 보고한다. 해당 작업이 없으면 false.
    /// ListMode에서는 행 사각형을 돌려준다.
    /// </summary>
    public bool TryGetTaskBarClientRect(
        int taskId,
        SKRect viewport,
        AuxChartSyncState syncState,
        int scrollY,
        out SKRect barRect)
    {
        barRect = default;
        var parked = _parking.Parked;
        if (parked.Count == 0) return false;
        // List mode needs no timeline scale; the bar layouts report false until one is set.
        if (!ListMode && syncState?.Scale == null) return false;

        int idx = -1;
        GanttTask? task = null;
        for (int i = 0; i < parked.Count; i++)
        {
            if (parked[i].Task.Id == taskId)
            {
                idx = i;
                task = parked[i].Task;
                break;
            }
        }
        if (task == null) return false;

        if (ListMode)
        {
            // In list mode the reported rect is the whole row between the side paddings, not just
            // the accent or the text.
            float rowTop = viewport.Top + ListHeaderHeight + idx * ListRowHeight - scrollY;
            barRect = new SKRect(
                viewport.Left + ListRowPaddingX,
                rowTop,
                viewport.Right - ListRowPaddingX,
                rowTop + ListRowHeight);
            return true;
        }

        // The reported rect is the flat time-span rect even for milestones, not the diamond that
        // ToVisualRect produces for drawing.
        barRect = ComputeBarRect(task, idx, viewport, syncState, scrollY);
        return true;
    }

    /// <summary>
    /// <see cref="GetTaskIdAt(int,int)"/>와 같은 좌표 규칙으로 툴팁 텍스트를 돌려준다.
    /// </summary>
    public string? GetTooltipText(int x, int y, AuxChartSyncState syncState, int scrollY)
    {
        IReadOnlyList<ParkedTask> parked = _parking.Parked;
        if (parked.Count == 0) return null;

        if (ListMode)
        {
            if (y < ListHeaderHeight) return null;

            int rowIndex = (y - ListHeaderHeight + scrollY) / ListRowHeight;
            if (rowIndex < 0 || rowIndex >= parked.Count) return null;
            return FormatTooltip(parked[rowIndex].Task);
        }

        // Single-row mode hands over to the x+y test; the other layouts index by y as
        // GetTaskIdAt(int,int) does.
        if (SingleRowMode)
            return GetSingleRowTooltipText(x, y, syncState);

        int index = (y + scrollY) / RowHeight;
        if (index < 0 || index >= parked.Count) return null;
        return FormatTooltip(parked[index].Task);
    }

    /// <summary>
    /// <see cref="SingleRowMode"/>에서는 Y축만으로 행을 결정할 수 없으므로
    /// <see cref="GetTaskIdAt(int,int,SKRect,AuxChartSyncState,int)"/>의 X+Y 히트 테스트를 그대로 재사용해
    /// 그 자리에 그려진 작업을 대상으로 한다. 선택된 작업이 겹치는 경우 선택 작업이 우선.
    /// </summary>
    private string? GetSingleRowTooltipText(int x, int y, AuxChartSyncState syncState)
    {
        if (syncState?.Scale == null) return null;

        // A viewport at the origin with the last rendered height rebuilds the bar positions, so x
        // and y are taken as relative to the area's top-left corner.
        SKRect viewport = SKRect.Create(0f, 0f, 0f, _lastSingleRowViewportHeight);
        GanttTask? picked = null;
        // Every bar under the point is counted, so the tooltip can note how many others overlap
        // it.
        int overlapCount = 0;
        IReadOnlyList<ParkedTask> parked = _parking.Parked;

        if (SelectedTaskId is int selected)
        {
            GanttTask? selectedTask = FindParkedTask(selected);
            if (selectedTask != null && HitsVisualRect(selectedTask, x, y, viewport, syncState))
            {
                picked = selectedTask;
                overlapCount++;
            }
        }

        for (int i = parked.Count - 1; i >= 0; i--)
        {
            GanttTask task = parked[i].Task;
            if (SelectedTaskId is int sel && task.Id == sel)
                continue;
            if (!HitsVisualRect(task, x, y, viewport, syncState))
                continue;
            picked ??= task;
            overlapCount++;
        }

        if (picked == null) return null;

        string? tooltip = FormatTooltip(picked);
        if (tooltip == null) return null;
        // For example, three bars under the cursor append a fixed note carrying the number 2.
        return overlapCount > 1
            ? tooltip + $"\n외 {overlapCount - 1}건 겹침"
            : tooltip;
    }

    private string? FormatTooltip(GanttTask task)
    {
        if (TooltipContentResolver != null)
        {
            // Host text passes through NormalizeHostContent; if this path yields null, callers
            // show no tooltip.
            return Services.TaskTooltipContentService.NormalizeHostContent(TooltipContentResolver(task));
        }

        // The default text is the name, then the start and end with full year on a second line.
        return $"{task.Name}\n{task.StartDate:yyyy-MM-dd HH:mm} ~ {task.EndDate:yyyy-MM-dd HH:mm}";
    }

    /// <summary>
    /// Nothing is cached from the parking list, so there is nothing to drop.
    /// </summary>
    public void InvalidateData() { }

    /// <summary>
    /// Reports false, so this renderer does not draw non-working time bands itself.
    /// </summary>
    public bool DrawsOwnNonWorkingBackground => false;

    public void Dispose()
    {
        // Repeated calls return early, so paints and typefaces are released only once.
        if (_disposed)
            return;

        _placeholderPaint.Dispose();
        _backgroundPaint.Dispose();
        _rowSeparatorPaint.Dispose();
        _selectionRowPaint.Dispose();
        _selectionBorderPaint.Dispose();
        _listNamePaint.Dispose();
        _listSubTextPaint.Dispose();
        _listAccentPaint.Dispose();
        _listHeaderPaint.Dispose();
        _taskBarPainter.Dispose();
        _taskCaptionRenderer.Dispose();
        _ownedPlaceholderTypeface?.Dispose();
        _ownedListNameTypeface?.Dispose();
        _ownedListSubTypeface?.Dispose();
        _ownedListHeaderTypeface?.Dispose();

        _disposed = true;
    }
}
