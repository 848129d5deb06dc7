/*
 * Converts between pixel X and dates for the auxiliary charts, and finds which columns a pixel
 * span or a date falls in. Every conversion takes its zoom from GetPixelsPerUnit, so the
 * EffectivePixelsPerUnit override and the scale's own value are never mixed. ScrollX is added
 * before dividing by that zoom. Column lookups assume columns sorted by PeriodStart and PeriodEnd
 * and use binary search, so each call costs logarithmic time.
 */
using SyncGantt.Models;
using SyncGantt.Models.Timeline;

namespace SyncGantt.Components;

/// <summary>
/// 補助チャート(利用率・負荷)のマウス座標変換と列索引。
///
/// <para>尺度は <c>AuxChartSyncState.Scale</c> から受け取り、位置は
/// <c>UnitPosition × PPU − ScrollX</c> で求める。</para>
/// </summary>
internal static class AuxChartProjection
{
    /// <summary>
    /// 補助チャートの有効ズーム。<c>EffectivePixelsPerUnit</c> が正ならそれを、
    /// そうでなければ尺度の <c>PixelsPerUnit</c> を使う。
    /// </summary>
    public static double GetPixelsPerUnit(AuxChartSyncState syncState)
    {
        return syncState.EffectivePixelsPerUnit > 0 ? syncState.EffectivePixelsPerUnit : syncState.Scale.PixelsPerUnit;
    }

    /// <summary>
    /// X 座標から日時を求める。尺度がなければ <c>DateTime.MinValue</c>。
    /// </summary>
    public static DateTime PixelToDate(int x, AuxChartSyncState syncState)
    {
        ITimelineScale? scale = syncState.Scale;
        if (scale == null)
        {
            return DateTime.MinValue;
        }

        double ppu = GetPixelsPerUnit(syncState);
        // Example: x 100, ScrollX 400 and 50 px per unit give unit position 10, which the scale
        // turns into a date.
        double unitPosition = (x + syncState.ScrollX) / ppu;
        return scale.UnitPositionToDateTime(unitPosition);
    }

    /// <summary>
    /// X 座標から日時を求める。尺度が不正なとき、または日時が範囲外になるときは
    /// <c>null</c> を返す。
    /// </summary>
    public static DateTime? TryPixelToDate(int x, AuxChartSyncState syncState)
    {
        if (syncState?.Scale == null)
        {
            return null;
        }

        // A non-positive zoom would make the unit position infinite or reversed, so it is rejected
        // before converting.
        if (GetPixelsPerUnit(syncState) <= 0)
        {
            return null;
        }

        try
        {
            return PixelToDate(x, syncState);
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }
    }

    /// <summary>
    /// 期間ヘッダのラベル。1 日未満は時刻レンジ、1 日ちょうどは日付、1 日超は
    /// 日付レンジ(終了は前日)で表記する。
    /// </summary>
    public static string FormatPeriodHeader(DateTime periodStart, DateTime periodEnd)
    {
        // Exactly one day prints a single date. A seven-day span prints its start and the day
        // before its end, because the end is exclusive.
        TimeSpan span = periodEnd - periodStart;

        if (span < TimeSpan.FromDays(1))
        {
            return $"{periodStart:yyyy-MM-dd (ddd) HH:mm} ~ {periodEnd:HH:mm}";
        }

        if (span > TimeSpan.FromDays(1))
        {
            return $"{periodStart:yyyy-MM-dd} ~ {periodEnd.AddDays(-1):yyyy-MM-dd}";
        }

        return $"{periodStart:yyyy-MM-dd} ({periodStart:ddd})";
    }

    /// <summary>
    /// [left, right) に重なる列の索引レンジ(先頭, 末尾の次)を二分探索で求める。
    /// 列群は <c>PeriodStart</c>・<c>PeriodEnd</c> について非減少であることを前提とする。
    /// </summary>
    public static (int First, int End) VisibleColumnRange<T>(IReadOnlyList<T> columns, float left, float right, AuxChartSyncState syncState) where T : class, IAuxChartColumn
    {
        if (columns.Count == 0 || syncState.Scale == null)
        {
            return (0, 0);
        }

        ITimelineScale scale = syncState.Scale;
        double ppu = GetPixelsPerUnit(syncState);
        int scrollX = syncState.ScrollX;

        // firstOverlap is the first column ending right of left, and firstBeyond is the first
        // column starting at or past right. On a sorted list each predicate switches from false to
        // true only once, which the binary search relies on.
        int firstOverlap = LowerBound(columns.Count, i => scale.DateToPixel(columns[i].PeriodEnd, left, ppu, scrollX) > left);
        int firstBeyond = LowerBound(columns.Count, i => scale.DateToPixel(columns[i].PeriodStart, left, ppu, scrollX) >= right);

        // When no column overlaps, an empty range at firstOverlap is returned instead of a
        // reversed pair.
        return firstOverlap < firstBeyond ? (firstOverlap, firstBeyond) : (firstOverlap, firstOverlap);
    }

    /// <summary>
    /// 可視単位列の走査開始日時。表示領域左端の日時を含む単位の 1 つ前の単位開始を返し、
    /// <c>ViewStart</c> より前になるときは <c>ViewStart</c> の単位開始を返す。
    /// </summary>
    public static DateTime FirstVisibleUnitStart(ITimelineScale scale, double ppu, float scrollX)
    {
        if (ppu <= 0)
        {
            return scale.GetUnitStart(scale.ViewStart);
        }

        DateTime topLeft = scale.UnitPositionToDateTime(scrollX / ppu);
        if (topLeft <= scale.ViewStart)
        {
            return scale.GetUnitStart(scale.ViewStart);
        }

        DateTime unit = scale.GetUnitStart(topLeft);
        // Steps back one extra unit from the one holding the left edge, but never before the unit
        // holding ViewStart.
        DateTime previous = scale.GetUnitStart(unit.AddTicks(-1));
        return previous >= scale.ViewStart ? previous : scale.GetUnitStart(scale.ViewStart);
    }

    private static int LowerBound(int count, Func<int, bool> predicate)
    {
        int lo = 0, hi = count;
        while (lo < hi)
        {
            // The unsigned shift gives the right midpoint even if lo + hi overflows int.
            int mid = (lo + hi) >>> 1;
            if (predicate(mid))
            {
                hi = mid;
            }
            else
            {
                lo = mid + 1;
            }
        }

        return lo;
    }

    public static T? FindColumnForDate<T>(IReadOnlyList<T> columns, DateTime date) where T : class, IAuxChartColumn
    {
        int i = FindColumnIndexForDate(columns, date);
        return i < 0 ? null : columns[i];
    }

    public static int FindColumnIndexForDate<T>(IReadOnlyList<T> columns, DateTime date) where T : class, IAuxChartColumn
    {
        // Columns are half-open [PeriodStart, PeriodEnd). A date in a gap, or before the first or
        // after the last column, gives -1, and an empty list gives -1 without looping.
        int lo = 0, hi = columns.Count - 1;
        while (lo <= hi)
        {
            int mid = (lo + hi) >> 1;
            if (date < columns[mid].PeriodStart)
            {
                hi = mid - 1;
            }
            else if (date >= columns[mid].PeriodEnd)
            {
                lo = mid + 1;
            }
            else
            {
                return mid;
            }
        }

        return -1;
    }
}
