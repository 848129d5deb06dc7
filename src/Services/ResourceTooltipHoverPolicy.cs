namespace SyncGantt.Services;

/// <summary>
/// 리소스 마우스 오버 말풍선 표시 판정. 핸들·코어 의존 없이 순수 계산.
/// </summary>
public static class ResourceTooltipHoverPolicy
{
    /// <summary>
    /// 현재 마우스 상태와 이미 보이는 말풍선을 맞춰 보고 화면의 한 수를 정한다.
    /// </summary>
    public static ResourceTooltipAction Decide(
        bool enabled,
        bool isResourceMode,
        int rowIndex,
        int? hoveredResourceId,
        int? shownResourceId)
    {
        // Any of these conditions hides the tooltip, including a negative row index from a hit
        // test outside any row.
        if (!enabled || !isResourceMode || rowIndex < 0 || hoveredResourceId == null)
        {
            return ResourceTooltipAction.Hide;
        }

        // 같은 자원 위에 머물러 있으면 숨겼다가 다시 띄우지 않는다.
        return hoveredResourceId == shownResourceId
            ? ResourceTooltipAction.Keep
            : ResourceTooltipAction.Show;
    }
}
