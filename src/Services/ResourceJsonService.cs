/*
 * Reads and writes a resource list as a single JSON array file and supplies a fixed set of sample
 * resources. Both directions share one options instance, so property names are camelCase on disk.
 * Saved files must keep that camelCase naming to load back.
 */
using SyncGantt.Models;
using System.Text;
using System.Text.Json;
using System.Text.Encodings.Web;

namespace SyncGantt.Services;

/// <summary>
/// 리소스 JSON 파일 I/O 서비스
/// JSON 파일 I/O 담당
/// </summary>
public class ResourceJsonService
{
    private readonly JsonSerializerOptions _options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    /// <summary>
    /// 파일에서 리소스 목록 로드
    /// </summary>
    public List<Resource> LoadFromFile(string filePath)
    {
        // A missing file is not an error and yields an empty list, the same result as a file
        // containing JSON null.
        if (!File.Exists(filePath))
            return new List<Resource>();

        var json = File.ReadAllText(filePath, Encoding.UTF8);
        return JsonSerializer.Deserialize<List<Resource>>(json, _options) ?? new List<Resource>();
    }

    /// <summary>
    /// 리소스를 파일로 저장
    /// </summary>
    public void SaveToFile(IEnumerable<Resource> resources, string filePath)
    {
        var json = JsonSerializer.Serialize(resources, _options);
        // Encoding.UTF8 writes a byte-order mark, which the UTF-8 read in LoadFromFile accepts.
        File.WriteAllText(filePath, json, Encoding.UTF8);
    }

    /// <summary>
    /// 샘플 리소스 생성
    /// </summary>
    public List<Resource> CreateSampleData()
    {
        // Four active resources. Their CalendarIds take effect only if calendars with those Ids
        // are registered in the calendar map. Two of them share one calendar but differ in
        // Capacity.
        return new List<Resource>
        {
            new Resource
            {
                Id = 1,
                Name = "김철수",
                Email = "worker1@company.example",
                Department = "생산팀",
                Capacity = 8,
                CostPerHour = 50000,
                CalendarId = "PRODUCTION",
                IsActive = true
            },
            new Resource
            {
                Id = 2,
                Name = "이영희",
                Email = "worker2@company.example",
                Department = "품질팀",
                Capacity = 8,
                CostPerHour = 55000,
                CalendarId = "QUALITY",
                IsActive = true
            },
            new Resource
            {
                Id = 3,
                Name = "박민수",
                Email = "worker3@company.example",
                Department = "설비팀",
                Capacity = 8,
                CostPerHour = 60000,
                CalendarId = "MAINTENANCE",
                IsActive = true
            },
            new Resource
            {
                Id = 4,
                Name = "최수진",
                Email = "worker4@company.example",
                Department = "생산팀",
                Capacity = 6,
                CostPerHour = 45000,
                CalendarId = "PRODUCTION",
                IsActive = true
            }
        };
    }
}
