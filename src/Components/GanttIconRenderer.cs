/*
 * Draws a clamp icon from a vector path onto a SkiaSharp canvas, using one fill paint and one
 * stroke paint owned by each instance. The path is parsed once, on first use, and shared by every
 * instance. Each draw scales the path uniformly from its height, centers it on a point, and paints
 * the fill and then the outline. The band and color variants work out their arguments or paint
 * settings and then call the core draw method.
 */
using System;
using SkiaSharp;

namespace SyncGantt.Components
{
    /// <summary>
    /// Handles rendering of icons on the Gantt chart
    /// </summary>
    public sealed class GanttIconRenderer : IDisposable
    {
        private readonly SKPaint _fillPaint;
        private readonly SKPaint _strokePaint;

        public GanttIconRenderer()
        {
            _fillPaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                Color = SKColors.Black
            };

            _strokePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 1.0f,
                IsAntialias = true,
                Color = SKColors.Black
            };
        }

        public SKColor FillColor
        {
            get => _fillPaint.Color;
            set => _fillPaint.Color = value;
        }

        public SKColor StrokeColor
        {
            get => _strokePaint.Color;
            set => _strokePaint.Color = value;
        }

        public float StrokeWidth
        {
            get => _strokePaint.StrokeWidth;
            // Widths below 0.5 are raised to 0.5, so setting 0 gives 0.5.
            set => _strokePaint.StrokeWidth = Math.Max(0.5f, value);
        }

        /// <summary>
        /// Lazy defers parsing until the first draw, and the single SKPath is shared by all
        /// instances; Dispose does not release it.
        /// </summary>
        private static readonly Lazy<SKPath> _clampPath = new Lazy<SKPath>(() =>
            SKPath.ParseSvgPathData(
                "M51.828,0h19.225c-6.459,29.306-7.173,46.107,0,75.412H51.828C58.696,46.109,58.589,29.307,51.828,0L51.828,0z M42.945,41.885L27.719,61.602l-8.453-6.795l8.713-11.682L0,43.133V32.304l27.987-0.014l-8.713-11.689l8.454-6.794l15.068,19.514 C45.317,36.582,45.518,38.553,42.945,41.885L42.945,41.885z M79.936,41.885l15.226,19.717l8.453-6.795L94.9,43.125l27.979,0.008 V32.304l-27.986-0.014l8.714-11.689l-8.454-6.794L80.085,33.321C77.563,36.582,77.362,38.553,79.936,41.885L79.936,41.885z"));

        public void DrawClampIcon(SKCanvas canvas, float centerX, float centerY, float size)
        {
            if (size <= 0)
            {
                return;
            }

            // The path spans 122.88 x 75.412 units. Scale uniformly by height so the
            // icon fits within the provided band, preserving its aspect ratio.
            float scale = Math.Max(0.1f, Math.Min(10f, size / 75.412f));
            // With size 20, scale is 20 / 75.412 ≈ 0.265, giving an icon about 32.6 wide and 20
            // high. Because scale is held between 0.1 and 10, sizes below about 7.5 draw larger
            // than asked and sizes above about 754 draw smaller.
            float iconWidth = 122.88f * scale;
            float iconHeight = 75.412f * scale;

            float left = centerX - (iconWidth / 2f);
            float top = centerY - (iconHeight / 2f);

            // Save and Restore keep the translate and scale from affecting later drawing on the
            // same canvas. Stroke width is in path units and is scaled too, so a width of 1.0 at
            // scale 0.265 renders about 0.27 pixels wide.
            canvas.Save();
            canvas.Translate(left, top);
            canvas.Scale(scale, scale);
            canvas.DrawPath(_clampPath.Value, _fillPaint);
            // The stroke is drawn after the fill, so the outline sits on top of the filled shape.
            canvas.DrawPath(_clampPath.Value, _strokePaint);
            canvas.Restore();
        }

        /// <summary>
        /// Center a clamp icon on a reserved top band of the row (from bandTop for bandHeight),
        /// so the icon never intrudes into the bar area below.
        /// </summary>
        public void DrawClampIconInBand(SKCanvas canvas, float centerX, float bandTop, float bandHeight)
        {
            if (bandHeight <= 0)
            {
                return;
            }

            // With bandTop 10 and bandHeight 20, the icon is centered at y 20 with size 20, which
            // fills the band's height.
            float centerY = bandTop + (bandHeight / 2f);
            DrawClampIcon(canvas, centerX, centerY, bandHeight);
        }

        public void DrawClampIcon(SKCanvas canvas, float centerX, float centerY, float size,
            SKColor fillColor, SKColor strokeColor, float strokeWidth)
        {
            // These overrides change the instance's shared paints, so the previous values are
            // saved and restored.
            var savedFill = FillColor;
            var savedStroke = StrokeColor;
            var savedWidth = StrokeWidth;
            try
            {
                FillColor = fillColor;
                StrokeColor = strokeColor;
                StrokeWidth = strokeWidth;
                DrawClampIcon(canvas, centerX, centerY, size);
            }
            finally
            {
                FillColor = savedFill;
                StrokeColor = savedStroke;
                StrokeWidth = savedWidth;
            }
        }

        // Generic icon drawing method for easy extension
        public void DrawIcon(SKCanvas canvas, IconType iconType, float centerX, float centerY, float size)
        {
            switch (iconType)
            {
                case IconType.Clamp:
                    DrawClampIcon(canvas, centerX, centerY, size);
                    break;
                // Clamp is the only icon type handled, and any other value throws.
                default:
                    throw new ArgumentException($"Unsupported icon type: {iconType}");
            }
        }

        public void Dispose()
        {
            // This releases both paints; the shared path is not released here.
            _fillPaint?.Dispose();
            _strokePaint?.Dispose();
        }
    }
}
