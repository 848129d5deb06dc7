/*
 * Resolves an icon path (absolute, relative to the app base directory, or an embedded resource
 * extracted to a temp file), decodes it into an SKImage and keeps it in a byte-bounded
 * least-recently-used cache. Raster files are decoded directly by SkiaSharp. SVGs first try a fast
 * path that draws plain black filled paths with Skia, and otherwise render through the Svg library
 * into a GDI+ bitmap whose pixels are copied into Skia. The map and the LRU list share keys and
 * are changed together. The cache owns every image and disposes it on eviction or Clear.
 */
using System.Drawing;
using System.Drawing.Imaging;
using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Loads and caches SkiaSharp images for onboard built-in task icons.
/// </summary>
public sealed class TaskIconImageCache : IDisposable
{
    /// <summary>
    /// Decode edge for SVGs when no preferred size is given.
    /// </summary>
    private const int SvgRasterMaxSizePx = 256;
    private const long CacheMaxBytes = GanttConstants.TaskIconCacheMaxBytes;

    /// <summary>
    /// Keys ignore case, so paths that differ only in case share one entry.
    /// </summary>
    private readonly Dictionary<string, CacheEntry> _cache = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// The most recently used key is at the front, and eviction takes from the back. Each
    /// CacheEntry holds its own node, so moving or removing it needs no search.
    /// </summary>
    private readonly LinkedList<string> _lruKeys = new();
    /// <summary>
    /// Sum of EstimatedBytes over cached entries. Null entries add 0.
    /// </summary>
    private long _currentBytes;

    private const string EmbeddedPrefix = "embedded:";

    /// <summary>
    /// Returns an image for an absolute path or a path relative to AppContext.BaseDirectory.
    /// Returns null when the path is empty or the file cannot be decoded.
    /// </summary>
    public SKImage? GetOrLoad(string pathOrRelativePath, int preferredSizePx = 0)
    {
        if (string.IsNullOrWhiteSpace(pathOrRelativePath))
            return null;

        string resolvedPath = ResolvePath(pathOrRelativePath);
        // The size is part of the key only for an SVG with a positive preferred size. One SVG can
        // therefore be cached at several sizes, while a raster file has a single entry whatever
        // size is asked.
        string cacheKey = BuildCacheKey(resolvedPath, preferredSizePx);
        if (_cache.TryGetValue(cacheKey, out var cached))
        {
            TouchEntry(cached);
            return cached.Image;
        }

        if (!File.Exists(resolvedPath))
        {
            // A missing file is cached as null at zero cost, so later calls return null without
            // touching the disk until the entry is evicted or cleared.
            AddCacheEntry(cacheKey, null, 0);
            return null;
        }

        try
        {
            var image = LoadImage(resolvedPath, preferredSizePx);
            // LoadImage may return null, and EstimateImageBytes then gives 0, so an undecodable
            // file also becomes a negative entry.
            AddCacheEntry(cacheKey, image, EstimateImageBytes(image));
            return image;
        }
        catch (Exception)
        {
            // Corrupt file / decode errors: cache negative so we don't retry every OnPaint.
            AddCacheEntry(cacheKey, null, 0);
            return null;
        }
    }

    private void TouchEntry(CacheEntry entry)
    {
        // Only a node still linked into this list is moved. Re-linking the same node keeps the
        // entry's stored Node valid.
        if (ReferenceEquals(entry.Node.List, _lruKeys))
        {
            _lruKeys.Remove(entry.Node);
            _lruKeys.AddFirst(entry.Node);
        }
    }

    private void AddCacheEntry(string key, SKImage? image, long estimatedBytes)
    {
        // Replacing a key first removes and disposes the old entry and subtracts its bytes, so the
        // total never counts it twice.
        if (_cache.TryGetValue(key, out var existing))
            RemoveEntry(key, existing);

        var node = new LinkedListNode<string>(key);
        _lruKeys.AddFirst(node);
        _cache[key] = new CacheEntry(image, Math.Max(0, estimatedBytes), node);
        _currentBytes += Math.Max(0, estimatedBytes);
        // The new entry sits at the front, so it is evicted last.
        TrimIfNeeded();
    }

    private void TrimIfNeeded()
    {
        // Evicts from the least recently used end while over budget, but always leaves one entry,
        // so a single image larger than the budget stays cached. Zero-byte null entries are
        // evicted too when they reach the back.
        while (_currentBytes > CacheMaxBytes && _lruKeys.Count > 1)
        {
            var last = _lruKeys.Last;
            if (last is null)
                break;

            var key = last.Value;
            // A key with no map entry is stale and is just dropped from the list.
            if (!_cache.TryGetValue(key, out var entry))
            {
                _lruKeys.RemoveLast();
                continue;
            }

            RemoveEntry(key, entry);
        }
    }

    private void RemoveEntry(string key, CacheEntry entry)
    {
        if (entry.Node.List is not null)
            _lruKeys.Remove(entry.Node);

        _cache.Remove(key);
        _currentBytes -= entry.EstimatedBytes;
        if (_currentBytes < 0)
            _currentBytes = 0;

        // A caller still holding this image from GetOrLoad now holds a disposed object.
        entry.Image?.Dispose();
    }

    private static SKImage? LoadImage(string resolvedPath, int preferredSizePx)
    {
        // Only the .svg extension selects the SVG route. SKImage.FromEncodedData returns null for
        // data it cannot decode.
        if (IsSvgPath(resolvedPath))
            return LoadSvgAsImage(resolvedPath, preferredSizePx);

        using var stream = File.OpenRead(resolvedPath);
        return SKImage.FromEncodedData(stream);
    }

    private static SKImage? LoadSvgAsImage(string resolvedPath, int preferredSizePx)
    {
        // Keep a small fixed minimum for uniformity, but allow icon-specific paint sizes to
        // raise the decode size so HiDPI rows stay crisp.
        int minDecodeSize = 48;
        // Decodes at twice the paint size, with 48 px as the minimum. A preferred size of 20 gives
        // 48 and 32 gives 64; with no preferred size, 256 is used.
        int preferredDecodeSize = preferredSizePx > 0
            ? Math.Max(preferredSizePx * 2, minDecodeSize)
            : SvgRasterMaxSizePx;

        // If the fast path returns false, the full Svg library render below takes over.
        if (TryLoadSimplePathSvgAsImage(resolvedPath, preferredDecodeSize, out var fastImage))
            return fastImage;

        var document = Svg.SvgDocument.Open(resolvedPath);
        if (document is null)
            return null;

        // This first draw is at the SVG's own size and only supplies the aspect ratio for the
        // fitted second draw.
        using var nativeBitmap = document.Draw();
        if (nativeBitmap is null || nativeBitmap.Width <= 0 || nativeBitmap.Height <= 0)
            return null;

        // For example, a 100×50 native render with a decode size of 64 gives 64×32.
        var (drawWidth, drawHeight) = CalculateFitSize(nativeBitmap.Width, nativeBitmap.Height, preferredDecodeSize);
        using var scaledBitmap = document.Draw(drawWidth, drawHeight);
        if (scaledBitmap is null || scaledBitmap.Width <= 0 || scaledBitmap.Height <= 0)
            return null;

        // GDI+ 32-bit ARGB is stored in memory as B, G, R, A bytes, which is the layout Skia's
        // Bgra8888 expects.
        var data = scaledBitmap.LockBits(
            new Rectangle(0, 0, scaledBitmap.Width, scaledBitmap.Height),
            ImageLockMode.ReadOnly,
            PixelFormat.Format32bppArgb);

        try
        {
            using var skiaBitmap = new SKBitmap(
                scaledBitmap.Width,
                scaledBitmap.Height,
                SKColorType.Bgra8888,
                SKAlphaType.Premul);

            // The absolute stride times the row count is the size of the locked block. For
            // example, 32 rows of 256 bytes gives 8192.
            int byteCount = Math.Abs(data.Stride) * data.Height;
            byte[] pixels = new byte[byteCount];
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, pixels, 0, byteCount);
            System.Runtime.InteropServices.Marshal.Copy(pixels, 0, skiaBitmap.GetPixels(), byteCount);

            return SKImage.FromBitmap(skiaBitmap);
        }
        finally
        {
            // Unlocks even if the copy throws, before the using disposes the bitmap.
            scaledBitmap.UnlockBits(data);
        }
    }

    private static bool TryLoadSimplePathSvgAsImage(string resolvedPath, int maxDimension, out SKImage? image)
    {
        image = null;

        try
        {
            // Any load, parse or draw error ends in the catch below, which returns false so that
            // the full renderer is used.
            var document = System.Xml.Linq.XDocument.Load(resolvedPath, System.Xml.Linq.LoadOptions.None);
            var root = document.Root;
            if (root is null || !IsElement(root, "svg"))
                return false;

            // The fast path needs a viewBox of four numbers with positive width and height; width
            // and height attributes alone are not enough.
            if (!TryParseViewBox(root.Attribute("viewBox")?.Value, out var viewBox))
                return false;

            if (!TryCollectFillablePaths(root, out var paths))
                return false;

            // The viewBox is rounded up to whole pixels and fitted within maxDimension. For
            // example, viewBox 0 0 24 24 with 48 gives a 48×48 bitmap.
            int sourceWidth = Math.Max(1, (int)Math.Ceiling(viewBox.Width));
            int sourceHeight = Math.Max(1, (int)Math.Ceiling(viewBox.Height));
            var (drawWidth, drawHeight) = CalculateFitSize(sourceWidth, sourceHeight, maxDimension);

            using var bitmap = new SKBitmap(drawWidth, drawHeight, SKColorType.Bgra8888, SKAlphaType.Premul);
            using var canvas = new SKCanvas(bitmap);
            canvas.Clear(SKColors.Transparent);

            // A uniform scale plus an offset centres the viewBox and moves its origin to zero. For
            // 0 0 24 24 in 48×48, the scale is 2 and both offsets are 0; a MinX of 2 would shift
            // by −4.
            float scale = Math.Min(drawWidth / viewBox.Width, drawHeight / viewBox.Height);
            if (scale <= 0 || float.IsNaN(scale) || float.IsInfinity(scale))
                return false;

            float renderWidth = viewBox.Width * scale;
            float renderHeight = viewBox.Height * scale;
            float translateX = (drawWidth - renderWidth) / 2f - (viewBox.MinX * scale);
            float translateY = (drawHeight - renderHeight) / 2f - (viewBox.MinY * scale);

            using var paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                FilterQuality = SKFilterQuality.High,
                Color = SKColors.Black
            };

            // Scales first and then translates, which matches how the offsets were computed in
            // scaled units.
            var transform = SKMatrix.CreateScale(scale, scale).PostConcat(SKMatrix.CreateTranslation(translateX, translateY));

            bool drewAnyPath = false;
            foreach (var (pathData, fillType) in paths)
            {
                // Path data Skia cannot parse is skipped. The method fails only if no path was
                // drawn.
                using var skPath = SKPath.ParseSvgPathData(pathData);
                if (skPath is null)
                    continue;

                skPath.FillType = fillType;
                skPath.Transform(transform);
                canvas.DrawPath(skPath, paint);
                drewAnyPath = true;
            }

            if (!drewAnyPath)
                return false;

            image = SKImage.FromBitmap(bitmap);
            return image is not null;
        }
        catch
        {
            return false;
        }
    }

    private static bool TryCollectFillablePaths(System.Xml.Linq.XElement root, out List<(string pathData, SKPathFillType fillType)> paths)
    {
        paths = new List<(string pathData, SKPathFillType fillType)>();

        // The whole file is rejected on any element outside the allowed set or any blocking
        // attribute, so only untransformed, unstyled paths pass.
        foreach (var element in root.DescendantsAndSelf())
        {
            if (!FastPathAllowedElements.Contains(element.Name.LocalName))
                return false;

            foreach (var blockingAttribute in FastPathBlockingAttributes)
            {
                if (element.Attribute(blockingAttribute) is not null)
                    return false;
            }

            if (!IsElement(element, "path"))
                continue;

            var data = element.Attribute("d")?.Value;
            if (string.IsNullOrWhiteSpace(data))
                continue;

            // The fill is looked up on the path and its ancestors. No fill at all is drawn black,
            // the SVG default; any colour other than black sends the file to the full renderer.
            var fill = FindInheritedValue(element, "fill");
            if (fill is not null && !IsBlackFill(fill))
                return false;

            // The fill rule is also inherited: "evenodd" maps to EvenOdd and anything else to
            // Winding.
            paths.Add((data, ResolveFillType(element)));
        }

        // A file with no non-blank path data gives false.
        return paths.Count > 0;
    }

    private static bool IsBlackFill(string fill)
    {
        return string.Equals(fill, "black", StringComparison.OrdinalIgnoreCase)
            || string.Equals(fill, "#000", StringComparison.OrdinalIgnoreCase)
            || string.Equals(fill, "#000000", StringComparison.OrdinalIgnoreCase);
    }

    private static SKPathFillType ResolveFillType(System.Xml.Linq.XElement pathElement)
    {
        var fillRule = FindInheritedValue(pathElement, "fill-rule");
        return string.Equals(fillRule, "evenodd", StringComparison.OrdinalIgnoreCase)
            ? SKPathFillType.EvenOdd
            : SKPathFillType.Winding;
    }

    private static string? FindInheritedValue(System.Xml.Linq.XElement element, string name)
    {
        // The nearest non-blank attribute from the element up to the root wins, trimmed. Only
        // attributes are read, never CSS.
        for (var current = element; current is not null; current = current.Parent)
        {
            var value = current.Attribute(name)?.Value;
            if (!string.IsNullOrWhiteSpace(value))
                return value.Trim();
        }

        return null;
    }

    private static bool IsElement(System.Xml.Linq.XElement element, string localName)
    {
        return string.Equals(element.Name.LocalName, localName, StringComparison.OrdinalIgnoreCase);
    }

    private static (int Width, int Height) CalculateFitSize(int sourceWidth, int sourceHeight, int maxDimension)
    {
        // Invalid input gives a square of maxDimension, so a maxDimension of 0 or less comes back
        // unchanged.
        if (sourceWidth <= 0 || sourceHeight <= 0 || maxDimension <= 0)
            return (maxDimension, maxDimension);

        float scale = Math.Min(maxDimension / (float)sourceWidth, maxDimension / (float)sourceHeight);
        if (scale <= 0 || float.IsNaN(scale) || float.IsInfinity(scale))
            return (maxDimension, maxDimension);

        int width = Math.Max(1, (int)Math.Round(sourceWidth * scale));
        int height = Math.Max(1, (int)Math.Round(sourceHeight * scale));
        return (width, height);
    }

    private static bool IsSvgPath(string path)
    {
        return string.Equals(Path.GetExtension(path), ".svg", StringComparison.OrdinalIgnoreCase);
    }

    private readonly record struct SvgViewBox(float MinX, float MinY, float Width, float Height);

    private static bool TryParseViewBox(string? viewBoxText, out SvgViewBox viewBox)
    {
        viewBox = default;
        if (string.IsNullOrWhiteSpace(viewBoxText))
            return false;

        // Values may be separated by spaces, commas, tabs or line breaks. They are parsed with the
        // invariant culture, so a comma-decimal locale cannot misread them.
        var tokens = viewBoxText.Split(
            new[] { ' ', ',', '\t', '\r', '\n' },
            StringSplitOptions.RemoveEmptyEntries);

        if (tokens.Length != 4)
            return false;

        if (!float.TryParse(tokens[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float minX) ||
            !float.TryParse(tokens[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float minY) ||
            !float.TryParse(tokens[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float width) ||
            !float.TryParse(tokens[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float height))
        {
            return false;
        }

        if (width <= 0 || height <= 0)
            return false;

        viewBox = new SvgViewBox(minX, minY, width, height);
        return true;
    }

    private static readonly HashSet<string> FastPathAllowedElements = new(StringComparer.OrdinalIgnoreCase)
    {
        "svg",
        "g",
        "path",
        "title",
        "desc",
        "metadata"
    };

    private static readonly string[] FastPathBlockingAttributes =
    [
        "transform",
        "stroke",
        "style",
        "fill-opacity",
        "opacity"
    ];

    private static string BuildCacheKey(string resolvedPath, int preferredSizePx)
    {
        return IsSvgPath(resolvedPath) && preferredSizePx > 0
            ? $"{resolvedPath}|{preferredSizePx}"
            : resolvedPath;
    }

    private sealed class CacheEntry
    {
        public CacheEntry(SKImage? image, long estimatedBytes, LinkedListNode<string> node)
        {
            Image = image;
            EstimatedBytes = estimatedBytes;
            Node = node;
        }

        public SKImage? Image { get; }
        public long EstimatedBytes { get; }
        public LinkedListNode<string> Node { get; }
    }

    private static string ResolvePath(string pathOrRelativePath)
    {
        // A value with the embedded: prefix goes to extraction, and the result is returned as is.
        // Other paths are made absolute, with relative ones resolved against
        // AppContext.BaseDirectory.
        var trimmed = pathOrRelativePath.Trim();
        if (trimmed.StartsWith(EmbeddedPrefix, StringComparison.OrdinalIgnoreCase))
            return ResolveEmbedded(trimmed[EmbeddedPrefix.Length..]);
        if (Path.IsPathRooted(trimmed))
            return Path.GetFullPath(trimmed);
        return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, trimmed));
    }

    /// <summary>
    /// Static and locked, so all cache instances share it and each resource is extracted once while
    /// its temp file exists.
    /// </summary>
    private static readonly Dictionary<string, string> _extractedEmbedded = new(StringComparer.OrdinalIgnoreCase);

    private static string ResolveEmbedded(string resourceName)
    {
        lock (_extractedEmbedded)
        {
            // A recorded file that has since been deleted is written again.
            if (_extractedEmbedded.TryGetValue(resourceName, out var existing) && File.Exists(existing))
                return existing;

            var bytes = SyncGantt.Utils.EmbeddedResources.ReadBytes(resourceName);
            // If the resource cannot be read or written, the bare resource name is returned as the
            // path, not made absolute.
            if (bytes is null)
                return resourceName;

            try
            {
                var tempDir = Path.Combine(Path.GetTempPath(), "SyncGantt", "EmbeddedIcons");
                Directory.CreateDirectory(tempDir);
                var tempPath = Path.Combine(tempDir, resourceName);
                // The file is rewritten from the resource bytes on each extraction.
                File.WriteAllBytes(tempPath, bytes);
                _extractedEmbedded[resourceName] = tempPath;
                return tempPath;
            }
            catch { return resourceName; }
        }
    }

    /// <summary>Disposes every cached image.</summary>
    public void Clear()
    {
        // Every image returned earlier is disposed here.
        foreach (var entry in _cache.Values)
            entry.Image?.Dispose();

        _cache.Clear();
        _lruKeys.Clear();
        _currentBytes = 0;
    }

    public void Dispose() => Clear();

    private static long EstimateImageBytes(SKImage? image)
    {
        if (image is null)
            return 0;

        // Four bytes per pixel, computed in long; for example, 48×48 gives 9,216 bytes.
        return (long)image.Width * image.Height * 4;
    }
}
