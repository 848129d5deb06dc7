/*
 * Turns header drags, mouse wheel steps and preset levels into renderer zoom changes, keeping a
 * chosen time under a chosen screen X. A header drag runs TryStartHeaderZoom, then
 * HandleHeaderMouseMove for each move to update the overlay text, then CommitHeaderZoom or
 * CancelHeaderZoomIfActive. Zoom changes made here set SuppressZoomEvents so that the zoom-changed
 * handlers skip their own centre-keeping adjustment. Host scroll bars are reached only through the
 * ZoomContext callbacks.
 */
using SyncGantt.Components;
using SyncGantt.Models;
using System;

namespace SyncGantt.Controls;

internal sealed class ZoomManager
{
    /// <summary>
    /// Drags shorter than 2 px in either direction count as no zoom.
    /// </summary>
    const int ZoomDragDeadzonePx = 2;

    public bool IsHeaderZoomDragging { get; private set; }
    public int LastHeaderMouseX { get; private set; } = int.MinValue;
    public int HeaderPivotX { get; private set; }
    public int HeaderDragStartX { get; private set; }
    public string? HeaderOverlayText { get; private set; }
    public bool SuppressZoomEvents { get; private set; }

    internal static bool IsZoomDragDistance(int deltaX) => Math.Abs(deltaX) >= ZoomDragDeadzonePx;

    public void TryStartHeaderZoom(int mouseX)
    {
        IsHeaderZoomDragging = true;
        LastHeaderMouseX = mouseX;
        HeaderPivotX = mouseX;
        HeaderDragStartX = mouseX;
        HeaderOverlayText = "x1.00";
    }

    public void CommitHeaderZoom(int mouseX, ZoomContext context)
    {
        int dx = mouseX - HeaderDragStartX;
        // Each pixel of drag is one step, capped at 80, so the factor is bounded by 1.01^80 ≈ 2.22
        // when zooming in and 0.99^80 ≈ 0.45 when zooming out.
        int steps = Math.Min(80, Math.Abs(dx));

        if (IsZoomDragDistance(dx))
        {
            int ppu = Math.Max(1, context.Renderer.EffectivePixelsPerUnit);
            // The time under the mouse is captured before zooming so it can be put back under the
            // same X afterwards. Example: ScrollX 300, mouse X 100 and 20 px per unit give unit
            // 20.
            double contentX = (context.Renderer.ScrollX + mouseX) / (double)ppu;
            DateTime anchor = context.Renderer.UnitsToDateTime(contentX);

            float factor = dx > 0 ? (float)System.Math.Pow(1.01, steps) : (float)System.Math.Pow(0.99, steps);

            SuppressZoomEvents = true;
            try
            {
                // When the renderer reports no change, the scroll is left alone.
                bool changed = dx > 0 ? context.Renderer.ZoomIn(factor) : context.Renderer.ZoomOut(factor);
                if (changed)
                {
                    // Scroll bars are refreshed for the new zoom before the anchored position is
                    // computed and clamped.
                    context.UpdateScrollBars();
                    AdjustScrollToKeepTimeAtX(anchor, mouseX, context);
                }
            }
            finally { SuppressZoomEvents = false; }
        }

        // Drag state is cleared whether or not a zoom was applied.
        IsHeaderZoomDragging = false;
        LastHeaderMouseX = int.MinValue;
        HeaderOverlayText = null;
    }

    public bool HandleHeaderMouseMove(int mouseX)
    {
        if (!IsHeaderZoomDragging) return false;

        // int.MinValue marks that no position has been recorded yet, so the first move only
        // records it.
        if (LastHeaderMouseX == int.MinValue)
        {
            LastHeaderMouseX = mouseX;
            HeaderPivotX = mouseX;
            return false;
        }

        // Distance is measured from the drag start, so the overlay shows the same factor
        // CommitHeaderZoom would apply; for example, dx 30 shows x1.35.
        int dx = mouseX - HeaderDragStartX;
        if (IsZoomDragDistance(dx))
        {
            int steps = Math.Min(80, Math.Abs(dx));
            float factor = dx > 0 ? (float)System.Math.Pow(1.01, steps) : (float)System.Math.Pow(0.99, steps);
            HeaderOverlayText = $"x{factor:0.00}";
        }
        else
        {
            HeaderOverlayText = "x1.00";
        }

        LastHeaderMouseX = mouseX;
        HeaderPivotX = mouseX;
        return true;
    }

    public void RunSuppressed(Action action)
    {
        SuppressZoomEvents = true;
        try { action(); }
        finally { SuppressZoomEvents = false; }
    }

    public void CancelHeaderZoomIfActive()
    {
        if (IsHeaderZoomDragging)
        {
            IsHeaderZoomDragging = false;
            HeaderOverlayText = null;
            LastHeaderMouseX = int.MinValue;
        }
    }

    public bool HandleMouseWheel(int mouseX, int delta, ZoomContext context)
    {
        int ppu = Math.Max(1, context.Renderer.EffectivePixelsPerUnit);
        double contentX = (context.Renderer.ScrollX + mouseX) / (double)ppu;
        DateTime anchor = context.Renderer.UnitsToDateTime(contentX);

        bool changed = false;
        // Wheel up zooms in by 1.2 and wheel down zooms out by 0.8; a zero delta changes nothing.
        if (delta > 0)
            changed = context.Renderer.ZoomIn(1.2f);
        else if (delta < 0)
            changed = context.Renderer.ZoomOut(0.8f);

        if (changed)
        {
            context.UpdateScrollBars();
            AdjustScrollToKeepTimeAtX(anchor, mouseX, context);
        }

        return changed;
    }

    public void SetZoom(ZoomLevel level, ZoomContext context)
    {
        int canvasWidth = context.CanvasWidth;
        // With no width there is no centre to preserve, so only the level is set.
        if (canvasWidth <= 0)
        {
            context.Renderer.SetZoom(level);
            return;
        }

        // The centre time is kept. Example: ScrollX 1000, width 800 and 20 px per unit give unit
        // 70; at 40 px per unit the new scroll is 2800 − 400 = 2400.
        int halfCanvasWidth = canvasWidth / 2;
        int currentCenterX = context.Renderer.ScrollX + halfCanvasWidth;
        int currentPpu = context.Renderer.CurrentPixelsPerUnit;
        double contentX = (double)currentCenterX / currentPpu;
        DateTime pivot = context.Renderer.UnitsToDateTime(contentX);

        context.Renderer.SetZoom(level);
        double newUnitPos = context.Renderer.DateTimeToUnits(pivot);
        int newPpu = context.Renderer.CurrentPixelsPerUnit;
        int newScroll = (int)(newUnitPos * newPpu) - halfCanvasWidth;

        // Only the lower bound is enforced here. The scroll is then pushed to the renderer, the
        // scroll bar and the bar ranges, in that order.
        newScroll = Math.Max(0, newScroll);
        context.Renderer.ScrollX = newScroll;
        context.AdjustHScrollBarValue(newScroll);
        context.UpdateScrollBars();
    }

    public void HandleZoomLevelChanged(ZoomContext context)
    {
        if (SuppressZoomEvents) return;

        DateTime centerTime = CalculateViewportCenterTime(context);
        context.UpdateScrollBars();

        // Without a visible horizontal scroll bar, the view resets to the start instead of
        // recentring.
        if (!context.IsHScrollBarVisible()) { context.ResetToStart(); return; }
        AdjustScrollForCenterTime(centerTime, context);
    }

    public void HandleZoomPixelsChanged(ZoomContext context)
    {
        if (SuppressZoomEvents) return;

        DateTime centerTime = CalculateViewportCenterTime(context);
        context.UpdateScrollBars();

        if (!context.IsHScrollBarVisible()) { context.ResetToStart(); return; }
        AdjustScrollForCenterTime(centerTime, context);
    }

    public DateTime CalculateViewportCenterTime(ZoomContext context)
    {
        // Falls back to ViewStart when the canvas has no width.
        if (context.CanvasWidth <= 0) return context.Renderer.ViewStart;

        int currentPpu = context.Renderer.CurrentPixelsPerUnit;
        float contentX = (context.CanvasWidth / 2f + context.Renderer.ScrollX) / Math.Max(1, currentPpu);
        return context.Renderer.UnitsToDateTime(contentX);
    }

    public void AdjustScrollForCenterTime(DateTime centerTime, ZoomContext context)
    {
        if (context.CanvasWidth <= 0) return;

        if (!context.IsHScrollBarVisible())
        {
            context.ResetToStart();
            return;
        }

        int currentPpu = context.Renderer.CurrentPixelsPerUnit;
        float halfCanvasWidth = context.CanvasWidth / 2f;
        int newScroll = (int)(context.Renderer.DateTimeToUnits(centerTime) * Math.Max(1, currentPpu) - halfCanvasWidth);
        context.ClampAndSetHScroll(newScroll);
    }

    public void AdjustScrollToKeepTimeAtX(DateTime time, float screenX, ZoomContext context)
    {
        double newContentX = context.Renderer.DateTimeToUnits(time);
        int newPpu = Math.Max(1, context.Renderer.EffectivePixelsPerUnit);
        // This value is rounded, unlike the truncating centre paths, and is clamped by the
        // callback that also updates the large change.
        int newScroll = (int)Math.Round(newContentX * newPpu - screenX);

        // With no horizontal scroll bar, the scroll is forced to 0 rather than set to the computed
        // anchor.
        if (!context.IsHScrollBarVisible())
        {
            context.Renderer.ScrollX = 0;
            context.SetHScrollBarToMinimum();
            return;
        }

        context.ClampAndSetHScrollWithLargeChange(newScroll);
    }
}

/// <summary>
/// ZoomManager がビューポートのパラメータへアクセスするための Parameter Object。
/// </summary>
internal sealed class ZoomContext
{
    public required GanttChartRenderer Renderer { get; init; }
    public required int CanvasWidth { get; init; }
    public required Action UpdateScrollBars { get; init; }
    public required Action ResetToStart { get; init; }
    public required Func<bool> IsHScrollBarVisible { get; init; }
    public required Action<int> AdjustHScrollBarValue { get; init; }
    public required Action<int> ClampAndSetHScroll { get; init; }
    public required Action<int> ClampAndSetHScrollWithLargeChange { get; init; }
    public required Action SetHScrollBarToMinimum { get; init; }
}
