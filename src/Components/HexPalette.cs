using SkiaSharp;

namespace SyncGantt.Components;

/// <summary>
/// 고정 HEX 팔레트. 호스트가 준 배열/딕셔너리에서 직접 만들어지는 불변 인덱서일 뿐,
/// 어떤 규칙도 내장하지 않는다 (규칙은 호스트 책임).
/// </summary>
internal sealed class HexPalette
{
    private readonly SKColor[] _colors;

    public HexPalette(IReadOnlyList<string> hexColors)
    {
        // An empty palette is rejected so the modulo in ColorAt never divides by zero.
        if (hexColors.Count == 0) throw new ArgumentException("팔레트에는 색이 하나 이상 있어야 한다.", nameof(hexColors));
        _colors = hexColors.Select(SKColor.Parse).ToArray();
    }

    public int Count => _colors.Length;

    /// <summary>인덱스가 범위를 벗어나면(음수 포함) 색 개수로 래핑한다.</summary>
    public SKColor ColorAt(int index) => _colors[(index % _colors.Length + _colors.Length) % _colors.Length];
}
