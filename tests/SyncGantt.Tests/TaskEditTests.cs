/*
 * Drives bar edits through mouse gestures and keys on the sample chart, then checks dates, events
 * and links. The edits covered are a move that pushes a successor, a move the host refuses, a drag
 * cancelled with Esc, snapping to a predecessor, resizing by either edge, and the four move modes
 * settling a drop onto a row peer. Gestures reach the chart's sampled move handler through
 * ChartHost, so dates from drags are compared within a tolerance, while key moves and snaps are
 * compared exactly.
 */
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Tests.Support;

namespace SyncGantt.Tests;

public class TaskEditTests
{
    /// <summary>
    /// Tolerance for dates from a drag, where a drop point in pixels is turned back into time.
    /// </summary>
    private static readonly TimeSpan Pixelish = TimeSpan.FromHours(1.5);

    [Fact]
    public void DraggingABarMovesItPushesSuccessorsAndEscCancels()
    {
        using var host = new ChartHost();
        var chart = host.Chart;
        // Successors propagation is what lets the weld be pushed when the cut moves past its
        // start.
        chart.SchedulePropagationMode = SchedulePropagationMode.Successors;
        var modifying = new List<TaskModifyingEventArgs>();
        var modified = new List<TaskModifiedEventArgs>();
        chart.TaskModifying += (_, e) => modifying.Add(e);
        chart.TaskModified += (_, e) => modified.Add(e);
        var cut = chart.GetTaskById(9);
        var weld = chart.GetTaskById(10);
        var (start, span, weldStart) = (cut.StartDate, cut.Duration, weld.StartDate);

        var from = ChartHost.Center(host.Bar(9));
        // Pixel width of one day in the cut's lane, taken from the drawn scale so hidden
        // non-working time is counted as drawn.
        var day = host.At(start.AddDays(1), 9).X - host.At(start, 9).X;
        host.Gesture(from, new Point(from.X + day, from.Y));

        Assert.InRange(cut.StartDate - start.AddDays(1), -Pixelish, Pixelish);
        Assert.Equal(span, cut.Duration);
        Assert.True(weld.StartDate >= cut.EndDate && weld.StartDate > weldStart, $"the FS successor follows: {weld.StartDate} after {cut.EndDate}");
        var asked = Assert.Single(modifying, e => e.TaskId == 9);
        // TaskModifying reports a Move whose proposed start is the start the task ends up with.
        Assert.Equal((TaskModificationKind.Move, start, cut.StartDate), (asked.Kind, asked.OriginalStart, asked.ProposedStart));
        var told = Assert.Single(modified, e => e.TaskId == 9);
        Assert.Equal((start, cut.StartDate), (told.OldStart, told.NewStart));

        // A host that refuses the move keeps the task where it is; so does Esc in the middle of a drag.
        var moved = cut.StartDate;
        EventHandler<TaskModifyingEventArgs> refuse = (_, e) => e.Cancel = true;
        chart.TaskModifying += refuse;
        // The bar is read again because the first drag moved it a day to the right.
        from = ChartHost.Center(host.Bar(9));
        host.Gesture(from, new Point(from.X + day, from.Y));
        Assert.Equal(moved, cut.StartDate);
        chart.TaskModifying -= refuse;

        // release: false leaves the button down, so Esc arrives in the middle of the drag and the
        // later MouseUp must not commit it.
        host.Gesture(from, new Point(from.X + day, from.Y), release: false);
        host.Key(Keys.Escape);
        host.Mouse("MouseUp", new Point(from.X + day, from.Y));
        host.Pump();
        Assert.Equal(moved, cut.StartDate);
        // Still one TaskModified for task 9, from the first drag: neither the refused nor the
        // cancelled drag raised another.
        Assert.Single(modified, e => e.TaskId == 9);
    }

    [Fact]
    public void BarsSnapToThePredecessorAndResizeByEitherEdge()
    {
        using var host = new ChartHost();
        var chart = host.Chart;
        var pred = chart.GetTaskById(1);
        var task = chart.GetTaskById(2);
        var span = task.Duration;
        // Snapping applies when the dragged start comes within 10 pixels of the predecessor's end.
        chart.SetDragSnapSettings(new DragSnapSettings { SnapToPredecessor = true, SnapThresholdPixels = 10 });
        var from = ChartHost.Center(host.Bar(2));
        var gap = host.At(task.StartDate, 2).X - host.At(pred.EndDate, 2).X;
        // Drags 3 pixels past the gap, within the 10-pixel threshold, so the start lands exactly
        // on the predecessor's end.
        host.Gesture(from, new Point(from.X - gap - 3, from.Y));
        Assert.Equal(pred.EndDate, task.StartDate);
        Assert.Equal(span, task.Duration);

        // Edges move by half a day, so each lands in working time and the calendar leaves it where it is dropped.
        var cut = chart.GetTaskById(9);
        var (start, finish) = (cut.StartDate, cut.EndDate);
        var bar = host.Bar(9);
        var half = (host.At(start.AddDays(1), 9).X - host.At(start, 9).X) / 2;
        // Grabs the right edge one pixel inside the bar and drags it half a day later.
        host.Gesture(new Point((int)bar.Right - 1, (int)bar.MidY), new Point((int)bar.Right - 1 + half, (int)bar.MidY));
        Assert.Equal(start, cut.StartDate);
        Assert.InRange(cut.EndDate - finish.AddHours(12), -Pixelish, Pixelish);

        bar = host.Bar(9);
        finish = cut.EndDate;
        // Grabs the left edge one pixel inside the bar; the end must stay put while the start
        // moves about 12 hours.
        host.Gesture(new Point((int)bar.Left + 1, (int)bar.MidY), new Point((int)bar.Left + 1 + half, (int)bar.MidY));
        Assert.Equal(finish, cut.EndDate);
        Assert.InRange(cut.StartDate - start.AddHours(12), -Pixelish, Pixelish);
    }

    /// <summary>Rule: a bar dropped onto a peer of its row is refused (Manual), pushes the peer on (Auto), gets its own lane (Stack) or is drawn on top (Overlap).</summary>
    [Fact]
    public void ADropOntoARowPeerIsSettledByTheMoveMode()
    {
        // Each mode gets a fresh host, so no earlier mode's drop leaves the sample tasks moved.
        foreach (var mode in new[] { TaskMoveMode.Manual, TaskMoveMode.Auto, TaskMoveMode.Stack, TaskMoveMode.Overlap })
        {
            using var host = new ChartHost();
            host.Chart.TaskMoveMode = mode;
            var (first, peer, teardown) = (host.Chart.GetTaskById(1), host.Chart.GetTaskById(5), host.Chart.GetTaskById(21));
            var (start, peerStart) = (first.StartDate, peer.StartDate);
            var from = ChartHost.Center(host.Bar(1));
            var day = host.At(start.AddDays(1), 1).X - host.At(start, 1).X;
            host.Gesture(from, new Point(from.X + day, from.Y));

            if (mode == TaskMoveMode.Manual)
            {
                Assert.Equal(start, first.StartDate);
                // A summary is no peer of its own children: Teardown shrinks inside its summary's span.
                var bar = host.Bar(21);
                var end = teardown.EndDate;
                // Pulls Teardown's right edge half a day earlier, into its summary's span.
                host.Gesture(new Point((int)bar.Right - 1, (int)bar.MidY), new Point((int)bar.Right - 1 - day / 2, (int)bar.MidY));
                Assert.True(teardown.EndDate < end, "a summary's child shrinks in Manual mode");
                continue;
            }

            Assert.InRange(first.StartDate - start.AddDays(1), -Pixelish, Pixelish);
            // Only Auto moves the peer; Stack and Overlap leave its start unchanged.
            Assert.Equal(mode == TaskMoveMode.Auto, peer.StartDate != peerStart);
            Assert.True(mode != TaskMoveMode.Auto || peer.StartDate >= first.EndDate, $"{mode}: the peer follows");
            Assert.True(mode != TaskMoveMode.Stack || host.Bar(1).Top != host.Bar(5).Top, "stacked bars lie in separate lanes");
            // Read from the chart's private field, as no public member in these tests exposes the
            // top task.
            Assert.True(mode != TaskMoveMode.Overlap || ChartHost.Field<int?>(host.Chart, "_overlapTopTaskId") == 1, "the dropped bar is drawn on top");
            if (mode != TaskMoveMode.Auto)
                continue;

            // The summary is no peer either: Teardown moves two days and Install follows only as far as they overlap.
            var (install, teardownStart) = (host.Chart.GetTaskById(22), teardown.StartDate);
            from = ChartHost.Center(host.Bar(21));
            host.Gesture(from, new Point(from.X + 2 * day, from.Y));
            Assert.InRange(teardown.StartDate - teardownStart.AddDays(2), -Pixelish, Pixelish);
            // Install may stay where it is or move, but it ends up starting no earlier than
            // Teardown's end and at most three days after it.
            Assert.InRange(install.StartDate - teardown.EndDate, TimeSpan.Zero, TimeSpan.FromDays(3));
        }
    }

    [Fact]
    public void KeysMoveTheSelectedTaskByADayAnHourAndAMinute()
    {
        using var host = new ChartHost();
        var task = host.Chart.GetTaskById(9);
        var (start, span) = (task.StartDate, task.Duration);
        // The FS link from the cut (9) to the weld (10), whose IsViolated the key moves below
        // switch on and off.
        var link = host.Chart.GetTaskById(10).DependencyLinks.Single(l => l.PredecessorId == 9);
        host.Chart.ShowDependencyViolations = true;
        host.Chart.SelectTaskById(9);

        // Control moves by a day, Shift by an hour and Alt by a minute, as the asserts after each
        // key show.
        host.Key(Keys.Control | Keys.Right);
        Assert.Equal(start.AddDays(1), task.StartDate);
        Assert.True(link.IsViolated, "the cut now ends after the weld starts");
        host.Key(Keys.Shift | Keys.Right);
        Assert.Equal(start.AddDays(1).AddHours(1), task.StartDate);
        host.Key(Keys.Alt | Keys.Right);
        Assert.Equal(start.AddDays(1).AddHours(1).AddMinutes(1), task.StartDate);
        host.Key(Keys.Alt | Keys.Left);
        host.Key(Keys.Shift | Keys.Left);
        host.Key(Keys.Control | Keys.Left);
        // Undoing the three steps in reverse order returns the exact start, with no drift in
        // duration.
        Assert.Equal(start, task.StartDate);
        Assert.Equal(span, task.Duration);
        Assert.False(link.IsViolated);
    }
}
