/*
 * Converts TimeSpan to and from JSON strings. Write uses the invariant "c" format, for example 1
 * day 2 hours becomes "1.02:00:00". Read accepts anything TimeSpan.TryParse accepts and falls back
 * to TimeSpan.Zero for empty or unparseable text.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SyncGantt.Services;

/// <summary>
/// System.TimeSpan 的 System.Text.Json 轉換器
/// </summary>
public class TimeSpanConverter : JsonConverter<TimeSpan>
{
    public override TimeSpan Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var text = reader.GetString();
        if (string.IsNullOrEmpty(text))
            return TimeSpan.Zero;
        if (TimeSpan.TryParse(text, out var result))
            return result;
        return TimeSpan.Zero;
    }

    public override void Write(Utf8JsonWriter writer, TimeSpan value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value.ToString("c"));
    }
}
