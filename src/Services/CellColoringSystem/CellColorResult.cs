/*
 * Carries the colors, font style and priority that a cell color policy returns; every style
 * property is nullable, and each factory fills only the attributes it takes.
 */
namespace SyncGantt.Services.CellColoringSystem;

public sealed class CellColorResult
{
    public Color? BackColor { get; init; }
    public Color? ForeColor { get; init; }
    public FontStyle? FontStyle { get; init; }
    public int Priority { get; init; } = 0; // 여러 정책 중 선택 (높을수록 우선)

    /// <summary>
    /// Leaves ForeColor and FontStyle null, so only the background and the priority are set.
    /// </summary>
    public static CellColorResult BackgroundOnly(Color backColor, int priority = 0)
        => new() { BackColor = backColor, Priority = priority };

    public static CellColorResult Complete(Color backColor, Color foreColor, int priority = 0)
        => new() { BackColor = backColor, ForeColor = foreColor, Priority = priority };

    public static CellColorResult WithFont(Color backColor, Color foreColor, FontStyle fontStyle, int priority = 0)
        => new() { BackColor = backColor, ForeColor = foreColor, FontStyle = fontStyle, Priority = priority };
}
