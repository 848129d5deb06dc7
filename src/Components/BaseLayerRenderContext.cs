using SkiaSharp;

namespace SyncGantt.Components;

/// <summary>
/// 기본 레이어 렌더 입력.
/// </summary>
internal readonly record struct BaseLayerRenderContext(
    int Width,
    int Height,
    int OriginX,
    int OriginY,
    bool RenderHeader,
    int HitShiftDy,
    RenderBandSet? Bands);
