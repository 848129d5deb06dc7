/*
 * Maps dates onto a continuous unit axis that keeps only working time. Update stores the view
 * range and zoom level, lets a subclass adjust pixels per unit and prepare, and then Rebuild runs.
 * Rebuild collects each calendar's positive-capacity segments for every day of the view, clips
 * them to the view, sorts them and stitches them into intervals. Between consecutive intervals it
 * records hidden gaps and builds a running prefix of unit offsets, at one hour per unit plus any
 * spacer units a subclass supplies. DateTimeToUnitPosition and UnitPositionToDateTime
 * binary-search those intervals and prefixes, so their answers only mean something after Update
 * has run.
 */
using SyncGantt.Services;

namespace SyncGantt.Models.Timeline;

public abstract class CollapsedTimelineScaleBase : ITimelineScale
{
    /// <summary>
    /// Distinct calendar services whose working segments are combined; the list is never empty
    /// after construction.
    /// </summary>
    private readonly List<IWorkCalendarService> _calendars;

    public DateTime ViewStart { get; private set; }
    public DateTime ViewEnd { get; private set; }
    public ZoomLevel Level { get; private set; }
    public int PixelsPerUnit { get; private set; }

    /// <summary>
    /// Sorted, stitched working intervals inside the view; _prefixUnits holds one start offset per
    /// interval and _totalUnits the axis length, and Rebuild rewrites all of them together.
    /// </summary>
    private readonly List<(DateTime Start, DateTime End)> _intervals = new();
    private readonly List<HiddenGap> _gaps = new();
    private readonly List<double> _prefixUnits = new();
    /// <summary>
    /// Starts at 1, so a scale that has never been updated reports one unit.
    /// </summary>
    private double _totalUnits = 1;

    private protected CollapsedTimelineScaleBase(IWorkCalendarService calendar)
        : this([calendar])
    {
    }

    private protected CollapsedTimelineScaleBase(IEnumerable<IWorkCalendarService> calendars)
    {
        // Duplicates are removed with default equality so the same service does not add its
        // segments twice; an empty sequence is rejected.
        _calendars = calendars.Distinct().ToList();
        if (_calendars.Count == 0)
            throw new ArgumentException("At least one calendar service is required.");
    }

    public IReadOnlyList<HiddenGap> GetHiddenGaps() => _gaps;

    internal int IntervalCount => _intervals.Count;

    /// <summary>
    /// PixelsPerUnit is normalized and the hook runs before Rebuild, because a subclass's gap units
    /// may depend on the new pixels per unit.
    /// </summary>
    public void Update(DateTime viewStart, DateTime viewEnd, ZoomLevel level, int pixelsPerUnit)
    {
        ViewStart = viewStart;
        ViewEnd = viewEnd;
        Level = level;
        PixelsPerUnit = NormalizePixelsPerUnit(pixelsPerUnit);
        OnBeforeRebuild();
        Rebuild();
    }

    private protected virtual int NormalizePixelsPerUnit(int pixelsPerUnit) => pixelsPerUnit;

    private protected virtual void OnBeforeRebuild()
    {
    }

    /// <summary>
    /// Units added after every interval except the last; zero here, so hidden gaps take no width in
    /// the base scale.
    /// </summary>
    private protected virtual double GapUnitsBetweenIntervals => 0;

    #region ITimelineScale

    /// <summary>
    /// A date inside a working interval maps to that interval's prefix plus elapsed hours; a date
    /// in a hidden gap maps to the prefix of the next interval. For intervals 08:00–12:00 and
    /// 13:00–17:00 with 0.5 gap units, the prefixes are 0 and 4.5, so 10:00 gives 2 and 12:30 gives
    /// 4.5.
    /// </summary>
    public double DateTimeToUnitPosition(DateTime dateTime)
    {
        if (_intervals.Count == 0) return 0;
        if (dateTime <= ViewStart) return 0;
        if (dateTime >= ViewEnd) return _totalUnits;

        int left = 0;
        int right = _intervals.Count - 1;
        int idx = -1;
        while (left <= right)
        {
            int mid = (left + right) / 2;
            var (s, e) = _intervals[mid];
            // Intervals are half-open [start, end), so an interval's end moves the search to the
            // right.
            if (dateTime < s)
                right = mid - 1;
            else if (dateTime >= e)
                left = mid + 1;
            else
            {
                idx = mid;
                break;
            }
        }

        if (idx >= 0)
        {
            var (s, e) = _intervals[idx];
            double unitLen = GetUnitLengthWithin(s, dateTime);
            return _prefixUnits[idx] + unitLen;
        }

        // After a miss, left is the index of the first interval that starts after dateTime.
        int insert = left;
        if (insert <= 0) return 0;
        if (insert >= _intervals.Count) return _totalUnits;
        return _prefixUnits[insert];
    }

    /// <summary>
    /// Each prefix range runs to the next prefix, so a position inside a gap spacer lands on the
    /// preceding interval and clamps to its end. In the example above, 4.2 gives an offset of 4.2
    /// over a 4-hour interval, and the fraction 1.05 is clamped to 1, giving 12:00.
    /// </summary>
    public DateTime UnitPositionToDateTime(double position)
    {
        if (_intervals.Count == 0) return ViewStart;
        if (position <= 0) return _intervals[0].Start;
        if (position >= _totalUnits) return _intervals[^1].End;

        int left = 0;
        int right = _intervals.Count - 1;
        // If the search finds no range, the last interval is used.
        int idx = _intervals.Count - 1;
        while (left <= right)
        {
            int mid = (left + right) / 2;
            double start = _prefixUnits[mid];
            double end = mid + 1 < _prefixUnits.Count ? _prefixUnits[mid + 1] : _totalUnits;

            if (position < start)
                right = mid - 1;
            else if (position >= end)
                left = mid + 1;
            else
            {
                idx = mid;
                break;
            }
        }

        double offset = position - _prefixUnits[idx];
        var (s, e) = _intervals[idx];
        double unitLen = GetUnitLengthWithin(s, e);
        if (unitLen <= 0) return s;
        double fraction = offset / unitLen;
        fraction = Math.Clamp(fraction, 0, 1);
        return s.AddTicks((long)Math.Round((e - s).Ticks * fraction));
    }

    /// <summary>
    /// Floors the date to the start of its zoom unit; levels not listed return the input unchanged,
    /// and GetUnitEndExclusive does the same for them.
    /// </summary>
    public DateTime GetUnitStart(DateTime dateTime)
    {
        return Level switch
        {
            ZoomLevel.Day => dateTime.Date,
            ZoomLevel.Hour8 => AlignHour(dateTime, 8),
            ZoomLevel.Hour6 => AlignHour(dateTime, 6),
            ZoomLevel.Hour => AlignHour(dateTime, 1),
            ZoomLevel.Minute => AlignMinute(dateTime, 15),
            ZoomLevel.Second => AlignSecond(dateTime, 15),
            _ => dateTime
        };
    }

    public DateTime GetUnitEndExclusive(DateTime dateTime)
    {
        return Level switch
        {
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
    /// Rounds the fractional axis length up and reports at least one unit, so a view with no
    /// working time still has width.
    /// </summary>
    public int GetTotalUnits()
    {
        if (_totalUnits <= 0) return 1;
        return (int)Math.Ceiling(_totalUnits);
    }
    #endregion

    #region

    /// <summary>
    /// Only gaps between consecutive intervals are reported, clipped to the requested range; time
    /// before the first interval or after the last is not included.
    /// </summary>
    public IReadOnlyList<(DateTime Start, DateTime End)> GetNonWorkingPeriods(
        DateTime rangeStart, DateTime rangeEnd)
    {
        var result = new List<(DateTime, DateTime)>();
        foreach (var gap in _gaps)
        {
            if (gap.End <= rangeStart || gap.Start >= rangeEnd) continue;
            DateTime s = gap.Start < rangeStart ? rangeStart : gap.Start;
            DateTime e = gap.End > rangeEnd ? rangeEnd : gap.End;
            result.Add((s, e));
        }
        return result;
    }
    #endregion

    #region

    /// <summary>
    /// An empty or inverted view leaves no intervals and a total of 1, while a view with no working
    /// time leaves no intervals and a total of 0.
    /// </summary>
    private void Rebuild()
    {
        _intervals.Clear();
        _prefixUnits.Clear();
        _gaps.Clear();
        _totalUnits = 0;

        if (ViewEnd <= ViewStart)
        {
            _totalUnits = 1;
            _prefixUnits.Add(0);
            return;
        }

        var first = ViewStart.Date;
        var last = ViewEnd.Date;
        var segments = new List<(DateTime S, DateTime E)>();

        // Walks every calendar day touched by the view, including ViewEnd's date; the clipping
        // below trims segments that stick out of the view.
        for (var day = first; day <= last; day = day.AddDays(1))
        {
            foreach (var calendar in _calendars)
            {
                foreach (var seg in calendar.GetResolvedSegments(day))
                {
                    // Segments with zero or negative capacity count as non-working and become
                    // hidden time.
                    if (seg.CapacityFactor <= 0)
                        continue;
                    var s = Max(seg.Start, ViewStart);
                    var e = Min(seg.End, ViewEnd);
                    if (e <= s)
                        continue;

                    segments.Add((s, e));
                }
            }
        }

        if (segments.Count == 0)
        {
            _totalUnits = 0;
            _prefixUnits.Add(0);
            return;
        }

        // Sorting by start lets one pass stitch together segments from different calendars and
        // days.
        segments.Sort((a, b) => a.S.CompareTo(b.S));

        var merged = new List<(DateTime S, DateTime E)>();
        var current = segments[0];
        for (int i = 1; i < segments.Count; i++)
        {
            var nxt = segments[i];
            // Neighbours that WorkSegmentStitching judges negligible are joined, keeping the later
            // end so a contained segment cannot shorten the interval.
            if (WorkSegmentStitching.IsNegligibleGap(current.E, nxt.S))
                current = (current.S, Max(current.E, nxt.E));
            else
            {
                merged.Add(current);
                current = nxt;
            }
        }
        merged.Add(current);

        _intervals.AddRange(merged);

        for (int i = 0; i < _intervals.Count - 1; i++)
        {
            var curEnd = _intervals[i].End;
            var nextStart = _intervals[i + 1].Start;
            // Only positive gaps are recorded; touching intervals produce no HiddenGap.
            if (nextStart > curEnd)
                _gaps.Add(new HiddenGap(curEnd, nextStart));
        }

        double acc = 0;
        for (int i = 0; i < _intervals.Count; i++)
        {
            var (s, e) = _intervals[i];
            // The prefix is added before the interval's own hours, so _prefixUnits[i] is where
            // interval i starts.
            _prefixUnits.Add(acc);
            acc += GetUnitLengthWithin(s, e);
            var gapUnits = GapUnitsBetweenIntervals;
            if (i < _intervals.Count - 1 && gapUnits > 0)
                acc += gapUnits;
        }
        _totalUnits = acc;
    }

    /// <summary>
    /// One unit is one hour of elapsed time.
    /// </summary>
    private static double GetUnitLengthWithin(DateTime s, DateTime e) => (e - s).TotalHours;

    private static DateTime AlignHour(DateTime dt, int step)
    {
        var date = dt.Date;
        // Integer division floors the hour to a multiple of step, so 14 with step 6 gives 12; the
        // result has DateTimeKind.Unspecified.
        int h = dt.Hour / step * step;
        return new DateTime(date.Year, date.Month, date.Day, h, 0, 0);
    }

    private static DateTime AlignMinute(DateTime dt, int step)
    {
        // Drops seconds and smaller parts, then floors the minutes to the step: 10:37:20 with step
        // 15 gives 10:30:00.
        var cut = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0);
        int m = cut.Minute / step * step;
        return new DateTime(cut.Year, cut.Month, cut.Day, cut.Hour, m, 0);
    }

    private static DateTime AlignSecond(DateTime dt, int step)
    {
        // Drops sub-second ticks before flooring the seconds to the step.
        var cut = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
        int s = cut.Second / step * step;
        return new DateTime(cut.Year, cut.Month, cut.Day, cut.Hour, cut.Minute, s);
    }

    private static DateTime Max(DateTime a, DateTime b) => a >= b ? a : b;
    private static DateTime Min(DateTime a, DateTime b) => a <= b ? a : b;
    #endregion
}

/// <summary>
/// Span of hidden time between two adjacent working intervals.
/// </summary>
public readonly record struct HiddenGap(DateTime Start, DateTime End)
{
    public TimeSpan Duration => End - Start;
    public double DurationHours => Duration.TotalHours;
}
