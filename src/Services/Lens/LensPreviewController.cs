using SkiaSharp;
using SyncGantt.Models;
using System;
using System.Collections.Generic;

namespace SyncGantt.Services.Lens;

/// <summary>
/// Lens preview lifecycle controller. Single-point decision, does not directly reference SunnyUI / SkiaSharp.Views.
/// UnifiedGanttChart maintains a single instance and feeds mouse events as data.
/// </summary>
public sealed class LensPreviewController : IDisposable
{
    /// <summary>
    /// Timers go through the clock, so tests can drive the hover and auto-close delays without
    /// waiting in real time.
    /// </summary>
    private readonly ISystemClock _clock;
    private LensPreviewSettings _settings;
    private LensPreviewState _state;

    /// <summary>
    /// These hold the last triggered group. They are shown only in the Visible state, and GoIdle
    /// resets them to empty.
    /// </summary>
    private IReadOnlyList<int> _pendingTaskIds = Array.Empty<int>();
    private SKRect _pendingSourceBounds;
    private SKSize _lastCanvasSize;
    private SKPoint _lastAnchor;
    private SKRect _popupRect;

    private ITimerHandle? _hoverTimer;
    private ITimerHandle? _autoCloseTimer;
    private bool _disposed;

    public LensPreviewController(LensPreviewSettings settings, ISystemClock? clock = null)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _clock = clock ?? new SystemClock();
    }

    /// <summary>State change event (subscriber may need to refresh canvas).</summary>
    public event EventHandler? StateChanged;

    /// <summary>Current lifecycle state.</summary>
    public LensPreviewState State => _state;

    /// <summary>Task IDs linked to the anchor while popup is visible; Idle / Pending return empty list.</summary>
    public IReadOnlyList<int> VisibleTaskIds => _state == LensPreviewState.Visible
        ? _pendingTaskIds
        : Array.Empty<int>();

    /// <summary>Current screen anchor point (reusable for popup positioning).</summary>
    public SKPoint AnchorPoint => _lastAnchor;

    /// <summary>Current popup bounds in canvas coordinates (Empty if not Visible).</summary>
    public SKRect PopupRect => _popupRect;

    /// <summary>Anchor group bounds in canvas coordinates (Empty if not Pending / Visible).</summary>
    public SKRect SourceBounds => _pendingSourceBounds;

    /// <summary>Updates settings hot.</summary>
    public void UpdateSettings(LensPreviewSettings settings)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        if (!_settings.Enabled)
        {
            // Disabling closes any open or pending lens immediately. Other setting changes take
            // effect on the next timer or move.
            Close(LensCloseReason.SettingsChanged);
        }
    }

    /// <summary>
    /// Main entry: called by canvas mouse move (already normalized to canvas logical coordinates).
    /// Decides trigger / keep-alive / close transitions based on state table.
    /// </summary>
    public void OnMouseMove(SKPoint p, LensHitDetector.Result detection, SKSize canvasSize)
    {
        // After disposal or while disabled, any mouse move forces Idle, so nothing the detector
        // reports can revive the lens.
        if (_disposed || !_settings.Enabled)
        {
            if (_state != LensPreviewState.Idle) GoIdle();
            return;
        }

        _lastCanvasSize = canvasSize;

        // Visible + inside popup or corridor -> keep alive
        if (_state == LensPreviewState.Visible && IsInsidePopupOrCorridor(p))
        {
            _lastAnchor = p;
            RestartAutoClose();
            return;
        }

        _lastAnchor = p;

        if (!detection.IsTriggered)
        {
            if (_state != LensPreviewState.Idle) GoIdle();
            return;
        }

        // Equality depends on order; it holds because the detector sorts its ids.
        bool sameTaskIds = SequenceEqual(_pendingTaskIds, detection.TaskIds);

        if (_state == LensPreviewState.Visible && sameTaskIds)
        {
            RestartAutoClose();
            return;
        }

        _pendingTaskIds = detection.TaskIds;
        _pendingSourceBounds = detection.SourceBounds;

        // When the mouse moves to a different cluster while visible, the lens drops back to
        // Pending, so the new group waits the full hover delay again before it is shown.
        if (_state == LensPreviewState.Visible && !sameTaskIds)
        {
            _hoverTimer?.Dispose();
            _autoCloseTimer?.Dispose();
            _autoCloseTimer = null;
            _state = LensPreviewState.Pending;
            ScheduleHoverTimer();
            RaiseStateChanged();
            return;
        }

        // Repeated moves over the same cluster must not restart the hover timer, or the lens would
        // never open while the mouse kept moving.
        if (_state == LensPreviewState.Pending && sameTaskIds)
        {
            // Pending remains unchanged; keep timer running from first trigger.
            return;
        }

        // This handles Idle to Pending, and Pending on a new cluster, which restarts the delay.
        _hoverTimer?.Dispose();
        _state = LensPreviewState.Pending;
        ScheduleHoverTimer();
        RaiseStateChanged();
    }

    /// <summary>
    /// Called when mouse moves inside popup area (in Visible state keeps alive by restarting AutoClose).
    /// </summary>
    public void OnLensInternalMouseMove(SKPoint pInLens)
    {
        if (_state != LensPreviewState.Visible) return;
        RestartAutoClose();
    }

    /// <summary>Canvas mouse leave: immediately return to Idle.</summary>
    public void OnMouseLeave() => GoIdle();

    /// <summary>External close request (e.g. settings change, reset).</summary>
    public void Close(LensCloseReason reason)
    {
        GoIdle();
    }

    /// <summary>Hit detection for Lens popup (used when dispatching mouse events).</summary>
    public bool HitTestPopup(SKPoint p) =>
        _state == LensPreviewState.Visible && _popupRect.Contains(p.X, p.Y);

    /// <summary>
    /// The corridor is the box spanning both the popup and the anchor, widened by 8px on each side
    /// of the anchor X, so a roughly straight path from the bars to the popup stays inside it.
    /// </summary>
    private bool IsInsidePopupOrCorridor(SKPoint p)
    {
        if (_popupRect.Contains(p.X, p.Y)) return true;

        // Corridor: region spanning the popup and the anchor
        float margin = 8f;
        var left = Math.Min(_popupRect.Left, _lastAnchor.X - margin);
        var right = Math.Max(_popupRect.Right, _lastAnchor.X + margin);
        var top = Math.Min(_popupRect.Top, _lastAnchor.Y);
        var bottom = Math.Max(_popupRect.Bottom, _lastAnchor.Y);
        return p.X >= left && p.X <= right && p.Y >= top && p.Y <= bottom;
    }

    /// <summary>
    /// Transforms a point in Lens coordinates back to main canvas coordinates (for main-canvas selection
    /// and hit-test logic). Both axes are reverse mapped by the magnification around the group center.
    /// </summary>
    public SKPoint TransformToSource(SKPoint pInPopup)
    {
        float centerX = (_pendingSourceBounds.Left + _pendingSourceBounds.Right) / 2f;
        float centerY = (_pendingSourceBounds.Top + _pendingSourceBounds.Bottom) / 2f;
        return TaskCoordinateHelper.LensLocalToCanvas(
            pInPopup, _popupRect, _settings.Magnification, centerX, centerY);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _hoverTimer?.Dispose();
        _autoCloseTimer?.Dispose();
        _hoverTimer = null;
        _autoCloseTimer = null;
    }

    private void ScheduleHoverTimer()
    {
        _hoverTimer?.Dispose();
        _hoverTimer = _clock.Schedule(TimeSpan.FromMilliseconds(_settings.HoverDelayMs), OnHoverDelayElapsed);
    }

    /// <summary>
    /// A late callback after disposal, GoIdle, or a change of state is ignored. The timer handle
    /// may fire even after its handle was replaced.
    /// </summary>
    private void OnHoverDelayElapsed()
    {
        if (_disposed || _state != LensPreviewState.Pending) return;

        _state = LensPreviewState.Visible;
        _popupRect = ComputePopupRect();
        RestartAutoClose();
        RaiseStateChanged();
    }

    private void RestartAutoClose()
    {
        _autoCloseTimer?.Dispose();
        // An AutoCloseMs of 0 keeps the lens open until the mouse moves away, as the setting says.
        if (_settings.AutoCloseMs <= 0) return;
        // A timeout closes through the same GoIdle path as a mouse leave, so it clears all state
        // and raises StateChanged.
        _autoCloseTimer = _clock.Schedule(
            TimeSpan.FromMilliseconds(_settings.AutoCloseMs),
            () => Close(LensCloseReason.Timeout));
    }

    private void GoIdle()
    {
        // This guard keeps redundant leave and close calls from raising StateChanged on every
        // mouse move while already idle.
        if (_state == LensPreviewState.Idle && _pendingTaskIds.Count == 0)
            return;

        _state = LensPreviewState.Idle;
        _pendingTaskIds = Array.Empty<int>();
        _pendingSourceBounds = SKRect.Empty;
        _popupRect = SKRect.Empty;
        _hoverTimer?.Dispose();
        _autoCloseTimer?.Dispose();
        _hoverTimer = null;
        _autoCloseTimer = null;
        RaiseStateChanged();
    }

    private void RaiseStateChanged()
    {
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    private SKRect ComputePopupRect()
    {
        const float popupHeight = 90f;
        const float gap = 4f;
        float anchorX = _lastAnchor.X;
        float anchorY = _lastAnchor.Y;
        float canvasW = _lastCanvasSize.Width;
        float canvasH = _lastCanvasSize.Height;
        // Lens width = source group width * Magnification plus padding, with a minimum width
        float preferredWidth = Math.Max(156f, _pendingSourceBounds.Width * _settings.Magnification + 40f);

        float margin = gap * 2f;
        // The available width never goes below 156, so on a very narrow canvas the popup can be
        // wider than the canvas; it is then pinned to left 0.
        float availWidth = Math.Max(156f, canvasW - margin);
        float width = Math.Min(preferredWidth, availWidth);
        float left = anchorX - width / 2f;
        if (left < 0f) left = 0f;
        if (left + width > canvasW) left = Math.Max(0f, canvasW - width);

        // Place above anchor first
        float top;
        // The popup goes above the anchor if it fits, otherwise below it, and otherwise it is
        // centred vertically, clamped so its top is never negative.
        if (anchorY - popupHeight - gap >= 0f)
            top = anchorY - popupHeight - gap;
        else if (anchorY + gap + popupHeight <= canvasH)
            top = anchorY + gap;
        else
            top = Math.Max(0f, (canvasH - popupHeight) / 2f);

        return SKRect.Create(left, top, width, popupHeight);
    }

    private static bool SequenceEqual(IReadOnlyList<int> a, IReadOnlyList<int> b)
    {
        if (a.Count != b.Count) return false;
        for (int i = 0; i < a.Count; i++)
        {
            if (a[i] != b[i]) return false;
        }
        return true;
    }
}
