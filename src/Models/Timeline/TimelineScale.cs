/*
 * Converts dates to fractional positions along a timeline and back, using the unit set by the
 * current zoom level, and finds the calendar edges of the unit around any date. Update stores the
 * viewport and zoom, and every conversion reads that state. ViewStart maps to position 0 even when
 * it falls mid-unit. Day and the hour, 15-minute and 15-second levels divide elapsed time
 * directly. Quarter, month and week walk calendar boundaries so each unit counts as 1 whatever its
 * length in days. The inverse methods add back ViewStart's fraction within its unit, split the
 * result into a unit index and a fraction, and rebuild the date from that unit's start.
 */
using System;
using System.Collections.Generic;

namespace SyncGantt.Models.Timeline;

/// <summary>
/// 时间轴刻度核心类 —— 管理缩放、日期与单位位置的相互转换、刻度单位边界计算。
///
/// 位置模型：以 ViewStart 为原点，把日期映射为"单位位置"(unit position)：
///   - 季度下：每个季度 1 个单位，季度内按天数比例取小数
///   - 月份下：每个月 1 个单位，月内按天数比例取小数
///   - 周下  ：每周（7 天，周一起）1 个单位
///   - 天下  ：每天 1 个单位
///   - 小时下：每 8/6/1 小时 1 个单位
///   - 分钟/秒下：每 15 分钟 / 15 秒 1 个单位
/// </summary>
public class TimelineScale : ITimelineScale
{
    // ==================== 属性 ====================

    /// <summary>可见区域起始日期，即单位位置的原点。</summary>
    public DateTime ViewStart { get; private set; }

    /// <summary>可见区域结束日期</summary>
    public DateTime ViewEnd { get; private set; }

    /// <summary>当前缩放等级</summary>
    public ZoomLevel Level { get; private set; }

    /// <summary>当前缩放下每格的像素数（由外部设置）</summary>
    public int PixelsPerUnit { get; private set; }

    // ==================== 公共方法 ====================

    /// <summary>更新时间轴的视口和缩放参数</summary>
    public void Update(DateTime viewStart, DateTime viewEnd, ZoomLevel level, int pixelsPerUnit)
    {
        // Values are stored as given. Every conversion below reads them, so a position computed
        // before a call no longer matches the same date after it.
        ViewStart = viewStart;
        ViewEnd = viewEnd;
        Level = level;
        PixelsPerUnit = pixelsPerUnit;
    }

    /// <summary>
    /// 将日期转换为单位位置（浮点数，精度到小数）。
    /// 结果是相对于 ViewStart 的偏移。
    /// </summary>
    public double DateTimeToUnitPosition(DateTime dateTime)
    {
        // Fixed-length levels divide the time elapsed since ViewStart by the unit length. At
        // Hour8, 20 hours gives 20 / 8 = 2.5; at Minute, 50 minutes gives 50 / 15 ≈ 3.33. Dates
        // before ViewStart give negative positions.
        return Level switch
        {
            ZoomLevel.Quarter => QuarterPosition(dateTime),
            ZoomLevel.Month => MonthPosition(dateTime),
            ZoomLevel.Week => WeekPosition(dateTime),
            ZoomLevel.Day => (dateTime - ViewStart).TotalDays,
            ZoomLevel.Hour8 => (dateTime - ViewStart).TotalHours / 8d,
            ZoomLevel.Hour6 => (dateTime - ViewStart).TotalHours / 6d,
            ZoomLevel.Hour => (dateTime - ViewStart).TotalHours,
            ZoomLevel.Minute => (dateTime - ViewStart).TotalMinutes / 15d,
            ZoomLevel.Second => (dateTime - ViewStart).TotalSeconds / 15d,
            _ => (dateTime - ViewStart).TotalDays
        };
    }

    /// <summary>
    /// 将单位位置转换为日期。
    /// 这是 DateTimeToUnitPosition 的反函数。
    /// </summary>
    public DateTime UnitPositionToDateTime(double position)
    {
        // Each branch undoes the matching branch of DateTimeToUnitPosition under the same Level
        // and ViewStart. At Hour6, position 1.5 becomes ViewStart plus 9 hours.
        return Level switch
        {
            ZoomLevel.Quarter => UnitToDate_Quarter(position),
            ZoomLevel.Month => UnitToDate_Month(position),
            ZoomLevel.Week => UnitToDate_Week(position),
            ZoomLevel.Day => ViewStart.AddDays(position),
            ZoomLevel.Hour8 => ViewStart.AddHours(position * 8),
            ZoomLevel.Hour6 => ViewStart.AddHours(position * 6),
            ZoomLevel.Hour => ViewStart.AddHours(position),
            ZoomLevel.Minute => ViewStart.AddMinutes(position * 15),
            ZoomLevel.Second => ViewStart.AddSeconds(position * 15),
            _ => ViewStart.AddDays(position)
        };
    }

    /// <summary>
    /// 获取 dateTime 所在刻度单位的自然起始边界（如月初、季初、周一）。
    /// </summary>
    public DateTime GetUnitStart(DateTime dateTime)
    {
        // Rounds down to the unit boundary at or before dateTime, independent of ViewStart. At
        // Week a Thursday maps to midnight on the Monday three days earlier; at Hour8, 14:40 maps
        // to 08:00.
        return Level switch
        {
            ZoomLevel.Quarter => StartOfQuarter(dateTime),
            ZoomLevel.Month => new DateTime(dateTime.Year, dateTime.Month, 1),
            ZoomLevel.Week => StartOfWeekMonday(dateTime),
            ZoomLevel.Day => dateTime.Date,
            ZoomLevel.Hour8 => AlignHour(dateTime, 8),
            ZoomLevel.Hour6 => AlignHour(dateTime, 6),
            ZoomLevel.Hour => AlignHour(dateTime, 1),
            ZoomLevel.Minute => AlignMinute(dateTime, 15),
            ZoomLevel.Second => AlignSecond(dateTime, 15),
            _ => dateTime
        };
    }

    /// <summary>
    /// 获取 dateTime 所在刻度单位的自然结束边界（下一个单位的起始，开放端）。
    /// </summary>
    public DateTime GetUnitEndExclusive(DateTime dateTime)
    {
        // Each branch is the matching GetUnitStart result plus one unit, so the two methods
        // bracket a half-open interval. The fallback branch returns dateTime itself, a zero-length
        // unit.
        return Level switch
        {
            ZoomLevel.Quarter => StartOfQuarter(dateTime).AddMonths(3),
            ZoomLevel.Month => new DateTime(dateTime.Year, dateTime.Month, 1).AddMonths(1),
            ZoomLevel.Week => StartOfWeekMonday(dateTime).AddDays(7),
            ZoomLevel.Day => dateTime.Date.AddDays(1),
            ZoomLevel.Hour8 => AlignHour(dateTime, 8).AddHours(8),
            ZoomLevel.Hour6 => AlignHour(dateTime, 6).AddHours(6),
            ZoomLevel.Hour => AlignHour(dateTime, 1).AddHours(1),
            ZoomLevel.Minute => AlignMinute(dateTime, 15).AddMinutes(15),
            ZoomLevel.Second => AlignSecond(dateTime, 15).AddSeconds(15),
            _ => dateTime
        };
    }

    /// <summary>
    /// 获取从 ViewStart 到 ViewEnd 所有可见单位的总数（至少为 1）。
    /// </summary>
    public int GetTotalUnits()
    {
        // ViewStart sits at 0, so the count is ViewEnd's position. At Day, with ViewEnd 2.5 days
        // after ViewStart, 2.5 rounds up to 3 units.
        double pos0 = DateTimeToUnitPosition(ViewStart);
        double pos1 = DateTimeToUnitPosition(ViewEnd);
        double count = pos1 - pos0;
        // An empty or reversed viewport still reports one unit.
        return count <= 0 ? 1 : (int)Math.Ceiling(count);
    }

    /// <summary>
    /// 返回指定范围内的非工作时段列表。
    /// 目前始终返回空列表。
    /// </summary>
    public IReadOnlyList<(DateTime Start, DateTime End)> GetNonWorkingPeriods(
        DateTime rangeStart, DateTime rangeEnd)
    {
        return [];
    }

    // ==================== 私有辅助：单位的位置计算 ====================

    /// <summary>
    /// 季度下的单位位置。每个季度 1 个单位，季度内按天数比例取小数，
    /// 结果再减去 ViewStart 在其所在季度内的偏移。
    /// </summary>
    private double QuarterPosition(DateTime date)
    {
        // Walks whole quarters forward or backward from the quarter holding ViewStart, counting 1
        // per quarter whether it has 90, 91 or 92 days, then adds the fraction inside the final
        // quarter.
        var viewStartQ = StartOfQuarter(ViewStart);

        if (date >= viewStartQ)
        {
            var qStart = viewStartQ;
            double accumulated = 0;

            while (date >= qStart.AddMonths(3))
            {
                accumulated += 1;
                qStart = qStart.AddMonths(3);
            }

            // 现在 date 在 qStart 季度里头
            double qDaysCur = (qStart.AddMonths(3) - qStart).TotalDays;
            // Example: ViewStart 2024-02-01 and date 2024-05-16 leave qStart at 2024-04-01 with 1
            // accumulated. Then 45 of 91 days adds about 0.495, giving about 1.495.
            double dayOffsetInQ = (date - qStart).TotalDays;
            accumulated += dayOffsetInQ / qDaysCur;

            // 减去 ViewStart 在其所在季度内的偏移
            double vsDaysInViewQ = (GetUnitEndExclusive(ViewStart) - GetUnitStart(ViewStart)).TotalDays;
            // GetUnitStart and GetUnitEndExclusive follow Level, so this offset is a quarter
            // fraction because Level is Quarter whenever this method is reached. In the example,
            // 31 of 91 days is about 0.341, so the result is about 1.154.
            double vsOffsetInViewQ = (ViewStart - GetUnitStart(ViewStart)).TotalDays / vsDaysInViewQ;

            return accumulated - vsOffsetInViewQ;
        }
        else
        {
            // date 在视图起始季度之前
            double accumulated = 0;
            var qStart = viewStartQ;

            // Each step back either finds the quarter containing date and subtracts the part of
            // that quarter after date, or subtracts a whole quarter and keeps going.
            while (date < qStart)
            {
                var prevQ = StartOfQuarter(qStart.AddDays(-1));
                if (date >= prevQ)
                {
                    double qDaysPrev = (qStart - prevQ).TotalDays;
                    double dayOffsetInPrev = (date - prevQ).TotalDays;
                    // Example: with ViewStart 2024-01-01, date 2023-11-16 lies 46 days into the
                    // 92-day quarter starting 2023-10-01. That subtracts 1 - 46/92 = 0.5, giving
                    // -0.5.
                    accumulated -= (1 - dayOffsetInPrev / qDaysPrev);
                    break;
                }
                accumulated--;
                qStart = prevQ;
            }

            // 减去 ViewStart 在其所在季度内的偏移
            double vsDaysInViewQ = (GetUnitEndExclusive(ViewStart) - GetUnitStart(ViewStart)).TotalDays;
            double vsOffsetInViewQ = (ViewStart - GetUnitStart(ViewStart)).TotalDays / vsDaysInViewQ;

            return accumulated - vsOffsetInViewQ;
        }
    }

    /// <summary>
    /// Month counterpart of QuarterPosition: each month counts as one unit whether it has 28 or 31
    /// days, with the same forward walk, backward walk and ViewStart correction.
    /// </summary>
    private double MonthPosition(DateTime date)
    {
        var viewStartMonth = new DateTime(ViewStart.Year, ViewStart.Month, 1);

        if (date >= viewStartMonth)
        {
            var mStart = viewStartMonth;
            double accumulated = 0;

            while (date >= mStart.AddMonths(1))
            {
                accumulated += 1;
                mStart = mStart.AddMonths(1);
            }

            double mDays = MonthDays(mStart.Year, mStart.Month);
            double dayOff = (date - mStart).TotalDays;
            // Example: ViewStart 2024-03-10 and date 2024-04-16 give 1 + 15/30 = 1.5. Subtracting
            // 9/31 ≈ 0.290 for ViewStart's place in March leaves about 1.210.
            accumulated += dayOff / mDays;

            // 减去 ViewStart 在其所在月内的偏移
            double viewMonthDays = (GetUnitEndExclusive(ViewStart) - GetUnitStart(ViewStart)).TotalDays;
            double viewMonthOffset = (ViewStart - GetUnitStart(ViewStart)).TotalDays / viewMonthDays;
            return accumulated - viewMonthOffset;
        }
        else
        {
            double accumulated = 0;
            var mStart = viewStartMonth;

            while (date < mStart)
            {
                // The previous month start is found by stepping one day before the current month
                // start and taking that day's year and month.
                var prev = new DateTime(mStart.AddDays(-1).Year, mStart.AddDays(-1).Month, 1);
                if (date >= prev)
                {
                    double mDays = (mStart - prev).TotalDays;
                    double dayOff = (date - prev).TotalDays;
                    accumulated -= (1 - dayOff / mDays);
                    break;
                }
                accumulated--;
                mStart = prev;
            }

            // 减去 ViewStart 在其所在月内的偏移
            double viewMonthDays = (GetUnitEndExclusive(ViewStart) - GetUnitStart(ViewStart)).TotalDays;
            double viewMonthOffset = (ViewStart - GetUnitStart(ViewStart)).TotalDays / viewMonthDays;
            return accumulated - viewMonthOffset;
        }
    }

    /// <summary>
    /// Every week is seven days, so the Monday anchor and the ViewStart offset cancel. The result
    /// is the days from ViewStart divided by 7, e.g. 10 days gives about 1.43.
    /// </summary>
    private double WeekPosition(DateTime date)
    {
        var viewStartWeek = StartOfWeekMonday(ViewStart);

        double rawPos;
        if (date >= viewStartWeek)
        {
            rawPos = (date - viewStartWeek).TotalDays / 7.0;
        }
        else
        {
            rawPos = -((viewStartWeek - date).TotalDays / 7.0);
        }

        // 减去 ViewStart 在其所在周内的偏移
        var vsw = StartOfWeekMonday(ViewStart);
        double viewWeekOffset = (ViewStart - vsw).TotalDays / 7.0;
        return rawPos - viewWeekOffset;
    }

    // ==================== 私有辅助：自然边界计算 ====================

    private static DateTime StartOfQuarter(DateTime date)
    {
        // Integer division maps each month to the first month of its quarter. For May: (5 - 1) / 3
        // * 3 + 1 = 4, April.
        int qMonth = (date.Month - 1) / 3 * 3 + 1;
        return new DateTime(date.Year, qMonth, 1);
    }

    private static double QuarterDays(DateTime quarterStart)
    {
        return (quarterStart.AddMonths(3) - quarterStart).TotalDays;
    }

    private static int MonthDays(int year, int month)
    {
        return DateTime.DaysInMonth(year, month);
    }

    private static DateTime StartOfWeekMonday(DateTime date)
    {
        // DayOfWeek counts Sunday as 0, so adding 6 mod 7 makes Monday 0. A Sunday steps back 6
        // days, a Wednesday 2.
        int dow = ((int)date.DayOfWeek + 6) % 7; // Monday=0 ... Sunday=6
        return date.Date.AddDays(-dow);
    }

    private static DateTime AlignHour(DateTime dt, int step)
    {
        var day = dt.Date;
        // Integer division floors the hour to the step: hour 14 gives 8 with step 8 and 12 with
        // step 6. Minutes and seconds are dropped.
        int hourOnly = (dt.Hour / step) * step;
        return new DateTime(day.Year, day.Month, day.Day, hourOnly, 0, 0);
    }

    private static DateTime AlignMinute(DateTime dt, int step)
    {
        var day = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0);
        // Seconds were already dropped on the previous line; minute 37 with step 15 floors to 30.
        int minuteOnly = (day.Minute / step) * step;
        return new DateTime(day.Year, day.Month, day.Day, day.Hour, minuteOnly, 0);
    }

    private static DateTime AlignSecond(DateTime dt, int step)
    {
        var day = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
        // Only the sub-second part was dropped on the previous line; second 47 floors to 45.
        int secOnly = (day.Second / step) * step;
        return new DateTime(day.Year, day.Month, day.Day, day.Hour, day.Minute, secOnly);
    }

    // ==================== 每种模式的单位反转换 ====================

    private DateTime UnitToDate_Quarter(double pos)
    {
        var vsQ = StartOfQuarter(ViewStart);
        DateTime vsEnd = GetUnitEndExclusive(ViewStart);
        DateTime vsStart = GetUnitStart(ViewStart);
        double vsDaysInQ = (vsEnd - vsStart).TotalDays;
        double vsOffsetInQ = (ViewStart - vsStart).TotalDays / vsDaysInQ;

        // Adding back ViewStart's fraction in its quarter makes the value count from that
        // quarter's start.
        double shifted = pos + vsOffsetInQ;
        // Math.Floor rather than truncation puts negative values in the earlier quarter: -0.5
        // gives index -1 with fraction 0.5.
        int qIdx = (int)Math.Floor(shifted);
        double f = shifted - qIdx;

        var qStart = vsQ.AddMonths(qIdx * 3);
        var qEnd = qStart.AddMonths(3);
        // Reversing the QuarterPosition example: 1.154 + 0.341 = 1.495 gives index 1. So
        // 2024-04-01 plus 0.495 of 91 days, about 45 days, returns 2024-05-16.
        return qStart.AddDays(f * (qEnd - qStart).TotalDays);
    }

    private DateTime UnitToDate_Month(double pos)
    {
        var vsM = new DateTime(ViewStart.Year, ViewStart.Month, 1);
        DateTime vsEnd = GetUnitEndExclusive(ViewStart);
        DateTime vsStart = GetUnitStart(ViewStart);
        double vsDaysInM = (vsEnd - vsStart).TotalDays;
        double vsOffsetInM = (ViewStart - vsStart).TotalDays / vsDaysInM;

        // The whole part picks a month counted from ViewStart's month start. The fraction is
        // scaled by that month's own day count.
        double shifted = pos + vsOffsetInM;
        int mIdx = (int)Math.Floor(shifted);
        double f = shifted - mIdx;

        var mStart = vsM.AddMonths(mIdx);
        var mEnd = mStart.AddMonths(1);
        return mStart.AddDays(f * (mEnd - mStart).TotalDays);
    }

    private DateTime UnitToDate_Week(double pos)
    {
        var vsw = StartOfWeekMonday(ViewStart);
        double vsOffsetInW = (ViewStart - vsw).TotalDays / 7.0;

        double shifted = pos + vsOffsetInW;
        int wIdx = (int)Math.Floor(shifted);
        double f = shifted - wIdx;

        var wStart = vsw.AddDays(wIdx * 7);
        // The fraction is scaled by a fixed 7 days, so week positions map back linearly.
        return wStart.AddDays(f * 7);
    }
}

/// <summary>
/// 扩展方法：提供基于屏幕的辅助操作（作用于 ITimelineScale 接口）
/// 这些方法不出现在接口中，仅作为接口实例的便利方法使用
/// </summary>
static class TimelineScaleExtensions
{
    /// <summary>根据原点、每单位像素数和水平滚动量计算日期对应的屏幕像素位置</summary>
    public static float DateToPixel(this ITimelineScale scale, DateTime date, float originX,
        double pixelsPerUnit, float scrollX)
    {
        // Uses the caller's pixelsPerUnit, not a value read from the scale. Position 2.5 at 40 px
        // per unit, with originX 10 and scrollX 30, gives 10 + 100 - 30 = 80.
        return originX + (float)(scale.DateTimeToUnitPosition(date) * pixelsPerUnit) - scrollX;
    }
}
