/*
 * Combines several resource-id sets, where a null set means no restriction. Intersect skips nulls
 * and returns null only if every set was null; Union returns null if any set was null.
 */
using System.Collections.Generic;
using SyncGantt.Models;

namespace SyncGantt.Services;

internal static class MovableResourceSetCombiner
{
    public static ISet<int>? Combine(
        IEnumerable<ISet<int>?> sets,
        MovableResourceSetCombineMode mode)
    {
        HashSet<int>? merged = null;
        bool sawSet = false;
        bool sawEveryAsNull = false;

        foreach (ISet<int>? set in sets)
        {
            sawSet = true;
            if (set == null)
            {
                sawEveryAsNull = true;
                continue;
            }

            if (merged == null)
                merged = new HashSet<int>(set);
            else if (mode == MovableResourceSetCombineMode.Intersect)
                merged.IntersectWith(set);
            else
                merged.UnionWith(set);
        }

        // An empty input gives null; e.g. {1,2} and {2,3} give {2} when intersected and {1,2,3} in
        // a union.
        if (!sawSet) return null;
        if (mode == MovableResourceSetCombineMode.Union && sawEveryAsNull)
            return null;
        return merged;
    }
}
