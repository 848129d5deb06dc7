using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Components;

/// <summary>
/// Campaign band of a task: the campaign, whether the band starts or continues a run on the task's row,
/// and the task's primary resource.
/// </summary>
internal readonly record struct CampaignBand(string CampaignId, CampaignBandKind Kind, int? ResourceId);

/// <summary>
/// Computes which tasks get a campaign band and whether each band starts or continues a run on its row.
/// </summary>
internal static class CampaignBandCalculator
{
    /// <summary>
    /// Tasks with no primary resource share this single row key, which cannot collide with real
    /// resource ids short of int.MinValue itself.
    /// </summary>
    private const int UnassignedRowKey = int.MinValue;
    private const long FnvOffsetBasis = unchecked((long)0xcbf29ce484222325);
    private const long FnvPrime = 0x100000001b3;

    /// <summary>
    /// Computes the campaign bands. Only campaigns in <paramref name="campaignIds"/> with at least two
    /// non-summary tasks get bands; on each row, ordered by start and id, a task continues the band when the
    /// previous task on that row belongs to the same campaign.
    /// </summary>
    /// <param name="tasks">Tasks to consider.</param>
    /// <param name="campaignIds">Campaigns whose bands may be drawn.</param>
    /// <returns>Band by task id; a missing entry means no band.</returns>
    public static Dictionary<int, CampaignBand> Compute(
        IEnumerable<GanttTask> tasks,
        ISet<string> campaignIds)
    {
        ArgumentNullException.ThrowIfNull(tasks);
        ArgumentNullException.ThrowIfNull(campaignIds);

        var result = new Dictionary<int, CampaignBand>();
        if (campaignIds.Count == 0)
            return result;

        IReadOnlyCollection<GanttTask> all = tasks as IReadOnlyCollection<GanttTask> ?? tasks.ToList();

        var countOnRow = new Dictionary<string, int>(StringComparer.Ordinal);
        var rowsWithCampaign = new HashSet<int>();
        foreach (GanttTask task in all)
        {
            if (task.IsSummary || !HasCampaign(task) || !campaignIds.Contains(task.CampaignId!))
                continue;

            // This counts tasks per campaign across all rows, not per row; a campaign needs at
            // least two to get bands.
            countOnRow[task.CampaignId!] = countOnRow.GetValueOrDefault(task.CampaignId!) + 1;
            rowsWithCampaign.Add(RowKey(task));
        }

        var renderable = new HashSet<string>(StringComparer.Ordinal);
        foreach ((string id, int count) in countOnRow)
        {
            if (count >= 2)
                renderable.Add(id);
        }

        if (renderable.Count == 0)
            return result;

        var rows = new Dictionary<int, List<GanttTask>>();
        foreach (GanttTask task in all)
        {
            if (task.IsSummary)
                continue;

            // Tasks without a campaign are kept in the row as well, so they break runs: A, then
            // none, then A gives two Starts.
            int row = RowKey(task);
            if (!rowsWithCampaign.Contains(row))
                continue;

            if (!rows.TryGetValue(row, out List<GanttTask>? bucket))
                rows[row] = bucket = new List<GanttTask>();
            bucket.Add(task);
        }

        // Order by start then id, so the result does not depend on the input order.
        foreach (List<GanttTask> row in rows.Values)
        {
            row.Sort(CompareByStartThenId);

            string? previous = null;
            foreach (GanttTask task in row)
            {
                // Blank campaign ids are treated as null, and non-renderable campaigns still count
                // as the previous one.
                string? campaignId = HasCampaign(task) ? task.CampaignId : null;
                if (campaignId != null && renderable.Contains(campaignId))
                {
                    CampaignBandKind kind = string.Equals(previous, campaignId, StringComparison.Ordinal)
                        ? CampaignBandKind.Continue
                        : CampaignBandKind.Start;
                    result[task.Id] = new CampaignBand(campaignId, kind, task.PrimaryResourceId);
                }

                // The previous campaign is updated for every task, including those that get no
                // band.
                previous = campaignId;
            }
        }

        return result;
    }

    /// <summary>
    /// Adds the campaigns of the selected non-summary tasks to <paramref name="into"/>.
    /// </summary>
    /// <param name="tasksById">Tasks by id.</param>
    /// <param name="selectedTaskIds">Ids of the selected tasks.</param>
    /// <param name="into">Set the campaign ids are added to.</param>
    public static void CollectCampaignIds(
        IReadOnlyDictionary<int, GanttTask> tasksById,
        ISet<int> selectedTaskIds,
        HashSet<string> into)
    {
        ArgumentNullException.ThrowIfNull(tasksById);
        ArgumentNullException.ThrowIfNull(selectedTaskIds);
        ArgumentNullException.ThrowIfNull(into);

        foreach (int id in selectedTaskIds)
        {
            if (tasksById.TryGetValue(id, out GanttTask? task) && !task.IsSummary && HasCampaign(task))
                into.Add(task.CampaignId!);
        }
    }

    /// <summary>
    /// FNV-style fingerprint of the inputs <see cref="Compute"/> depends on: id, start, primary resource,
    /// summary flag and campaign of each task, plus the task count.
    /// </summary>
    public static long ComputeSignature(IEnumerable<GanttTask> tasks)
    {
        ArgumentNullException.ThrowIfNull(tasks);

        long hash = FnvOffsetBasis;
        int count = 0;
        foreach (GanttTask task in tasks)
        {
            count++;
            // Every field that Compute reads is mixed in order, so reordering the same tasks
            // changes the signature.
            hash = Mix(hash, task.Id);
            hash = Mix(hash, task.StartDate.Ticks);
            hash = Mix(hash, task.PrimaryResourceId ?? -1);
            hash = Mix(hash, task.IsSummary ? 1 : 0);
            // String hash codes are randomized per process in .NET, so the signature is only
            // comparable within one run.
            hash = Mix(hash, task.CampaignId?.GetHashCode(StringComparison.Ordinal) ?? 0);
        }

        // The count is mixed in last, so an empty sequence does not return the raw offset basis.
        return Mix(hash, count);
    }

    /// <summary>
    /// Whether the task belongs to a campaign.
    /// </summary>
    public static bool HasCampaign(GanttTask task) => !string.IsNullOrWhiteSpace(task.CampaignId);

    private static int RowKey(GanttTask task) => task.PrimaryResourceId ?? UnassignedRowKey;

    private static int CompareByStartThenId(GanttTask a, GanttTask b)
    {
        int byStart = a.StartDate.CompareTo(b.StartDate);
        return byStart != 0 ? byStart : a.Id.CompareTo(b.Id);
    }

    private static long Mix(long hash, long value)
    {
        hash ^= value;
        // Overflow wraps because the project does not use checked arithmetic.
        hash *= FnvPrime;
        return hash;
    }
}
