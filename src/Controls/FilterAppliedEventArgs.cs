using SyncGantt.Models.Filter;

namespace SyncGantt.Controls;

/// <summary>
/// 필터 적용 완료 이벤트 인수
/// </summary>
public class FilterAppliedEventArgs : EventArgs
{
    /// <summary>
    /// 생성된 필터 표현식
    /// </summary>
    public string FilterExpression { get; private set; }

    /// <summary>
    /// 필터 상태
    /// </summary>
    public FilterState State { get; private set; }

    /// <summary>
    /// 팝업을 닫을지 여부 (기본값: true)
    /// </summary>
    public bool ClosePopup { get; private set; }

    /// <summary>
    /// ClosePopup defaults to true, so callers that omit it get the popup closed after the filter
    /// is applied.
    /// </summary>
    public FilterAppliedEventArgs(string filterExpression, FilterState state, bool closePopup = true)
    {
        FilterExpression = filterExpression;
        State = state;
        ClosePopup = closePopup;
    }
}
