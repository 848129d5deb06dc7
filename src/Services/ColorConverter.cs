/*
 * Serializes SkiaSharp colors to JSON as hex strings and reads them back. The nullable converter
 * handles a JSON null itself and hands every other token to the non-nullable converter, so both
 * share one string format. Empty, missing or unparseable strings become transparent instead of
 * throwing.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using SkiaSharp;

namespace SyncGantt.Services
{
    /// <summary>
    /// SKColor 的 System.Text.Json 轉換器
    /// </summary>
    public class SKColorConverter : JsonConverter<SKColor>
    {
        /// <summary>
        /// Read undoes Write's byte order before parsing. For example, "#11223380" becomes
        /// "#80112233", which TryParse reads as alpha 0x80 with red 0x11, green 0x22 and blue 0x33;
        /// six-digit strings pass through unchanged.
        /// </summary>
        public override SKColor Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var text = reader.GetString();
            if (string.IsNullOrEmpty(text))
                return SKColors.Transparent;
            // Write puts alpha last (#RRGGBBAA) while TryParse reads eight digits as #AARRGGBB.
            if (text.Length == 9 && text[0] == '#') text = "#" + text.Substring(7, 2) + text.Substring(1, 6);
            if (!SKColor.TryParse(text, out var color))
                return SKColors.Transparent;
            return color;
        }

        public override void Write(Utf8JsonWriter writer, SKColor value, JsonSerializerOptions options)
        {
            // Opaque colors are written as #RRGGBB and translucent ones as #RRGGBBAA. For example,
            // red at alpha 128 gives "#FF000080", which Read rotates back before parsing.
            writer.WriteStringValue($"#{value.Red:X2}{value.Green:X2}{value.Blue:X2}{(value.Alpha < 255 ? value.Alpha.ToString("X2") : "")}");
        }
    }

    /// <summary>
    /// 可為空的 SKColor? 轉換器
    /// </summary>
    public class NullableSKColorConverter : JsonConverter<SKColor?>
    {
        /// <summary>
        /// A single inner instance is enough because SKColorConverter keeps no per-call state.
        /// </summary>
        private readonly SKColorConverter _inner = new();

        public override SKColor? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // The null token has to be caught here, because the inner Read would turn a null
            // string into Transparent rather than null.
            if (reader.TokenType == JsonTokenType.Null)
                return null;
            return _inner.Read(ref reader, typeof(SKColor), options);
        }

        public override void Write(Utf8JsonWriter writer, SKColor? value, JsonSerializerOptions options)
        {
            if (value == null)
                writer.WriteNullValue();
            else
                _inner.Write(writer, value.Value, options);
        }
    }
}
