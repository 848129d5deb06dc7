/*
 * Turns one string of inline markup into lines of styled text segments. Parse walks the string
 * once, copying plain text into segments through FlushText whenever a newline or a recognized tag
 * interrupts it. TryParseTag classifies the text between '<' and the next '>'. Each opening tag
 * pushes the current StyleState on a stack, and any closing tag pops back to it.
 */
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// 단일 행에서 인라인 HTML 마크업 태그를 파싱해 <see cref="RichTextSegment"/> 시퀀스를 만든다.
/// 렌더러·편집창이 함께 쓰는 상태 없는 순수 함수다.
/// 입력: <br>, <b>/<i>, <color=#RRGGBB>/</color>, <size=N>/</size>
/// 인식하지 못한 태그는 일반 문자열로 두고, 짝이 없는 닫힘 태그는 무시한다.
/// </summary>
public static class RichTextMarkupParser
{
    private enum TagType { LineBreak, BoldOpen, BoldClose, ItalicOpen, ItalicClose, ColorOpen, ColorClose, SizeOpen, SizeClose }

    /// <summary>
    /// EndIndex is the position just past '&gt;', where scanning resumes; Value holds the argument
    /// of color= or size= tags.
    /// </summary>
    private readonly record struct TagParseResult(TagType Type, int EndIndex, string? Value = null);

    /// <summary>
    /// A struct, so pushing it onto the stack stores a snapshot that later changes to the current
    /// style cannot alter.
    /// </summary>
    private struct StyleState
    {
        public bool Bold;
        public bool Italic;
        public string? ColorHex;
        public float? FontSize;
    }

    /// <summary>
    /// baseBold/baseItalic/baseColorHex/baseFontSize: 마크업 전체에 적용할 기본 스타일.
    /// 마크업 자체에 스타일 태그가 없을 때도 이 기본값이 모든 세그먼트에 적용된다.
    /// baseFontSize가 0 이하면 크기 기본값 없이(문서 기본 글꼴 크기) 만든다.
    /// </summary>
    public static List<List<RichTextSegment>> Parse(string markup, bool baseBold = false, bool baseItalic = false, string? baseColorHex = null, float baseFontSize = 0f)
    {
        // The result always holds at least one line, even for null or empty markup, so callers can
        // index the first line without checking.
        var lines = new List<List<RichTextSegment>>();
        var currentLine = new List<RichTextSegment>();
        lines.Add(currentLine);

        if (string.IsNullOrEmpty(markup))
            return lines;

        var styleStack = new Stack<StyleState>();
        // A baseFontSize of 0 or below becomes null, which leaves the size unset on every segment.
        var style = new StyleState { Bold = baseBold, Italic = baseItalic, ColorHex = baseColorHex, FontSize = baseFontSize > 0f ? baseFontSize : null };
        int i = 0, textStart = 0;

        while (i < markup.Length)
        {
            // A literal newline splits lines exactly as a br tag does.
            if (markup[i] == '\n')
            {
                FlushText(markup, textStart, i, style, currentLine);
                currentLine = [];
                lines.Add(currentLine);
                i++;
                textStart = i;
                continue;
            }

            if (markup[i] == '<')
            {
                // If this is null the '<' is not a tag, so it falls through to i++ and stays part
                // of the plain text run.
                var result = TryParseTag(markup, i);
                if (result != null)
                {
                    FlushText(markup, textStart, i, style, currentLine);
                    var tag = result.Value;
                    i = tag.EndIndex;
                    textStart = i;

                    switch (tag.Type)
                    {
                        case TagType.LineBreak:
                            currentLine = [];
                            lines.Add(currentLine);
                            break;
                        case TagType.BoldOpen:
                            // Closing tags pop the most recent push whatever its kind: in
                            // "<b><i>x</b>y", the /b restores the bold-only state, so y is bold
                            // but not italic.
                            styleStack.Push(style);
                            style.Bold = true;
                            break;
                        case TagType.BoldClose:
                            // With an empty stack a closing tag is dropped silently, leaving the
                            // style as it was.
                            if (styleStack.Count > 0) style = styleStack.Pop();
                            break;
                        case TagType.ItalicOpen:
                            styleStack.Push(style);
                            style.Italic = true;
                            break;
                        case TagType.ItalicClose:
                            if (styleStack.Count > 0) style = styleStack.Pop();
                            break;
                        case TagType.ColorOpen:
                            styleStack.Push(style);
                            style.ColorHex = tag.Value;
                            break;
                        case TagType.ColorClose:
                            if (styleStack.Count > 0) style = styleStack.Pop();
                            break;
                        case TagType.SizeOpen:
                            styleStack.Push(style);
                            // The push happens even when the number does not parse, so the
                            // matching /size still pops back to the right state; float.TryParse
                            // follows the current culture.
                            if (float.TryParse(tag.Value, out var sizeValue)) style.FontSize = sizeValue;
                            break;
                        case TagType.SizeClose:
                            if (styleStack.Count > 0) style = styleStack.Pop();
                            break;
                    }
                    continue;
                }
            }

            i++;
        }

        // Emits whatever text follows the last tag or newline.
        FlushText(markup, textStart, markup.Length, style, currentLine);
        return lines;
    }

    private static void FlushText(string markup, int start, int end, StyleState style, List<RichTextSegment> line)
    {
        // Skips empty ranges, so adjacent tags or a tag at the start add no empty segments.
        if (start >= end) return;
        line.Add(new RichTextSegment(markup[start..end], style.Bold, style.Italic, style.ColorHex, style.FontSize));
    }

    private static TagParseResult? TryParseTag(string markup, int i)
    {
        // Only the first '>' counts: in "<a<b>" the content "a<b" is unrecognized, the first '<'
        // stays text, and the second '<' is tried on its own.
        int gt = markup.IndexOf('>', i + 1);
        if (gt < 0) return null;

        int endIndex = gt + 1;
        // Trimming lets "< b >" match as a bold tag.
        ReadOnlySpan<char> content = markup.AsSpan(i + 1, gt - i - 1).Trim();
        if (content.Length == 0) return null;

        if (content.Equals("br", StringComparison.OrdinalIgnoreCase) || content.Equals("br/", StringComparison.OrdinalIgnoreCase)) return new TagParseResult(TagType.LineBreak, endIndex);
        if (content.Equals("b", StringComparison.OrdinalIgnoreCase)) return new TagParseResult(TagType.BoldOpen, endIndex);
        if (content.Equals("/b", StringComparison.OrdinalIgnoreCase)) return new TagParseResult(TagType.BoldClose, endIndex);
        if (content.Equals("i", StringComparison.OrdinalIgnoreCase)) return new TagParseResult(TagType.ItalicOpen, endIndex);
        if (content.Equals("/i", StringComparison.OrdinalIgnoreCase)) return new TagParseResult(TagType.ItalicClose, endIndex);
        if (content.Equals("/color", StringComparison.OrdinalIgnoreCase)) return new TagParseResult(TagType.ColorClose, endIndex);
        if (content.Equals("/size", StringComparison.OrdinalIgnoreCase)) return new TagParseResult(TagType.SizeClose, endIndex);

        // Requiring more than six characters means a bare "color=" is not a tag; the value is
        // passed through without checking that it is hex.
        if (content.Length > 6 && content[..6].Equals("color=", StringComparison.OrdinalIgnoreCase))
            return new TagParseResult(TagType.ColorOpen, endIndex, content[6..].ToString().Trim());

        if (content.Length > 5 && content[..5].Equals("size=", StringComparison.OrdinalIgnoreCase))
            return new TagParseResult(TagType.SizeOpen, endIndex, content[5..].ToString().Trim());

        return null;
    }
}
