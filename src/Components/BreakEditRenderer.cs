using System.Drawing;
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Services;
using SyncGantt.Utils;

namespace SyncGantt.Components;

/// <summary>
/// Disegno delle interruzioni di lavoro nella zona della griglia temporale:
/// <list type="bullet">
/// <item>i blocchi di interruzione delle righe visibili;</item>
/// <item>l'anteprima durante il trascinamento, con l'etichetta degli orari.</item>
/// </list>
/// </summary>
internal sealed class BreakEditRenderer : IDisposable
{
    // Margine verticale del blocco rispetto ai bordi della riga.
    private const float BlockRowInset = 1f;

    // Margine interno dell'etichetta attorno al testo.
    private const float LabelPadX = 5f;
    /// <summary>
    /// The label padding is added on both sides, so it counts twice toward the label width and
    /// height.
    /// </summary>
    private const float LabelPadY = 2f;

    // Distanza minima dell'etichetta dai bordi del viewport.
    private const float LabelViewportMargin = 2f;

    // Distanza tra il blocco e l'etichetta.
    private const float LabelGap = 4f;

    private readonly SKPaint _fillPaint = new() { Style = SKPaintStyle.Fill, IsAntialias = false };
    private readonly SKPaint _borderPaint = new() { Style = SKPaintStyle.Stroke, StrokeWidth = 1f, IsAntialias = false };
    private readonly SKPaint _selectedBorderPaint = new() { Style = SKPaintStyle.Stroke, StrokeWidth = GanttConstants.BreakEditSelectedBorderStrokeWidth, IsAntialias = false };
    private readonly SKPaint _labelBackPaint = new() { Style = SKPaintStyle.Fill, IsAntialias = true };
    private readonly SKPaint _labelTextPaint = new()
    {
        TextSize = GanttConstants.BreakEditDragLabelTextSize,
        IsAntialias = true,
        Typeface = GanttFonts.CreateMedium(),
    };

    /// <summary>
    /// Disegna i blocchi di interruzione delle righe visibili. Con <paramref name="rowLayouts"/> si usa la
    /// geometria di ogni riga, altrimenti righe di altezza uniforme a partire da <paramref name="scrollY"/>.
    /// </summary>
    /// <param name="canvas">Canvas di disegno.</param>
    /// <param name="viewport">Area della griglia temporale nel client.</param>
    /// <param name="rowHeight">Altezza uniforme delle righe, usata senza <paramref name="rowLayouts"/>.</param>
    /// <param name="resources">Risorse delle righe.</param>
    /// <param name="rowLayouts">Geometria delle righe, <see langword="null"/> per righe uniformi.</param>
    /// <param name="scrollY">Scroll verticale.</param>
    /// <param name="breaksOf">Interruzioni di una risorsa.</param>
    /// <param name="dateToX">Conversione da data a coordinata X.</param>
    /// <param name="selected">Interruzione selezionata, <see langword="null"/> se nessuna.</param>
    /// <param name="gestureSource">Interruzione all'origine di un trascinamento in corso, <see langword="null"/> se nessuna.</param>
    /// <param name="settings">Impostazioni di disegno.</param>
    public void RenderBlocks(
        SKCanvas canvas,
        Rectangle viewport,
        int rowHeight,
        IList<Resource> resources,
        List<RowLayoutInfo>? rowLayouts,
        int scrollY,
        Func<int, IReadOnlyList<WorkBreak>> breaksOf,
        Func<DateTime, float> dateToX,
        ResourceBreakRef? selected,
        ResourceBreakRef? gestureSource,
        BreakEditSettings settings)
    {
        // Blocks that reach past the time grid area are clipped to it, and the clip is restored
        // when the scope is disposed.
        using var clip = new ClipScope(canvas, viewport);

        if (rowLayouts != null)
        {
            foreach (var row in rowLayouts)
            {
                // RowTop is in content coordinates, so scrollY is subtracted to get the on-screen
                // position.
                float rowY = viewport.Y + row.RowTop - scrollY;
                if (rowY + row.RowHeight < viewport.Y || rowY > viewport.Y + viewport.Height)
                    continue;
                RenderRowBlocks(canvas, viewport, row.ResourceId, rowY, row.RowHeight,
                    breaksOf, dateToX, selected, gestureSource, settings);
            }

            return;
        }

        // Kept at 1 or more so that a zero row height cannot cause a division by zero.
        int effectiveRowHeight = Math.Max(1, rowHeight);
        // For example scrollY 95 with rows of 20 gives first row 4 and an offset of 15, so that
        // row starts 15 pixels above the viewport.
        int firstRow = Math.Max(0, scrollY / effectiveRowHeight);
        int offsetY = scrollY % effectiveRowHeight;
        // Two extra rows cover the partly visible rows at the top and at the bottom.
        int visibleRows = viewport.Height / effectiveRowHeight + 2;
        for (int i = 0; i < visibleRows && firstRow + i < resources.Count; i++)
        {
            float rowY = viewport.Y + i * effectiveRowHeight - offsetY;
            if (rowY + effectiveRowHeight < viewport.Y || rowY > viewport.Y + viewport.Height)
                continue;
            RenderRowBlocks(canvas, viewport, resources[firstRow + i].Id, rowY, effectiveRowHeight,
                breaksOf, dateToX, selected, gestureSource, settings);
        }
    }

    private void RenderRowBlocks(
        SKCanvas canvas,
        Rectangle viewport,
        int resourceId,
        float rowY,
        float rowHeight,
        Func<int, IReadOnlyList<WorkBreak>> breaksOf,
        Func<DateTime, float> dateToX,
        ResourceBreakRef? selected,
        ResourceBreakRef? gestureSource,
        BreakEditSettings settings)
    {
        IReadOnlyList<WorkBreak> breaks = breaksOf(resourceId);
        if (breaks.Count == 0)
            return;

        float blockTop = rowY + BlockRowInset;
        float blockBottom = rowY + rowHeight - BlockRowInset;

        foreach (WorkBreak wb in breaks)
        {
            float left = dateToX(wb.Start);
            float right = dateToX(wb.End);
            // Breaks with zero or negative width, and breaks entirely outside the viewport
            // horizontally, are skipped.
            if (right <= left || right < viewport.X || left > viewport.X + viewport.Width)
                continue;

            var rect = new SKRect(left, blockTop, right, blockBottom);
            // Origine di un trascinamento in corso: il blocco è disegnato semitrasparente e senza bordo.
            bool isGestureSource =
                gestureSource != null && gestureSource.Resource.Id == resourceId && gestureSource.Break == wb;

            bool isSelected = selected != null && selected.Resource.Id == resourceId && selected.Break == wb;

            SKColor fill = wb.Origin == BreakOrigin.Calendar ? settings.CalendarBlockFillColor : settings.BlockFillColor;
            // Halving the alpha makes the block semitransparent; an alpha of 1 becomes 0, which
            // then skips the fill.
            SKColor drawnFill = isGestureSource ? fill.WithAlpha((byte)(fill.Alpha / 2)) : fill;
            if (drawnFill.Alpha > 0)
            {
                _fillPaint.Color = drawnFill;
                canvas.DrawRect(rect, _fillPaint);
            }

            if (!isGestureSource)
                DrawCrispEdges(canvas, rect, settings.BlockBorderColor, _borderPaint);

            // Blocco selezionato: bordo interno più spesso.
            if (isSelected)
            {
                _selectedBorderPaint.Color = settings.SelectedBlockBorderColor;
                // Moving in by half the stroke width keeps the thicker border entirely inside the
                // block.
                float inset = _selectedBorderPaint.StrokeWidth / 2f;
                canvas.DrawRect(SKRect.Inflate(rect, -inset, -inset), _selectedBorderPaint);
            }
        }
    }

    /// <summary>
    /// Disegna il rettangolo di anteprima di un'interruzione durante il trascinamento, con l'etichetta degli orari
    /// se <see cref="BreakEditSettings.DragLabelVisible"/> è attivo.
    /// </summary>
    /// <param name="canvas">Canvas di disegno.</param>
    /// <param name="viewport">Area della griglia temporale nel client.</param>
    /// <param name="rect">Rettangolo di anteprima.</param>
    /// <param name="settings">Impostazioni di disegno.</param>
    /// <param name="start">Inizio dell'interruzione in anteprima.</param>
    /// <param name="end">Fine dell'interruzione in anteprima.</param>
    public void RenderPreview(
        SKCanvas canvas,
        Rectangle viewport,
        SKRect rect,
        BreakEditSettings settings,
        DateTime start,
        DateTime end)
    {
        // An empty or inverted preview draws nothing, and the label is not drawn either.
        if (rect.Width <= 0 || rect.Height <= 0)
            return;

        using var clip = new ClipScope(canvas, viewport);

        if (settings.PreviewFillColor.Alpha > 0)
        {
            _fillPaint.Color = settings.PreviewFillColor;
            canvas.DrawRect(rect, _fillPaint);
        }

        DrawCrispEdges(canvas, rect, settings.PreviewBorderColor, _borderPaint);

        if (settings.DragLabelVisible)
            DrawTimeLabel(canvas, viewport, rect, settings.PreviewBorderColor,
                BreakEditLabelText.Format(start, end));
    }

    // Etichetta con gli orari dell'anteprima: a destra del rettangolo se c'è spazio, altrimenti a sinistra,
    // altrimenti dentro il viewport. Omessa se più alta del rettangolo o se il viewport è troppo stretto.
    private void DrawTimeLabel(
        SKCanvas canvas,
        Rectangle viewport,
        SKRect rect,
        SKColor backColor,
        string text)
    {
        if (backColor.Alpha == 0 || string.IsNullOrEmpty(text))
            return;

        // Ascent is negative, so Descent minus Ascent gives the full line height.
        SKFontMetrics metrics = _labelTextPaint.FontMetrics;
        float textWidth = _labelTextPaint.MeasureText(text) + LabelPadX * 2f;
        float textHeight = metrics.Descent - metrics.Ascent + LabelPadY * 2f;
        // A label taller than the block would hide the neighbouring rows, so it is left out.
        if (textHeight > rect.Height)
            return;

        float minX = viewport.Left + LabelViewportMargin;
        float maxX = viewport.Right - textWidth - LabelViewportMargin;
        // The viewport is narrower than the label plus its margins, so there is no valid position.
        if (maxX < minX)
            return;

        float x = rect.Right + LabelGap;
        if (x > maxX)
        {
            float beforeX = rect.Left - LabelGap - textWidth;
            // If the label fits on neither side, it is clamped inside the viewport, on top of the
            // rectangle.
            x = beforeX >= minX ? beforeX : Math.Clamp(x, minX, maxX);
        }

        float y = rect.MidY - textHeight / 2f;
        var labelRect = new SKRect(x, y, x + textWidth, y + textHeight);
        // The label background is drawn fully opaque even when the border colour is translucent,
        // so the text stays readable.
        _labelBackPaint.Color = backColor.WithAlpha(0xFF);
        canvas.DrawRoundRect(labelRect, 3f, 3f, _labelBackPaint);
        // Testo nero su fondo chiaro, bianco su fondo scuro.
        _labelTextPaint.Color = backColor.RelativeLuminance() > 0.6f ? SKColors.Black : SKColors.White;
        // Adding -Ascent moves from the top of the label to the text baseline.
        canvas.DrawText(text, x + LabelPadX, y + LabelPadY - metrics.Ascent, _labelTextPaint);
    }

    // Bordi verticali sinistro e destro allineati ai pixel; se l'allineamento non riesce si usa l'antialias.
    private static void DrawCrispEdges(SKCanvas canvas, SKRect rect, SKColor color, SKPaint paint)
    {
        if (color.Alpha == 0)
            return;

        paint.Color = color;
        // These give the first and last pixel columns covered by the rectangle; rightPixel never
        // goes below leftPixel, so a narrow block gets a single column.
        float leftPixel = MathF.Ceiling(rect.Left - 0.5f);
        float rightPixel = MathF.Max(leftPixel, MathF.Ceiling(rect.Right - 0.5f) - 1f);
        // & is used instead of && so both calls always run and both out values are always set.
        bool snapped = CrispLineMath.TrySnap(leftPixel + 0.5f, paint.StrokeWidth, out float leftX)
            & CrispLineMath.TrySnap(rightPixel + 0.5f, paint.StrokeWidth, out float rightX);
        // The shared paint is changed here, so every caller sets its colour and antialias again on
        // each draw.
        paint.IsAntialias = !snapped;
        canvas.DrawLine(leftX, rect.Top, leftX, rect.Bottom, paint);
        canvas.DrawLine(rightX, rect.Top, rightX, rect.Bottom, paint);
    }

    public void Dispose()
    {
        _fillPaint.Dispose();
        _borderPaint.Dispose();
        _selectedBorderPaint.Dispose();
        _labelBackPaint.Dispose();
        _labelTextPaint.Dispose();
    }
}
