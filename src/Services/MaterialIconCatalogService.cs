/*
 * Finds a Material icon catalog JSON file under the startup folder, reads it, and turns its
 * entries into sorted choices with absolute and relative paths. LoadCatalog looks for the catalog
 * in the same folder variants that ResolvePath probes. It reports problems through a warning
 * string instead of throwing. BuildChoices calls ResolvePath for each item. When the direct probes
 * miss, ResolvePath falls back to a file-name index over the icon folders, which is built once per
 * instance on first use.
 */
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using SyncGantt.Models;

namespace SyncGantt.Services;

public sealed class MaterialIconCatalogService
{
    private const string CatalogFileName = "catalog.json";
    /// <summary>
    /// Probed in this order by FindCatalogPath, ResolvePath and GetPreferredMaterialDirectory; the
    /// casing variants let a folder be found on case-sensitive file systems.
    /// </summary>
    private static readonly string[] MaterialDirCandidates =
    {
        Path.Combine("Icon", "Material"),
        Path.Combine("icon", "Material"),
        Path.Combine("Icon", "material"),
        Path.Combine("icon", "material"),
    };

    /// <summary>
    /// Roots scanned by EnsureFileNameIndex; when both casings reach the same folder, the duplicate
    /// names it yields are dropped by TryAdd.
    /// </summary>
    private static readonly string[] IconRootCandidates =
    {
        "Icon",
        "icon",
    };

    private readonly string _startupPath;
    /// <summary>
    /// Null until the first index lookup, then reused and never rebuilt, so files added later are
    /// not found through it.
    /// </summary>
    private Dictionary<string, string>? _fileNameIndex;

    public MaterialIconCatalogService(string startupPath)
    {
        // A blank path falls back to the application base directory, so every later Path.Combine
        // has a root.
        _startupPath = string.IsNullOrWhiteSpace(startupPath)
            ? AppContext.BaseDirectory
            : startupPath;
    }

    public IReadOnlyList<MaterialIconCatalogItem> LoadCatalog(out string? warningMessage)
    {
        warningMessage = null;

        // No catalog file gives an empty list and no warning, while an empty, malformed or
        // unreadable catalog gives an empty list with a warning, so callers tell the cases apart
        // by warningMessage.
        string? catalogPath = FindCatalogPath();
        if (string.IsNullOrWhiteSpace(catalogPath) || !File.Exists(catalogPath))
            return Array.Empty<MaterialIconCatalogItem>();

        try
        {
            string json = File.ReadAllText(catalogPath);
            List<MaterialIconCatalogItem> items = ParseCatalogJson(json);
            if (items.Count == 0)
            {
                warningMessage = "Material 카탈로그가 비어 있거나 형식이 올바르지 않습니다. 파일 스캔 폴백을 사용합니다.";
                return Array.Empty<MaterialIconCatalogItem>();
            }

            return items;
        }
        catch (Exception ex)
        {
            // Any read or JSON error becomes a warning carrying the exception message instead of
            // propagating.
            warningMessage = $"Material 카탈로그를 읽지 못했습니다: {ex.Message}\n파일 스캔 폴백을 사용합니다.";
            return Array.Empty<MaterialIconCatalogItem>();
        }
    }

    public string ResolvePath(MaterialIconCatalogItem item)
    {
        // Only a null item or blank File yields an empty string; every other case yields a path,
        // even one that does not exist.
        if (item == null || string.IsNullOrWhiteSpace(item.File))
            return string.Empty;

        string normalized = NormalizeRelativePath(item.File);
        // Rooted paths are returned normalized without checking that they exist.
        if (Path.IsPathRooted(normalized))
            return Path.GetFullPath(normalized);

        foreach (string dirCandidate in MaterialDirCandidates)
        {
            string candidate = Path.GetFullPath(Path.Combine(_startupPath, dirCandidate, normalized));
            if (File.Exists(candidate))
                return candidate;
        }

        // Covers entries whose File already includes the icon folder, e.g. Icon/Material/x.svg.
        string rawCandidate = Path.GetFullPath(Path.Combine(_startupPath, normalized));
        if (File.Exists(rawCandidate))
            return rawCandidate;

        // Last lookup by bare file name, ignoring case; e.g. 'sub/arrow.svg' can match
        // Icon/other/Arrow.svg when neither direct probe exists.
        string fileName = Path.GetFileName(normalized);
        if (!string.IsNullOrWhiteSpace(fileName) &&
            EnsureFileNameIndex().TryGetValue(fileName, out string? indexed))
        {
            return indexed;
        }

        // Fallback when nothing matched, so a non-empty result does not mean the file exists.
        return Path.GetFullPath(Path.Combine(_startupPath, GetPreferredMaterialDirectory(), normalized));
    }

    public IReadOnlyList<MaterialIconChoice> BuildChoices(IEnumerable<MaterialIconCatalogItem> items)
    {
        List<MaterialIconChoice> list = new();
        foreach (MaterialIconCatalogItem item in items)
        {
            if (item == null) continue;
            string absolute = ResolvePath(item);
            // Only null items or blank File values are skipped; unresolved items stay in the list
            // with IsAvailable false.
            if (string.IsNullOrWhiteSpace(absolute)) continue;

            // The relative path is always written with backslashes, whatever the platform
            // separator.
            string relative = Path.GetRelativePath(_startupPath, absolute)
                .Replace('/', '\\');
            string label = item.GetDisplayLabel();

            list.Add(new MaterialIconChoice
            {
                Id = item.Id,
                Label = label,
                Category = string.IsNullOrWhiteSpace(item.Category) ? "general" : item.Category,
                RelativePath = relative,
                AbsolutePath = absolute,
                Tags = NormalizeTags(item.Tags),
                IsAvailable = File.Exists(absolute),
            });
        }

        // Sorted ignoring case by category, then label; items without a category sort under
        // general.
        return list
            .OrderBy(c => c.Category, StringComparer.OrdinalIgnoreCase)
            .ThenBy(c => c.Label, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private Dictionary<string, string> EnsureFileNameIndex()
    {
        if (_fileNameIndex != null) return _fileNameIndex;

        _fileNameIndex = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (string root in IconRootCandidates)
        {
            string absRoot = Path.Combine(_startupPath, root);
            if (!Directory.Exists(absRoot)) continue;

            foreach (string file in Directory.EnumerateFiles(absRoot, "*.*", SearchOption.AllDirectories))
            {
                string name = Path.GetFileName(file);
                // TryAdd keeps the first path seen for a name, so when one file name sits in
                // several folders the lookup returns whichever the enumeration reached first.
                _fileNameIndex.TryAdd(name, Path.GetFullPath(file));
            }
        }

        return _fileNameIndex;
    }

    private string? FindCatalogPath()
    {
        foreach (string dirCandidate in MaterialDirCandidates)
        {
            string path = Path.Combine(_startupPath, dirCandidate, CatalogFileName);
            if (File.Exists(path))
                return path;
        }

        return null;
    }

    private string GetPreferredMaterialDirectory()
    {
        foreach (string dirCandidate in MaterialDirCandidates)
        {
            string abs = Path.Combine(_startupPath, dirCandidate);
            if (Directory.Exists(abs))
                return dirCandidate;
        }

        // With no candidate folder present the first variant is used, so ResolvePath's fallback
        // points into a folder that is not there.
        return MaterialDirCandidates[0];
    }

    private static string NormalizeRelativePath(string path)
    {
        // Both slash kinds become the platform separator, e.g. 'a/b\c.svg' becomes a\b\c.svg on
        // Windows and a/b/c.svg on Linux.
        return path.Trim()
            .Replace('/', Path.DirectorySeparatorChar)
            .Replace('\\', Path.DirectorySeparatorChar);
    }

    private static List<MaterialIconCatalogItem> ParseCatalogJson(string json)
    {
        JsonSerializerOptions options = new()
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        json = json.Trim();
        if (string.IsNullOrWhiteSpace(json))
            return new List<MaterialIconCatalogItem>();

        // The catalog may be a bare array or an object with an Icons array; names match ignoring
        // case, and comments and trailing commas are accepted.
        if (json.StartsWith('['))
        {
            List<MaterialIconCatalogItem>? list =
                JsonSerializer.Deserialize<List<MaterialIconCatalogItem>>(json, options);
            return Sanitize(list);
        }

        MaterialIconCatalogRoot? root =
            JsonSerializer.Deserialize<MaterialIconCatalogRoot>(json, options);
        return Sanitize(root?.Icons);
    }

    private static List<MaterialIconCatalogItem> Sanitize(List<MaterialIconCatalogItem>? items)
    {
        if (items == null || items.Count == 0)
            return new List<MaterialIconCatalogItem>();

        // Drops null items and items without a File, and rewrites each kept item's Tags in place.
        return items
            .Where(item => item != null && !string.IsNullOrWhiteSpace(item.File))
            .Select(item =>
            {
                item.Tags = NormalizeTags(item.Tags);
                return item;
            })
            .ToList();
    }

    private static List<string> NormalizeTags(IEnumerable<string> tags)
    {
        // Null becomes empty; tags are trimmed, blanks dropped and duplicates removed ignoring
        // case, keeping the first, e.g. [' Arrow', 'arrow', ''] gives ['Arrow'].
        return (tags ?? Enumerable.Empty<string>())
            .Where(tag => !string.IsNullOrWhiteSpace(tag))
            .Select(tag => tag.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private sealed class MaterialIconCatalogRoot
    {
        public List<MaterialIconCatalogItem>? Icons { get; set; }
    }
}
