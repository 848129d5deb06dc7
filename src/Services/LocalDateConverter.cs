/*
 * Converts NodaTime calendar dates to and from ISO strings such as "2024-03-05", and reads empty
 * or malformed text as default(LocalDate) instead of failing.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using NodaTime;
using NodaTime.Text;

namespace SyncGantt.Services;

/// <summary>
/// NodaTime LocalDate 的 System.Text.Json 轉換器
/// </summary>
public class LocalDateConverter : JsonConverter<LocalDate>
{
    private static readonly LocalDatePattern Pattern = LocalDatePattern.Iso;

    public override LocalDate Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var text = reader.GetString();
        if (string.IsNullOrEmpty(text))
            return default;
        // 使用 ISO 格式解析
        var result = Pattern.Parse(text);
        if (result.Success)
            return result.Value;
        // 若解析失敗，回傳預設值而非拋出例外，避免應用程式崩潰
        return default;
    }

    public override void Write(Utf8JsonWriter writer, LocalDate value, JsonSerializerOptions options)
    {
        // Writing uses the same ISO pattern that Read parses, so written values read back
        // unchanged.
        writer.WriteStringValue(Pattern.Format(value));
    }
}
