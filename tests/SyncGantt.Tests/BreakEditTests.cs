using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Tests.Support;

namespace SyncGantt.Tests;

public class BreakEditTests
{
    private static DateTime Dec28(double hour) => new DateTime(2026, 12, 28).AddHours(hour);

    [Fact]
    public void BreakEditingCreatesMovesResizesAndDeletesACalendarBreak()
    {
        using var host = new ChartHost();
        var events = new List<string>();
        host.Chart.BreakCreated += (_, e) => events.Add($"created {e.Break.Start:HH:mm}-{e.Break.End:HH:mm}");
        host.Chart.BreakModified += (_, e) => events.Add($"{e.Kind} {e.Break.Start:HH:mm}-{e.Break.End:HH:mm}");
        host.Chart.BreakDeleting += (_, e) => events.Add("deleting");
        host.Chart.BreakDeleted += (_, e) => events.Add($"deleted {e.Break.Start:HH:mm}");
        host.Chart.SetBreakEditSettings(new BreakEditSettings { IncludeCalendarBreaks = true });
        host.Chart.IsBreakEditMode = true;
        host.Chart.SetZoom(ZoomLevel.Hour);
        host.Chart.ScrollToDate(Dec28(7));

        // In the QC inspector's lane (the row of task 8), Monday the 28th: a drag from 14:00 to 15:00 makes a
        // break, which the inspector's own copy of the day calendar takes as non-working time.
        host.Gesture(host.At(Dec28(14), rowOfTask: 8), host.At(Dec28(15), rowOfTask: 8));
        var calendar = host.ResourceCalendar(4, out var calendarId);
        Assert.Equal("QUALITY#res4", calendarId);
        Assert.False(calendar.IsWorking(Dec28(14.5)));
        Assert.True(calendar.IsWorking(Dec28(15.5)));

        // Its body moves it an hour later; its left edge stretches it back to 14:30.
        host.Gesture(host.At(Dec28(14.5), rowOfTask: 8), host.At(Dec28(15.5), rowOfTask: 8));
        host.Gesture(host.At(Dec28(15), rowOfTask: 8), host.At(Dec28(14.5), rowOfTask: 8));
        Assert.Equal(new[] { "created 14:00-15:00", "Move 15:00-16:00", "ResizeStart 14:30-16:00" }, events);
        calendar = host.ResourceCalendar(4, out _);
        Assert.False(calendar.IsWorking(Dec28(14.75)));
        Assert.True(calendar.IsWorking(Dec28(14.25)));

        host.Key(Keys.Delete);
        Assert.Equal(new[] { "deleting", "deleted 14:30" }, events.Skip(3));
        Assert.True(host.ResourceCalendar(4, out _).IsWorking(Dec28(15)));
    }
}
