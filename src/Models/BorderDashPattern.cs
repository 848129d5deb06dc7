namespace SyncGantt.Models;

/// <summary>
/// 테두리 대시 스타일별 DashEffect 간격 배열. 그 밖의 스타일은 null(실선).
/// 공유 배열이라 호출부가 수정하지 않는다.
/// </summary>
internal static class BorderDashPattern
{
    /// <summary>
    /// The arrays are shared statics, so any change made by a caller would affect every border
    /// drawn later.
    /// </summary>
    private static readonly float[] Dashed = [6f, 3f];

    private static readonly float[] Dotted = [2f, 2f];

    private static readonly float[] DashDot = [6f, 2f, 2f, 2f];

    /// <summary>
    /// BorderDashStyle values not listed here, solid included, map to null and draw as a solid
    /// line.
    /// </summary>
    public static float[]? Resolve(BorderDashStyle style) => style switch
    {
        BorderDashStyle.Dashed => Dashed,
        BorderDashStyle.Dotted => Dotted,
        BorderDashStyle.DashDot => DashDot,
        _ => null,
    };
}
