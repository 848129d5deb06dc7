/*
 * Records elapsed time, heap-size deltas and GC-count deltas for code blocks, either through a
 * disposable scope or by wrapping an action. Both routes add to one shared list that can be
 * printed or exported as JSON. MeasurementScope captures its starting values in its constructor
 * and adds its measurement through RecordMeasurement on Dispose, so a scope appears in the list
 * only after disposal. MeasureRepeated and TakeMemorySnapshot return their results without adding
 * to the list. The list is a plain List with no locking.
 */
using System.Diagnostics;
using System.Text.Json;

namespace SyncGantt.Services;

/// <summary>
/// High-precision profiling tool: records elapsed time, memory and GC deltas.
/// </summary>
public class PerformanceMeter
{
    private readonly List<Measurement> _measurements = new List<Measurement>();
    private readonly Stopwatch _totalStopwatch = new Stopwatch();

    public IReadOnlyList<Measurement> Measurements => _measurements;

    /// <summary>
    /// RAII-style measurement scope: Dispose records elapsed time and GC deltas.
    /// </summary>
    public MeasurementScope Measure(string name, string category = "")
    {
        return new MeasurementScope(this, name, category);
    }

    /// <summary>
    /// Measures a named action, returns Measurement with timing data.
    /// </summary>
    public Measurement MeasureAction(string name, Action action, string category = "")
    {
        var gcBefore = new GcSnapshot();
        // GetTotalMemory(false) forces no collection, so the delta can be negative when a GC runs
        // during the action.
        long memBefore = GC.GetTotalMemory(false);
        var sw = Stopwatch.StartNew();
        // An exception from the action propagates and nothing is recorded.
        action();
        sw.Stop();
        long memAfter = GC.GetTotalMemory(false);
        var gcAfter = new GcSnapshot();
        var m = new Measurement
        {
            Name = name,
            Category = category,
            ElapsedMs = sw.Elapsed.TotalMilliseconds,
            MemoryDeltaBytes = memAfter - memBefore,
            GcGen0 = gcAfter.Gen0 - gcBefore.Gen0,
            GcGen1 = gcAfter.Gen1 - gcBefore.Gen1,
            GcGen2 = gcAfter.Gen2 - gcBefore.Gen2,
            Timestamp = DateTime.UtcNow,
        };
        _measurements.Add(m);
        return m;
    }

    /// <summary>
    /// Repeated measurement with statistical summary (min, max, avg, median, P95, P99).
    /// </summary>
    public MeasurementStats MeasureRepeated(string name, Action action, int iterations,
                                            string category = "", Action setup = null!)
    {
        // One untimed warm-up call runs first; setup runs before every timed call, outside the
        // stopwatch.
        action();
        var times = new double[iterations];
        for (int i = 0; i < iterations; i++)
        {
            if (setup != null) setup();
            var sw = Stopwatch.StartNew();
            action();
            sw.Stop();
            times[i] = sw.Elapsed.TotalMilliseconds;
        }
        // Statistics index the sorted array directly: with 100 iterations the median is times[50],
        // P95 times[95] and P99 times[99]; for an even count the median is the upper middle value.
        Array.Sort(times);
        return new MeasurementStats
        {
            Name = name,
            Category = category,
            Iterations = iterations,
            MinMs = times[0],
            MaxMs = times[^1],
            AvgMs = times.Average(),
            MedianMs = times[iterations / 2],
            P95Ms = times[(int)(iterations * 0.95)],
            P99Ms = times[(int)(iterations * 0.99)],
            StdDevMs = CalculateStdDev(times),
        };
    }

    /// <summary>
    /// Takes a GC memory snapshot with generation counts.
    /// </summary>
    public MemorySnapshot TakeMemorySnapshot(string label = "")
    {
        // Collecting, waiting for finalizers and collecting again also reclaims objects freed by
        // finalizers; the collection counts therefore include these forced collections.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        return new MemorySnapshot
        {
            Label = label,
            TotalMemoryBytes = GC.GetTotalMemory(true),
            Gen0Collections = GC.CollectionCount(0),
            Gen1Collections = GC.CollectionCount(1),
            Gen2Collections = GC.CollectionCount(2),
            Timestamp = DateTime.UtcNow,
        };
    }

    /// <summary>
    /// Exports all measurements to JSON.
    /// </summary>
    public void ExportToJson(string filePath)
    {
        var export = new
        {
            ExportedAt = DateTime.UtcNow,
            Measurements = _measurements,
        };
        // Serializes the live list, so the export holds every measurement recorded up to this
        // call.
        var json = JsonSerializer.Serialize(export, IndentedJsonOptions);
        File.WriteAllText(filePath, json);
    }

    public void PrintSummary()
    {
        foreach (var m in _measurements.OrderBy(m => m.Category).ThenBy(m => m.Name))
        {
            // The memory format shows a sign on positive and negative deltas and plain 0 for zero.
            Console.WriteLine($"[{m.Category}] {m.Name}: {m.ElapsedMs:F2} ms, memory {m.MemoryDeltaBytes:+#;-#;0} bytes, GC {m.GcGen0}/{m.GcGen1}/{m.GcGen2}");
        }
    }

    /// <summary>
    /// Clears all recorded measurements.
    /// </summary>
    public void Clear()
    {
        _measurements.Clear();
    }

    /// <summary>
    /// Called by MeasurementScope.Dispose to add a finished measurement.
    /// </summary>
    internal void RecordMeasurement(Measurement measurement)
    {
        _measurements.Add(measurement);
    }

    private static double CalculateStdDev(double[] values)
    {
        if (values.Length <= 1) return 0;
        double avg = values.Average();
        double sumSq = values.Sum(v => (v - avg) * (v - avg));
        // Sample standard deviation, dividing by n−1; e.g. times 1, 2, 3 give mean 2 and squared
        // sum 2, so the result is 1.
        return Math.Sqrt(sumSq / (values.Length - 1));
    }

    private static readonly JsonSerializerOptions IndentedJsonOptions = new JsonSerializerOptions
    {
        WriteIndented = true,
    };
}

/// <summary>
/// RAII-style measurement scope: created at the start, Dispose records elapsed time and GC deltas.
/// </summary>
public sealed class MeasurementScope : IDisposable
{
    private readonly PerformanceMeter _meter;
    private readonly string _name;
    private readonly string _category;
    private readonly Stopwatch _stopwatch;
    private readonly long _memBefore;
    private readonly GcSnapshot _gcBefore;

    internal MeasurementScope(PerformanceMeter meter, string name, string category)
    {
        _meter = meter;
        _name = name;
        _category = category;
        _memBefore = GC.GetTotalMemory(false);
        _gcBefore = new GcSnapshot();
        // The stopwatch starts last, so the snapshot work before it is not timed.
        _stopwatch = Stopwatch.StartNew();
    }

    public void Dispose()
    {
        // Stopped first, so the closing memory and GC reads are not timed.
        _stopwatch.Stop();
        long memAfter = GC.GetTotalMemory(false);
        var gcAfter = new GcSnapshot();
        _meter.RecordMeasurement(new Measurement
        {
            Name = _name,
            Category = _category,
            ElapsedMs = _stopwatch.Elapsed.TotalMilliseconds,
            MemoryDeltaBytes = memAfter - _memBefore,
            GcGen0 = gcAfter.Gen0 - _gcBefore.Gen0,
            GcGen1 = gcAfter.Gen1 - _gcBefore.Gen1,
            GcGen2 = gcAfter.Gen2 - _gcBefore.Gen2,
            Timestamp = DateTime.UtcNow,
        });
    }
}

/// <summary>
/// A single measurement: name, elapsed ms, memory and GC deltas.
/// </summary>
public record Measurement
{
    public string Name { get; init; } = "";
    public string Category { get; init; } = "";
    public double ElapsedMs { get; init; }
    public long MemoryDeltaBytes { get; init; }
    public int GcGen0 { get; init; }
    public int GcGen1 { get; init; }
    public int GcGen2 { get; init; }
    public DateTime Timestamp { get; init; }
}

/// <summary>
/// Statistical summary of a repeated measurement.
/// </summary>
public record MeasurementStats
{
    public string Name { get; init; } = "";
    public string Category { get; init; } = "";
    /// <summary>
    /// Counts timed runs only; the warm-up call is excluded.
    /// </summary>
    public int Iterations { get; init; }
    public double MinMs { get; init; }
    public double MaxMs { get; init; }
    public double AvgMs { get; init; }
    public double MedianMs { get; init; }
    public double P95Ms { get; init; }
    public double P99Ms { get; init; }
    public double StdDevMs { get; init; }

    public void Print()
    {
        Console.WriteLine($"[{Category}] {Name} x{Iterations}: avg {AvgMs:F3} ms, min {MinMs:F3}, median {MedianMs:F3}, " +
                          $"p95 {P95Ms:F3}, p99 {P99Ms:F3}, max {MaxMs:F3}, std dev {StdDevMs:F3}");
    }
}
