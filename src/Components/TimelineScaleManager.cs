using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyncGantt.Components;

internal sealed class TimelineScaleManager : IDisposable
{
    public DateTime ViewStart { get; set; } = DateTime.Today.AddDays(-30);
    public DateTime ViewEnd { get; set; } = DateTime.Today.AddDays(60);
    public int CollapsedFixedGapPixels { get; set; } = 5;
    public bool ShowHiddenSeams { get; set; } = true;

    public TimelineScaleManager(IWorkCalendarService calendarService)
    {
        ZoomState = new TimelineZoomState();
        _calendarService = calendarService;
    }

    public bool HideNonWorking { get; set; }
    /// <summary>Policy for the effective pixels/unit of collapsed scales. <see cref="CollapsedWidthPolicy.KeepDayWidth"/>
    /// scales the day width by a factor derived from the largest working hours per day of the displayed calendars.
    /// <see cref="CollapsedWidthPolicy.KeepWorkingHourWidth"/> keeps the per-level widths unchanged.</summary>
    public CollapsedWidthPolicy CollapsedWidthPolicy { get; set; } = CollapsedWidthPolicy.KeepDayWidth;
    public TimelineZoomState ZoomState { get; }
    public int EffectivePixelsPerUnit { get; private set; }
    public int CurrentPixelsPerUnit => ZoomState.CurrentPixelsPerUnit;
    public ITimelineScale Scale => _scale;

    /// <summary>Optional replacement calendar used ONLY for the collapsed (visual) scale, set by
    /// <see cref="SetCollapsedCalendarOverride"/>. null restores using the manager's own calendar (default).</summary>
    public IWorkCalendarService? CollapsedCalendarOverride => _collapsedCalendarOverride;

    public void SetCollapsedCalendarOverride(IWorkCalendarService? service)
    {
        _collapsedCalendarOverride = service;
    }

    /// <summary>Optional set of working calendars used ONLY for the collapsed (visual) scale when no
    /// <see cref="CollapsedCalendarOverride"/> is set. null or an empty set falls back to the manager's own calendar.</summary>
    public void SetCollapsedCalendars(IEnumerable<IWorkCalendarService>? services)
    {
        _collapsedCalendarServices = services == null
            ? null
            : new List<IWorkCalendarService>(services);
    }

    public DateTime UnitsToDateTime(double units)
    {
        SyncScale();
        return _scale.UnitPositionToDateTime(units);
    }

    public double DateTimeToUnits(DateTime dt)
    {
        SyncScale();
        return _scale.DateTimeToUnitPosition(dt);
    }

    public bool ZoomIn(float factor = 1.2f)
    {
        _ = ZoomState.CurrentLevel;
        _ = ZoomState.CurrentPixelsPerUnit;
        return ZoomState.ZoomIn(factor);
    }

    public bool ZoomOut(float factor = 0.8f)
    {
        _ = ZoomState.CurrentLevel;
        _ = ZoomState.CurrentPixelsPerUnit;
        return ZoomState.ZoomOut(factor);
    }

    public void SetZoom(ZoomLevel level)
    {
        ZoomState.SetZoomLevel(level);
    }

    public DateTime GetAlignedViewEnd()
    {
        return _scale.GetUnitEndExclusive(ViewEnd);
    }

    internal static bool IsCollapsibleLevel(ZoomLevel level)
    {
        return level is ZoomLevel.Day or ZoomLevel.Hour8 or ZoomLevel.Hour6
            or ZoomLevel.Hour or ZoomLevel.Minute or ZoomLevel.Second;
    }

    public bool IsCollapseEffectiveFor(ZoomLevel level)
    {
        return HideNonWorking && IsCollapsibleLevel(level);
    }

    public bool IsCollapseEffective => IsCollapseEffectiveFor(ZoomState.CurrentLevel);

    public ITimelineScale CreateMeasurementScale(ZoomLevel level)
    {
        return !IsCollapseEffectiveFor(level)
            ? new TimelineScale()
            : CreateCollapsedScaleForCurrentSettings();
    }

    internal int CollapsedScaleBuildCount { get; private set; }

    private ITimelineScale CreateCollapsedScaleForCurrentSettings()
    {
        CollapsedScaleBuildCount++;
        return CollapsedFixedGapPixels > 0 && ShowHiddenSeams
            ? CreateGappedScale()
            : CreateCollapsedScale();
    }

    public void SyncScale()
    {
        ZoomLevel level = ZoomState.CurrentLevel;
        // Effective pixels/unit are recomputed on every sync because the day-width factor can
        // change with the displayed calendars even when the zoom level and base width stay the
        // same.
        EffectivePixelsPerUnit = ToEffectivePixelsPerUnit(level, ZoomState.CurrentPixelsPerUnit);
        if (IsCollapseEffective)
        {
            // The cache key holds every setting that shapes a collapsed scale. Changing any of
            // them, or the calendars checked below, forces a rebuild; if a new setting affects the
            // collapsed layout, add it here or stale scales will be reused.
            var key = new CollapsedScaleKey(
                CollapsedFixedGapPixels > 0 && ShowHiddenSeams,
                CollapsedFixedGapPixels,
                ViewStart,
                ViewEnd,
                level,
                EffectivePixelsPerUnit);
            IEnumerable<IWorkCalendarService> displayCalendars = DisplayCalendars;
            // A hit needs both an equal key and the same calendar instances at unchanged content
            // versions, so edits inside a calendar also invalidate the cached scale.
            if (_collapsedScaleKey.HasValue && _collapsedScaleKey.Value == key
                && _collapsedScaleSources?.Matches(displayCalendars) == true)
            {
                return;
            }

            // The collapsed scale is replaced rather than updated in place, because the calendar
            // source and the gapped/plain choice are fixed at construction.
            _scale = CreateCollapsedScaleForCurrentSettings();
            _scale.Update(ViewStart, ViewEnd, level, EffectivePixelsPerUnit);
            _collapsedScaleKey = key;
            _collapsedScaleSources = CalendarSourceStamp.Capture(displayCalendars);
            return;
        }

        // Leaving collapsed mode clears the cache, so returning to it always rebuilds instead of
        // reusing a scale built for older settings.
        _collapsedScaleKey = null;
        _collapsedScaleSources = null;
        // An existing plain scale is reused; only a collapsed one is swapped out.
        if (_scale is not TimelineScale)
            _scale = new TimelineScale();
        _scale.Update(ViewStart, ViewEnd, level, EffectivePixelsPerUnit);
    }

    /// <summary>The working calendar services the collapsed scale is built from: the
    /// <see cref="CollapsedCalendarOverride"/> if set, else the non-empty set from <see cref="SetCollapsedCalendars"/>,
    /// else the calendar passed to the constructor.</summary>
    public IEnumerable<IWorkCalendarService> DisplayCalendars
    {
        get
        {
            // A single override yields one calendar; a set is passed through as is, so its order
            // is the order the stamps compare against.
            object? calendarSource = ResolveCalendarSource();
            if (calendarSource is IWorkCalendarService singleService)
                return [singleService];
            if (calendarSource is IEnumerable<IWorkCalendarService> multiLeaves)
                return multiLeaves;
            return [_calendarService];
        }
    }

    /// <summary>The single calendar-source resolution shared by the collapsed scales and
    /// <see cref="DisplayCalendars"/>: the override, else the non-empty calendar set, else the constructor's calendar.</summary>
    private object ResolveCalendarSource()
    {
        if (_collapsedCalendarOverride != null)
            return _collapsedCalendarOverride;
        // An empty set counts as unset, so the collapsed scale never has zero calendars to work
        // from.
        if (_collapsedCalendarServices != null && _collapsedCalendarServices.Any())
            return _collapsedCalendarServices;
        return _calendarService;
    }

    private ITimelineScale CreateGappedScale()
    {
        object calendarSource = ResolveCalendarSource();
        if (calendarSource is IWorkCalendarService singleService)
            return new GappedCollapsedWorkingTimelineScale(singleService, CollapsedFixedGapPixels);
        if (calendarSource is IEnumerable<IWorkCalendarService> calendars)
            return new GappedCollapsedWorkingTimelineScale(calendars, CollapsedFixedGapPixels);
        return new GappedCollapsedWorkingTimelineScale(_calendarService, CollapsedFixedGapPixels);
    }

    private ITimelineScale CreateCollapsedScale()
    {
        object calendarSource = ResolveCalendarSource();
        if (calendarSource is IWorkCalendarService singleService)
            return new CollapsedWorkingTimelineScale(singleService);
        if (calendarSource is IEnumerable<IWorkCalendarService> calendars)
            return new CollapsedWorkingTimelineScale(calendars);
        return new CollapsedWorkingTimelineScale(_calendarService);
    }

    public int ToEffectivePixelsPerUnit(ZoomLevel level, int basePixelsPerUnit)
    {
        // Only collapsible levels with Hide Non-Working on are rescaled; every other path is
        // clamped to at least 1 pixel so positions never divide by zero.
        return IsCollapseEffectiveFor(level)
            ? ComputeCollapsedPixelsPerUnit(basePixelsPerUnit, level, ResolveDayWidthFactor())
            : Math.Max(1, basePixelsPerUnit);
    }

    private readonly IWorkCalendarService _calendarService;
    private CollapsedScaleKey? _collapsedScaleKey;
    private IWorkCalendarService? _collapsedCalendarOverride;
    private IEnumerable<IWorkCalendarService>? _collapsedCalendarServices;
    private CalendarSourceStamp? _collapsedScaleSources;
    private CalendarSourceStamp? _dayWidthFactorSources;
    private ITimelineScale _scale = new TimelineScale();
    private double _dayWidthFactor = 1.0;

    /// <summary>The collapsed-scale day-width factor for the current policy and calendar(s): under
    /// <see cref="CollapsedWidthPolicy.KeepDayWidth"/> it is derived from the largest pattern hours per day across the
    /// displayed calendars; <see cref="CollapsedWidthPolicy.KeepWorkingHourWidth"/> → 1 (per-level widths unchanged). Memoized while
    /// the displayed calendars and their content versions are unchanged.</summary>
    private double ResolveDayWidthFactor()
    {
        // KeepWorkingHourWidth and any other non-KeepDayWidth policy skip the calendar scan entirely.
        if (CollapsedWidthPolicy != CollapsedWidthPolicy.KeepDayWidth)
            return 1.0;
        IEnumerable<IWorkCalendarService> displayed = DisplayCalendars;
        // The factor is recomputed only when the displayed calendars or their content versions
        // change, because scanning pattern hours is repeated on every sync.
        if (_dayWidthFactorSources?.Matches(displayed) == true)
        {
            return _dayWidthFactor;
        }

        _dayWidthFactor = CollapsedDayWidthMath.DayWidthFactor(
            CollapsedDayWidthMath.MaxPatternHoursPerDay(displayed));
        _dayWidthFactorSources = CalendarSourceStamp.Capture(displayed);
        return _dayWidthFactor;
    }

    /// <summary>Single-factor overload: uses a day-width factor of 1.</summary>
    internal static int ComputeCollapsedPixelsPerUnit(int basePixelsPerUnit, ZoomLevel level)
    {
        return ComputeCollapsedPixelsPerUnit(basePixelsPerUnit, level, 1.0);
    }

    /// <summary>Effective pixels/unit for a COLLAPSED zoom level from the normal one, multiplied by the collapsed scale's
    /// <paramref name="dayWidthFactor"/> (1 = <see cref="CollapsedWidthPolicy.KeepWorkingHourWidth"/>, the per-level widths unchanged).</summary>
    internal static int ComputeCollapsedPixelsPerUnit(int basePixelsPerUnit, ZoomLevel level, double dayWidthFactor)
    {
        // The divisor turns a normal per-unit width into a collapsed one. For example, Day at 48
        // px with divisor 24 gives 2 px; Minute divides by 1/4, so 10 px becomes 40 px.
        double? divisor = level switch
        {
            ZoomLevel.Day => 24.0,
            ZoomLevel.Hour8 => 8.0,
            ZoomLevel.Hour6 => 6.0,
            ZoomLevel.Hour => 1.0,
            ZoomLevel.Minute => 1.0 / 4.0,
            ZoomLevel.Second => 1.0 / 240.0,
            _ => (double?)null,
        };
        // The result is rounded and then clamped to 1. For example, 48 px at Day with factor 1.5
        // gives round(2 × 1.5) = 3; 10 px at Day gives round(0.42) = 0, which is clamped to 1.
        // Levels with no divisor keep the base width.
        return divisor.HasValue
            ? Math.Max(1, (int)Math.Round((basePixelsPerUnit / divisor.Value) * dayWidthFactor))
            : Math.Max(1, basePixelsPerUnit);
    }

    public void Dispose()
    {
        ZoomState.Dispose();
    }

    /// <summary>
    /// A value-equality key, so the cache check in SyncScale is a plain struct comparison.
    /// </summary>
    private readonly record struct CollapsedScaleKey(
        bool Gapped,
        int GapPixels,
        DateTime ViewStart,
        DateTime ViewEnd,
        ZoomLevel Level,
        int PixelsPerUnit);

    /// <summary>
    /// Snapshot of which calendar instances were used and at what content versions, for cache
    /// invalidation.
    /// </summary>
    private sealed class CalendarSourceStamp
    {
        private readonly IWorkCalendarService[] _services;
        private readonly int[] _versions;

        private CalendarSourceStamp(IWorkCalendarService[] services, int[] versions)
        {
            _services = services;
            _versions = versions;
        }

        internal static CalendarSourceStamp Capture(IEnumerable<IWorkCalendarService> sources)
        {
            // The sequence is materialised once, so the stamp does not change if the caller's
            // collection is mutated later.
            IWorkCalendarService[] services = sources.ToArray();
            int[] versions = new int[services.Length];
            for (int index = 0; index < services.Length; index++)
            {
                versions[index] = VersionOf(services[index]);
            }

            return new CalendarSourceStamp(services, versions);
        }

        /// <summary>
        /// Order-sensitive and by reference: the same calendars in a different order, or an equal
        /// but distinct instance, count as a change.
        /// </summary>
        internal bool Matches(IEnumerable<IWorkCalendarService> sources)
        {
            int index = 0;
            foreach (IWorkCalendarService service in sources)
            {
                if (index >= _services.Length || !ReferenceEquals(_services[index], service))
                {
                    return false;
                }

                int version = _versions[index++];
                // A negative captured version never matches, so such a source is rebuilt on every
                // check.
                if (version < 0 || VersionOf(service) != version)
                {
                    return false;
                }
            }

            // A shorter current sequence than the captured one is also a mismatch.
            return index == _services.Length;
        }

        private static int VersionOf(IWorkCalendarService service)
        {
            return WorkCalendarService.ContentVersionOf(service);
        }
    }
}
