using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// The host-owned list of task presets. The context menu offers one "add with preset" item per
/// entry and rereads the list on every opening, so presets added, edited or removed here (for
/// example by the host's preset manager) show there next time.
/// </summary>
public class TaskPresetService
{
    /// <summary>
    /// Starts with <paramref name="presets"/>, or with no preset when it is null.
    /// </summary>
    public TaskPresetService(IEnumerable<TaskPreset>? presets)
    {
        Presets = presets?.ToList() ?? new List<TaskPreset>();
    }

    public List<TaskPreset> Presets { get; }
}
