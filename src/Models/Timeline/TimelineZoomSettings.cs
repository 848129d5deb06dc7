using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SyncGantt.Models.Timeline;

/// <summary>
/// 时间轴缩放设置，包含各个级别的详细参数和相关方法
///
/// 各级别说明：
/// - Quarter (Qtr):  每季度一格
/// - Month (Mth):    每月一格
/// - Week (Wk):      每周一格
/// - Day (Day):      每天一格
/// - Hour8 (8Hr):    每8小时一格
/// - Hour6 (6Hr):    每6小时一格
/// - Hour (Hr):      每小时一格
/// - Minute (Min):   每15分钟一格
/// - Second (Sec):   每15秒一格
/// </summary>
public static class TimelineZoomSettings
{
    /// <summary>
    /// 各缩放级别的详细设置参数
    /// </summary>
    public static readonly Dictionary<ZoomLevel, ZoomLevelInfo> ZoomSettings = new()
    {
        [ZoomLevel.Quarter] = new ZoomLevelInfo(ZoomLevel.Quarter, TimeUnit.Quarter, 24,      70,  "Q{0}", "yyyy",     TimeSpan.FromDays(91)),
        [ZoomLevel.Month]   = new ZoomLevelInfo(ZoomLevel.Month,   TimeUnit.Month,   23,      95,  "MM",    "yyyy",     TimeSpan.FromDays(30)),
        [ZoomLevel.Week]    = new ZoomLevelInfo(ZoomLevel.Week,    TimeUnit.Week,    22,     147,  "W{0}",  "yyyy-MM",  TimeSpan.FromDays(7)),
        [ZoomLevel.Day]     = new ZoomLevelInfo(ZoomLevel.Day,     TimeUnit.Day,     21,     171,  "dd",    "yyyy-MM",  TimeSpan.FromDays(1)),
        [ZoomLevel.Hour8]   = new ZoomLevelInfo(ZoomLevel.Hour8,   TimeUnit.Hour8,  35,     145,  "HH",    "yyyy-MM-dd", TimeSpan.FromHours(8)),
        [ZoomLevel.Hour6]   = new ZoomLevelInfo(ZoomLevel.Hour6,   TimeUnit.Hour6,  50,     300,  "HH",    "yyyy-MM-dd", TimeSpan.FromHours(6)),
        [ZoomLevel.Hour]    = new ZoomLevelInfo(ZoomLevel.Hour,    TimeUnit.Hour,   20,     228,  "HH",    "yyyy-MM-dd", TimeSpan.FromHours(1)),
        [ZoomLevel.Minute]  = new ZoomLevelInfo(ZoomLevel.Minute,  TimeUnit.Minute15, 33, 1500,  "mm",    "yyyy-MM-dd HH", TimeSpan.FromMinutes(15)),
        [ZoomLevel.Second]  = new ZoomLevelInfo(ZoomLevel.Second,  TimeUnit.Second15, 25,  531,  "ss",    "yyyy-MM-dd HH:mm", TimeSpan.FromSeconds(15)),
    };

    /// <summary>
    /// 获取下一个缩放级别（缩小视野方向）
    /// </summary>
    /// <param name="currentLevel">当前级别</param>
    /// <returns>下一个级别，若无则返回 null</returns>
    public static ZoomLevel? GetNextZoomLevel(ZoomLevel currentLevel)
    {
        // Quarter is the broadest level and returns null. GetPreviousZoomLevel must stay the exact
        // reverse of this chain, or zooming out and back in will not return to the same level.
        return currentLevel switch
        {
            ZoomLevel.Second => ZoomLevel.Minute,
            ZoomLevel.Minute => ZoomLevel.Hour,
            ZoomLevel.Hour => ZoomLevel.Hour6,
            ZoomLevel.Hour6 => ZoomLevel.Hour8,
            ZoomLevel.Hour8 => ZoomLevel.Day,
            ZoomLevel.Day => ZoomLevel.Week,
            ZoomLevel.Week => ZoomLevel.Month,
            ZoomLevel.Month => ZoomLevel.Quarter,
            _ => null
        };
    }

    /// <summary>
    /// 获取上一个缩放级别（放大视野方向）
    /// </summary>
    /// <param name="currentLevel">当前级别</param>
    /// <returns>上一个级别，若无则返回 null</returns>
    public static ZoomLevel? GetPreviousZoomLevel(ZoomLevel currentLevel)
    {
        // Second is the finest level and returns null, which makes ZoomIn return false.
        return currentLevel switch
        {
            ZoomLevel.Quarter => ZoomLevel.Month,
            ZoomLevel.Month => ZoomLevel.Week,
            ZoomLevel.Week => ZoomLevel.Day,
            ZoomLevel.Day => ZoomLevel.Hour8,
            ZoomLevel.Hour8 => ZoomLevel.Hour6,
            ZoomLevel.Hour6 => ZoomLevel.Hour,
            ZoomLevel.Hour => ZoomLevel.Minute,
            ZoomLevel.Minute => ZoomLevel.Second,
            _ => null
        };
    }

    /// <summary>
    /// 计算季度实际天数（根据年份而动态计算，考虑闰年）
    /// </summary>
    /// <param name="year">年份</param>
    /// <param name="quarter">季度 1-4</param>
    /// <returns>季度天数</returns>
    public static int GetQuarterDays(int year, int quarter)
    {
        // Leap years change only the first quarter, 91 days instead of 90. The third and fourth
        // quarters have 92. A quarter outside 1 to 4 gives a month outside 1 to 12, and the
        // DateTime constructor throws.
        int startMonth = (quarter - 1) * 3 + 1;
        var quarterStart = new DateTime(year, startMonth, 1);
        var quarterEnd = quarterStart.AddMonths(3);
        return (quarterEnd - quarterStart).Days;
    }

    /// <summary>
    /// 计算月份实际天数
    /// </summary>
    /// <param name="year">年份</param>
    /// <param name="month">月份 1-12</param>
    /// <returns>天数</returns>
    public static int GetMonthDays(int year, int month)
    {
        return DateTime.DaysInMonth(year, month);
    }

    /// <summary>
    /// 计算周一为起的 ISO 周号（从 1 开始）
    /// </summary>
    public static int GetWeekOfYear(DateTime date)
    {
        // ISO weeks run from 1 to 52 or 53. The first days of January can fall in the last week of
        // the previous year, which this number alone does not show.
        // The ISO week is the week of its Thursday under the first-four-day rule (net48 has no ISOWeek).
        var thursday = date.Date.AddDays(3 - ((int)date.DayOfWeek + 6) % 7);
        return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(thursday, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
    }

    /// <summary>
    /// 获取某周包含天数最多的月份（用于周模式下的时间轴标签）
    /// </summary>
    public static int GetWeekPrimaryMonth(DateTime weekStart)
    {
        var weekEnd = weekStart.AddDays(6);
        var counts = new Dictionary<int, int>();
        for (var d = weekStart; d <= weekEnd; d = d.AddDays(1))
        {
            int m = d.Month;
            counts[m] = counts.GetValueOrDefault(m, 0) + 1;
        }
        // A 7-day week spans at most two months, so one month always has 4 or more days and there
        // is no tie. Three days in one month and four in the next picks the next month.
        return counts.OrderByDescending(kvp => kvp.Value).First().Key;
    }
}

/// <summary>
/// Cross-level zoom state machine. Holds current zoom level and pixels per unit,
/// handles zoom in/out transitions between levels, and fires change events
/// when the level or the pixels per unit change.
/// </summary>
public sealed class TimelineZoomState : IDisposable
{
    private ZoomLevel _currentLevel;
    private int _currentPixelsPerUnit;
    private readonly Dictionary<ZoomLevel, int> _lastPixelsPerLevel;

    public TimelineZoomState()
    {
        // Day starts at 24 px. Every other level starts from its MinPixels until it has been
        // visited.
        _currentLevel = ZoomLevel.Day;
        _currentPixelsPerUnit = 24;
        _lastPixelsPerLevel = new Dictionary<ZoomLevel, int>();
        foreach (var kvp in TimelineZoomSettings.ZoomSettings)
            _lastPixelsPerLevel[kvp.Key] = kvp.Value.MinPixels;
    }

    public ZoomLevel CurrentLevel
    {
        get => _currentLevel;
        private set
        {
            if (_currentLevel != value)
            {
                // The width is stored before switching, so returning to the old level restores it.
                _lastPixelsPerLevel[_currentLevel] = _currentPixelsPerUnit;
                _currentLevel = value;
                _currentPixelsPerUnit = _lastPixelsPerLevel[_currentLevel];
                // The width change made here raises no PixelsChanged. LevelChanged handlers must
                // read CurrentPixelsPerUnit themselves.
                LevelChanged?.Invoke(_currentLevel);
            }
        }
    }

    public int CurrentPixelsPerUnit
    {
        get => _currentPixelsPerUnit;
        private set
        {
            if (_currentPixelsPerUnit != value)
            {
                _currentPixelsPerUnit = value;
                PixelsChanged?.Invoke(_currentPixelsPerUnit);
            }
        }
    }

    public ZoomLevelInfo CurrentSettings => TimelineZoomSettings.ZoomSettings[_currentLevel];

    public event Action<ZoomLevel>? LevelChanged;
    public event Action<int>? PixelsChanged;

    /// <summary>
    /// Zoom in: increase pixel width. When max pixels for current level is exceeded,
    /// transitions to the previous (finer) zoom level, carrying over the pixel density
    /// scaled by the factor.
    /// Factor represents the zoom increment (default 1.2 = 20% increase per click).
    /// </summary>
    public bool ZoomIn(float factor = GanttConstants.ZoomInFactor)
    {
        // The cast truncates: 24 * 1.2 = 28.8 becomes 28.
        int newPixels = (int)(_currentPixelsPerUnit * factor);
        var settings = CurrentSettings;
        if (newPixels > settings.MaxPixels)
        {
            // This returns false only at the finest level, and level and width stay unchanged.
            return TransitionLevel(TimelineZoomSettings.GetPreviousZoomLevel(_currentLevel), factor);
        }
        CurrentPixelsPerUnit = newPixels;
        return true;
    }

    /// <summary>
    /// Zoom out: decrease pixel width. When below min for current level,
    /// transitions to next (broader) zoom level, carrying over the pixel density
    /// scaled by the factor.
    /// Factor represents the zoom decrement (default 0.8 = 20% decrease per click).
    /// </summary>
    public bool ZoomOut(float factor = GanttConstants.ZoomOutFactor)
    {
        // The cast truncates: 24 * 0.8 = 19.2 becomes 19.
        int newPixels = (int)(_currentPixelsPerUnit * factor);
        var settings = CurrentSettings;
        if (newPixels < settings.MinPixels)
        {
            return TransitionLevel(TimelineZoomSettings.GetNextZoomLevel(_currentLevel), factor);
        }
        CurrentPixelsPerUnit = newPixels;
        return true;
    }

    private bool TransitionLevel(ZoomLevel? target, float factor)
    {
        if (target is null) return false;

        // This must be read before CurrentLevel is set, because that setter replaces
        // _currentPixelsPerUnit with the target level's remembered width.
        double densityPerDay = ZoomDensityMath.DensityPerDay(_currentLevel, _currentPixelsPerUnit);
        double requestedDensity = densityPerDay * factor;

        CurrentLevel = target.Value;
        CurrentPixelsPerUnit = ZoomDensityMath.PixelsForDensity(
            target.Value,
            requestedDensity);
        return true;
    }

    /// <summary>
    /// Set zoom level directly without pixel preservation.
    /// When pixelsPerUnit is given, it is clamped to the level's limits.
    /// </summary>
    public void SetZoomLevel(ZoomLevel level, int? pixelsPerUnit = null)
    {
        // Without pixelsPerUnit the level takes its remembered width, unclamped. Setting the
        // current level again changes only the optional width.
        CurrentLevel = level;
        if (pixelsPerUnit is { } px)
        {
            var settings = CurrentSettings;
            CurrentPixelsPerUnit = Math.Clamp(px, settings.MinPixels, settings.MaxPixels);
        }
    }

    /// <summary>
    /// Set pixels per unit without changing zoom level. Clamps to current level limits.
    /// </summary>
    public int SetPixelsPerUnit(int pixelsPerUnit)
    {
        var settings = CurrentSettings;
        CurrentPixelsPerUnit = Math.Clamp(pixelsPerUnit, settings.MinPixels, settings.MaxPixels);
        return _currentPixelsPerUnit;
    }

    /// <summary>
    /// Returns the width after the attempt, even when no zoom was possible.
    /// </summary>
    public int ZoomInStep() { ZoomIn(); return _currentPixelsPerUnit; }
    public int ZoomOutStep() { ZoomOut(); return _currentPixelsPerUnit; }

    public (ZoomLevel Level, int PixelsPerUnit, TimeUnit Unit) GetCurrentState()
        => (_currentLevel, _currentPixelsPerUnit, CurrentSettings.Unit);

    public void Dispose()
    {
        // All subscribers are dropped, so later state changes notify no one.
        LevelChanged = null;
        PixelsChanged = null;
    }
}
