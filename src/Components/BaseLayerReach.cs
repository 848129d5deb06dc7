using SkiaSharp;

namespace SyncGantt.Components;

/// <summary>
/// 도달 가능한 스크롤 범위.
/// </summary>
internal readonly record struct BaseLayerReach(int MaxScrollX, int MaxScrollY)
{
    /// <summary>
    /// Use when scrolling has no upper limit in either axis.
    /// </summary>
    public static BaseLayerReach Unbounded => new BaseLayerReach(int.MaxValue, int.MaxValue);
}
