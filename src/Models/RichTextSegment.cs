/*
 * Holds one immutable run of text with its inline formatting, where ColorHex and FontSize may be
 * null.
 */
namespace SyncGantt.Models;

/// <summary>
/// 인라인 서식(굵게, 기울임, 글꼴 크기, 글자 색상)을 포함하는 텍스트 한 조각입니다.
/// </summary>
public readonly record struct RichTextSegment
{
    /// <summary>
    /// Parameters share the property names, so each assignment needs this. to reach the property.
    /// </summary>
    public RichTextSegment(string Text, bool IsBold, bool IsItalic, string? ColorHex, float? FontSize)
    {
        this.Text = Text;
        this.IsBold = IsBold;
        this.IsItalic = IsItalic;
        this.ColorHex = ColorHex;
        this.FontSize = FontSize;
    }

    public string Text { get; init; }
    public bool IsBold { get; init; }
    public bool IsItalic { get; init; }
    public string? ColorHex { get; init; }
    public float? FontSize { get; init; }

    /// <summary>
    /// Returns the five values in constructor order, so callers can write var (text, bold, italic,
    /// color, size) = segment.
    /// </summary>
    public void Deconstruct(out string Text, out bool IsBold, out bool IsItalic, out string? ColorHex, out float? FontSize)
    {
        Text = this.Text;
        IsBold = this.IsBold;
        IsItalic = this.IsItalic;
        ColorHex = this.ColorHex;
        FontSize = this.FontSize;
    }
}
