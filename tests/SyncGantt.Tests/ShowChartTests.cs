/*
 * Opens the chart on the bundled sample snapshot and checks what it shows. The second test edits
 * view options into the same snapshot file and checks that the opened chart honours them. The host
 * is built after the edited file is written, and the original text is written back in finally.
 */
using System.Text.Json.Nodes;
using SyncGantt.Tests.Support;

namespace SyncGantt.Tests;

public class ShowChartTests
{
    [Fact]
    public void SampleSnapshotShowsResourcesBarsAndLinks()
    {
        using var host = new ChartHost();

        Assert.Equal(5, host.Chart.GetResources().Count());
        Assert.Equal(5, host.Grid.Rows.Count);
        var cut = host.Bar(1);
        var weld = host.Bar(2);
        // Two bars laid out in the same paint: the welding line's top lies below the cutting
        // line's.
        Assert.True(weld.Top > cut.Top, "the welding line's bar lies in the row under the cutting line's");
        // One pixel of slack lets the successor's left edge round to just before its predecessor's
        // right edge.
        Assert.True(weld.Left >= cut.Right - 1, "the successor starts where its predecessor ends");
        // Assert.Single also proves the sample snapshot parks exactly one task in the unassigned
        // panel.
        Assert.Equal(30, Assert.Single(host.Chart.UnassignedParking.Parked).Task.Id);
    }

    [Fact]
    public void SnapshotViewOptionsOpenTheTaskTreeAtItsDateWithItsTaskSelectedAndPinned()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "SampleData", "default-showcase.json");
        var original = File.ReadAllText(path);
        var snapshot = JsonNode.Parse(original)!.AsObject();
        snapshot["taskTreeGrid"] = true;
        snapshot["initialScrollDate"] = "2026-12-17T00:00:00";
        snapshot["initialSelectedTaskId"] = 10;
        snapshot["pinnedMovableTaskIds"] = new JsonArray(10);
        try
        {
            File.WriteAllText(path, snapshot.ToJsonString());
            using var host = new ChartHost();
            Assert.True(host.Chart.GetGanttGridView().IsTaskTreeMode);
            // Accepts a visible start up to an hour either side of the requested scroll date
            // rather than demanding the exact instant.
            Assert.InRange(host.Chart.GetVisibleDateRange().Start, new DateTime(2026, 12, 16, 23, 0, 0), new DateTime(2026, 12, 17, 1, 0, 0));
            Assert.Equal([10], host.Chart.GetSelectedTaskIds());

            // The pin waits for the host's resolver, set after the control is made.
            host.Chart.ShowMovableResourceHighlight = true;
            host.Chart.MovableResourceResolver = _ => new HashSet<int> { 3 };
            Assert.True(host.Chart.IsMovableResourceHighlightPinned);
        }
        finally
        {
            // Restoring the file keeps later tests, which load the same sample snapshot, from
            // seeing the edited view options.
            File.WriteAllText(path, original);
        }
    }
}
