/*
 * Builds SkiaSharp shaders that fill task bars with repeating patterns or two-color linear
 * gradients. CreatePatternShader picks the pattern color (an explicit foreground or one derived
 * from the base color's luminance), clamps the device scale, and dispatches on the pattern type,
 * returning null for Solid and unhandled types. Tiled patterns pass a drawing callback to
 * CreateTileShader. It clears a device-resolution bitmap to the base color, runs the callback
 * under a content scale, and wraps the bitmap in a repeating shader mapped back to draw units. The
 * snap helpers round stroke widths to whole device pixels when that content scale exceeds 1, while
 * the gradients skip the bitmap and span the target rect instead.
 */
using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Components;

internal static class TaskBarPatternFactory
{
    private const float DefaultPatternAlpha = 0.5f;
    private const float MinDotRadius = 0.5f;
    private const float MinDotTile = 2f;
    private const float ZigzagAmplitude = 3.0f;
    private const float WaveAmplitude = 4.0f;

    // The device-aware patterns render into a tile bitmap at
    // logicalTile * device-scale; the cap keeps tile bitmaps bounded.
    private const float MaxDeviceScale = 8.0f;

    /// <summary>
    /// Each call builds a new shader, which the preview renderer disposes after one draw. spacing
    /// and strokeWidth are read per pattern, with pattern-specific minimums. targetRect is read
    /// only by the two gradients, and deviceScale only by the tiled patterns.
    /// </summary>
    public static SKShader? CreatePatternShader(
        FillPatternType patternType,
        SKColor baseColor,
        SKColor? foregroundColor,
        float spacing,
        float strokeWidth,
        SKRect? targetRect = null,
        // Ensure 1-device-pixel geometry when draw units are not device pixels.
        float deviceScale = 1f)
    {
        if (patternType == FillPatternType.Solid)
            return null;

        // An explicit foreground wins even when it equals the base color; only null triggers the
        // luminance-based derivation.
        var patternColor = foregroundColor ?? CalculatePatternColor(baseColor);
        var effectiveDeviceScale = NormalizeDeviceScale(deviceScale);

        // Stripe angles are degrees: 0 is a horizontal band, 90 a vertical one, and 45 and -45 the
        // two diagonals.
        return patternType switch
        {
            FillPatternType.HorizontalStripe => CreateStripeShader(baseColor, patternColor, spacing, strokeWidth, 0, effectiveDeviceScale),
            FillPatternType.VerticalStripe => CreateStripeShader(baseColor, patternColor, spacing, strokeWidth, 90, effectiveDeviceScale),
            FillPatternType.DiagonalStripeDown => CreateStripeShader(baseColor, patternColor, spacing, strokeWidth, 45, effectiveDeviceScale),
            FillPatternType.DiagonalStripeUp => CreateStripeShader(baseColor, patternColor, spacing, strokeWidth, -45, effectiveDeviceScale),
            FillPatternType.Grid => CreateGridShader(baseColor, patternColor, spacing, strokeWidth, effectiveDeviceScale),
            FillPatternType.Checker => CreateCheckerShader(baseColor, patternColor, spacing, effectiveDeviceScale),
            FillPatternType.Dot => CreateDotShader(baseColor, patternColor, spacing, strokeWidth, effectiveDeviceScale),
            FillPatternType.Hatching => CreateHatchingShader(baseColor, patternColor, spacing, strokeWidth, effectiveDeviceScale),
            FillPatternType.CrossHatching => CreateCrossHatchingShader(baseColor, patternColor, spacing, strokeWidth, effectiveDeviceScale),
            FillPatternType.Zigzag => CreateZigzagShader(baseColor, patternColor, spacing, strokeWidth, effectiveDeviceScale),
            FillPatternType.Diamond => CreateDiamondShader(baseColor, patternColor, spacing, effectiveDeviceScale),
            FillPatternType.Wave => CreateWaveShader(baseColor, patternColor, spacing, strokeWidth, effectiveDeviceScale),
            FillPatternType.HorizontalGradient => CreateHorizontalGradientShader(baseColor, patternColor, targetRect),
            FillPatternType.VerticalGradient => CreateVerticalGradientShader(baseColor, patternColor, targetRect),
            _ => null
        };
    }

    /// <summary>
    /// Perceived brightness uses the 0.299/0.587/0.114 luma weights. For #3D6BFF (61, 107, 255),
    /// luminance is 110.1 / 255 ≈ 0.43, so the lightening branch gives (138, 166, 255) with alpha
    /// 127. A luminance of exactly 0.5 also counts as dark.
    /// </summary>
    public static SKColor CalculatePatternColor(SKColor baseColor)
    {
        var luminance = (0.299f * baseColor.Red + 0.587f * baseColor.Green + 0.114f * baseColor.Blue) / 255f;

        if (luminance > 0.5f)
        {
            // Light bases drop to 70% per channel, truncated, so white becomes (178, 178, 178).
            return new SKColor(
                (byte)(baseColor.Red * 0.7f),
                (byte)(baseColor.Green * 0.7f),
                (byte)(baseColor.Blue * 0.7f),
                (byte)(255 * DefaultPatternAlpha));
        }
        else
        {
            // Dark bases move 40% of the way toward 255 per channel, so black becomes (102, 102,
            // 102).
            return new SKColor(
                (byte)Math.Min(255, baseColor.Red + (255 - baseColor.Red) * 0.4f),
                (byte)Math.Min(255, baseColor.Green + (255 - baseColor.Green) * 0.4f),
                (byte)Math.Min(255, baseColor.Blue + (255 - baseColor.Blue) * 0.4f),
                (byte)(255 * DefaultPatternAlpha));
        }
    }

    public static float GetDeviceScale(SKCanvas canvas)
    {
        ArgumentNullException.ThrowIfNull(canvas);

        // Only the horizontal draw-space→device scale is used for the
        // pattern tile extent and stroke snapping.
        return NormalizeDeviceScale(canvas.TotalMatrix.ScaleX);
    }

    public static float NormalizeDeviceScale(float scale)
    {
        // The negated comparison also catches NaN, because every comparison with NaN is false. So
        // 0, -2 and NaN all become 1, 2.5 stays 2.5, and 12 or infinity cap at 8.
        if (!(scale > 0f))
        {
            return 1f;
        }

        return MathF.Min(scale, MaxDeviceScale);
    }

    /// <summary>
    /// Creates a tiling bitmap in device pixels using logical content-units.
    /// The bitmap size is the logical size times the device scale, rounded to
    /// whole pixels and at least one pixel.
    /// </summary>
    private static SKShader CreateTileShader(
        float logicalWidth,
        float logicalHeight,
        float deviceScale,
        SKColor baseColor,
        Action<SKCanvas, float> draw)
    {
        // MathF.Round rounds halves to even: a 10-unit tile at scale 1.25 is 12.5 pixels and
        // becomes 12, while 12 units at 1.5 become 18.
        var pixelWidth = Math.Max(
            1,
            (int)MathF.Round(logicalWidth * deviceScale));
        var pixelHeight = Math.Max(
            1,
            (int)MathF.Round(logicalHeight * deviceScale));

        // Map content units exactly onto the whole-pixel tile bitmap.
        var contentScaleX = pixelWidth / logicalWidth;
        // Rounding can make this differ from deviceScale: the 10-unit tile above renders at a
        // content scale of 1.2, not 1.25.
        var contentScaleY = pixelHeight / logicalHeight;

        using var bitmap = new SKBitmap(pixelWidth, pixelHeight, isOpaque: false);

        using (var patternCanvas = new SKCanvas(bitmap))
        {
            // The tile background is the base color, so a pattern shader paints the whole bar, not
            // just its marks.
            patternCanvas.Clear(baseColor);

            if (contentScaleX != 1f || contentScaleY != 1f)
            {
                patternCanvas.Scale(contentScaleX, contentScaleY);
            }

            // contentScaleX is the tile's own mapping from content units to
            // device pixels; strokes snap against it.
            draw(patternCanvas, contentScaleX);
        }

        // At scale 1, one bitmap pixel is one draw unit. Otherwise the 1/deviceScale local matrix
        // maps the device-resolution bitmap back to draw units. It uses deviceScale, not the
        // rounded content scale, so the 10-unit tile above repeats every 12 / 1.25 = 9.6 units.
        if (deviceScale == 1f)
        {
            return SKShader.CreateBitmap(
                bitmap,
                SKShaderTileMode.Repeat,
                SKShaderTileMode.Repeat);
        }

        return SKShader.CreateBitmap(
            bitmap,
            SKShaderTileMode.Repeat,
            SKShaderTileMode.Repeat,
            SKMatrix.CreateScale(1f / deviceScale, 1f / deviceScale));
    }

    /// <summary>
    /// Rounds a stroke to a whole number of device pixels, at least one, only when the tile is
    /// drawn above 1x; at or below 1x the logical width comes back unchanged. Example: 1.3 units at
    /// scale 2 is 2.6 pixels, which rounds to 3 and returns 1.5 units.
    /// </summary>
    private static float SnapStrokeToDevice(float logicalStroke, float contentScale)
    {
        if (contentScale > 1f)
        {
            return MathF.Max(1f, MathF.Round(logicalStroke * contentScale)) / contentScale;
        }

        return logicalStroke;
    }

    // Snaps an edge-centered line to an even number of device pixels
    // (at least two), so both halves of the stroke cover whole pixels.
    private static float SnapEdgeCenteredStrokeToDevice(float logicalStroke, float contentScale)
    {
        if (contentScale > 1f)
        {
            // A stroke of 1 at scale 1.5 gives 1 * 1.5 * 0.5 = 0.75, which rounds to 1 and doubles
            // to 2 pixels, returned as 2 / 1.5 ≈ 1.33 units.
            return 2f * MathF.Max(1f, MathF.Round(logicalStroke * contentScale * 0.5f)) / contentScale;
        }

        return logicalStroke;
    }

    private static SKShader CreateStripeShader(SKColor baseColor, SKColor patternColor, float spacing, float strokeWidth, float angleDegrees, float deviceScale)
    {
        // Diagonal tiles are widened by about √2, and sizes truncate to whole units with a floor
        // of 12. Spacing 10 and stroke 2 give 12 for flat stripes, but 12 * 1.414 = 16.97,
        // truncated to 16, for diagonals.
        float span = angleDegrees == 45f || angleDegrees == -45f
            ? (spacing + strokeWidth) * 1.414f
            : spacing + strokeWidth;
        int size = (int)Math.Max(12, span);

        return CreateTileShader(size, size, deviceScale, baseColor, (canvas, contentScale) =>
        {
            using var patternPaint = new SKPaint
            {
                Color = patternColor,
                Style = SKPaintStyle.Fill
            };

            if (angleDegrees == 0f)
            {
                // Flat bands lie along the tile's top edge, or its left edge for 90, at the
                // snapped stroke width, giving one band per tile.
                canvas.DrawRect(0f, 0f, size, SnapStrokeToDevice(strokeWidth, contentScale), patternPaint);
            }
            else if (angleDegrees == 90f)
            {
                canvas.DrawRect(0f, 0f, SnapStrokeToDevice(strokeWidth, contentScale), size, patternPaint);
            }
            else
            {
                using var path = new SKPath();

                // Band thickness measured along the vertical axis.
                float halfStrokeFromEdge = (float)(strokeWidth * 1.5 / Math.Cos(Math.Abs(angleDegrees) * Math.PI / 180));

                // Diagonals are a closed band of slope +1 or -1 that extends past the tile. Its
                // vertical thickness is strokeWidth * 1.5 / cos 45°, about 4.24 units for a stroke
                // of 2, and it is not snapped to device pixels.
                if (angleDegrees > 0)
                {
                    path.MoveTo(-size, 0);
                    path.LineTo(size, size * 2);
                    path.LineTo(size, size * 2 - halfStrokeFromEdge);
                    path.LineTo(-size, -halfStrokeFromEdge);
                }
                else
                {
                    path.MoveTo(-size, size);
                    path.LineTo(size, -size);
                    path.LineTo(size, -size + halfStrokeFromEdge);
                    path.LineTo(-size, size + halfStrokeFromEdge);
                }

                path.Close();
                canvas.DrawPath(path, patternPaint);
            }
        });
    }

    private static SKShader CreateGridShader(SKColor baseColor, SKColor patternColor, float spacing, float strokeWidth, float deviceScale)
    {
        int size = (int)Math.Max(8, spacing);

        return CreateTileShader(size, size, deviceScale, baseColor, (canvas, contentScale) =>
        {
            using var patternPaint = new SKPaint
            {
                Color = patternColor,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = SnapEdgeCenteredStrokeToDevice(strokeWidth, contentScale),
                IsAntialias = true
            };

            // Tiles are at least 8 units. The lines lie on the top and left tile edges, so only
            // the inner half of each edge-centered stroke lands in the bitmap, giving one grid
            // line per period. At scale 2 a stroke of 1 snaps to 2 pixels, leaving 1 visible
            // pixel.
            canvas.DrawLine(0, 0, size, 0, patternPaint);
            canvas.DrawLine(0, 0, 0, size, patternPaint);
        });
    }

    // checkerSize = spacing / 2 is intentional: spacing is the
    // full-period size; each cell is half the period.
    private static SKShader CreateCheckerShader(SKColor baseColor, SKColor patternColor, float spacing, float deviceScale)
    {
        int cellLogical = (int)Math.Max(4, spacing / 2f);
        // Cells truncate to whole units, at least 4, so spacing 10 gives 5. Above 1x the cell is
        // snapped so that cell and tile edges land on device pixels: cell 5 at scale 1.5 is 7.5
        // pixels, rounds to 8 and becomes 5.33 units, for a 16-pixel tile. The draw callback
        // therefore ignores its content scale.
        var snappedCellLogical = deviceScale > 1f
            ? MathF.Max(1, MathF.Round(cellLogical * deviceScale)) / deviceScale
            : cellLogical;

        return CreateTileShader(snappedCellLogical * 2f, snappedCellLogical * 2f, deviceScale, baseColor, (canvas, _) =>
        {
            using var patternPaint = new SKPaint
            {
                Color = patternColor,
                Style = SKPaintStyle.Fill
            };

            canvas.DrawRect(0, 0, snappedCellLogical, snappedCellLogical, patternPaint);
            canvas.DrawRect(snappedCellLogical, snappedCellLogical, snappedCellLogical, snappedCellLogical, patternPaint);
        });
    }

    // The dot tile is never smaller than MinDotTile.
    internal static int DotTileSize(float spacing)
    {
        return (int)Math.Max(MinDotTile, spacing);
    }

    private static SKShader CreateDotShader(SKColor baseColor, SKColor patternColor, float spacing, float strokeWidth, float deviceScale)
    {
        int size = DotTileSize(spacing);

        return CreateTileShader(size, size, deviceScale, baseColor, (canvas, contentScale) =>
        {
            using var patternPaint = new SKPaint
            {
                Color = patternColor,
                Style = SKPaintStyle.Fill,
                IsAntialias = true
            };

            // Dot geometry is worked out in device pixels and divided by contentScale when drawn.
            // strokeWidth is the dot diameter: at least 1 unit, rounded to whole pixels above 1x,
            // then clamped between 1 pixel and the tile size less one pixel.
            float sizeDevice = MathF.Round(size * contentScale);
            float strokeDevice = MathF.Max(strokeWidth, 1f) * contentScale;

            if (contentScale > 1f)
            {
                strokeDevice = MathF.Round(strokeDevice);
            }

            strokeDevice = Math.Clamp(strokeDevice, 1f, MathF.Max(1f, sizeDevice - 1f));

            // Even diameters center on a pixel boundary, odd ones on a pixel center.
            float centerDevice = MathF.Abs(strokeDevice - MathF.Round(strokeDevice)) < 0.0001f &&
                ((int)MathF.Round(strokeDevice) & 1) == 0
                ? MathF.Round(sizeDevice / 2f)
                : MathF.Floor(sizeDevice / 2f) + 0.5f;

            // Even whole diameters center on a pixel boundary, and all others on a pixel center.
            // With a 6-unit tile at content scale 2 (12 pixels), stroke 2 gives a 4-pixel dot
            // centered at 6 that covers pixels 4–8. Stroke 1.5 gives a 3-pixel dot centered at 6.5
            // that covers pixels 5–8.
            canvas.DrawCircle(centerDevice / contentScale, centerDevice / contentScale, strokeDevice / 2f / contentScale, patternPaint);
        });
    }

    private static SKShader CreateHatchingShader(SKColor baseColor, SKColor patternColor, float spacing, float strokeWidth, float deviceScale)
    {
        int size = (int)Math.Max(8, spacing);

        return CreateTileShader(size, size, deviceScale, baseColor, (canvas, _) =>
        {
            using var patternPaint = new SKPaint
            {
                Color = patternColor,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = strokeWidth,
                IsAntialias = true
            };

            // Hatching strokes are not snapped. The main line runs from bottom-left to top-right.
            // The copies shifted one tile left and one tile right supply the stroke thickness near
            // the top-left and bottom-right corners, so the diagonal stays continuous across tile
            // seams.
            canvas.DrawLine(0, size, size, 0, patternPaint);
            canvas.DrawLine(-size, size, 0, 0, patternPaint);
            canvas.DrawLine(size, size * 2, size * 2, size, patternPaint);
        });
    }

    private static SKShader CreateCrossHatchingShader(SKColor baseColor, SKColor patternColor, float spacing, float strokeWidth, float deviceScale)
    {
        int size = (int)Math.Max(8, spacing);

        return CreateTileShader(size, size, deviceScale, baseColor, (canvas, _) =>
        {
            using var patternPaint = new SKPaint
            {
                Color = patternColor,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = strokeWidth,
                IsAntialias = true
            };

            canvas.DrawLine(0, 0, size, size, patternPaint);
            canvas.DrawLine(0, size, size, 0, patternPaint);
        });
    }

    private static SKShader CreateZigzagShader(SKColor baseColor, SKColor patternColor, float spacing, float strokeWidth, float deviceScale)
    {
        int size = (int)Math.Max(8, spacing);

        // The tile is twice as wide as it is tall, to hold one full up-and-down period. The
        // amplitude stays 3 whatever the spacing, so for size 8 the center is y = 4 and the peaks
        // are at y = 1 and y = 7. The path ends on the center line, so tiles join.
        return CreateTileShader(size * 2, size, deviceScale, baseColor, (canvas, _) =>
        {
            using var patternPaint = new SKPaint
            {
                Color = patternColor,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = strokeWidth,
                IsAntialias = true,
                StrokeCap = SKStrokeCap.Round
            };

            using var path = new SKPath();
            float centerY = size / 2.0f;

            path.MoveTo(0, centerY);
            path.LineTo(size / 2.0f, centerY - ZigzagAmplitude);
            path.LineTo(size, centerY);
            path.LineTo(size * 1.5f, centerY + ZigzagAmplitude);
            path.LineTo(size * 2, centerY);

            canvas.DrawPath(path, patternPaint);
        });
    }

    private static SKShader CreateDiamondShader(SKColor baseColor, SKColor patternColor, float spacing, float deviceScale)
    {
        int size = (int)Math.Max(16, spacing * 2);

        return CreateTileShader(size, size, deviceScale, baseColor, (canvas, _) =>
        {
            using var patternPaint = new SKPaint
            {
                Color = patternColor,
                Style = SKPaintStyle.Fill,
                IsAntialias = true
            };

            float centerX = size / 2f;
            float centerY = size / 2f;
            using var diamondPath = new SKPath();

            diamondPath.MoveTo(centerX, 0);
            diamondPath.LineTo(size, centerY);
            diamondPath.LineTo(centerX, size);
            diamondPath.LineTo(0, centerY);
            diamondPath.Close();

            // Tiles are twice the spacing, at least 16 units. The edge-midpoint rhombus is scaled
            // to 65% about the center, so a 20-unit tile holds a 13-unit diamond with 7 units of
            // base color between neighbors.
            var transform = SKMatrix.CreateScale(0.65f, 0.65f, centerX, centerY);
            using var transformedPath = new SKPath();
            diamondPath.Transform(transform, transformedPath);

            canvas.DrawPath(transformedPath, patternPaint);
        });
    }

    private static SKShader CreateWaveShader(SKColor baseColor, SKColor patternColor, float spacing, float strokeWidth, float deviceScale)
    {
        // Spacing 10 gives a 30 × 20 tile holding two full periods, drawn as four half-waves 7.5
        // units wide around midY = 10.
        int cycle = (int)Math.Max(10, spacing);
        int size = cycle * 3;
        int height = cycle * 2;

        return CreateTileShader(size, height, deviceScale, baseColor, (canvas, _) =>
        {
            using var patternPaint = new SKPaint
            {
                Color = patternColor,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = strokeWidth,
                IsAntialias = true,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round
            };

            using var wavePath = new SKPath();
            float midY = height / 2f;
            float waveWidth = size / 4f;
            // Quad control points sit at twice the wave's peak height.
            float controlOffset = WaveAmplitude * 2;

            // A quadratic segment reaches half its control offset at its midpoint, so the peaks
            // sit 4 units from midY (y = 6 and y = 14 in the 30 × 20 tile). The path ends on midY
            // at x = size, so tiles join.
            wavePath.MoveTo(0, midY);
            wavePath.QuadTo(waveWidth / 2, midY - controlOffset, waveWidth, midY);
            wavePath.QuadTo(waveWidth * 1.5f, midY + controlOffset, waveWidth * 2, midY);
            wavePath.QuadTo(waveWidth * 2.5f, midY - controlOffset, waveWidth * 3, midY);
            wavePath.QuadTo(waveWidth * 3.5f, midY + controlOffset, size, midY);

            canvas.DrawPath(wavePath, patternPaint);
        });
    }

    private static SKShader CreateHorizontalGradientShader(SKColor baseColor, SKColor patternColor, SKRect? targetRect)
    {
        // Without a target rect, the gradient spans a default 100 × 20 rect at the origin. It runs
        // left to right from the base color to the pattern color, and Clamp holds the end colors
        // beyond the rect.
        var rect = targetRect ?? SKRect.Create(0, 0, 100, 20);

        return SKShader.CreateLinearGradient(
            new SKPoint(rect.Left, rect.MidY),
            new SKPoint(rect.Right, rect.MidY),
            [baseColor, patternColor],
            SKShaderTileMode.Clamp);
    }

    private static SKShader CreateVerticalGradientShader(SKColor baseColor, SKColor patternColor, SKRect? targetRect)
    {
        // The color order is the reverse of the horizontal gradient: pattern color at the top,
        // base color at the bottom.
        var rect = targetRect ?? SKRect.Create(0, 0, 100, 20);

        return SKShader.CreateLinearGradient(
            new SKPoint(rect.MidX, rect.Top),
            new SKPoint(rect.MidX, rect.Bottom),
            [patternColor, baseColor],
            SKShaderTileMode.Clamp);
    }
}
