/*
 * Draws a fixed preview of a dependency link style onto a Skia canvas. Render clears the canvas,
 * copies the style's colour, width and dash into cached paints, and places two labelled bars on
 * either side of the vertical middle. It then draws the link between them in one of three ways
 * chosen by the routing style, and adds an arrowhead placed by ArrowPositionHelper. The class owns
 * all its paints and releases them in Dispose.
 */
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Components.DependencyRouting;
using SyncGantt.Components.Skia;
using SyncGantt.Utils;

namespace SyncGantt.Components
{
    /// <summary>
    /// Skia-based preview renderer for dependency link styles.
    /// Draws two sample task bars and the styled link between them onto an SKCanvas.
    /// </summary>
    public sealed class DependencyLinkPreviewRenderer : IDisposable
    {
        /// <summary>
        /// Fill for the bars; the border paint is drawn over the same rounded rectangle afterwards.
        /// </summary>
        private readonly SKPaint _taskPaint = new()
        {
            Style = SKPaintStyle.Fill,
            IsAntialias = true,
            Color = new SKColor(0xdd, 0xdd, 0xdd)
        };

        private readonly SKPaint _taskBorderPaint = new()
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1,
            IsAntialias = true,
            Color = new SKColor(0xbb, 0xbb, 0xbb)
        };

        private readonly SKPaint _textPaint = new()
        {
            Color = new SKColor(0x66, 0x66, 0x66),
            TextSize = 9,
            IsAntialias = true,
            Typeface = GanttFonts.CreateDefault()
        };

        /// <summary>
        /// Starts with no dash; SyncPaints sets the real dash pattern on every Render call.
        /// </summary>
        private readonly OwnedDashedPaint _linePaint = new(
            new SKPaint { Style = SKPaintStyle.Stroke, IsAntialias = true },
            ReadOnlySpan<float>.Empty);

        private readonly SKPaint _arrowFillPaint = new() { Style = SKPaintStyle.Fill, IsAntialias = true };

        private readonly SKPaint _arrowStrokePaint = new() { Style = SKPaintStyle.Stroke, IsAntialias = true };

        private bool _disposed;
        private const float Padding = 10f;
        private const float TaskBarHeight = 16f;
        private const float TaskBarWidth = 80f;
        private const float TaskBarCornerRadius = 3f;

        /// <summary>
        /// Renders a preview of the given DependencyLinkStyle onto the provided SKCanvas.
        /// </summary>
        public void Render(SKCanvas canvas, SKImageInfo info, DependencyLinkStyle style)
        {
            canvas.Clear(SKColors.White);

            SyncPaints(style);

            // The predecessor bar ends 4 units above the middle and the successor bar starts 4
            // units below it, so the link always runs down and to the right. With a height of 60,
            // midY is 30: the predecessor bar spans 10 to 26 and the successor bar spans 34 to 50.
            float midY = info.Height / 2f;

            var predRect = new SKRect(
                Padding,
                midY - TaskBarHeight - 4,
                Padding + 80,
                midY - 4);

            // The successor bar is anchored to the right edge. With a width of 300 it spans x 210
            // to 290.
            var succRect = new SKRect(
                info.Width - Padding - TaskBarWidth,
                midY + 4,
                info.Width - Padding,
                midY + 4 + TaskBarHeight);

            // Bars are drawn before the link, so the line and arrow appear on top of them.
            DrawTaskBar(canvas, predRect, "Pred");
            DrawTaskBar(canvas, succRect, "Succ");

            DrawDependencyLine(canvas, predRect, succRect, style);
        }

        /// <summary>
        /// Synchronizes the cached paint colours/stroke widths to the style for the
        /// current frame. Called once at the top of Render; all downstream draws use
        /// the cached paints instead of allocating per frame.
        /// </summary>
        private void SyncPaints(DependencyLinkStyle style)
        {
            // Every style-dependent paint value is set here on each call, so no value from a
            // previously rendered style carries over.
            _linePaint.Paint.Color = style.LineColor;
            _linePaint.Paint.StrokeWidth = style.StrokeWidth;
            _linePaint.SetDash(style.GetDashPattern());
            _arrowFillPaint.Color = style.LineColor;
            _arrowStrokePaint.Color = style.LineColor;
            _arrowStrokePaint.StrokeWidth = style.StrokeWidth;
        }

        private void DrawTaskBar(SKCanvas canvas, SKRect rect, string label)
        {
            canvas.DrawRoundRect(rect, TaskBarCornerRadius, TaskBarCornerRadius, _taskPaint);
            canvas.DrawRoundRect(rect, TaskBarCornerRadius, TaskBarCornerRadius, _taskBorderPaint);

            float textX = rect.Left + 4;
            // The label baseline sits 3 units below the bar's vertical centre, inset 4 units from
            // its left edge.
            float textY = rect.MidY + 3;
            canvas.DrawText(label, textX, textY, _textPaint);
        }

        private void DrawDependencyLine(SKCanvas canvas, SKRect predRect, SKRect succRect, DependencyLinkStyle style)
        {
            // The link starts just right of the predecessor and ends just left of the successor,
            // each gap being TaskEdgePadding, at each bar's mid-height.
            float startX = predRect.Right + style.TaskEdgePadding;
            float startY = predRect.MidY;
            float endX = succRect.Left - style.TaskEdgePadding;
            float endY = succRect.MidY;

            switch (style.RoutingStyle)
            {
                case DependencyRoutingStyle.Bezier:
                    DrawBezierRoute(canvas, startX, startY, endX, endY, style);
                    break;
                case DependencyRoutingStyle.Straight:
                    canvas.DrawLine(startX, startY, endX, endY, _linePaint.Paint);
                    var (sx, sy, sdx, sdy) = ArrowPositionHelper.GetStraightArrowPosition(startX, startY, endX, endY, style.ArrowPosition, style.ArrowSize);
                    DrawArrowHead(canvas, sx, sy, sdx, sdy, style);
                    break;
                // Any routing value other than Bezier or Straight is drawn as orthogonal.
                default: // Orthogonal
                    DrawOrthogonalRoute(canvas, predRect, startX, startY, endX, endY, style);
                    break;
            }
        }

        private void DrawOrthogonalRoute(SKCanvas canvas, SKRect predRect,
            float startX, float startY, float endX, float endY, DependencyLinkStyle style)
        {
            // The route steps right by ChannelPadding, drops to ChannelPadding below the
            // predecessor bar, and runs across to arrowTipX. It then turns to the successor's
            // mid-height and goes into the end point. arrowTipX is held at 2 or more. For example,
            // endX 200 with ArrowLeadIn 10 gives 190.
            float channelX = startX + style.ChannelPadding;
            float channelY = predRect.Bottom + style.ChannelPadding;
            float arrowTipX = Math.Max(endX - style.ArrowLeadIn, 2f);

            float r = style.CornerRadius;
            SKPoint[] points =
            {
                new SKPoint(startX, startY),
                new SKPoint(channelX, startY),
                new SKPoint(channelX, channelY),
                new SKPoint(arrowTipX, channelY),
                new SKPoint(arrowTipX, endY),
                new SKPoint(endX, endY),
            };

            using var path = new SKPath();
            path.MoveTo(points[0]);
            // Each interior point becomes a corner rounded with radius r by arcing toward the next
            // point. The final segment to the end point is a plain line.
            for (int i = 1; i < points.Length - 1; i++)
                path.ArcTo(points[i].X, points[i].Y, points[i + 1].X, points[i + 1].Y, r);
            path.LineTo(points[points.Length - 1]);
            canvas.DrawPath(path, _linePaint.Paint);

            // The arrow is placed on the same point list used to build the path.
            var (tipX, tipY, dirX, dirY) = ArrowPositionHelper.GetArrowOnPath(points, style.ArrowPosition, style.ArrowSize);
            DrawArrowHead(canvas, tipX, tipY, dirX, dirY, style);
        }

        private void DrawBezierRoute(SKCanvas canvas, float startX, float startY,
            float endX, float endY, DependencyLinkStyle style)
        {
            // The control-point offset is the largest of 40% of the horizontal span, 30% of the
            // vertical span, and 30. For dx 100 and dy 20 this is max(40, 6, 30) = 40. Both
            // control points are horizontal from their endpoints, so the curve leaves and enters
            // level.
            float dx = Math.Abs(endX - startX);
            float dy = Math.Abs(endY - startY);
            float cp = Math.Max(Math.Max(dx * 0.4f, dy * 0.3f), 30f);

            float cp1x = startX + cp;
            float cp1y = startY;
            float cp2x = endX - cp;
            float cp2y = endY;

            using var path = new SKPath();
            path.MoveTo(startX, startY);
            path.CubicTo(cp1x, cp1y, cp2x, cp2y, endX, endY);
            canvas.DrawPath(path, _linePaint.Paint);

            // The arrow is placed from the same four curve points used to draw the path.
            var (tipX, tipY, dirX, dirY) = ArrowPositionHelper.GetBezierArrowPosition(
                startX, startY, cp1x, cp1y, cp2x, cp2y, endX, endY, style.ArrowPosition, style.ArrowSize);
            DrawArrowHead(canvas, tipX, tipY, dirX, dirY, style);
        }

        private void DrawArrowHead(SKCanvas canvas, float tipX, float tipY,
            float dirX, float dirY, DependencyLinkStyle style)
        {
            ArrowHeadDrawer.Draw(canvas, tipX, tipY, dirX, dirY, style.ArrowSize, style.ArrowStyle,
                _arrowFillPaint, _arrowStrokePaint);
        }

        public void Dispose()
        {
            // The flag makes a repeated Dispose call do nothing, so each owned paint is disposed
            // only once.
            if (_disposed) return;
            _disposed = true;
            _taskPaint.Dispose();
            _taskBorderPaint.Dispose();
            _textPaint.Dispose();
            _linePaint.Dispose();
            _arrowFillPaint.Dispose();
            _arrowStrokePaint.Dispose();
        }
    }
}
