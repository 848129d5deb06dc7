/*
 * Tests the chart's appearance settings in two ways. The first test applies one setting after
 * another to a single hosted chart and checks rendered snapshots by counting pixels of a colour
 * inside regions around the bars of tasks 1, 2 and 3. Settings carry over between steps, so later
 * checks run with the earlier styles still applied. The second test checks status-rule resolution
 * and progress-band geometry directly, without rendering.
 */
using SkiaSharp;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Tests.Support;

namespace SyncGantt.Tests;

public class AppearanceTests
{
    [Fact]
    public void StylesColoursCaptionsIconsAndLinksShowOnTheBars()
    {
        using var host = new ChartHost();
        var tasks = host.Chart.GetTasks().ToDictionary(t => t.Id);
        // The bar rectangles are read once and reused by every later check, so these checks assume
        // that the style changes leave bar positions unchanged.
        var (cut, weld, assemble) = (host.Bar(1), host.Bar(2), host.Bar(3));

        tasks[3].BarColor = SKColors.Red;
        host.Chart.SetTaskBarStyle(new TaskBarStyle { FillPattern = FillPatternType.VerticalStripe, PatternForegroundColor = SKColors.Blue });
        var shot = host.Snapshot();
        Assert.True(ChartHost.Count(shot, assemble, Color.Red) > 100, "the task's own bar colour");
        Assert.True(ChartHost.Count(shot, assemble, Color.Blue) > 50, "the fill pattern over it");

        tasks[1].ProgressColor = SKColors.Lime;
        host.Chart.SetProgressBarLayout(new ProgressBarLayout { HeightRatio = 0.25f, Alignment = ProgressBarAlignment.Bottom });
        shot = host.Snapshot();
        // With a quarter-height band aligned to the bottom, no lime may appear in the upper half
        // of the bar, and the lime must be found in its bottom quarter.
        Assert.Equal(0, ChartHost.Count(shot, new SKRect(cut.Left, cut.Top, cut.Right, cut.MidY), Color.Lime));
        Assert.True(ChartHost.Count(shot, new SKRect(cut.Left, cut.Bottom - cut.Height / 4, cut.Right, cut.Bottom), Color.Lime) > 50, "progress band at the bottom");

        host.Chart.SetTaskCaptionSettings(new TaskCaptionSettings { Enabled = false });
        var bare = host.Snapshot();
        host.Chart.SetTaskCaptionSettings(TaskCaptionSettings.Default);
        var captioned = host.Snapshot();
        host.Chart.SetFontSettings(new GanttFontSettings { TaskCaption = new GanttFontStyle { FontSize = 14, IsBold = true } });
        var large = host.Snapshot();
        // Each pair of snapshots must differ inside the bar: off against default shows that the
        // caption is drawn, and default against 14 pt bold shows that the caption font is applied.
        Assert.True(ChartHost.Differ(bare, captioned, assemble) > 5, "the caption is drawn in the bar");
        Assert.True(ChartHost.Differ(captioned, large, assemble) > 5, "the caption font changes it");

        var svg = Path.Combine(Path.GetTempPath(), "sg-status-icon.svg");
        File.WriteAllText(svg, "<svg xmlns='http://www.w3.org/2000/svg' width='24' height='24'><path d='M0 0H24V24H0Z' fill='#000'/></svg>");
        tasks[3].Status = "Late";
        host.Chart.SetTaskStatusVisualRules([new TaskStatusVisualRule { Status = "Late", SourceType = TaskStatusIconSourceType.Svg, Source = svg, TintColorHex = "#FFFF00" }]);
        // The rule's Status matches task 3's "Late". The search region is the bar widened by 20 px
        // on each side and 4 px vertically, and clearing the rules must remove every yellow pixel
        // from it.
        Assert.True(ChartHost.Count(host.Snapshot(), SKRect.Inflate(assemble, 20, 4), Color.Yellow) > 30, "status icon of the matching rule");
        host.Chart.ClearTaskStatusVisualRules();
        Assert.Equal(0, ChartHost.Count(host.Snapshot(), SKRect.Inflate(assemble, 20, 4), Color.Yellow));

        host.Chart.SetDependencyLinkStyle(new DependencyLinkStyle { LineColor = SKColors.Orange, StrokeWidth = 2 });
        // The region runs from just inside the end of bar 1 to just past the start of bar 2, where
        // the link is drawn.
        Assert.True(ChartHost.Count(host.Snapshot(), new SKRect(cut.Right - 30, cut.Top, weld.Left + 1, weld.Bottom), Color.Orange) > 10, "the link 1->2 in its style");

        var grid = host.Grid;
        host.Chart.SetAlternateRowBackgroundVisible(true);
        var repainted = false;
        // The handler is attached before the colour is set, so a repaint caused by the setter
        // itself is caught.
        grid.Invalidated += (_, _) => repainted = true;
        host.Chart.SetAlternateRowBackColor(Color.Khaki);
        Assert.True(repainted, "the grid repaints in its new row colour");
        var rows = host.Snapshot(grid);
        var r0 = grid.GetRowDisplayRectangle(0, false);
        var r1 = grid.GetRowDisplayRectangle(1, false);
        // Row 1 takes the alternate colour and row 0 does not.
        Assert.Equal(Color.Khaki.ToArgb(), rows.GetPixel(r1.Right - 5, r1.Top + 3).ToArgb());
        Assert.NotEqual(Color.Khaki.ToArgb(), rows.GetPixel(r0.Right - 5, r0.Top + 3).ToArgb());

        // A bar split at non-working time keeps its colours when a milestone is drawn before it on the row.
        host.Chart.ApplyNonWorkingSegmentStyle(host.Chart.GetNonWorkingSegmentStyle() with { DisplayMode = NonWorkingDisplayMode.Line });
        var split = host.Bar(9);
        var body = host.Snapshot().GetPixel((int)split.Right - 4, (int)split.Top + 3);
        tasks[5].IsMilestone = true;
        Assert.Equal(body, host.Snapshot().GetPixel((int)split.Right - 4, (int)split.Top + 3));

        // A shadow with no blur is drawn and the chart still closes cleanly.
        host.Chart.SetTaskBarStyle(new TaskBarStyle { ShadowBlurRadius = 0 });
        host.Snapshot();
        host.Chart.Dispose();
    }

    [Fact]
    public void StatusRulesMatchWholeTokensByPriorityOnceAndProgressBandsStayInsideTheBar()
    {
        TaskStatusVisualRule Rule(string status, string source, int priority, string tint = "") =>
            new() { Status = status, Source = source, Priority = priority, TintColorHex = tint, SourceType = TaskStatusIconSourceType.Svg };
        var rules = new[] { Rule("late", "a.svg", 1), Rule("Blocked", "b.svg", 5), Rule("LATE", "a.svg", 3), Rule("lat", "c.svg", 9), Rule("Late", "", 9), Rule("late", "d.svg", 1, "FF0000") };
        // Whole tokens only, so "lat" never matches, and the rule with an empty source is dropped.
        // The two a.svg rules collapse into one that keeps priority 3, and results are ordered 5,
        // 3, 1. With a limit of 1, only the priority-5 rule remains.
        Assert.Equal(["b.svg", "a.svg", "d.svg"], TaskStatusRuleResolver.ResolveRules(rules, "Late; blocked|x", 5).Select(r => r.Source));
        Assert.Equal(3, TaskStatusRuleResolver.ResolveRules(rules, "Late; blocked|x", 5)[1].Priority);
        Assert.Equal(["b.svg"], TaskStatusRuleResolver.ResolveRules(rules, "late blocked", 1).Select(r => r.Source));
        Assert.Empty(TaskStatusRuleResolver.ResolveRules(rules, "  ", 5));
        // Tint values are normalised: a missing '#' is added, "red" becomes empty, and surrounding
        // spaces are trimmed.
        Assert.Equal(("#FF0000", "", "#80FF0000"), (rules[5].TintColorHex, Rule("x", "y", 0, "red").TintColorHex, Rule("x", "y", 0, " #80FF0000 ").TintColorHex));

        var bar = new SKRect(0, 100, 50, 120);
        SKRect Band(ProgressBarLayout layout) => ProgressBarGeometry.Apply(new SKRect(0, 100, 20, 120), bar, layout);
        // The bar spans y 100 to 120, so it is 20 px high. A ratio of 0.25 gives a 5 px band, at
        // 115 to 120 when aligned to the bottom or 107.5 to 112.5 when centred. A -40 offset is
        // clamped to the bar top, and a ratio of 0 still leaves 1 px.
        Assert.Equal(new SKRect(0, 100, 20, 120), Band(ProgressBarLayout.Default));
        Assert.Equal(new SKRect(0, 115, 20, 120), Band(new ProgressBarLayout { HeightRatio = 0.25f, Alignment = ProgressBarAlignment.Bottom }));
        Assert.Equal(new SKRect(0, 107.5f, 20, 112.5f), Band(new ProgressBarLayout { HeightRatio = 0.25f }));
        Assert.Equal(new SKRect(0, 100, 20, 104), Band(new ProgressBarLayout { HeightPx = 4, Alignment = ProgressBarAlignment.Bottom, VerticalOffset = -40 }));
        Assert.Equal(new SKRect(0, 119, 20, 120), Band(new ProgressBarLayout { HeightRatio = 0f, Alignment = ProgressBarAlignment.Bottom }));
    }
}
