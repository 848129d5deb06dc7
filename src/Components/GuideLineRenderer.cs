/*
 * Draws vertical guide lines at given dates across the viewport, each with its own color, width
 * and optional dash, plus an optional label near the top. One line paint and one label paint are
 * shared by all lines, so Render overwrites their settings for each line. ApplyFont swaps in a
 * host typeface and size, and Dispose releases the paints and any typeface held.
 */
using SkiaSharp;
using SyncGantt.Components.Skia;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Utils;

namespace SyncGantt.Components;

/// <summary>
/// 타임라인에서 날짜를 콕 집어 라벨을 붙일 수 있는 세로 점선 GuideLine 을 그리는 전용 컴포넌트.
/// 본체(<see cref="GanttCore"/>)는 이 컴포넌트에 스케일/뷰포트만 넘겨준다 (역할 분리).
///
/// 그리는 내용: 날짜 위치의 세로 점선 + 상단에 라벨 텍스트.
/// </summary>
internal sealed class GuideLineRenderer : IDisposable
{
    // 점선/실선을 겸용한다 (대시 패턴이 없으면 실선).
    private readonly SyncGantt.Components.Skia.OwnedDashedPaint _linePaint;
    private readonly SKPaint _labelPaint;
    private SKTypeface? _ownedLabelTypeface;
    private float _labelTextSize = 11f;

    public GuideLineRenderer()
    {
        var linePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColor.Parse("#3D6BFF"),
            StrokeWidth = 1f,
            IsAntialias = true
        };
        _linePaint = new SyncGantt.Components.Skia.OwnedDashedPaint(linePaint);
        _labelPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            IsAntialias = true,
            TextSize = 11f,
            Typeface = GanttFonts.CreateMedium()
        };
    }

    /// <summary>호스트 FontStyle 팔레트(날짜 가이드라인)를 라벨 페인트에 적용.</summary>
    internal void ApplyFont(in ResolvedFontStyle resolved)
    {
        // The built-in default needs no work unless a custom typeface was applied earlier and must
        // be swapped back.
        if (resolved.IsBuiltInDefault && _ownedLabelTypeface == null)
        {
            return;
        }

        // A non-positive size falls back to 11, and the size is also kept for placing the label
        // baseline.
        var fontSize = resolved.Size > 0f ? resolved.Size : 11f;
        _labelPaint.SwapOwnedTypeface(ref _ownedLabelTypeface, resolved);
        _labelPaint.TextSize = fontSize;
        _labelTextSize = fontSize;
    }

    /// <param name="drawLabels">false면 상/하단 라벨 띠가 담당하므로 캔버스 텍스트는 생략.</param>
    public void Render(SKCanvas canvas,
                       Rectangle viewport,
                       ITimelineScale scale,
                       int effectivePixelsPerUnit,
                       int scrollX,
                       DateTime viewStart,
                       DateTime viewEnd,
                       IReadOnlyList<GuideLine> lines,
                       bool drawLabels = true)
    {
        if (lines == null || lines.Count == 0) return;

        foreach (var line in lines)
        {
            // Dates outside the view range are skipped before any pixel math; lines that land
            // outside the viewport horizontally are skipped after it.
            if (line.Date < viewStart || line.Date > viewEnd) continue;

            float x = scale.DateToPixel(line.Date, viewport.X, effectivePixelsPerUnit, scrollX);
            if (x < viewport.X || x > viewport.X + viewport.Width) continue;

            // 스냅되면 AA 끄고 정수 픽셀 위치에 긋는다
            _linePaint.Paint.Color = line.Color;
            _linePaint.Paint.StrokeWidth = line.StrokeWidth;
            // A null pattern becomes an empty array, which gives a solid line.
            _linePaint.SetDash(line.GetDashPattern() ?? Array.Empty<float>(), 0f);
            bool snapped =
                CrispLineMath.TrySnap(x, line.StrokeWidth, out float gx);
            // The shared paint has antialiasing set on every line, off only when the position
            // snapped.
            _linePaint.Paint.IsAntialias = !snapped;
            canvas.DrawLine(gx,
                            viewport.Y,
                            gx,
                            viewport.Y + viewport.Height,
                            _linePaint.Paint);

            // 라벨 (drawLabels=false면 라벨 띠에서 그림)
            if (drawLabels && !string.IsNullOrEmpty(line.Label))
            {
                _labelPaint.Color = line.Color;
                // The baseline sits one text height plus 2px below the top, so the label fits
                // inside the viewport.
                float labelY = viewport.Y + _labelTextSize + 2f;
                float labelX;
                if (line.LabelSide == GuideLineLabelSide.Left)
                {
                    var w = _labelPaint.MeasureText(line.Label);
                    // A left label is placed so it ends 4px before the line, using its measured
                    // width; a right label starts 4px after the line.
                    labelX = gx - 4f - w;
                }
                else
                {
                    labelX = gx + 4f;
                }
                canvas.DrawText(line.Label, labelX, labelY, _labelPaint);
            }
        }
    }

    public void Dispose()
    {
        _linePaint.Dispose();
        _labelPaint.Dispose();
        _ownedLabelTypeface?.Dispose();
    }
}
