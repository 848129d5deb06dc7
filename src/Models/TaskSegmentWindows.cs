using System;

namespace SyncGantt.Models;

/// <summary>
/// 태스크 한 건에 대한 Prepare/Main/Teardown 윈도우 묶음.
/// Prepare/Teardown은 옵션(Main만 있는 태스크도 가능).
/// </summary>
public sealed record TaskSegmentWindows(
    TaskTimeWindow? Prepare,
    TaskTimeWindow Main,
    TaskTimeWindow? Teardown)
{
    /// <summary>Main만 있는 (Prepare/Teardown 없는) 기본 인스턴스를 만든다.</summary>
    public static TaskSegmentWindows MainOnly(DateTime start, DateTime end) =>
        new(null, new TaskTimeWindow(start, end), null);

    /// <summary>구간 전체(envelope)의 시작 — Prepare가 없으면 Main.Start.</summary>
    public DateTime EnvelopeStart => Prepare?.Start ?? Main.Start;

    /// <summary>구간 전체(envelope)의 끝 — Teardown이 없으면 Main.End.</summary>
    public DateTime EnvelopeEnd => Teardown?.End ?? Main.End;

    /// <summary>인접 윈도우 사이에 비는 구간이 있는지.</summary>
    public bool HasGap =>
        Prepare is { } prep && prep.End < Main.Start
        || Teardown is { } tear && Main.End < tear.Start;

    /// <summary>모든 윈도우를 같은 timespan만큼 이동한 새 인스턴스(이동량이 0이면 자신).</summary>
    public TaskSegmentWindows Shift(TimeSpan delta) =>
        delta == TimeSpan.Zero
            ? this
            : new TaskSegmentWindows(
                Prepare?.Shift(delta),
                Main.Shift(delta),
                Teardown?.Shift(delta));

    /// <summary>Prepare 끝과 Main 시작 사이에 비는 구간(있으면), 없으면 null.</summary>
    public TaskTimeWindow? LeadingGap =>
        Prepare is { } p && p.End < Main.Start
            ? new TaskTimeWindow(p.End, Main.Start)
            : null;

    /// <summary>Main 끝과 Teardown 시작 사이에 비는 구간(있으면), 없으면 null.</summary>
    public TaskTimeWindow? TrailingGap =>
        Teardown is { } t && Main.End < t.Start
            ? new TaskTimeWindow(Main.End, t.Start)
            : null;

    /// <summary>
    /// 윈도우가 겹치거나 순서가 어긋날 때 교정한다(갭은 보존).
    /// </summary>
    public TaskSegmentWindows Normalize()
    {
        // Empty Prepare or Teardown windows are dropped here, so a zero-length phase never
        // survives normalization and never pushes Main.
        TaskTimeWindow? prep = Prepare is { } p && !p.IsEmpty ? p : (TaskTimeWindow?)null;
        TaskTimeWindow? tear = Teardown is { } t && !t.IsEmpty ? t : (TaskTimeWindow?)null;

        // Main may not start before Prepare ends: with Prepare 8:00–10:00 and Main 9:00–12:00,
        // Main becomes 10:00–12:00. A gap before Main is kept as is.
        var start = Main.Start;
        if (prep is { } pw && start < pw.End) start = pw.End;
        // If pushing the start passed Main.End, Main collapses to zero length at start rather than
        // becoming inverted.
        var end = Main.End < start ? start : Main.End;

        // Teardown overlapping Main is moved to start at Main's end; if it ended before that, it
        // collapses to an empty window at end.
        if (tear is { } tw && tw.Start < end)
            tear = tw with { Start = end, End = tw.End < end ? end : tw.End };

        // A Teardown collapsed by the previous step is discarded, matching how empty inputs were
        // handled.
        if (tear is { } tf && tf.IsEmpty) tear = null;

        var newMain = new TaskTimeWindow(start, end);
        // Returns the same instance when nothing changed, so callers can detect a no-op by
        // reference.
        return prep == Prepare && tear == Teardown && newMain == Main
            ? this
            : new TaskSegmentWindows(prep, newMain, tear);
    }
}
