/*
 * Exercises the performance tooling and icon loading inside a temporary directory that the
 * constructor creates and Dispose deletes with its contents. The first test generates seeded tasks
 * and round-trips them through JSON. It then feeds timings to the meter and frames to the
 * profiler, and checks what their Print methods write to a captured console. The second test
 * writes small SVG files and a catalog under the directory, rasterizes them through the icon
 * cache, turns catalog entries into choices and checks the drawn sort arrows.
 */
using SkiaSharp;
using SyncGantt.Services;

namespace SyncGantt.Tests;

public sealed class ToolingTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own directory named by a
    /// fresh GUID.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), $"sg-tools-{Guid.NewGuid():N}");

    public ToolingTests() => Directory.CreateDirectory(_dir);

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void GeneratedTestDataSavesAndLoadsAndMeterAndProfilerRecordTimings()
    {
        // Two generators with the same seed must yield identical dates and primary resources, so
        // generation is deterministic for a given seed.
        var tasks = new PerformanceTestDataGenerator(seed: 7).GenerateTasks(200, dependencyCount: 60, resourceCount: 5);
        var again = new PerformanceTestDataGenerator(seed: 7).GenerateTasks(200, dependencyCount: 60, resourceCount: 5);
        Assert.Equal(tasks.Select(t => (t.StartDate, t.EndDate, t.PrimaryResourceId)), again.Select(t => (t.StartDate, t.EndDate, t.PrimaryResourceId)));
        // Each task carries exactly one allocation, and that allocation points back to the task
        // itself.
        Assert.All(tasks, t => Assert.Same(t, t.ResourceAllocations.Single().Task));
        var links = new DependencyService().GetAllDependencies(tasks);
        // Between 1 and 60 links exist, and each one runs from a lower id to a higher one, so the
        // generated links cannot form a cycle.
        Assert.InRange(links.Count, 1, 60);
        Assert.All(links, l => Assert.True(l.PredecessorId < l.SuccessorId));

        var generator = new PerformanceTestDataGenerator();
        var path = Path.Combine(_dir, "perf.json");
        generator.SaveToJson(tasks, path);
        var loaded = new TasksJsonService().LoadFromFile(path);
        // The JSON round trip keeps ids, end dates, first resource and link count, in the same
        // order.
        Assert.Equal(tasks.Select(t => (t.Id, t.EndDate, t.AssignedResourceIds[0], t.DependencyLinks.Count)), loaded.Select(t => (t.Id, t.EndDate, t.AssignedResourceIds[0], t.DependencyLinks.Count)));
        var map = generator.GenerateResourceTaskMap(generator.GenerateResources(5), tasks);
        // The lists hold 200 tasks in total, and each task sits under the key of its own primary
        // resource.
        Assert.Equal(200, map.Values.Sum(list => list.Count));
        Assert.All(map, pair => Assert.All(pair.Value, t => Assert.Equal(pair.Key, t.PrimaryResourceId)));

        var meter = new PerformanceMeter();
        meter.MeasureAction("sort", () => tasks.OrderBy(t => t.EndDate).ToList(), "data");
        using (meter.Measure("scope"))
        {
        }

        var stats = meter.MeasureRepeated("copy", () => tasks.ToArray(), 20);
        // MeasureRepeated returns its stats without adding to Measurements, so only the two single
        // measurements appear, in call order.
        Assert.Equal(new[] { "sort", "scope" }, meter.Measurements.Select(m => m.Name));
        Assert.True(stats.MinMs <= stats.MedianMs && stats.MedianMs <= stats.P95Ms && stats.P95Ms <= stats.MaxMs);
        meter.ExportToJson(Path.Combine(_dir, "meter.json"));
        Assert.Contains("\"sort\"", File.ReadAllText(Path.Combine(_dir, "meter.json")));

        var profiler = new FrameProfiler();
        profiler.BeginFrame();
        profiler.EndFrame();
        // Frames timed before StartSession are not counted.
        Assert.Equal(0, profiler.GetStats().FrameCount);
        profiler.StartSession();
        // A rebuild happens on every fifth frame (i = 0, 5, …, 600, so 121 in all); the profiler
        // keeps the last 600 frames, i = 5 to 604, which hold 120 of those rebuilds.
        for (int i = 0; i < 605; i++)
        {
            profiler.BeginFrame();
            if (i % 5 == 0)
            {
                profiler.RecordBaseLayerRebuilt();
            }

            profiler.EndFrame();
        }

        profiler.RecordCacheHit();
        profiler.RecordCacheHit();
        profiler.RecordCacheHit();
        profiler.RecordCacheMiss();
        var frames = profiler.GetStats();
        // Three hits out of four lookups give a 75.0 percent hit rate.
        Assert.Equal((600, 605L, 120, 75.0), (frames.FrameCount, frames.TotalFrames, frames.BaseLayerRebuilds, frames.CacheHitRate));
        var recent = profiler.GetRecentFrames();
        // The oldest kept frame is i = 5, a rebuild, followed by four plain frames and then the
        // rebuild at i = 10.
        Assert.Equal(new[] { true, false, false, false, false, true }, recent.Take(6).Select(f => f.BaseLayerRebuilt));

        var console = Console.Out;
        var printed = new StringWriter();
        Console.SetOut(printed);
        try { meter.PrintSummary(); stats.Print(); frames.Print(); }
        finally { Console.SetOut(console); }
        var lines = printed.ToString().Split('\n');
        Assert.StartsWith("[] scope:", lines[0]);
        Assert.StartsWith("[data] sort:", lines[1]);
        Assert.StartsWith("[] copy x20: avg", lines[2]);
        Assert.StartsWith("Frames: 600 kept of 605", lines[3]);
        Assert.Contains("(3 hits, 1 misses)", lines[6]);
        Assert.Contains("120 rebuilds", lines[7]);
    }

    [Fact]
    public void IconsLoadFromSvgFilesTheEmbeddedWarningAndTheMaterialCatalog()
    {
        var material = Directory.CreateDirectory(Path.Combine(_dir, "Icon", "Material", "tools")).FullName;
        File.WriteAllText(Path.Combine(material, "gear.svg"), """<svg xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24"><path d="M0 0h12v24H0z"/></svg>""");
        File.WriteAllText(Path.Combine(material, "dot.svg"), """<svg xmlns="http://www.w3.org/2000/svg" width="24" height="24" viewBox="0 0 24 24"><circle cx="12" cy="12" r="10" fill="#000"/></svg>""");

        using var cache = new TaskIconImageCache();
        // The gear SVG has only a viewBox, and at preferred size 16 it comes out 48 px square. Its
        // path fills the left half of the 24-unit box, so x = 10 is opaque and x = 40 is clear.
        var gear = cache.GetOrLoad(Path.Combine(material, "gear.svg"), preferredSizePx: 16)!;
        // Asking again with the same path and size returns the same cached image instance.
        Assert.Same(gear, cache.GetOrLoad(Path.Combine(material, "gear.svg"), preferredSizePx: 16));
        using (var pixels = SKBitmap.FromImage(gear))
        {
            Assert.Equal((48, 48), (pixels.Width, pixels.Height));
            Assert.Equal(255, pixels.GetPixel(10, 24).Alpha);
            Assert.Equal(0, pixels.GetPixel(40, 24).Alpha);
        }

        // At preferred size 32 the dot renders 64 px square; its radius-10 circle is centred, so
        // the centre is opaque and the corner is clear.
        var dot = cache.GetOrLoad(Path.Combine(material, "dot.svg"), preferredSizePx: 32)!;
        using (var pixels = SKBitmap.FromImage(dot))
        {
            Assert.Equal((64, 64), (pixels.Width, pixels.Height));
            Assert.True(pixels.GetPixel(32, 32).Alpha > 200);
            Assert.Equal(0, pixels.GetPixel(1, 1).Alpha);
        }

        // An embedded: name loads the bundled warning icon, while a path to a missing file gives
        // null.
        Assert.NotNull(cache.GetOrLoad("embedded:SyncGantt.Icon.warning.svg", preferredSizePx: 16));
        Assert.Null(cache.GetOrLoad(Path.Combine(_dir, "none.svg")));

        // The icons array ends with a trailing comma, and the loader still reports no warning. The
        // gear's tags differ only by case, spacing or emptiness, so they collapse to a single cog
        // tag.
        File.WriteAllText(Path.Combine(_dir, "Icon", "Material", "catalog.json"), """
            {"icons": [
              {"id": "gear", "label_en": "Gear", "category": "tools", "file": "tools/gear.svg", "tags": ["cog", " COG ", ""]},
              {"id": "dot", "file": "elsewhere/dot.svg"},
              {"id": "gone", "label_ko": "없음", "file": "gone.svg"},
              {"id": "no-file"},
            ]}
            """);
        var catalog = new MaterialIconCatalogService(_dir);
        var items = catalog.LoadCatalog(out var warning);
        Assert.Null(warning);
        Assert.Equal(new[] { "cog" }, items[0].Tags);
        var choices = catalog.BuildChoices(items);
        // The entry without a file gives no choice. Labels fall back from English to Korean to the
        // id, and gone.svg does not exist, so that choice is unavailable.
        Assert.Equal(new[] { ("dot", true), ("없음", false), ("Gear", true) }, choices.Select(c => (c.Label, c.IsAvailable)));
        // The catalog places dot under elsewhere, yet its choice resolves to the file that exists
        // under tools.
        Assert.Equal(Path.Combine(material, "dot.svg"), choices[0].AbsolutePath);
        // RelativePath is relative to the root passed to the service and uses backslash
        // separators.
        Assert.Equal(@"Icon\Material\tools\gear.svg", choices[2].RelativePath);
        // An unparseable catalog yields an empty list and a warning instead of an exception.
        File.WriteAllText(Path.Combine(_dir, "Icon", "Material", "catalog.json"), "{ not json");
        Assert.Empty(new MaterialIconCatalogService(_dir).LoadCatalog(out warning));
        Assert.NotNull(warning);

        // The grid's sort icons are not shipped, so IconManager draws its own arrows.
        using var up = (Bitmap)IconManager.CreateSortIcon(ascending: true, 16);
        using var down = (Bitmap)IconManager.CreateSortIcon(ascending: false, 16);
        // At x = 4, near the left edge, only the wide end of each arrow reaches. The ascending
        // arrow is filled at y = 10 and empty at y = 5, and the descending one is the reverse.
        Assert.True(up.GetPixel(4, 10).A > 0 && up.GetPixel(4, 5).A == 0);
        Assert.True(down.GetPixel(4, 5).A > 0 && down.GetPixel(4, 10).A == 0);
    }
}
