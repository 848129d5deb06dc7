using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;

namespace SyncGantt.Components;

/// <summary>
/// タスクバー描画（SkiaSharp）。
/// </summary>
internal sealed class TaskBarPainter : IDisposable
{
    private bool _disposed;

    private readonly SKPaint _barPaint = new() { Style = SKPaintStyle.Fill, IsAntialias = true };
    private readonly SKPaint _progressPaint = new() { Style = SKPaintStyle.Fill, IsAntialias = true };
    private readonly OwnedDashedPaint _borderPaint = new(new SKPaint { Style = SKPaintStyle.Stroke, IsAntialias = true });
    private readonly SKPaint _shadowPaint = new() { Style = SKPaintStyle.Fill, IsAntialias = true };
    private readonly SKPaint _accentPaint = new() { Style = SKPaintStyle.Fill, IsAntialias = true };
    private TaskBarStyle _style = TaskBarStyle.Default;
    /// <summary>
    /// Spacing, stroke width and device scale are float keys compared for exact equality, so every
    /// distinct value gets its own cached shader until Dispose.
    /// </summary>
    private readonly Dictionary<(FillPatternType PatternType, SKColor BaseColor, SKColor ForegroundColor, float Spacing, float StrokeWidth, float DeviceScale), SKShader> _tileShaderCache = new();
    private readonly Dictionary<float, SKMaskFilter> _blurCache = new();

    /// <summary>
    /// Gets or creates a tile shader for the given fill pattern, base color, foreground
    /// color, resolved spacing, stroke width, and device-pixel ratio. The device ratio is
    /// part of the key so that tiles made for one screen's pixels are not reused on another.
    /// </summary>
    private SKShader? GetOrCreateTileShader(FillPatternType patternType, SKColor baseColor, SKColor? foregroundColor, float spacing, float strokeWidth, float deviceScale)
    {
        if (patternType == FillPatternType.None ||
            patternType == FillPatternType.Gradient ||
            patternType == FillPatternType.Image)
        {
            return null;
        }

        // The fallback foreground is resolved before the key is built, so an omitted colour and
        // the same colour passed explicitly share one cache entry.
        var resolvedFg = foregroundColor ?? TaskBarPatternFactory.CalculatePatternColor(baseColor);
        var key = (patternType, baseColor, resolvedFg, spacing, strokeWidth, deviceScale);
        if (_tileShaderCache.TryGetValue(key, out var cached))
        {
            return cached;
        }

        var shader = TaskBarPatternFactory.CreatePatternShader(
            patternType,
            baseColor,
            resolvedFg,
            spacing,
            strokeWidth,
            deviceScale: deviceScale);
        // A null result is not cached, so a pattern the factory cannot tile is attempted again on
        // every draw and the caller falls back to a bounds-based shader.
        if (shader is null)
        {
            return null;
        }

        _tileShaderCache[key] = shader;
        return shader;
    }

    public SKColor AccentStripeColor
    {
        get { return _accentPaint.Color; }
        set
        {
            _accentPaint.Color = value;
        }
    }

    /// <summary>
    /// The colour the bars are drawn on. When set, the bar fill's contrast is checked against
    /// it and an outline is drawn when the fill is too close to it.
    /// </summary>
    public SKColor? ContrastBackdrop { get; set; }

    public TaskBarStyle Style
    {
        get => _style;
        set => _style = value ?? TaskBarStyle.Default;
    }

    public SKColor BarColor
    {
        get { return _barPaint.Color; }
        set
        {
            _barPaint.Color = value;
        }
    }

    public SKColor ProgressColor
    {
        get { return _progressPaint.Color; }
        set
        {
            _progressPaint.Color = value;
        }
    }

    internal SKPaint BarPaint => _barPaint;

    internal SKPaint ProgressPaint => _progressPaint;

    /// <summary>
    /// タスクバーを描画
    /// </summary>
    public void DrawTaskBar(SKCanvas canvas, SKRect rect, float barHeight)
    {
        DrawTaskBar(canvas, rect, barHeight, styleOverride: null, barColorOverride: null);
    }

    /// <summary>
    /// Draws a 3-unit accent stripe at the bar's left edge, clipped to the bar's corner style.
    /// </summary>
    private void DrawLeftAccentStripe(SKCanvas canvas, SKRect rect, TaskBarStyle style)
    {
        if (!EnableLeftAccentStripe)
        {
            return;
        }

        const float stripeWidth = GanttConstants.TaskBarLeftAccentWidth;

        // Skip bars no wider than the stripe itself.
        if (rect.Width <= stripeWidth)
        {
            return;
        }

        var stripeRect = new SKRect(rect.Left, rect.Top, rect.Left + stripeWidth, rect.Bottom);

        if (style.CornerStyle == CornerStyle.Rectangle)
        {
            // Sharp corners need no clip.
            canvas.DrawRect(stripeRect, _accentPaint);
            return;
        }

        canvas.Save();

        // The stripe itself stays rectangular; only the clip follows the bar's outline.
        if (style.CornerStyle == CornerStyle.Chamfered)
        {
            using var barPath = new SKPath();
            barPath.AddPath(TaskBarShapeHelper.CreateChamferedPath(rect, style.ChamferSize, true), SKPathAddMode.Append);
            canvas.ClipPath(barPath, SKClipOperation.Intersect, true);
        }
        else
        {
            var radius = style.GetEffectiveCornerRadius(rect.Height);
            using var barClip = new SKRoundRect(rect, radius, radius);
            canvas.ClipRoundRect(barClip, SKClipOperation.Intersect, true);
        }

        canvas.DrawRect(stripeRect, _accentPaint);

        canvas.Restore();
    }

    /// <summary>
    /// スタイル・色を明示してタスクバーを描画
    /// </summary>
    public void DrawTaskBar(SKCanvas canvas, SKRect rect, float barHeight, TaskBarStyle? styleOverride, SKColor? barColorOverride)
    {
        var style = styleOverride ?? _style;
        // _barPaint is shared across bars, so a per-bar override is saved here and restored
        // after drawing; otherwise the next bar would inherit this colour.
        var originalBarColor = _barPaint.Color;
        if (barColorOverride.HasValue)
        {
            _barPaint.Color = barColorOverride.Value;
        }

        // Drawn first so the bar fill, outline and stripe all paint over it.
        DrawShadow(canvas, rect, style);

        if (style.HasPattern)
        {
            // 模様ありなら bar の Color を基準にした模様で塗る。
            var geometry = style.ResolvePatternGeometry(style.FillPattern);
            var tileShader = GetOrCreateTileShader(style.FillPattern, _barPaint.Color, style.PatternForegroundColor, geometry.Spacing, geometry.StrokeWidth, TaskBarPatternFactory.GetDeviceScale(canvas));

            if (tileShader is not null)
            {
                // タイル前提：タスク矩形の左上を原点に揃える
                DrawBarRectWithShader(canvas, rect, style, tileShader, new SKPoint(rect.Left, rect.Top));
            }
            else
            {
                // This shader is sized to the rect rather than tiled, so it is disposed after this
                // bar instead of being cached.
                using (var shader = TaskBarPatternFactory.CreatePatternShader(
                    style.FillPattern,
                    _barPaint.Color,
                    style.PatternForegroundColor,
                    geometry.Spacing,
                    geometry.StrokeWidth,
                    targetRect: rect))
                {
                    // タイル生成対象外なので一時 shader で描く。作れなければ単色で塗る。
                    if (shader is not null)
                    {
                        DrawBarRectWithShader(canvas, rect, style, shader);
                    }
                    else
                    {
                        TaskBarShapeHelper.DrawStyledRect(canvas, rect, _barPaint, style);
                    }
                }
            }
        }
        else
        {
            TaskBarShapeHelper.DrawStyledRect(canvas, rect, _barPaint, style);
        }

        DrawBorderOrContrastOutline(canvas, rect, style);
        // Drawn after the outline, so at the left edge the stripe lies over the border.
        DrawLeftAccentStripe(canvas, rect, style);

        if (barColorOverride.HasValue)
        {
            _barPaint.Color = originalBarColor;
        }
    }

    /// <summary>
    /// マイルストーン（ひし形）を描画
    /// </summary>
    public void DrawMilestone(SKCanvas canvas, SKRect rect)
    {
        var path = TaskBarShapeHelper.CreateDiamondPath(rect);
        canvas.DrawPath(path, _barPaint);

        // A milestone has no declared border, so only the backdrop-contrast outline can apply to
        // it.
        if (!TryConfigureContrastOutlinePaint())
        {
            return;
        }

        canvas.DrawPath(path, _borderPaint.Paint);
    }

    /// <summary>
    /// 進捗バー（タスクバー内または別途）
    /// </summary>
    public void DrawProgressBar(SKCanvas canvas, SKRect rect, float barHeight, TaskBarStyle? styleOverride, SKColor? progressColorOverride, SKRect taskRect)
    {
        // The layout is applied before the pattern and colour override, so the pattern and rect
        // below already use the adjusted rect.
        rect = ProgressBarGeometry.Apply(rect, taskRect, ProgressBarLayout);

        var style = styleOverride ?? _style;
        var originalProgressColor = _progressPaint.Color;
        if (progressColorOverride.HasValue)
        {
            _progressPaint.Color = progressColorOverride.Value;
        }

        if (style.HasProgressPattern)
        {
            // 進捗模様の前景色が未指定なら本体の模様の前景色を使う
            var patternForeground = style.ProgressPatternForegroundColor ?? style.PatternForegroundColor;
            var geometry = style.ResolvePatternGeometry(style.EffectiveProgressPattern);
            var progressTileShader = GetOrCreateTileShader(style.EffectiveProgressPattern, _progressPaint.Color, patternForeground, geometry.Spacing, geometry.StrokeWidth, TaskBarPatternFactory.GetDeviceScale(canvas));

            if (progressTileShader is not null)
            {
                // タイル前提：位相はタスクバー基準のまま、原点をタスク矩形の左上に揃える
                DrawProgressRectWithShader(canvas, rect, style, taskRect, progressTileShader, new SKPoint(taskRect.Left, taskRect.Top));

                // Each early return restores the override itself, because the shared restore at
                // the end is skipped.
                if (progressColorOverride.HasValue)
                {
                    _progressPaint.Color = originalProgressColor;
                }

                return;
            }

            using var progressPattern = TaskBarPatternFactory.CreatePatternShader(
                style.EffectiveProgressPattern,
                _progressPaint.Color,
                patternForeground,
                geometry.Spacing,
                geometry.StrokeWidth,
                targetRect: rect);

            // null ならタイル生成対象外なのでフォールバック
            if (progressPattern is not null)
            {
                DrawProgressRectWithShader(canvas, rect, style, taskRect, progressPattern);

                if (progressColorOverride.HasValue)
                {
                    _progressPaint.Color = originalProgressColor;
                }

                return;
            }
        }

        TaskBarShapeHelper.DrawProgressRect(canvas, rect, _progressPaint, style, taskRect);

        if (progressColorOverride.HasValue)
        {
            _progressPaint.Color = originalProgressColor;
        }
    }

    /// <summary>
    /// 簡易版
    /// </summary>
    public void DrawProgressBar(SKCanvas canvas, SKRect rect, float barHeight, SKRect taskRect)
    {
        DrawProgressBar(canvas, rect, barHeight, styleOverride: null, progressColorOverride: null, taskRect: taskRect);
    }

    /// <summary>
    /// 描画矩形を一時 shader で塗り、描画後に元の shader に戻す。
    /// </summary>
    /// <param name="patternAnchor">模様の原点にする地点。指定時はその地点を原点にして描く。
    /// 未指定（ <c>null</c>）ならキャンバスの原点のまま描く。</param>
    private void DrawBarRectWithShader(SKCanvas canvas, SKRect rect, TaskBarStyle style, SKShader shader, SKPoint? patternAnchor = null)
    {
        var previousShader = _barPaint.Shader;
        _barPaint.Shader = shader;

        if (patternAnchor is { } anchor)
        {
            using var scope = new PatternAnchorScope(canvas, anchor);
            TaskBarShapeHelper.DrawStyledRect(canvas, scope.Localize(rect), _barPaint, style);
        }
        else
        {
            TaskBarShapeHelper.DrawStyledRect(canvas, rect, _barPaint, style);
        }

        // The previous shader is put back so the next plain fill through the shared _barPaint does
        // not pick up this pattern.
        _barPaint.Shader = previousShader;
    }

    /// <summary>
    /// Draws the progress portion with a temporary pattern shader and restores the previous one.
    /// </summary>
    private void DrawProgressRectWithShader(SKCanvas canvas, SKRect rect, TaskBarStyle style, SKRect taskRect, SKShader shader, SKPoint? patternAnchor = null)
    {
        var previousShader = _progressPaint.Shader;
        _progressPaint.Shader = shader;

        if (patternAnchor is { } anchor)
        {
            using var scope = new PatternAnchorScope(canvas, anchor);
            // Both rects are localized by the same anchor so that the progress shape, which
            // depends on taskRect, stays in the same position relative to the bar.
            TaskBarShapeHelper.DrawProgressRect(canvas, scope.Localize(rect), _progressPaint, style, scope.Localize(taskRect));
        }
        else
        {
            TaskBarShapeHelper.DrawProgressRect(canvas, rect, _progressPaint, style, taskRect);
        }

        _progressPaint.Shader = previousShader;
    }

    /// <summary>
    /// 影を描画
    /// </summary>
    private void DrawShadow(SKCanvas canvas, SKRect rect, TaskBarStyle style)
    {
        // An alpha of zero would draw nothing visible, so the blur lookup and draw are skipped.
        if (!style.EnableShadow || style.ShadowAlpha == 0)
        {
            return;
        }

        // Calculate offset rect
        var shadowRect = SKRect.Create(
            rect.Left + style.ShadowOffsetX,
            rect.Top + style.ShadowOffsetY,
            rect.Width,
            rect.Height);

        // Set shadow color
        _shadowPaint.Color = new SKColor(0, 0, 0, style.ShadowAlpha);

        // Add blur effect
        var blurRadius = style.ShadowBlurRadius / 2f;
        if (!_blurCache.TryGetValue(blurRadius, out var blur))
        {
            blur = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, blurRadius);
            _blurCache[blurRadius] = blur;
        }
        _shadowPaint.MaskFilter = blur;

        // Draw shadow with shape helper
        TaskBarShapeHelper.DrawStyledRect(canvas, shadowRect, _shadowPaint, style);

        // Cleared so the cached filter, which this painter owns and disposes, is not left attached
        // to the paint between draws.
        _shadowPaint.MaskFilter = null;
    }

    /// <summary>
    /// The style's declared border when it has one, otherwise a backdrop-contrast outline for
    /// a fill too close to the surface behind it. Either way it traces the bar's own shape.
    /// </summary>
    private void DrawBorderOrContrastOutline(SKCanvas canvas, SKRect rect, TaskBarStyle style)
    {
        if (style.HasBorder)
        {
            ConfigureBorderPaint(style);
        }
        else if (!TryConfigureContrastOutlinePaint())
        {
            return;
        }

        TaskBarShapeHelper.DrawStyledRect(canvas, rect, _borderPaint.Paint, style);
    }

    /// <summary>
    /// Configures the border paint as a contrast outline for a borderless bar or milestone.
    /// False when no backdrop has been declared or the fill is comfortably visible on it.
    /// </summary>
    private bool TryConfigureContrastOutlinePaint()
    {
        if (ContrastBackdrop is not { } backdrop)
        {
            return false;
        }

        if (!BarContrastOutlineMath.TryResolveOutlineColor(_barPaint.Color, backdrop, out var outline))
        {
            return false;
        }

        // A one-pixel solid stroke; a dash pattern left over from a bordered style is cleared.
        _borderPaint.Paint.Color = outline;
        _borderPaint.Paint.StrokeWidth = 1f;
        // Contrast and border configuration share one paint, so any state a bordered style set
        // must be overwritten here.
        _borderPaint.SetDash([]);
        return true;
    }

    private void ConfigureBorderPaint(TaskBarStyle style)
    {
        _borderPaint.Paint.Color = style.BorderColor;
        _borderPaint.Paint.StrokeWidth = style.BorderWidth;
        _borderPaint.SetDash(style.GetDashPattern());
    }

    /// <summary>
    /// Releases the paints, cached tile shaders and cached blur filters this painter owns.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        // Cached shaders and filters are disposed only here, so any paint still referencing one
        // must not outlive the painter.
        _borderPaint.Dispose();
        _barPaint.Dispose();

        _progressPaint.Dispose();

        _shadowPaint.Dispose();

        _accentPaint.Dispose();

        // Shaders are released after the paints that may have held them last. The bar and progress
        // paints hold their own previous shader, which is restored after each draw.
        foreach (var tileShader in _tileShaderCache.Values)
        {
            tileShader.Dispose();
        }
        _tileShaderCache.Clear();

        foreach (var blur in _blurCache.Values)
        {
            blur?.Dispose();
        }
        _blurCache.Clear();
    }

    /// <summary>
    /// Whether the accent stripe is drawn at the bar's left edge. On by default.
    /// </summary>
    public bool EnableLeftAccentStripe { get; set; } = true;

    /// <summary>The layout rule applied to progress rects before they are drawn.</summary>
    public ProgressBarLayout ProgressBarLayout { get; set; } = new();
}
