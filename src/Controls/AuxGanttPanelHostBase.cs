/*
 * Shared base for auxiliary chart hosts: holds the host context, one AuxChartSyncState and the
 * lazily created chart control. SyncTimeline and SyncData return early until EnsureInitialized has
 * created the chart, and while the subclass reports hidden; otherwise they call subclass hooks
 * that fill State and hand it to the chart through Push. Scale factors are normalized into a zoom
 * scale used for length conversion, and subclasses hear of the old and new values.
 */
using System;
using System.Windows.Forms;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Services;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

internal abstract class AuxGanttPanelHostBase : IDisposable
{
    protected readonly IAuxGanttHostContext Context;
    /// <summary>
    /// One state object per host, reused for every push.
    /// </summary>
    protected readonly AuxChartSyncState State = new();
    protected AuxChartControl? Chart;
    private float _zoomScale = 1f;

    protected AuxGanttPanelHostBase(IAuxGanttHostContext context)
    {
        Context = context;
    }

    internal AuxChartControl? ChartControl => Chart;

    internal AuxChartSyncState CurrentSyncState => State;

    internal IAuxChartRenderer? ActiveRenderer => Chart?.ActiveRenderer;

    public abstract bool IsVisible { get; }

    public void EnsureInitialized()
    {
        // A non-null Chart marks initialization as done, so OnInitialize must assign it; theme and
        // scale are applied after the subclass creates its controls.
        if (Chart != null) return;
        OnInitialize();
        OnApplyColorTheme(Context.Renderer.ColorTheme);
        ApplyScaleFactor();
    }

    protected abstract void OnInitialize();
    protected abstract void OnSyncData();

    protected float ZoomScale => _zoomScale;

    /// <summary>
    /// Example: 150 at zoom 1.25 gives 187.5, which Math.Round rounds to 188; the result is never
    /// below 1.
    /// </summary>
    protected int ScaleLength(int logicalLength)
        => Math.Max(1, (int)Math.Round(logicalLength * _zoomScale));

    /// <summary>
    /// Inverse of ScaleLength, floored at 0 rather than 1.
    /// </summary>
    protected int UnscaleLength(int deviceLength)
        => Math.Max(0, (int)Math.Round(deviceLength / _zoomScale));

    internal void ApplyScaleFactor()
    {
        // The raw factor is passed on every call; OnScaleChanged runs only when the normalized
        // value actually changes.
        if (Chart != null) Chart.ScaleFactor = Context.ScaleFactor;
        OnApplyScaleFactor();

        float normalized = ZoomFactorScaleMath.Normalize(Context.ScaleFactor);
        if (_zoomScale == normalized) return;

        float previous = _zoomScale;
        _zoomScale = normalized;
        OnScaleChanged(previous, normalized);
    }

    protected virtual void OnApplyScaleFactor() { }
    protected virtual void OnScaleChanged(float previousScale, float scale) { }

    protected virtual void OnApplyColorTheme(ChartColorTheme theme)
    {
        if (Chart != null) Chart.ColorTheme = theme;
    }

    internal void ReapplyColorTheme()
    {
        if (Chart != null)
            OnApplyColorTheme(Context.Renderer.ColorTheme);
    }

    protected void ApplyCurrentTimeline()
    {
        State.UpdateTimeline(
            Context.Renderer.CurrentScale,
            Context.Renderer.ViewStart,
            Context.Renderer.ViewEnd,
            Context.Renderer.ScrollX,
            Context.Renderer.EffectivePixelsPerUnit,
            Context.Renderer.ZoomState.CurrentLevel,
            Context.Renderer.HideNonWorking);
    }

    public void SyncTimeline()
    {
        if (Chart == null || !IsVisible) return;
        OnSyncTimeline();
    }

    protected virtual void OnSyncTimeline()
    {
        ApplyCurrentTimeline();
        Push(dataChanged: false);
    }

    public void SyncData()
    {
        if (Chart == null || !IsVisible) return;
        OnSyncData();
    }

    protected void Push(bool dataChanged)
    {
        // Callers must ensure Chart exists; every public path checks it first.
        Chart!.SyncState = State;
        Chart.InvalidateChart(dataChanged);
    }

    internal void PresentFrameIfVisible()
    {
        if (Chart == null || !IsVisible) return;
        Chart.PresentFrameNow();
    }

    protected void WireUnhandledWheel(AuxChartControl chart)
    {
        // Adds a handler on each call, so it must be wired only once per chart.
        chart.UnhandledMouseWheel += Context.ForwardUnhandledWheel;
        chart.IsHostOwnedWheelGesture = Context.IsHostOwnedWheelGesture;
    }

    public virtual void Dispose()
    {
        Chart?.Dispose();
        Chart = null;
    }
}
