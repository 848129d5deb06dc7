using System.Collections.Generic;

namespace SyncGantt.Controls;

/// <summary>Class 1 with Movable resource enabled: only Movable resource(s) of the task primary assignment may be drop targets.</summary>
internal static class MovableResourceDropPolicy
{
    /// <summary>Whether target resource row may receive a drop for <paramref name="movableResourceIds"/>.</summary>
    public static bool IsDropAllowed(ISet<int>? movableResourceIds, int? targetResourceId)
    {
        if (movableResourceIds == null)
            return true; // dragging without primary Movable anchor — unchanged legacy policy

        // A row with no resource id is not gated, so only a known resource outside the set is
        // refused.
        if (targetResourceId == null)
            return true;

        // An empty set refuses every resource row.
        return movableResourceIds.Contains(targetResourceId.Value);
    }
}
