/*
 * Runs a resolver against a parked task as though it still held its original allocations.
 */
using System.Collections.Generic;
using SyncGantt.Models;

namespace SyncGantt.Services;

internal static class ParkedTaskMovableResolver
{
    public static ISet<int>? Resolve(
        ParkedTask parked,
        Func<GanttTask, ISet<int>?> resolver)
    {
        ArgumentNullException.ThrowIfNull(parked);
        ArgumentNullException.ThrowIfNull(resolver);

        GanttTask task = parked.Task;
        List<ResourceAllocation> latestAllocations = task.ResourceAllocations;
        // The swap is undone in finally, so the latest allocations come back even if the resolver
        // throws.
        task.ResourceAllocations = parked.OriginalAllocations;
        try
        {
            return resolver(task);
        }
        finally
        {
            task.ResourceAllocations = latestAllocations;
        }
    }
}
