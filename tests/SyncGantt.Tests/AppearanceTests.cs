using SkiaSharp;
using SyncGantt.Models;
using SyncGantt.Tests.Support;

namespace SyncGantt.Tests;

public class AppearanceTests
{
    [Fact]
    public void Probe()
    {
        using var host = new ChartHost();
        var log = new List<string>();
        var tasks = host.Chart.GetTasks().ToDictionary(t => t.Id);
        void Colors(string tag, Bitmap b, SKRect r)
        {
            var colors = new Dictionary<Color,int>();
            for (int y=(int)r.Top;y<(int)r.Bottom;y++) for (int x=(int)r.Left;x<(int)r.Right;x++) { var p=b.GetPixel(x,y); colors[p]=colors.TryGetValue(p,out var n)?n+1:1; }
            log.Add($"{tag} {r}: {string.Join(",", colors.OrderByDescending(k=>k.Value).Take(8).Select(k=>k.Key.Name+"x"+k.Value))}");
        }
        var b3 = host.Bar(3); var b1 = host.Bar(1); var b2 = host.Bar(2);
        Colors("bar3", host.Snapshot(), b3);
        Colors("bar1", host.Snapshot(), b1);
        host.Chart.SetTaskBarFillColor(SKColors.Red);
        host.Chart.SetTaskBarStyle(new TaskBarStyle { FillPattern = FillPatternType.VerticalStripe, PatternForegroundColor = SKColors.Blue });
        Colors("bar3 red+pattern", host.Snapshot(), b3);
        host.Chart.SetTaskProgressFillColor(SKColors.Lime);
        host.Chart.SetProgressBarLayout(new ProgressBarLayout { HeightRatio = 0.25f, Alignment = ProgressBarAlignment.Bottom });
        var s = host.Snapshot();
        Colors("bar1 top", s, new SKRect(b1.Left, b1.Top, b1.Right, b1.MidY));
        Colors("bar1 bottom", s, new SKRect(b1.Left, b1.MidY, b1.Right, b1.Bottom));
        tasks[1].BarColor = SKColors.Red; tasks[1].ProgressColor = SKColors.Lime;
        s = host.Snapshot();
        Colors("bar1 colors top", s, new SKRect(b1.Left, b1.Top, b1.Right, b1.MidY));
        Colors("bar1 colors bottom", s, new SKRect(b1.Left, b1.MidY, b1.Right, b1.Bottom));
        var right = new SKRect(b3.Right + 1, b3.Top, b3.Right + 100, b3.Bottom);
        Colors("cap default in", host.Snapshot(), b3);
        Colors("cap default right", host.Snapshot(), right);
        host.Chart.SetTaskCaptionSettings(new TaskCaptionSettings { Enabled = false });
        Colors("cap off in", host.Snapshot(), b3);
        host.Chart.SetTaskCaptionSettings(new TaskCaptionSettings { Placement = TaskCaptionPlacement.OutsideRight, Items = [new TaskCaptionItem { Source = TaskCaptionSource.Name, ColorHex = "#FF00FF" }] });
        Colors("cap right", host.Snapshot(), right);
        host.Chart.SetFontSettings(new GanttFontSettings { TaskCaption = new GanttFontStyle { FontSize = 16, ColorHex = "#00FFFF" } });
        Colors("cap right font", host.Snapshot(), right);
        host.Chart.SetDependencyLinkStyle(new DependencyLinkStyle { LineColor = SKColors.Orange, StrokeWidth = 2 });
        Colors("link", host.Snapshot(), new SKRect(b1.Right, b1.Top, b2.Left, b2.Bottom));
        var svg = Path.Combine(Path.GetTempPath(), "sg-status.svg");
        File.WriteAllText(svg, "<svg xmlns='http://www.w3.org/2000/svg' width='24' height='24' viewBox='0 0 24 24'><path d='M0 0H24V24H0Z' fill='#000000'/></svg>");
        tasks[3].Status = "Late";
        host.Chart.SetTaskStatusVisualRules([new TaskStatusVisualRule { Status = "Late", SourceType = TaskStatusIconSourceType.Svg, Source = svg, TintColorHex = "#FFFF00" }]);
        Colors("status", host.Snapshot(), SKRect.Inflate(b3, 20, 4));
        File.WriteAllLines("/tmp/sgC/ap.txt", log);
    }
}
