namespace SyncGantt.Components;

/// <summary>
/// 기본 레이어 갱신 계획.
/// </summary>
internal readonly record struct BaseLayerUpdatePlan(
    BaseLayerUpdateKind Kind,
    int OriginX,
    int OriginY,
    int ShiftDy,
    int ShiftTop,
    int StripTop,
    int StripHeight,
    int EdgeBandTop,
    int EdgeBandHeight);
