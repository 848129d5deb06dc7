/*
 * Reads and writes task lists as indented camel-case JSON using shared converters for enums,
 * TimeSpan, colors and dates. Loading accepts either a bare array of tasks or an object with a
 * "tasks" property. The object form is read into TestDataWrapper, which also carries settings.
 * Each call builds its own options instance.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using SyncGantt.Models;
using SyncGantt.Utils;

namespace SyncGantt.Services;

public class TasksJsonService
{
    /// <summary>
    /// Enums are written as camel-case names, and plain integers are still accepted when reading.
    /// </summary>
    internal static JsonSerializerOptions CreateOptions()
    {
        return new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters =
            {
                new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true),
                new TimeSpanConverter(),
                new SKColorConverter(),
                new NullableSKColorConverter(),
                new LocalDateConverter(),
                new LocalTimeConverter(),
            },
        };
    }

    /// <summary>파일에서 Task 목록을 로드합니다.</summary>
    public List<GanttTask> LoadFromFile(string filePath)
    {
        string json = File.ReadAllText(filePath);
        var options = CreateOptions();
        // A JSON null literal gives an empty list instead of null.
        return JsonSerializer.Deserialize<List<GanttTask>>(json, options) ?? [];
    }

    /// <summary>파일에서 작업 목록과 설정을 로드합니다.</summary>
    public (List<GanttTask> Tasks, TestDataWrapper? Settings) LoadFromFileWithSettings(string filePath)
    {
        string json = File.ReadAllText(filePath);
        var options = CreateOptions();

        // The document is parsed only to detect the root's shape; the text is then deserialized a
        // second time by the serializer.
        using var document = JsonDocument.Parse(json);
        var root = document.RootElement;

        // "tasks" 키가 있는지 확인
        if (root.ValueKind == JsonValueKind.Object &&
            document.RootElement.TryGetProperty("tasks", out _))
        {
            // Any root object with a "tasks" key takes this path, and the wrapper itself is
            // returned as the settings.
            var wrapper = JsonSerializer.Deserialize<TestDataWrapper>(json, options)!;
            return (wrapper.Tasks, wrapper);
        }

        // 단순 배열 형식
        var tasks = JsonSerializer.Deserialize<List<GanttTask>>(json, options) ?? [];
        return (tasks, null);
    }

    /// <summary>작업 목록을 파일로 저장합니다.</summary>
    public void SaveToFile(IEnumerable<GanttTask> tasks, string filePath)
    {
        var options = CreateOptions();
        string json = JsonSerializer.Serialize(tasks, options);
        // Overwrites any existing file at the path.
        File.WriteAllText(filePath, json);
    }
}
