/*
 * Measures and draws multi-line text on a Skia canvas with one paint. Lines come from
 * GanttText.SplitLines, and each line takes one FontSpacing row. The block of rows is placed
 * vertically inside the bounds by the alignment. Each line is then placed horizontally and,
 * optionally, shortened to fit with an ellipsis.
 */
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Utils;

namespace SyncGantt.Components.Skia;

/// <summary>
/// Shared multi-line text measurement and drawing with alignment and optional ellipsis.
/// </summary>
internal static class SkiaTextLayout
{
    internal static SKSize Measure(SKPaint paint, string text)
    {
        string[] lines = GanttText.SplitLines(text);
        float width = 0;
        foreach (string line in lines)
            width = Math.Max(width, string.IsNullOrEmpty(line) ? 0 : paint.MeasureText(line));

        return new SKSize(width, paint.FontSpacing * Math.Max(1, lines.Length));
    }

    internal static void Draw(
        SKCanvas canvas,
        SKPaint paint,
        string text,
        SKRect bounds,
        ContentAlignment alignment,
        bool ellipsis)
    {
        if (string.IsNullOrEmpty(text) || bounds.Width <= 0 || bounds.Height <= 0) return;

        string[] lines = GanttText.SplitLines(text);
        float lineHeight = paint.FontSpacing;
        SKFontMetrics metrics = paint.FontMetrics;
        // The block height counts every line, empty ones included.
        float blockTop = bounds.Top
            + VerticalOffset(alignment, bounds.Height, lineHeight * lines.Length);

        for (int i = 0; i < lines.Length; i++)
        {
            string line = ellipsis
                ? TaskCaptionRenderer.FitTextToWidth(lines[i], bounds.Width, paint, CaptionOverflowMode.Ellipsis)
                : lines[i];
            // A line that is empty, or is fitted down to nothing, is skipped but keeps its row.
            if (string.IsNullOrEmpty(line)) continue;

            float lineWidth = paint.MeasureText(line);
            float x = bounds.Left + HorizontalOffset(alignment, bounds.Width, lineWidth);
            float rowY = blockTop + lineHeight * i;
            // The baseline is centered on the row's vertical middle using the font's ascent and
            // descent.
            float baseline = TaskCaptionRenderer.CenteredBaseline(
                rowY + lineHeight / 2f,
                metrics.Ascent,
                metrics.Descent);
            canvas.DrawText(line, x, baseline, paint);
        }
    }

    private static float HorizontalOffset(ContentAlignment alignment, float width, float textWidth)
    {
        // Width 100 and text width 40 give 30 for center and 60 for right; left and any other
        // value give 0.
        return alignment switch
        {
            ContentAlignment.TopCenter or ContentAlignment.MiddleCenter or ContentAlignment.BottomCenter
                => (width - textWidth) / 2f,
            ContentAlignment.TopRight or ContentAlignment.MiddleRight or ContentAlignment.BottomRight
                => width - textWidth,
            _ => 0
        };
    }

    private static float VerticalOffset(ContentAlignment alignment, float height, float blockHeight)
    {
        // Middle and any other value center the block; a block taller than the bounds gets a
        // negative offset and starts above the top.
        return alignment switch
        {
            ContentAlignment.TopLeft or ContentAlignment.TopCenter or ContentAlignment.TopRight => 0,
            ContentAlignment.BottomLeft or ContentAlignment.BottomCenter or ContentAlignment.BottomRight
                => height - blockHeight,
            _ => (height - blockHeight) / 2f
        };
    }
}
