using SyncGantt.Controls;

namespace SyncGantt.Models;

/// <summary>
/// 보조차트 base 레이어 캐시 키 안의 "재버킷팅 트리거" 부분.
/// 뷰 구간(ViewStart/ViewEnd), 줌 레벨, 비근무일 숨김(HideNonWorking) 중 하나라도 바뀌면
/// 시리즈를 다시 버킷팅해야 한다.
/// </summary>
internal readonly record struct AuxChartBucketKey(
    DateTime ViewStart,
    DateTime ViewEnd,
    ZoomLevel Level,
    bool HideNonWorking)
{
    /// <summary>
    /// Only these four fields force re-bucketing; scroll, scale and selection changes are left to
    /// AuxBaseLayerKey.
    /// </summary>
    public static AuxChartBucketKey From(AuxChartSyncState state)
        => new(state.ViewStart, state.ViewEnd, state.ZoomLevel, state.HideNonWorking);
}

/// <summary>
/// 보조차트 base 레이어 캐시 키: 버킷팅 키에 픽셀 밀도, 세로 스크롤 위치, 배율,
/// 선택 버전을 더한 것으로, 이 중 하나라도 바뀌면 base 레이어를 다시 그린다.
/// </summary>
internal readonly record struct AuxBaseLayerKey(
    AuxChartBucketKey Buckets,
    int EffectivePixelsPerUnit,
    int ScrollY,
    float ScaleFactor,
    int SelectionVersion)
{
    /// <summary>
    /// Record-struct equality compares every field, including the float ScaleFactor exactly, so any
    /// tiny change in scale produces a new key and a redraw.
    /// </summary>
    public static AuxBaseLayerKey From(AuxChartSyncState state, int scrollY, float scaleFactor)
        => new(AuxChartBucketKey.From(state), state.EffectivePixelsPerUnit, scrollY, scaleFactor, state.SelectionVersion);
}
