namespace SyncGantt.Components;

/// <summary>
/// 다중 배치 타일 바 높이 보정 — 행 높이가 작아지면 행보다 큰 바가 위(다음 행)·아래(이전 행)로 침범하던 문제를,
/// 해당 배치의 "행 높이 폭 내 가로칸 수"를 알고 있는 상황에서 바 높이를 lane 높이에 맞추도록 보정하는 공용 순수 함수.
///
/// 렌더러(TaskBarPainter.ResolveRect)·히트 계산(Chart.HitTestLaneBanded)·드래그 미리보기가 모두 같은 결과를
/// 내야 하므로, 공식을 한 곳에 두고 세 곳이 공유한다.
/// </summary>
internal static class LaneBarFitMath
{
    /// <summary>
    /// This is the total vertical gap; half of it goes above the fitted bar and half below.
    /// </summary>
    internal const float LaneGap = 2f;
    internal const float MinFittedBarHeight = 3f;

    /// <summary>lane(행/타일)이 표준 바(barHeight + 상하 margin)를 오버플로 없이 감쌀 만큼 충분히 높은지.</summary>
    internal static bool LaneFitsStandardBar(float laneHeight, float barHeight, float barMargin)
        => laneHeight >= barMargin + barHeight;

    /// <summary>lane에 맞게 보정된 바 높이. lane 안에 들어가면(표준 분기) barHeight 그대로 — 기본 배치 렌더 불변.</summary>
    internal static float EffectiveBarHeight(float laneHeight, float barHeight, float barMargin)
    {
        if (!LaneFitsStandardBar(laneHeight, barHeight, barMargin))
            return Math.Max(MinFittedBarHeight, laneHeight - LaneGap);
        return barHeight;
    }

    /// <summary>보정된 바를 lane 안에 가운데 정렬하는 y 오프셋. lane 안에 들어가면(표준 분기) barMargin 그대로.</summary>
    internal static float BarOffsetInLane(float laneHeight, float barHeight, float barMargin)
    {
        if (!LaneFitsStandardBar(laneHeight, barHeight, barMargin))
            return (laneHeight - EffectiveBarHeight(laneHeight, barHeight, barMargin)) / 2f;
        return barMargin;
    }
}
