/*
 * Collects per-frame render timings into a fixed ring of the most recent 600 records and
 * summarises them on demand. A caller starts a session, wraps each frame in BeginFrame and
 * EndFrame, and brackets each drawing section with BeginSection and one of the End methods, so
 * that section's time is written into the current record before EndFrame stores it. Cache hit and
 * miss counts and base-layer flags accumulate alongside. GetStats reads the ring oldest-first
 * through GetRecentFrames and sorts frame times for percentiles. ExportStats serialises those
 * stats as indented JSON. Every recording method does nothing while Enabled is false.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Threading;

namespace SyncGantt.Services;

public class FrameProfiler
{
    /// <summary>
    /// Ring capacity: once 600 frames are stored, each EndFrame overwrites the oldest, so all
    /// per-frame statistics cover at most the last 600 frames.
    /// </summary>
    private const int BufferSize = 600;
    private readonly FrameRecord[] _frames = new FrameRecord[BufferSize];
    private readonly Stopwatch _sessionStopwatch = new();
    private readonly Stopwatch _frameSw = new();
    /// <summary>
    /// One stopwatch is shared by every section, so sections are timed one after another and cannot
    /// nest; a second BeginSection before the matching End call restarts the timing.
    /// </summary>
    private readonly Stopwatch _sectionSw = new();

    /// <summary>
    /// Slot the next EndFrame writes to; once the ring is full it also holds the oldest record.
    /// </summary>
    private int _writeIndex;
    /// <summary>
    /// _frameCount is capped at BufferSize and says how many slots hold data, while _totalFrames
    /// keeps counting past the cap for the whole session.
    /// </summary>
    private int _frameCount;
    private long _totalFrames;
    private long _cacheHits;
    private long _cacheMisses;
    private FrameRecord _current;

    public bool Enabled { get; set; }

    /// <summary>
    /// The frame array is not cleared; old records stay in place but are unreachable because
    /// _frameCount is reset to zero.
    /// </summary>
    public void StartSession()
    {
        Enabled = true;
        _writeIndex = 0;
        _frameCount = 0;
        _totalFrames = 0;
        _cacheHits = 0;
        _cacheMisses = 0;
        _sessionStopwatch.Restart();
    }

    public void StopSession()
    {
        Enabled = false;
        _sessionStopwatch.Stop();
    }

    public void BeginFrame()
    {
        if (!Enabled) return;
        // Timestamp is milliseconds since StartSession, read from the session stopwatch.
        _current = new FrameRecord { Timestamp = _sessionStopwatch.ElapsedMilliseconds };
        _frameSw.Restart();
    }

    public void EndFrame()
    {
        if (!Enabled) return;
        _frameSw.Stop();
        _current.TotalMs = _frameSw.Elapsed.TotalMilliseconds;
        _frames[_writeIndex] = _current;
        _writeIndex = (_writeIndex + 1) % BufferSize;
        if (_frameCount < BufferSize) _frameCount++;
        _totalFrames++;
    }

    public void RecordCacheHit()
    {
        // Cache counters are incremented atomically, unlike the other profiler state.
        if (Enabled) Interlocked.Increment(ref _cacheHits);
    }

    public void RecordCacheMiss()
    {
        if (Enabled) Interlocked.Increment(ref _cacheMisses);
    }

    public void BeginSection()
    {
        if (Enabled) _sectionSw.Restart();
    }

    public void EndBaseLayer()
    {
        if (Enabled) { _sectionSw.Stop(); _current.BaseLayerMs = _sectionSw.Elapsed.TotalMilliseconds; }
    }

    public void EndHeader()
    {
        if (Enabled) { _sectionSw.Stop(); _current.HeaderMs = _sectionSw.Elapsed.TotalMilliseconds; }
    }

    public void EndTasks()
    {
        if (Enabled) { _sectionSw.Stop(); _current.TasksMs = _sectionSw.Elapsed.TotalMilliseconds; }
    }

    public void EndOverlay()
    {
        if (Enabled) { _sectionSw.Stop(); _current.OverlayMs = _sectionSw.Elapsed.TotalMilliseconds; }
    }

    /// <summary>
    /// Records that the base layer was fully rebuilt this frame.
    /// </summary>
    public void RecordBaseLayerRebuilt()
    {
        if (Enabled) _current.BaseLayerRebuilt = true;
    }

    /// <summary>
    /// Records that the base layer was updated incrementally this frame.
    /// </summary>
    public void RecordBaseLayerIncremental()
    {
        if (Enabled) _current.BaseLayerIncremental = true;
    }

    public FrameStats GetStats()
    {
        // Returning early with empty stats also keeps the code below from indexing an empty sorted
        // array.
        if (_frameCount == 0)
            return new FrameStats();

        var frames = GetRecentFrames();
        var totalSorted = frames.Select(f => f.TotalMs).OrderBy(t => t).ToArray();
        // The base-layer average counts only frames flagged as rebuilt; incremental frames are
        // averaged separately, and a frame with neither flag adds to neither average.
        var baseLayerSorted = frames.Where(f => f.BaseLayerRebuilt).Select(f => f.BaseLayerMs).OrderBy(t => t).ToArray();
        var incSorted = frames.Where(f => f.BaseLayerIncremental).Select(f => f.BaseLayerMs).ToArray();

        // Percentiles index the sorted array by truncation. For example, 600 frames give median
        // index 300, P95 index 570 and P99 index 594, while 10 frames give P95 and P99 both at
        // index 9, the maximum. The over-16 and over-33 ms counts cover only the kept frames, but
        // AvgFps divides every frame in the session by elapsed session time.
        var stats = new FrameStats
        {
            FrameCount = frames.Length,
            SessionSeconds = _sessionStopwatch.Elapsed.TotalSeconds,
            TotalFrames = _totalFrames,

            AvgFrameMs = totalSorted.Average(),
            MinFrameMs = totalSorted[0],
            MaxFrameMs = totalSorted[^1],
            MedianFrameMs = totalSorted[totalSorted.Length / 2],
            P95FrameMs = totalSorted[(int)(totalSorted.Length * 0.95)],
            P99FrameMs = totalSorted[(int)(totalSorted.Length * 0.99)],

            AvgBaseLayerMs = baseLayerSorted.Length > 0 ? baseLayerSorted.Average() : 0,
            AvgHeaderMs = frames.Average(f => f.HeaderMs),
            AvgTasksMs = frames.Average(f => f.TasksMs),
            AvgOverlayMs = frames.Average(f => f.OverlayMs),

            CacheHitRate = (_cacheHits + _cacheMisses) > 0
                ? (double)_cacheHits / (_cacheHits + _cacheMisses) * 100.0
                : 0,
            CacheHits = _cacheHits,
            CacheMisses = _cacheMisses,

            AvgFps = _sessionStopwatch.Elapsed.TotalSeconds > 0
                ? _totalFrames / _sessionStopwatch.Elapsed.TotalSeconds
                : 0,
            FramesOver16ms = totalSorted.Count(t => t > 16),
            FramesOver33ms = totalSorted.Count(t => t > 33),

            BaseLayerRebuilds = frames.Count(f => f.BaseLayerRebuilt),
            BaseLayerRebuildRate = frames.Length > 0 ? (double)frames.Count(f => f.BaseLayerRebuilt) / frames.Length * 100 : 0,
            AvgBaseLayerIncrementalMs = incSorted.Length > 0 ? incSorted.Average() : 0,
            BaseLayerIncrementals = incSorted.Length,
            BaseLayerIncrementalRate = frames.Length > 0 ? (double)incSorted.Length / frames.Length * 100 : 0
        };

        return stats;
    }

    /// <summary>Returns recent frame records in chronological order (oldest first).</summary>
    public FrameRecord[] GetRecentFrames()
    {
        var count = _frameCount;
        var result = new FrameRecord[count];
        for (int i = 0; i < count; i++)
        {
            // Walks back count slots from the write position, adding BufferSize to keep the index
            // non-negative. For example, with a full ring and _writeIndex 10, i = 0 maps to slot
            // 10 (the oldest) and i = 599 maps to slot 9. With 5 frames and _writeIndex 5, i = 0
            // maps to slot 0.
            int idx = (_writeIndex - count + i + BufferSize) % BufferSize;
            result[i] = _frames[idx];
        }
        return result;
    }

    /// <summary>
    /// Single process-wide profiler shared by every caller of Instance.
    /// </summary>
    public static readonly FrameProfiler Instance = new FrameProfiler();
    private static readonly JsonSerializerOptions ExportJsonOptions = new()
    {
        WriteIndented = true
    };

    public void ExportStats(string filePath)
    {
        var stats = GetStats();
        var json = JsonSerializer.Serialize(stats, ExportJsonOptions);
        // Any existing file at filePath is overwritten.
        File.WriteAllText(filePath, json);
    }
}

/// <summary>
/// Snapshot built by GetStats. Times are in milliseconds and every rate is a percentage from 0 to
/// 100.
/// </summary>
public class FrameStats
{
    // Frame count
    public int FrameCount { get; init; }
    public double SessionSeconds { get; init; }
    public long TotalFrames { get; init; }

    // Frame time distribution (ms)
    public double AvgFrameMs { get; init; }
    public double MinFrameMs { get; init; }
    public double MaxFrameMs { get; init; }
    public double MedianFrameMs { get; init; }
    public double P95FrameMs { get; init; }
    public double P99FrameMs { get; init; }

    // Breakdown per section (ms)
    public double AvgBaseLayerMs { get; init; }
    public double AvgHeaderMs { get; init; }
    public double AvgTasksMs { get; init; }
    public double AvgOverlayMs { get; init; }

    // Cache effectiveness
    public double CacheHitRate { get; init; }
    public long CacheHits { get; init; }
    public long CacheMisses { get; init; }

    // Health indicators
    public double AvgFps { get; init; }
    public int FramesOver16ms { get; init; }
    public int FramesOver33ms { get; init; }

    // Base-layer rebuild telemetry per session
    public int BaseLayerRebuilds { get; init; }
    public double BaseLayerRebuildRate { get; init; }

    // Base-layer incremental telemetry per session
    public double AvgBaseLayerIncrementalMs { get; init; }
    public int BaseLayerIncrementals { get; init; }
    public double BaseLayerIncrementalRate { get; init; }

    /// <summary>
    /// Writes the snapshot to the console as five summary lines.
    /// </summary>
    public void Print()
    {
        Console.WriteLine($"Frames: {FrameCount} kept of {TotalFrames} in {SessionSeconds:F1} s, {AvgFps:F1} fps");
        Console.WriteLine($"Frame ms: avg {AvgFrameMs:F2}, min {MinFrameMs:F2}, median {MedianFrameMs:F2}, p95 {P95FrameMs:F2}, " +
                          $"p99 {P99FrameMs:F2}, max {MaxFrameMs:F2}; over 16 ms {FramesOver16ms}, over 33 ms {FramesOver33ms}");
        Console.WriteLine($"Section avg ms: base layer {AvgBaseLayerMs:F2}, header {AvgHeaderMs:F2}, tasks {AvgTasksMs:F2}, overlay {AvgOverlayMs:F2}");
        Console.WriteLine($"Cache: {CacheHitRate:F1}% hits ({CacheHits} hits, {CacheMisses} misses)");
        Console.WriteLine($"Base layer: {BaseLayerRebuilds} rebuilds ({BaseLayerRebuildRate:F1}%), " +
                          $"{BaseLayerIncrementals} incremental ({BaseLayerIncrementalRate:F1}%, avg {AvgBaseLayerIncrementalMs:F2} ms)");
    }
}
