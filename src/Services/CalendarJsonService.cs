using System.Text.Json;
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// Reads a <see cref="WorkCalendar"/> from JSON in the shape <see cref="TasksJsonService"/> writes:
/// camelCase names, enums by camelCase name, NodaTime dates and times as ISO text.
/// </summary>
public class CalendarJsonService
{
    /// <summary>파일에서 근무 캘린더를 로드합니다.</summary>
    public WorkCalendar LoadFromFile(string filePath)
    {
        string json = File.ReadAllText(filePath);
        // A JSON literal null yields the default calendar rather than null.
        return JsonSerializer.Deserialize<WorkCalendar>(json, TasksJsonService.CreateOptions()) ?? new WorkCalendar();
    }
}
