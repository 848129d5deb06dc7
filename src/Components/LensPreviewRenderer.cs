/*
 * Draws a magnified preview of a group of short tasks inside a popup rectangle, along with a drop
 * shadow and a connector line from the source box, and records where each bar landed so pointer
 * hits can be resolved. Render checks the controller state and inputs, then draws the shadow and
 * connector straight onto the main canvas. It then calls EnsureSurface, which creates an offscreen
 * surface only when its cache key changes but redraws the popup contents on every call, and
 * finally copies that surface onto the canvas. TryHitTaskInPopup reads the bar rectangles stored
 * by the most recent Render, so hit results follow that render. After Dispose, Render does
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Services.Lens;
using SyncGantt.Utils;

namespace SyncGantt.Components;

/// <summary>
/// <see cref="LensPreviewController"/>의 <see cref="LensPreviewController.PopupRect"/> 안에 짧은 작업 팝업을 그린다.
/// 팝업 내부는 돋보기 배율에 맞춰 타임라인과 같은 비율로 표시한다.
/// </summary>
internal sealed class LensPreviewRenderer : IDisposable
{
    // 팝업은 레인(28~60) 안에 확인 가능한 크기로 표시한다.
    private const float BarHeight = 32f;
    private const float BarTop = 28f;
    /// <summary>
    /// Bars are widened to at least this many logical pixels so that very short tasks stay visible
    /// and clickable.
    /// </summary>
    private const float BarMinWidth = 4f;
    private const float HorizontalPadding = 12f;
    /// <summary>
    /// Baseline of the header text, which sits above the bar lane that starts at BarTop.
    /// </summary>
    private const float HeaderTextY = 17f;

    private readonly SKPaint _backgroundPaint;
    private readonly SKPaint _borderPaint;
    private readonly SKPaint _shadowPaint;
    private readonly SKPaint _barPaint;
    private readonly SKPaint _barOutlinePaint;
    private readonly SKPaint _connectorPaint;
    private readonly SKPaint _textPaint;
    private readonly SKPaint _textPaintDark;
    private readonly SKPaint _metaTextPaint;

    // 캐시 — 팝업 크기/타스크 셋/배율/디바이스 스케일 변경 시에만 새 서피스를 만든다.
    private SKSurface? _cachedSurface;
    /// <summary>
    /// This hash depends on order: ids [1,2] give 16370 and [2,1] give 16400, so reordering the
    /// same tasks also forces a new surface.
    /// </summary>
    private int _cachedTaskIdsHash;
    private SKSize _cachedSize;
    private float _cachedMagnification;
    private float _cachedDeviceScale;

    // 히트 테스팅용 — 마지막 렌더의 타스크 사각형(메인 캔버스 좌표계).
    private readonly Dictionary<int, SKRect> _renderedTaskRects = new();
    private bool _disposed;

    public LensPreviewRenderer()
    {
        _backgroundPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColor.Parse("#FFFFFF"),
            IsAntialias = true
        };

        _borderPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColor.Parse("#D5D9E2"),
            StrokeWidth = 1f,
            IsAntialias = true
        };

        _shadowPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.Black.WithAlpha(GanttConstants.LensShadowAlpha),
            IsAntialias = true,
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 4f)
        };

        _barPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            IsAntialias = true
        };

        _barOutlinePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1f,
            IsAntialias = true
        };

        _connectorPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColor.Parse("#3D6BFF"),
            StrokeWidth = 1f,
            IsAntialias = true
        };

        _textPaint = new SKPaint
        {
            Color = SKColors.White,
            TextSize = 11f,
            IsAntialias = true,
            Typeface = GanttFonts.CreateMedium()
        };

        _textPaintDark = new SKPaint
        {
            Color = SKColor.Parse("#1A1D23"),
            TextSize = 11f,
            IsAntialias = true,
            Typeface = GanttFonts.CreateMedium()
        };

        _metaTextPaint = new SKPaint
        {
            Color = SKColor.Parse("#5B6270"),
            TextSize = 9f,
            IsAntialias = true,
            Typeface = GanttFonts.CreateDefault()
        };
    }

    /// <summary>
    /// The shadow and connector are drawn before the surface, so the opaque popup body covers the
    /// shadow's interior and the connector's end. If surface creation fails, only the shadow and
    /// connector appear.
    /// </summary>
    public void Render(SKCanvas mainCanvas, LensPreviewController controller,
        IReadOnlyList<GanttTask> tasksInGroup, ITimelineScale scale,
        float basePixelsPerUnit, float baseScrollX, float magnification)
    {
        if (_disposed)
        {
            return;
        }

        if (controller.State != LensPreviewState.Visible)
        {
            // Each early exit clears the hit rectangles so that a hidden or empty popup cannot
            // report hits from an earlier frame.
            _renderedTaskRects.Clear();
            return;
        }

        SKRect popupRect = controller.PopupRect;
        SKRect sourceRect = controller.SourceBounds;

        if (popupRect.Width <= 0 || popupRect.Height <= 0)
        {
            _renderedTaskRects.Clear();
            return;
        }

        if (tasksInGroup.Count == 0)
        {
            _renderedTaskRects.Clear();
            return;
        }

        // 드롭섀도.
        SKRect shadowRect = popupRect;
        // Moving the blurred shadow 2 pixels down makes it show mostly below the popup.
        shadowRect.Offset(0, 2f);
        mainCanvas.DrawRoundRect(shadowRect, 8f, 8f, _shadowPaint);

        DrawConnector(mainCanvas, sourceRect, popupRect);

        float deviceScale = TaskBarPatternFactory.GetDeviceScale(mainCanvas);

        // 팝업 전용 서피스 캐시.
        EnsureSurface(popupRect, tasksInGroup, scale, basePixelsPerUnit, baseScrollX, magnification, sourceRect, deviceScale);

        // 캐시된 서피스를 메인 캔버스에 그린다.
        // 디바이스 스케일 캔버스에 그릴 때는 물리 픽셀로 그리기 위해 배율을 되돌린 뒤 그린다.
        if (_cachedSurface is not null)
        {
            if (deviceScale == 1f)
            {
                // At scale 1, one surface pixel is one canvas unit, so the surface is placed at
                // the popup origin.
                mainCanvas.DrawSurface(_cachedSurface, popupRect.Left, popupRect.Top);
            }
            else
            {
                int deviceSaveCount = mainCanvas.Save();
                // Undoing the device scale maps surface pixels 1:1 to physical pixels. The origin
                // is rounded to a whole physical pixel: a left edge of 100.3 at scale 2 becomes
                // 200.6, which rounds to 201.
                mainCanvas.Scale(1f / deviceScale, 1f / deviceScale);
                mainCanvas.DrawSurface(_cachedSurface,
                    MathF.Round(popupRect.Left * deviceScale),
                    MathF.Round(popupRect.Top * deviceScale));
                mainCanvas.RestoreToCount(deviceSaveCount);
            }
        }
    }

    /// <summary>
    /// 메인 캔버스 좌표에서 팝업 안의 타스크를 찾는다.
    /// </summary>
    public bool TryHitTaskInPopup(SKPoint p, out int taskId)
        => TryHitTaskInPopup(p, out taskId, out _);

    /// <summary>
    /// 마지막 렌더에서 그려진 타스크 막대의 히트 테스트.
    /// </summary>
    public bool TryHitTaskInPopup(SKPoint p, out int taskId, out SKRect taskRectInCanvas)
    {
        // Returns the first stored rectangle that contains the point. Rectangles in different
        // lanes do not overlap vertically, and bars in the same lane are packed so they do not
        // overlap horizontally.
        foreach (KeyValuePair<int, SKRect> kvp in _renderedTaskRects)
        {
            if (kvp.Value.Contains(p.X, p.Y))
            {
                taskId = kvp.Key;
                taskRectInCanvas = kvp.Value;
                return true;
            }
        }

        // On a miss, -1 and an empty rectangle are returned.
        taskId = -1;
        taskRectInCanvas = default;
        return false;
    }

    /// <summary>
    /// 팝업 내부 캐시를 무효화 — 데이터 버전 변경 등 명시적 트리거 시점에 호출.
    /// </summary>
    public void InvalidateCache()
    {
        _cachedSurface?.Dispose();
        _cachedSurface = null;
        // Zeroing the keys forces the next EnsureSurface call to build a new surface.
        _cachedTaskIdsHash = 0;
        _cachedSize = default;
        _cachedMagnification = 0f;
        _cachedDeviceScale = 0f;
        _renderedTaskRects.Clear();
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // The flag is set first, so Render returns immediately from now on.
        _disposed = true;
        InvalidateCache();

        _backgroundPaint.Dispose();
        _borderPaint.Dispose();
        _shadowPaint.Dispose();
        _barPaint.Dispose();
        _barOutlinePaint.Dispose();
        _connectorPaint.Dispose();
        // Each text paint got its typeface from GanttFonts in the constructor, and that typeface
        // is released here before its paint.
        _textPaint.Typeface?.Dispose();
        _textPaintDark.Typeface?.Dispose();
        _metaTextPaint.Typeface?.Dispose();
        _textPaint.Dispose();
        _textPaintDark.Dispose();
        _metaTextPaint.Dispose();
    }

    private static int ComputeTaskIdsHash(IReadOnlyList<GanttTask> tasks)
    {
        // Worked example: for ids [1,2], 17*31+1 gives 528, then 528*31+2 gives 16370.
        int hash = 17;
        for (int i = 0; i < tasks.Count; i++)
        {
            // 31은 Mersenne prime 패턴 — overflow 시 wrap.
            hash = hash * 31 + tasks[i].Id;
        }

        return hash;
    }

    /// <summary>
    /// The cache key is popup size, task-id hash, magnification and device scale. On a hit the
    /// existing surface is reused, but everything is still cleared and redrawn below.
    /// </summary>
    private void EnsureSurface(SKRect popupRect, IReadOnlyList<GanttTask> tasks,
        ITimelineScale scale, float basePixelsPerUnit, float baseScrollX,
        float magnification, SKRect sourceBounds, float deviceScale)
    {
        SKSize desiredSize = popupRect.Size;
        int tasksHash = ComputeTaskIdsHash(tasks);
        // 팝업의 절대 스케일은 돋보기 배율이 곧 배율이다.
        // 배율 중심은 소스(픽셀 마커 또는 막대) 중심이다.

        bool cacheMiss = _cachedSurface is null ||
            _cachedSize != desiredSize ||
            _cachedTaskIdsHash != tasksHash ||
            !(Math.Abs(_cachedMagnification - magnification) < 0.0001f) ||
            _cachedDeviceScale != deviceScale;

        if (cacheMiss)
        {
            _cachedSurface?.Dispose();

            // The size is given in physical pixels, rounded up, with a minimum of 1. A 200.5 by 80
            // popup at scale 1.5 gives 301 by 120.
            SKImageInfo info = new(
                Math.Max(1, (int)Math.Ceiling(desiredSize.Width * deviceScale)),
                Math.Max(1, (int)Math.Ceiling(desiredSize.Height * deviceScale)));

            _cachedSurface = SKSurface.Create(info);
            if (_cachedSurface is null)
            {
                // If creation fails, the keys are reset so the next call tries to create the
                // surface again.
                _cachedTaskIdsHash = 0;
                _cachedSize = default;
                _cachedMagnification = 0f;
                _cachedDeviceScale = 0f;
                return;
            }

            _cachedSize = desiredSize;
            _cachedTaskIdsHash = tasksHash;
            _cachedMagnification = magnification;
            _cachedDeviceScale = deviceScale;
        }

        if (_cachedSurface is null)
        {
            return;
        }

        SKCanvas popupCanvas = _cachedSurface.Canvas;

        // 투명 배경. 논리 픽셀을 물리 픽셀 해상도로 그려 선명도를 유지한다.
        popupCanvas.Clear(SKColors.Transparent);
        // After this scale, all drawing uses logical popup coordinates, while the surface keeps
        // physical resolution.
        int surfaceSaveCount = popupCanvas.Save();
        if (deviceScale != 1f)
        {
            popupCanvas.Scale(deviceScale, deviceScale);
        }

        // 컨테이너 사각형 & 테두리.
        SKRect containerRect = SKRect.Create(0f, 0f, desiredSize.Width, desiredSize.Height);
        popupCanvas.DrawRoundRect(containerRect, 8f, 8f, _backgroundPaint);
        popupCanvas.DrawRoundRect(containerRect, 8f, 8f, _borderPaint);

        // 헤더 텍스트 (typical 예: "짧은 작업 7개").
        string headerText = $"짧은 작업 {tasks.Count}개";
        popupCanvas.DrawText(headerText, HorizontalPadding, HeaderTextY, _metaTextPaint);

        // 팝업 전용 절대 스케일.
        float magFactor = magnification > 0.0001f ? magnification : 1f;
        float nudgedPixelsPerUnit = basePixelsPerUnit * magFactor;

        // 소스 중심의 월드 단위 위치를 팝업 중앙에 맞춘다.
        double anchorWorldX = ((sourceBounds.Left + sourceBounds.Right) / 2f + baseScrollX) / Math.Max(0.0001f, basePixelsPerUnit);
        float popupCenterX = desiredSize.Width / 2f;
        float popupScrollX = (float)(anchorWorldX * nudgedPixelsPerUnit) - popupCenterX;

        float innerMinX = HorizontalPadding;
        float innerMaxX = desiredSize.Width - HorizontalPadding;

        _renderedTaskRects.Clear();

        // 팝업 가시 구간 밖의 타스크는 건너뛰고, 너무 좁은 막대는 최소 폭으로 넓힌다.
        List<(GanttTask Task, float MinX, float MaxX)> fitted = new(tasks.Count);
        foreach (GanttTask task in tasks)
        {
            (float canvasStart, float canvasEnd) = TaskCoordinateHelper.ToCanvasX(
                scale, task.StartDate, task.EndDate, nudgedPixelsPerUnit, popupScrollX);

            // Tasks lying entirely outside the padded inner span are skipped, so they get no bar
            // and no hit rectangle.
            if (canvasEnd < innerMinX || canvasStart > innerMaxX)
            {
                continue;
            }

            float popupMinX = Math.Max(innerMinX, canvasStart);
            float popupMaxX = Math.Min(innerMaxX, canvasEnd);
            // A bar from 100 to 101 is widened to 100–104.
            if (popupMaxX - popupMinX < BarMinWidth)
            {
                popupMaxX = popupMinX + BarMinWidth;
            }

            // If widening pushes a bar past the right edge, it is shifted left instead: a start of
            // 286 with an inner max of 288 becomes 284–288.
            if (popupMaxX > innerMaxX)
            {
                popupMaxX = innerMaxX;
                popupMinX = Math.Max(innerMinX, popupMaxX - BarMinWidth);
            }

            fitted.Add((task, popupMinX, popupMaxX));
        }

        // Greedy interval packing — sort by start, then place each bar into first non-overlapping lane
        // to avoid icicle overlap on short popup ranges.
        fitted.Sort((a, b) => a.MinX.CompareTo(b.MinX));
        List<float> laneEnds = new();
        int[] laneIndices = new int[fitted.Count];
        for (int i = 0; i < fitted.Count; i++)
        {
            int placed = -1;
            for (int lane = 0; lane < laneEnds.Count; lane++)
            {
                if (fitted[i].MinX >= laneEnds[lane])
                {
                    placed = lane;
                    laneEnds[lane] = fitted[i].MaxX;
                    break;
                }
            }

            if (placed == -1)
            {
                placed = laneEnds.Count;
                laneEnds.Add(fitted[i].MaxX);
            }

            laneIndices[i] = placed;
        }

        // Max(1, …) keeps the division below valid when no bar fitted. In that case only the
        // container and header are drawn.
        int laneCount = Math.Max(1, laneEnds.Count);
        float laneGap = laneCount > 1 ? 2f : 0f;

        float availableBarHeight = BarHeight - laneGap * (laneCount - 1);
        // The 32-pixel band is shared by all lanes. Two lanes give a gap of 2 and bars 15 high, so
        // lane 1 starts at 28+17=45 and ends at 60.
        float barHeight = availableBarHeight / laneCount;

        for (int i = 0; i < fitted.Count; i++)
        {
            (GanttTask task, float popupMinX, float popupMaxX) = fitted[i];

            float barY = BarTop + laneIndices[i] * (barHeight + laneGap);
            SKRect barRect = SKRect.Create(popupMinX, barY, popupMaxX - popupMinX, barHeight);

            SKColor barColor = task.BarColor ?? SKColor.Parse("#3D6BFF");
            _barPaint.Color = barColor;
            popupCanvas.DrawRoundRect(barRect, 4f, 4f, _barPaint);
            // An outline is drawn only when the contrast helper returns a colour for this bar
            // against the white background.
            if (BarContrastOutlineMath.TryResolveOutlineColor(barColor, _backgroundPaint.Color, out SKColor barOutlineColor))
            {
                _barOutlinePaint.Color = barOutlineColor;
                popupCanvas.DrawRoundRect(barRect, 4f, 4f, _barOutlinePaint);
            }

            string labelText = GanttText.NormalizeSingleLine(task.Name);
            // Labels appear only with a single lane and a bar at least 40 wide. The baseline of
            // barY+18 sits 11-point text inside the 32-pixel bar.
            if (!string.IsNullOrEmpty(labelText) && laneCount == 1 && popupMaxX - popupMinX >= 40f)
            {
                SKPaint labelPaint = ChooseLabelPaint(barColor);
                popupCanvas.DrawText(labelText, popupMinX + 6f, barY + 18f, labelPaint);
            }

            // Stored in the main canvas's logical coordinates by offsetting with the popup origin,
            // so TryHitTaskInPopup can test points from the main canvas directly.
            _renderedTaskRects[task.Id] = SKRect.Create(
                popupRect.Left + barRect.Left, popupRect.Top + barRect.Top,
                barRect.Width, barRect.Height);
        }

        popupCanvas.RestoreToCount(surfaceSaveCount);
    }

    /// <summary>
    /// Bars with a relative luminance above 0.6 get dark text; darker bars get white text.
    /// </summary>
    private SKPaint ChooseLabelPaint(SKColor barColor) =>
        barColor.RelativeLuminance() > 0.6f ? _textPaintDark : _textPaint;

    private void DrawConnector(SKCanvas canvas, SKRect sourceBounds, SKRect popupRect)
    {
        // 인디케이터 소스 상자로부터 팝업까지의 연결선.
        float sourceCenterX = (sourceBounds.Left + sourceBounds.Right) / 2f;
        float sourceCenterY = (sourceBounds.Top + sourceBounds.Bottom) / 2f;

        // The end x is the source centre clamped into the popup's horizontal span. The end y is
        // the top edge when the popup is below the source, the bottom edge when it is above, and
        // the vertical centre otherwise. A source centre of (120, 40) with a popup spanning y
        // 70–150 ends at (120, 70).
        float popupCenterX = Math.Clamp(sourceCenterX, popupRect.Left, popupRect.Right);
        float popupCenterY = popupRect.Top + popupRect.Height / 2f;

        // 소스 중심에 더 가까운 쪽 팝업 엣지에서 연결선이 끝난다.
        if (popupRect.Top > sourceCenterY)
        {
            popupCenterY = popupRect.Top;
        }
        else if (popupRect.Bottom < sourceCenterY)
        {
            popupCenterY = popupRect.Bottom;
        }

        canvas.DrawLine(sourceCenterX, sourceCenterY, popupCenterX, popupCenterY, _connectorPaint);
    }
}
