/*
 * Holds one public mutable IsSyncing flag in a shareable reference type.
 */
namespace SyncGantt.Controls;

internal sealed class SplitterSyncGate
{
    public bool IsSyncing;
}
