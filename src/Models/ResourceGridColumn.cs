namespace SyncGantt.Models;

/// <summary>
/// "생산연계스케줄러" 서브플러그인이 호스트로 넘기는 그리드 칼럼. ERP의 자재 정보·제조 오더 정보를 이 DTO에 붙입니다.
/// <see cref="Field"/>가 null이 아닌 것은 호스트 고정 필드, null인 것은 그 외 필드(<see cref="ExtraKey"/>)입니다.
/// </summary>
public sealed class ResourceGridColumn
{
    public ResourceGridField? Field { get; init; }

    public string? ExtraKey { get; init; }

    /// <summary>
    /// This property has no initializer, so it is null unless it is set at construction.
    /// </summary>
    public string HeaderText { get; init; }

    public int Width { get; init; }

    public int MinimumWidth { get; init; }
}
