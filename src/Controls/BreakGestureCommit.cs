/*
 * Records for break gestures: a target resource row, a hit break with its gesture kind, and a
 * kind, row, break reference and time span together.
 */
using SyncGantt.Models;
using SyncGantt.Models.Events;

namespace SyncGantt.Controls;

internal readonly record struct BreakEditRowTarget(
    Resource Resource,
    int RowTop,
    float RowHeight);

internal readonly record struct BreakHit(
    WorkBreak Break,
    BreakGestureKind Kind);

internal sealed record BreakGestureCommit(
    BreakGestureKind Kind,
    BreakEditRowTarget Target,
    ResourceBreakRef Break,
    DateTime Start,
    DateTime End);
