namespace SyncGantt.Models;

/// <summary>
/// 자원 툴팁에 표시할 항목 하나. <see cref="FormatTemplate"/>이 있는 항목은 템플릿 경로로,
/// <see cref="FormatTemplate"/>이 비어 있는 항목은 라벨·값만 표시하는 기존 경로로 그린다.
/// </summary>
public sealed class ResourceTooltipItem
{
    public ResourceTooltipField Source { get; set; } = ResourceTooltipField.Name;

    public string? Label { get; set; }

    public int Order { get; set; }

    public bool Visible { get; set; } = true;

    public string? FormatTemplate { get; set; }

    /// <summary>
    /// 템플릿 형식을 사용하는지 여부.
    /// </summary>
    public bool IsTemplateMode => !string.IsNullOrEmpty(FormatTemplate);

    /// <summary>
    /// Every property is copied. A new property must be added here, or the clone drops it.
    /// </summary>
    public ResourceTooltipItem Clone()
    {
        return new ResourceTooltipItem
        {
            Source = Source,
            Label = Label,
            Order = Order,
            Visible = Visible,
            FormatTemplate = FormatTemplate,
        };
    }
}
