/*
 * Renders a fixed sample task bar for previewing a TaskBarStyle. It draws a white background, the
 * bar body, a progress segment covering half the bar, an optional left accent stripe, a border or
 * contrast halo, and the label "Sample Task". Render runs these steps in that order, so later
 * layers paint over earlier ones. The four paints are created once and reused on every call. Each
 * step sets the color, plus stroke and dash where used, before drawing, and the pattern steps
 * clear the shader afterwards so later steps draw plain colors.
 */
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Utils;

namespace SyncGantt.Components;

/// <summary>
/// Shared Skia preview renderer for editor bar-style samples.
/// </summary>
public sealed class TaskBarPreviewRenderer : IDisposable
{
    /// <summary>
    /// The bar is always 26 units high, centered vertically and inset 6 units on each side. The
    /// progress segment always starts as half the bar's width before any layout is applied.
    /// </summary>
    private const float DefaultPadding = 6f;
    private const float DefaultBarHeight = 26f;
    private const float DefaultProgressRatio = 0.5f;
    private const float TextPaddingX = 4f;
    private const float TextBaselineOffset = 3f;
    private const float TextSize = 11f;
    private const string SampleTaskName = "Sample Task";

    private readonly SKPaint _fillPaint;
    private readonly SKPaint _progressPaint;
    /// <summary>
    /// Border strokes are drawn through _borderPaint.Paint, and dash settings go through SetDash.
    /// </summary>
    private readonly OwnedDashedPaint _borderPaint;
    private readonly SKPaint _textPaint;
    private bool _disposed;

    public TaskBarPreviewRenderer()
    {
        _fillPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            IsAntialias = true
        };

        _progressPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            IsAntialias = true
        };

        _borderPaint = new OwnedDashedPaint(new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            IsAntialias = true
        });

        _textPaint = new SKPaint
        {
            Color = SKColors.White,
            TextSize = TextSize,
            IsAntialias = true,
            Typeface = GanttFonts.CreateMedium()
        };
    }

    /// <summary>
    /// The bar and the accent stripe both fall back to #3D6BFF, and progress falls back to the bar
    /// color blended toward black by GanttConstants.ProgressDarkenFactor. The white clear must stay
    /// in step with PreviewBackdrop, which the halo contrast is computed against.
    /// </summary>
    public void Render(
        SKCanvas canvas,
        SKImageInfo info,
        TaskBarStyle style,
        SKColor? baseBarColor = null,
        SKColor? progressColor = null,
        SKColor? accentStripeColor = null,
        BarFillMode barFillMode = BarFillMode.Full,
        ProgressBarLayout? progressLayout = null)
    {
        canvas.Clear(SKColors.White);

        var barRect = CalculateBarRect(info);
        var barColor = baseBarColor ?? SKColor.Parse("#3D6BFF");
        var fillProgressColor = progressColor ?? barColor.Blend(SKColors.Black, GanttConstants.ProgressDarkenFactor);

        RenderFill(canvas, barRect, style, barColor);
        RenderProgress(canvas, barRect, style, fillProgressColor, progressLayout);

        // The accent stripe is drawn after progress so it covers the left edge of both, and before
        // the border so the outline stays on top.
        if (barFillMode == BarFillMode.AccentStripe)
        {
            var stripeColor = accentStripeColor ?? SKColor.Parse("#3D6BFF");
            DrawLeftAccentStripe(canvas, barRect, style, stripeColor);
        }

        RenderBorder(canvas, barRect, style, barColor);
        RenderText(canvas, barRect);
    }

    private void DrawLeftAccentStripe(
        SKCanvas canvas,
        SKRect rect,
        TaskBarStyle style,
        SKColor color)
    {
        const float stripeWidth = GanttConstants.TaskBarLeftAccentWidth;
        // Bars no wider than the stripe get no stripe at all.
        if (rect.Width <= stripeWidth)
        {
            return;
        }

        var stripeRect = new SKRect(
            rect.Left,
            rect.Top,
            rect.Left + stripeWidth,
            rect.Bottom);

        // The fill paint is shared with RenderFill, so any shader is cleared and the color
        // replaced before use.
        _fillPaint.Shader = null;
        _fillPaint.Color = color;

        if (style.CornerStyle == CornerStyle.Rectangle)
        {
            canvas.DrawRect(stripeRect, _fillPaint);
        }
        else
        {
            // Clip to the rounded outer edge so the accent stripe follows the
            // same corner radius used for the filled body and border.
            canvas.Save();
            var cornerRadius = style.GetEffectiveCornerRadius(rect.Height);
            using var clip = new SKRoundRect(rect, cornerRadius, cornerRadius);
            canvas.ClipRoundRect(clip, SKClipOperation.Intersect, antialias: true);
            canvas.DrawRect(stripeRect, _fillPaint);
            // Restore drops the clip so the border and text that follow are not clipped.
            canvas.Restore();
        }
    }

    private static SKRect CalculateBarRect(SKImageInfo info)
    {
        // For a 200 × 40 surface, the width is 188 and the top is 7, giving the rect (6, 7)–(194,
        // 33). A surface narrower than 12 pixels gives a negative width.
        var barWidth = info.Width - DefaultPadding * 2;
        var barY = (info.Height - DefaultBarHeight) / 2;
        return SKRect.Create(DefaultPadding, barY, barWidth, DefaultBarHeight);
    }

    private void RenderFill(SKCanvas canvas, SKRect rect, TaskBarStyle style, SKColor baseColor)
    {
        _fillPaint.Color = baseColor;

        if (style.HasPattern)
        {
            var geometry = style.ResolvePatternGeometry(style.FillPattern);
            // The shader exists only for this draw: the using disposes it at method exit, after
            // the paint's shader reference has been reset to null. A null shader, from Solid or an
            // unhandled pattern, falls through to the plain color fill below.
            using var patternShader = TaskBarPatternFactory.CreatePatternShader(
                style.FillPattern,
                baseColor,
                style.PatternForegroundColor,
                geometry.Spacing,
                geometry.StrokeWidth,
                rect,
                TaskBarPatternFactory.GetDeviceScale(canvas));

            if (patternShader is not null)
            {
                _fillPaint.Shader = patternShader;
                // Pattern tiles stay anchored to the bar's origin.
                using (var anchorScope = new PatternAnchorScope(
                    canvas,
                    new SKPoint(rect.Left, rect.Top)))
                {
                    // Drawing happens in the anchor scope's coordinates, so the rect is localized
                    // into them first.
                    TaskBarShapeHelper.DrawStyledRect(canvas, anchorScope.Localize(rect), _fillPaint, style);
                }

                _fillPaint.Shader = null;
                return;
            }
        }

        TaskBarShapeHelper.DrawStyledRect(canvas, rect, _fillPaint, style);
    }

    private void RenderProgress(
        SKCanvas canvas,
        SKRect rect,
        TaskBarStyle style,
        SKColor progressColor,
        ProgressBarLayout? progressLayout)
    {
        _progressPaint.Color = progressColor;
        var progressRectRaw = SKRect.Create(
            rect.Left,
            rect.Top,
            rect.Width * DefaultProgressRatio,
            rect.Height);

        // The raw rect is the left half of the bar. It goes through ProgressBarGeometry.Apply,
        // together with the full bar rect and the optional layout, before drawing.
        var progressRect = ProgressBarGeometry.Apply(progressRectRaw, rect, progressLayout);

        if (style.HasProgressPattern)
        {
            var progGeometry = style.ResolvePatternGeometry(style.EffectiveProgressPattern);
            // The shader's base is the progress color. Its foreground falls back from the
            // progress-specific color to the bar's pattern foreground, and then to the color
            // derived inside CreatePatternShader.
            using var progressShader = TaskBarPatternFactory.CreatePatternShader(
                style.EffectiveProgressPattern,
                _progressPaint.Color,
                style.ProgressPatternForegroundColor ?? style.PatternForegroundColor,
                progGeometry.Spacing,
                progGeometry.StrokeWidth,
                progressRect,
                TaskBarPatternFactory.GetDeviceScale(canvas));

            if (progressShader is not null)
            {
                _progressPaint.Shader = progressShader;
                // The anchor is the bar's origin, not the progress rect's, so progress tiles line
                // up with the body's pattern tiles. Both rects are localized into the same scope.
                using (var anchorScope = new PatternAnchorScope(
                    canvas,
                    new SKPoint(rect.Left, rect.Top)))
                {
                    TaskBarShapeHelper.DrawProgressRect(
                        canvas,
                        anchorScope.Localize(progressRect),
                        _progressPaint,
                        style,
                        anchorScope.Localize(rect));
                }

                _progressPaint.Shader = null;
                return;
            }
        }

        TaskBarShapeHelper.DrawProgressRect(canvas, progressRect, _progressPaint, style, rect);
    }

    private void RenderBorder(SKCanvas canvas, SKRect rect, TaskBarStyle style, SKColor fillColor)
    {
        if (style.HasBorder)
        {
            // An explicit border uses the style's color, width and dash pattern.
            _borderPaint.Paint.Color = style.BorderColor;
            _borderPaint.Paint.StrokeWidth = style.BorderWidth;
            _borderPaint.SetDash(style.GetDashPattern(), 0f);
        }
        else
        {
            // The preview backdrop is the white-filled sample canvas, so contrast
            // halos resolve against that surface.
            if (!BarContrastOutlineMath.TryResolveOutlineColor(
                    fillColor, PreviewBackdrop, out var halo))
            {
                // When no halo is resolved against the white backdrop, no outline is drawn.
                return;
            }

            _borderPaint.Paint.Color = halo;
            _borderPaint.Paint.StrokeWidth = 1f;
            // The halo is a solid 1-unit line. Clearing the dash undoes any dash pattern left over
            // from an earlier bordered render.
            _borderPaint.SetDash(null, 0f);
        }

        TaskBarShapeHelper.DrawStyledRect(canvas, rect, _borderPaint.Paint, style);
    }

    private void RenderText(SKCanvas canvas, SKRect rect)
    {
        var textX = rect.Left + TextPaddingX;
        // The baseline sits 3 units below the bar's vertical center, so for the rect (6, 7)–(194,
        // 33) the text starts at (10, 23). The text is not clipped to the bar.
        var textY = rect.Top + rect.Height / 2 + TextBaselineOffset;
        canvas.DrawText(SampleTaskName, textX, textY, _textPaint);
    }

    private static readonly SKColor PreviewBackdrop = SKColor.Parse("#FFFFFF");

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _fillPaint.Dispose();
        _progressPaint.Dispose();
        _borderPaint.Dispose();
        _textPaint.Dispose();
    }
}
