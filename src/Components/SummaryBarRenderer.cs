using System;
using System.Drawing;
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Utils;

namespace SyncGantt.Components
{
    /// <summary>
    /// 요약(롤업) 막대와 캡션, 확장/축소 토글을 그리는 렌더러.
    /// </summary>
    internal sealed class SummaryBarRenderer : IDisposable
    {
        #region Fields

        private static readonly SKColor ToggleBorderColor = SKColor.Parse("#D5D9E2");
        private static readonly SKColor GlyphColor = SKColor.Parse("#1A1D23");
        private static readonly SKColor CaptionColor = SKColor.Parse("#1A1D23");

        private readonly SKPaint _bodyPaint = new SKPaint
        {
            // 바디 DrawRect·삼각 캡용.
            Style = SKPaintStyle.Fill,
            IsAntialias = true,
        };

        private readonly SKPaint _progressPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            IsAntialias = true,
        };

        private readonly SKPaint _toggleFillPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            IsAntialias = true,
            Color = SKColors.White,
        };

        private readonly SKPaint _toggleBorderPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1f,
            IsAntialias = true,
            Color = ToggleBorderColor,
        };

        private readonly SKPaint _glyphPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = GanttConstants.SummaryToggleGlyphStroke,
            IsAntialias = true,
            Color = GlyphColor,
            StrokeCap = SKStrokeCap.Round,
        };

        private readonly SKPaint _captionPaint = new SKPaint
        {
            IsAntialias = true,
            TextSize = 11f,
            Color = CaptionColor,
        };

        private readonly SKPath _capPath = new SKPath();

        // 외부 typeface 지원을 위해 복제 소유본을 들고 있는다. null이면 생성자에서 주입된 _borrowedTypeface를
        // 그대로 쓰는 내장 기본값 상태.
        private readonly SKTypeface _borrowedTypeface;
        private SKTypeface? _ownedTypeface;

        #endregion

        #region Properties

        /// <summary>요약 막대 스타일. 교체 가능(<c>{ get; set; }</c>).</summary>
        public SummaryBarStyle Style { get; set; } = SummaryBarStyle.Default;

        #endregion

        #region Constructor

        public SummaryBarRenderer(SKTypeface typeface)
        {
            _borrowedTypeface = typeface;
            _captionPaint.Typeface = typeface;
        }

        #endregion

        #region FontList-backed typeface 회전

        /// <summary>
        /// 해석된 글꼴 스타일로 캡션 typeface·크기·색을 교체한다. 외부 typeface는 복제한 소유본으로만 쓴다.
        /// 내장 기본값이면 생성자에서 받은 typeface와 기본 크기·색으로 되돌린다.
        /// </summary>
        internal void ApplyFont(in ResolvedFontStyle resolved)
        {
            if (resolved.IsBuiltInDefault)
            {
                // 이미 기본값 상태면 아무것도 안 한다.
                // typeface가 _captionPaint.Typeface에 물려 있으므로, 소유본을 놓기 전에 되돌린다.
                if (_ownedTypeface == null) return;
                _captionPaint.Typeface = _borrowedTypeface;
                _captionPaint.TextSize = 11f;
                _captionPaint.Color = CaptionColor;
                // The borrowed typeface is restored to the paint before the owned copy is
                // disposed, so the paint never holds a disposed typeface.
                _ownedTypeface!.Dispose();
                _ownedTypeface = null;
                return;
            }

            // 크기가 없으면 기본 크기, 색이 없으면 원래 색(CaptionColor)으로 폴백한다.
            GanttFontPaintExtensions.SwapOwnedTypeface(_captionPaint, ref _ownedTypeface, resolved);
            _captionPaint.TextSize = resolved.Size > 0f ? resolved.Size : 11f;
            _captionPaint.Color = resolved.Color ?? CaptionColor;
        }

        #endregion

        #region Render

        /// <summary>
        /// 요약 막대·토글·캡션을 그리고, 확장/축소 토글 히트 영역을 돌려준다(토글을 그리지 않았으면 빈 사각형).
        /// 캡션은 시작점이 <c>viewport</c> 오른쪽 끝을 넘으면 그리지 않는다.
        /// </summary>
        public SKRect Render(
            SKCanvas canvas,
            Rectangle viewport,
            GanttTask task,
            SKRect slotRect,
            bool isCollapsed)
        {
            var style = Style;
            var body = SummaryBarGeometry.GetBodyRect(slotRect, style.BarHeight);

            // 1) 바디
            _bodyPaint.Color = style.BarColor;
            canvas.DrawRect(body, _bodyPaint);

            // 2) 진행률 채움 — 바디 높이 그대로, 폭만 진행률(0~100)에 비례한다.
            if (style.ShowProgress && task.Progress > 0)
            {
                // Progress is clamped to 0..100, so a value above 100 fills only the body width
                // and never spills past it.
                var filledWidth = body.Width * (float)(Math.Clamp(task.Progress, 0d, 100d) / 100d);
                _progressPaint.Color = style.ProgressColor;
                canvas.DrawRect(SKRect.Create(body.Left, body.Top, filledWidth, body.Height), _progressPaint);
            }

            // 3) 좌우 캡 삼각형 — 바디와 같은 색·같은 Paint.
            //    너무 좁은 슬롯이면 아예 그리지 않는다.
            if (style.ShowEndCaps && SummaryBarGeometry.ShouldDrawEndCaps(slotRect.Width))
            {
                // The caps use _bodyPaint, which still holds the BarColor set at step 1, so they
                // match the body and are not the progress colour.
                DrawEndCap(canvas, SummaryBarGeometry.GetLeftCapPoints(body));
                DrawEndCap(canvas, SummaryBarGeometry.GetRightCapPoints(body));
            }

            // 4) 확장/축소 토글
            var toggleHitRect = SKRect.Empty;
            if (style.ShowExpandToggle)
            {
                // The box sits left of the slot and is clamped to the viewport, so a bar that
                // starts off-screen still shows a reachable toggle.
                var box = SummaryBarGeometry.GetToggleBoxRect(slotRect, style.BarHeight, viewport.X);
                using (var boxRound = new SKRoundRect(box, SummaryBarGeometry.ToggleBoxCornerRadius))
                {
                    canvas.DrawRoundRect(boxRound, _toggleFillPaint);
                    canvas.DrawRoundRect(boxRound, _toggleBorderPaint);
                    const float glyphHalf = SummaryBarGeometry.ToggleGlyphHalfSize;
                    // 가로획: 모든 상태 공통.
                    canvas.DrawLine(box.MidX - glyphHalf, box.MidY, box.MidX + glyphHalf, box.MidY, _glyphPaint);
                    if (isCollapsed)
                    {
                        // 세로획: [+] 상태에만.
                        canvas.DrawLine(box.MidX, box.MidY - glyphHalf, box.MidX, box.MidY + glyphHalf, _glyphPaint);
                    }
                    // The hit rect is returned only when the toggle is drawn; otherwise it stays
                    // Empty, which TaskBarHit.HasToggle reads as no toggle.
                    toggleHitRect = SummaryBarGeometry.GetToggleHitRect(box);
                }
            }

            // 5) 캡션 — 시작점이 viewport 오른쪽 끝을 넘으면 그리지 않는다.
            if (style.ShowCaption && !string.IsNullOrEmpty(task.Name))
            {
                var captionX = slotRect.Right + SummaryBarGeometry.CaptionGap;
                // Only the start point is checked; the text may still run past the right edge and
                // be clipped by the canvas.
                if (captionX < viewport.X + viewport.Width)
                {
                    var metrics = _captionPaint.FontMetrics;
                    // Centres the text vertically on the body. Ascent is negative, so the baseline
                    // moves below MidY by half the glyph height.
                    var baselineY = body.MidY - (metrics.Ascent + metrics.Descent) / 2f;
                    canvas.DrawText(GanttText.NormalizeSingleLine(task.Name), captionX, baselineY, _captionPaint);
                }
            }

            return toggleHitRect;
        }

        private void DrawEndCap(SKCanvas canvas, (SKPoint corner, SKPoint inner, SKPoint outer) points)
        {
            // The path is reused between caps and has to be reset first, or the second triangle
            // would join onto the first.
            _capPath.Reset();
            _capPath.MoveTo(points.corner);
            _capPath.LineTo(points.inner);
            _capPath.LineTo(points.outer);
            _capPath.Close();
            canvas.DrawPath(_capPath, _bodyPaint);
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            _bodyPaint.Dispose();
            _progressPaint.Dispose();
            _toggleFillPaint.Dispose();
            _toggleBorderPaint.Dispose();
            _glyphPaint.Dispose();
            _captionPaint.Dispose();
            _ownedTypeface?.Dispose();
            _capPath.Dispose();
        }

        #endregion
    }
}
