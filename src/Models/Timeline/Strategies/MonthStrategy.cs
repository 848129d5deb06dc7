namespace SyncGantt.Models.Timeline.Strategies;

/// <summary>
/// 월 단위 줌. 상위 헤더는 unitStart가 속한 연도로 묶는다.
/// </summary>
public class MonthStrategy : HeaderUnitStrategyBase
{
    /// <summary>
    /// 하위 헤더 라벨을 BottomFormat 형식으로 만든다.
    /// </summary>
    /// <param name="settings">현재 줌 레벨 설정 정보.</param>
    /// <param name="unitStart">표시 단위(달)의 시작일.</param>
    /// <returns>하위 헤더에 표시할 라벨 문자열.</returns>
    public override string GetBottomLabel(ZoomLevelInfo settings, DateTime unitStart) =>
        unitStart.ToString(settings.BottomFormat);

    /// <summary>
    /// 월 단위에서 상위 헤더에 사용하는 그룹 키를 반환한다.
    /// unitStart가 속한 연도의 1월 1일을 TopFormat 형식으로 만든다.
    /// </summary>
    /// <param name="settings">현재 줌 레벨 설정 정보.</param>
    /// <param name="unitStart">표시 단위(달)의 시작일.</param>
    /// <returns>헤더 그룹핑용 키 문자열.</returns>
    public override string GetTopGroupKey(ZoomLevelInfo settings, DateTime unitStart) =>
        new DateTime(unitStart.Year, 1, 1).ToString(settings.TopFormat);
}
