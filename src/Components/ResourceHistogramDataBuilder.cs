using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Services;

namespace SyncGantt.Components;

internal static class ResourceHistogramDataBuilder
{
    public static ResourceHistogramData Build(
        IReadOnlyList<Resource> resources,
        IReadOnlyList<GanttTask> tasks,
        ITimelineScale scale) =>
        Build(resources, tasks, (IReadOnlyList<ResourceCapacityPoint>)Array.Empty<ResourceCapacityPoint>(), scale);

    /// <param name="calendar">Проектный календарь — рабочие часы корзины (§9.9).</param>
    /// <param name="visibleResourceIds">Если задан — строить только ресурсы с этими Id в переданном порядке (фильтр/сортировка UI).</param>
    /// <param name="resourceCalendarResolver">Per-resource календарь (Bryntum <c>resource.calendar</c>);
    /// если он не задан или вернул <see langword="null"/>, используется <paramref name="calendar"/>.</param>
    public static ResourceHistogramData Build(
        IReadOnlyList<Resource> resources,
        IReadOnlyList<GanttTask> tasks,
        IReadOnlyList<ResourceCapacityPoint> capacities,
        ITimelineScale scale,
        IWorkCalendarService? calendar = null,
        IReadOnlyCollection<int>? visibleResourceIds = null,
        Func<Resource, IWorkCalendarService?>? resourceCalendarResolver = null)
    {
        var data = new ResourceHistogramData();

        var activeResources = resources
            .Where(r => r.IsActive && (visibleResourceIds == null || visibleResourceIds.Contains(r.Id)))
            .ToList();

        // Only active resources passing the visibility filter count toward team capacity.
        data.TeamCapacity = activeResources.Sum(r => r.Capacity);

        var buckets = new BucketSkeleton(BuildBucketBounds(scale), IsSubDayLevel(scale.Level));
        var capsByResource = GroupCapacityPoints(capacities, buckets);

        foreach (var resource in activeResources)
        {
            // без точек ёмкости — общий пустой список
            var capPts = capsByResource != null && capsByResource.TryGetValue(resource.Id, out var points)
                ? points
                : EmptyCapacityPoints;
            // A per-resource calendar takes priority. When the resolver is absent or returns null,
            // the project calendar is used, which may also be null, meaning plain clock hours.
            var resourceCalendar = resourceCalendarResolver?.Invoke(resource) ?? calendar;
            data.ResourceRows.Add(BuildResourceRow(resource, capPts, buckets, resourceCalendar));
        }

        return data;
    }

    /// <summary>Построение по снимку состояния графика (§9.9).</summary>
    public static ResourceHistogramData Build(AuxChartSyncState syncState) => Build(
        syncState.Resources,
        syncState.Tasks,
        syncState.ResourceCapacities,
        syncState.Scale,
        syncState.CalendarService,
        syncState.VisibleResourceIds,
        syncState.ResourceCalendarResolver);

    /// <summary>
    /// Selection overlay (Bryntum <c>ResourceHistogram.renderSelections</c>): поресурсно и по корзинам суммирует ЧАСЫ РАБОТЫ (в календаре ресурса) выбранных задач.
    /// <para>
    /// Возвращает <c>null</c>, если ни одна задача не выбрана или ни у одного ресурса
    /// выбранные задачи не дают рабочих часов ни в одной корзине.
    /// </para>
    /// </summary>
    public static Dictionary<int, double[]>? BuildSelectionOverlay(
        ResourceHistogramData data,
        ISet<int> selectedTaskIds,
        Func<Resource, IWorkCalendarService?> calendarFor)
    {
        if (selectedTaskIds == null || selectedTaskIds.Count == 0)
        {
            return null;
        }

        Dictionary<int, double[]>? result = null;

        foreach (var row in data.ResourceRows)
        {
            var columns = row.Columns;
            // A row with no columns cannot hold overlay hours, so it is skipped.
            if (columns.Count == 0)
            {
                continue;
            }

            var calendar = calendarFor(row.Resource);
            double[]? hours = null;
            foreach (var allocation in row.Resource.Allocations)
            {
                var task = allocation.Task;

                // Allocations whose task is null or not selected add nothing to the overlay.
                if (task == null || !selectedTaskIds.Contains(task.Id))
                {
                    continue;
                }

                // доля ресурса в задаче (как у занятости) — чтобы оверлей не превышал полку занятости при совместном назначении
                double share = allocation.AllocationPercentage / 100.0;

                // Columns are contiguous and ascending, as built by BuildBucketBounds. This lets
                // the loop start at the first column ending after the task start and break at the
                // first column starting at or after the task end.
                for (int index = FirstBucketEndingAfter(columns, task.StartDate); index < columns.Count; index++)
                {
                    var column = columns[index];
                    if (column.PeriodStart >= task.EndDate)
                    {
                        break;
                    }

                    double overlap = OverlapHours(task, column, calendar) * share;
                    if (overlap <= 0)
                    {
                        continue;   // в пересечении нет рабочих часов
                    }

                    // The array is allocated lazily. A row whose selected tasks add no working
                    // hours leaves hours null, so that resource gets no entry in the result.
                    hours ??= new double[columns.Count];
                    hours[index] += overlap;
                }
            }

            if (hours != null)
            {
                result ??= new Dictionary<int, double[]>();
                result[row.Resource.Id] = hours;
            }
        }

        return result;
    }

    /// <summary>Точки-изменения ёмкости каждого ресурса, сгруппированы по Id и отсортированы по времени; <c>null</c> — рисуем скаляр из модели.</summary>
    private static Dictionary<int, List<ResourceCapacityPoint>>? GroupCapacityPoints(IReadOnlyList<ResourceCapacityPoint> capacities, BucketSkeleton buckets)
    {
        // Capacity points are ignored at sub-day zoom levels. Those buckets take their capacity
        // from calendar working hours (see SubDayCapacities), so returning null here makes every
        // resource fall back to EmptyCapacityPoints.
        if (capacities.Count == 0 || buckets.IsSubDay)
        {
            return null;
        }

        var result = new Dictionary<int, List<ResourceCapacityPoint>>();
        foreach (var point in capacities)
        {
            if (!result.TryGetValue(point.ResourceId, out var list))
            {
                result[point.ResourceId] = list = new List<ResourceCapacityPoint>();
            }

            list.Add(point);
        }

        foreach (var list in result.Values)
        {
            // CapacityAt scans each list in order and stops at the first point later than the
            // bucket start, so each list must be sorted by Time.
            list.Sort((a, b) => a.Time.CompareTo(b.Time));
        }

        return result;
    }

    /// <summary>
    /// Границы корзин гистограммы: одна корзина — одна единица шкалы в видимом диапазоне.
    /// Границы зависят только от шкалы.
    /// </summary>
    private static List<(DateTime Start, DateTime End)> BuildBucketBounds(ITimelineScale scale)
    {
        var bounds = new List<(DateTime Start, DateTime End)>();

        var viewEnd = scale.ViewEnd;
        for (var t = scale.GetUnitStart(scale.ViewStart); t < viewEnd;)
        {
            var unitEnd = scale.GetUnitEndExclusive(t);
            // Stops the walk if the scale returns an end that does not move past the current
            // start; otherwise the loop would never end.
            if (unitEnd <= t)
            {
                break;
            }

            bounds.Add((t, unitEnd));
            t = unitEnd;
        }

        return bounds;
    }

    private static readonly List<ResourceCapacityPoint> EmptyCapacityPoints = new();

    /// <summary>Границы корзин и их часы показа (sub-day), общие для всех ресурсов; per-calendar кэш часов (§9.9).</summary>
    private sealed class BucketSkeleton
    {
        /// <summary>
        /// Sub-day capacities depend only on the bucket bounds and the calendar. Resources that
        /// share a calendar instance reuse one computed list, and resources without a calendar
        /// share _withoutCalendar.
        /// </summary>
        private readonly Dictionary<IWorkCalendarService, List<double>> _byCalendar = new();
        private List<double>? _withoutCalendar;

        public BucketSkeleton(List<(DateTime Start, DateTime End)> bounds, bool isSubDay)
        {
            Bounds = bounds;
            IsSubDay = isSubDay;
        }

        public List<(DateTime Start, DateTime End)> Bounds { get; }

        public bool IsSubDay { get; }

        /// <summary>Рабочие часы каждой корзины для sub-day уровня; <c>null</c> — уровень не sub-day.</summary>
        public List<double>? SubDayCapacities(IWorkCalendarService? calendar)
        {
            if (!IsSubDay)
            {
                return null;
            }

            if (calendar == null)
            {
                return _withoutCalendar ??= Compute(null);
            }

            return _byCalendar.TryGetValue(calendar, out var hours) ? hours : _byCalendar[calendar] = Compute(calendar);
        }

        private List<double> Compute(IWorkCalendarService? calendar)
        {
            var hours = new List<double>(Bounds.Count);
            foreach (var (start, end) in Bounds)
            {
                hours.Add(WorkingHoursBetween(calendar, start, end));
            }

            return hours;
        }
    }

    private static ResourceHistogramRow BuildResourceRow(Resource resource, List<ResourceCapacityPoint> capPts, BucketSkeleton buckets, IWorkCalendarService? calendar)
    {
        var row = new ResourceHistogramRow { Resource = resource };
        var subDayCapacities = buckets.SubDayCapacities(calendar);
        double maxCapacityInView = 0;

        for (int b = 0; b < buckets.Bounds.Count; b++)
        {
            var (start, end) = buckets.Bounds[b];
            // At sub-day levels, every resource with the same calendar gets identical capacity per
            // bucket. Otherwise, the capacity comes from the resource's points or its scalar
            // Capacity.
            double bucketCap = subDayCapacities != null
                ? subDayCapacities[b]
                : BucketCapacity(capPts, resource.Capacity, start, end, calendar);

            row.Columns.Add(new HistogramColumn
            {
                PeriodStart = start,
                PeriodEnd = end,
                Capacity = bucketCap,
            });

            if (bucketCap > maxCapacityInView)
            {
                maxCapacityInView = bucketCap;
            }
        }

        AccumulateOccupiedHours(resource, row.Columns, calendar);

        foreach (var column in row.Columns)
        {
            NormalizeOccupiedRuns(column);
            // при нулевой ёмкости (ресурс офлайн в этой корзине) перегрузка не отмечается
            column.IsOverloaded = column.Capacity > 0 && column.TotalAllocatedHours > column.Capacity + 1e-9;
            if (column.TotalAllocatedHours > row.MaxAllocated)
            {
                row.MaxAllocated = column.TotalAllocatedHours;
            }
        }

        // 20% headroom above the larger of peak capacity and peak booking, rounded up to a nice
        // number. For example, capacity 8 and booking 10 give 12, which becomes 16.
        double yMax = Math.Max(maxCapacityInView, row.MaxAllocated) * 1.2;
        row.YAxisMax = CeilToNiceNumber(yMax);
        return row;
    }

    // --- Capacity-over-time (histogram-capacity-over-time): кусочно-постоянная ёмкость ресурса за корзину ---

    /// <summary>Ёмкость, действующая на <paramref name="bucketStart"/>: последняя точка не позже этого момента (до первой точки — её значение); <paramref name="scalarFallback"/>, если точек ёмкости нет.</summary>
    private static double CapacityAt(List<ResourceCapacityPoint> capPts, DateTime bucketStart, double scalarFallback)
    {
        if (capPts.Count == 0)
        {
            return scalarFallback;
        }

        // Before the first point, that point's value applies. With points {Mar 5: 6, Mar 10: 4}, a
        // bucket starting Mar 1 gets 6, one on Mar 7 gets 6, and one on Mar 12 gets 4.
        double capacity = capPts[0].Capacity;
        foreach (var point in capPts)
        {
            if (point.Time > bucketStart)
            {
                break;
            }

            capacity = point.Capacity;
        }

        return capacity;
    }

    /// <summary>Уровни масштаба, у которых корзины короче суток.</summary>
    private static bool IsSubDayLevel(ZoomLevel level) => level is ZoomLevel.Hour8 or ZoomLevel.Hour6 or ZoomLevel.Hour or ZoomLevel.Minute or ZoomLevel.Second;

    /// <summary>
    /// Ёмкость корзины: корзина не длиннее суток — ёмкость на её начало;
    /// более длинная — сумма суточных ёмкостей по её дням (не более 366), нерабочие по календарю дни не учитываются.
    /// </summary>
    private static double BucketCapacity(List<ResourceCapacityPoint> capPts, double scalarFallback, DateTime start, DateTime end, IWorkCalendarService? calendar)
    {
        if (end <= start)
        {
            return 0;
        }

        // Days are counted from the bucket length, and the loop below starts from start.Date. The
        // cap of 366 limits the per-day loop for very long buckets, such as a year at the coarsest
        // zoom.
        int days = Math.Min((int)Math.Ceiling((end - start).TotalDays), 366);
        if (days <= 1)
        {
            return CapacityAt(capPts, start, scalarFallback);
        }

        double hours = 0;
        for (int d = 0; d < days; d++)
        {
            var dayStart = start.Date.AddDays(d);
            if (dayStart >= end)
            {
                break;
            }

            // Only checked when a calendar exists. Without one, every day counts, so a 7-day
            // bucket with scalar capacity 8 gives 56. With a calendar whose weekends have no
            // working hours, the same bucket gives 40.
            if (calendar != null && WorkingHoursBetween(calendar, dayStart, dayStart.AddDays(1d)) <= 0)
            {
                continue;
            }

            hours += CapacityAt(capPts, dayStart, scalarFallback);
        }

        return hours;
    }

    /// <summary>Занятые часы: пересечения назначенных задач с корзинами с учётом доли назначения.</summary>
    private static void AccumulateOccupiedHours(Resource resource, List<HistogramColumn> columns, IWorkCalendarService? calendar)
    {
        if (columns.Count == 0)
        {
            return;
        }

        foreach (var allocation in resource.Allocations)
        {
            var task = allocation.Task;
            if (task == null)
            {
                continue;
            }

            // доля ресурса в задаче
            double share = allocation.AllocationPercentage / 100.0;

            for (int index = FirstBucketEndingAfter(columns, task.StartDate); index < columns.Count; index++)
            {
                var column = columns[index];
                if (column.PeriodStart >= task.EndDate)
                {
                    break;
                }

                double overlap = OverlapHours(task, column, calendar);
                if (overlap <= 0)
                {
                    continue;   // в пересечении нет рабочих часов
                }

                // The bar height is scaled by the allocation share. The occupied runs are added
                // for the full overlap, because they mark when work happens, not how much.
                column.TotalAllocatedHours += overlap * share;
                AddOccupiedRuns(column, task, calendar, overlap);
            }
        }
    }

    /// <remarks>
    /// Интервалы занятости задачи внутри корзины: без календаря или если пересечение целиком
    /// рабочее (<paramref name="workingHours"/> равны его длине) — одна зона, иначе пересечение
    /// режется нерабочими периодами календаря.
    /// </remarks>
    private static void AddOccupiedRuns(HistogramColumn column, GanttTask task, IWorkCalendarService? calendar, double workingHours)
    {
        var from = task.StartDate > column.PeriodStart ? task.StartDate : column.PeriodStart;
        var to = task.EndDate < column.PeriodEnd ? task.EndDate : column.PeriodEnd;
        if (to <= from)
        {
            return;
        }

        var runs = (column.OccupiedRuns ??= new List<(DateTime From, DateTime To)>());
        // When the working hours equal the clock length of the intersection, the calendar has no
        // gaps there. This skips the GetNonWorkingPeriods call and adds a single run.
        if (calendar == null || Math.Abs(workingHours - (to - from).TotalHours) <= 1e-9)
        {
            runs.Add((from, to));   // без календаря или целиком в рабочем времени — одна зона
            return;
        }

        // Зоны — промежутки между НЕРАБОЧИМИ периодами календаря.
        var cursor = from;
        foreach (var (gapFrom, gapTo) in calendar.GetNonWorkingPeriods(from, to))
        {
            // The cursor only moves forward, so non-working periods that overlap or fall behind it
            // add no empty or reversed runs.
            if (gapFrom > cursor)
            {
                runs.Add((cursor, gapFrom));
            }

            // This keeps the cursor from moving backwards when a gap ends before the current
            // position.
            if (gapTo > cursor)
            {
                cursor = gapTo;
            }
        }

        if (cursor < to)
        {
            runs.Add((cursor, to));
        }
    }

    /// <summary>
    /// Сортирует и сливает пересекающиеся интервалы занятости колонки;
    /// пустой список или один интервал на всю колонку сбрасываются в <c>null</c>.
    /// </summary>
    private static void NormalizeOccupiedRuns(HistogramColumn column)
    {
        List<(DateTime From, DateTime To)>? runs = column.OccupiedRuns;
        if (runs == null)
        {
            return;   // занятости нет
        }

        if (runs.Count == 0)
        {
            column.OccupiedRuns = null;
            return;
        }

        // Runs are merged in place after sorting by start. "count" is the index of the last merged
        // run, and touching runs (From equal to the previous To) are joined. For example, 9–12,
        // 11–14 and 15–16 become 9–14 and 15–16.
        runs.Sort((a, b) => a.From.CompareTo(b.From));
        int count = 0;
        for (int i = 1; i < runs.Count; i++)
        {
            if (runs[i].From <= runs[count].To)
            {
                if (runs[i].To > runs[count].To)
                {
                    runs[count] = (runs[count].From, runs[i].To);
                }
            }
            else
            {
                runs[++count] = runs[i];
            }
        }

        runs.RemoveRange(count + 1, runs.Count - count - 1);

        // A single run covering the whole column carries no more information than the bar itself,
        // so the renderer gets null for it, the same as for a column with no runs.
        if (runs.Count == 1 && runs[0].From <= column.PeriodStart && runs[0].To >= column.PeriodEnd)
        {
            column.OccupiedRuns = null;   // занятость на всю колонку — интервалы не нужны
        }
    }

    // Часы пересечения задачи с колонкой: рабочие по календарю ресурса (Bryntum <c>resource.calendar</c>),
    // без календаря — календарные часы.
    private static double OverlapHours(GanttTask task, HistogramColumn column, IWorkCalendarService? calendar)
    {
        var overlapStart = task.StartDate > column.PeriodStart ? task.StartDate : column.PeriodStart;
        var overlapEnd = task.EndDate < column.PeriodEnd ? task.EndDate : column.PeriodEnd;
        if (overlapEnd <= overlapStart)
        {
            return 0;
        }

        return calendar == null ? (overlapEnd - overlapStart).TotalHours : calendar.GetWorkingDuration(overlapStart, overlapEnd).TotalHours;
    }

    /// <summary>
    /// Бинарный поиск первой колонки, которая заканчивается позже <paramref name="time"/>.
    /// </summary>
    private static int FirstBucketEndingAfter(List<HistogramColumn> columns, DateTime time)
    {
        int lo = 0;
        int hi = columns.Count;
        while (lo < hi)
        {
            // The columns are searched for the first one whose PeriodEnd is after time. This
            // returns Count when the task starts after the last column, so the loops that use it
            // do not run.
            int mid = (lo + hi) >> 1;
            if (columns[mid].PeriodEnd <= time)
            {
                lo = mid + 1;
            }
            else
            {
                hi = mid;
            }
        }

        return lo;
    }

    /// <summary>Часы работы в [start, end); без календаря — полные часы.</summary>
    private static double WorkingHoursBetween(IWorkCalendarService? calendar, DateTime start, DateTime end)
    {
        if (end <= start)
        {
            return 0;
        }

        return calendar == null ? (end - start).TotalHours : calendar.GetWorkingDuration(start, end).TotalHours;
    }

    private static readonly double[] NiceNumbers = { 1.0, 2.0, 4.0, 8.0, 16.0, 24.0, 32.0, 40.0, 48.0, 64.0, 80.0, 96.0, 128.0, 160.0, 200.0, 240.0, 320.0, 400.0, 480.0 };

    /// <summary>
    /// Округление оси Y вверх до ближайшего числа из фиксированного набора;
    /// для неположительных значений — 8, выше набора — до сотни.
    /// </summary>
    internal static double CeilToNiceNumber(double value)
    {
        // An empty or all-zero row still gets an axis of 8.
        if (value <= 0)
        {
            return NiceNumbers[3];
        }

        foreach (var n in NiceNumbers)
        {
            if (value <= n)
            {
                return n;
            }
        }

        // Above 480 the value is rounded up to whole hundreds. For example, 1234 becomes 1300, and
        // 450 stays in the table as 480.
        return Math.Ceiling(value / 100.0) * 100.0;
    }
}
