/*
 * Holds point-in-time memory and garbage-collection readings. MemorySnapshot is an immutable
 * record of a labelled memory total and per-generation collection counts, and GcSnapshot reads
 * GC.CollectionCount for generations 0 to 2 when constructed.
 */
using System;

namespace SyncGantt.Services;

public record MemorySnapshot
{
    public string Label { get; init; } = "";
    public long TotalMemoryBytes { get; init; }
    public int Gen0Collections { get; init; }
    public int Gen1Collections { get; init; }
    public int Gen2Collections { get; init; }
    public DateTime Timestamp { get; init; }

    /// <summary>
    /// Divides by 1,048,576, so 5,242,880 bytes gives 5.0.
    /// </summary>
    public double TotalMemoryMB => TotalMemoryBytes / (1024.0 * 1024.0);

    public void Print()
    {
    }
}

internal struct GcSnapshot
{
    public int Gen0 { get; }
    public int Gen1 { get; }
    public int Gen2 { get; }

    public GcSnapshot()
    {
        Gen0 = GC.CollectionCount(0);
        Gen1 = GC.CollectionCount(1);
        Gen2 = GC.CollectionCount(2);
    }
}
