/*
 * Holds one task's overlap interval as task id, start and end.
 */
namespace SyncGantt.Components;

internal readonly record struct OverlapSpan(int TaskId, DateTime Start, DateTime End);
