/*
 * Converts NodaTime times of day to JSON strings. Read first tries extended ISO (HH:mm:ss with
 * optional fractional seconds) and then the shorter HH:mm form, and falls back to default
 * (midnight). Write always emits HH:mm:ss.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using NodaTime;
using NodaTime.Text;

namespace SyncGantt.Services;

/// <summary>
/// NodaTime LocalTime 的 System.Text.Json 轉換器
/// </summary>
public class LocalTimeConverter : JsonConverter<LocalTime>
{
    public override LocalTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var text = reader.GetString();
        if (string.IsNullOrEmpty(text))
            return default;

        // 優先支援包含秒數的 ISO 格式
        var result = LocalTimePattern.ExtendedIso.Parse(text);
        if (result.Success)
            return result.Value;

        // fallback 舊格式 HH:mm
        var legacy = LocalTimePattern.CreateWithInvariantCulture("HH:mm").Parse(text);
        if (legacy.Success)
            return legacy.Value;

        return default;
    }

    public override void Write(Utf8JsonWriter writer, LocalTime value, JsonSerializerOptions options)
    {
        // 序列化使用 ISO 格式 HH:mm:ss
        writer.WriteStringValue(value.ToString("HH:mm:ss", null));
    }
}
