namespace SyncGantt.Utils;

/// <summary>Line-break handling shared by the text renderers and tooltips.</summary>
internal static class GanttText
{
    private static readonly char[] LineBreakChars = { '\r', '\n' };

    /// <summary>True when the text holds a CR or LF.</summary>
    public static bool HasLineBreak(string text) => text?.IndexOfAny(LineBreakChars) >= 0;

    /// <summary>Turns CRLF and lone CR into LF.</summary>
    public static string NormalizeLineBreaks(string text)
    {
        if (string.IsNullOrEmpty(text)) return text ?? string.Empty;
        return text.Replace("\r\n", "\n").Replace('\r', '\n');
    }

    /// <summary>The lines of the text (CRLF, CR or LF); empty lines are kept, so "a\n\nb" gives three.</summary>
    public static string[] SplitLines(string text) => NormalizeLineBreaks(text).Split('\n');

    /// <summary>The text on one line: every line break becomes a space.</summary>
    public static string NormalizeSingleLine(string text)
    {
        if (!HasLineBreak(text)) return text ?? string.Empty;
        return NormalizeLineBreaks(text).Replace('\n', ' ');
    }
}
