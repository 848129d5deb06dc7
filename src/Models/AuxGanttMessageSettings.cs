namespace SyncGantt.Models;

/// <summary>
/// 보조 간트(플레이스홀더)의 고정 텍스트.
/// 선택 작업은 {0} 한 자리 표시자 문자열이다.
/// </summary>
public sealed class AuxGanttMessageSettings
{
    /// <summary>기본값 — 호출할 때마다 새 인스턴스를 돌려준다.</summary>
    public static AuxGanttMessageSettings Default => new();

    /// <summary>오더 간트 빈 헤더(선택 작업 없음).</summary>
    public string OrderGanttPlaceholderHeaderText { get; set; } = "오더 간트";

    /// <summary>오더 간트 선택 작업 헤더. {0}=작업명 — 호출부는 <see cref="GetOrderSelectedTaskHeaderText"/>로만 조립한다.</summary>
    public string OrderGanttSelectedTaskHeaderFormat { get; set; } = "선택 작업\n{0}";

    /// <summary>오더 간트 빈 의존성 탭 텍스트.</summary>
    public string OrderGanttPlaceholderDepsText { get; set; } = "작업을 선택하면 선행/후행 의존성이 표시됩니다";

    /// <summary>오더 간트 의존성 0건 안내.</summary>
    public string OrderGanttNoDepsText { get; set; } = "이 작업에는 의존성이 없습니다";

    /// <summary>미할당 간트 빈 헤더(보관 0건).</summary>
    public string UnassignedGanttPlaceholderHeaderText { get; set; } = "미할당 간트 — 보관 중 0건";

    /// <summary>미할당 간트 보관 N건 헤더. {0}=보관 건수 — 호출부는 <see cref="GetUnassignedHeaderText"/>로만 조립한다.</summary>
    public string UnassignedGanttHeaderTextFormat { get; set; } = "미할당 간트\n보관 중 {0}건";

    /// <summary>미할당 간트 빈 본문 안내.</summary>
    public string UnassignedGanttPlaceholderText { get; set; } = "보관 중인 작업이 없습니다";

    /// <summary>미할당 간트 보관 N건 헤더. 포맷 문자열이 없거나 잘못되면 기본 포맷으로 폴백한다.</summary>
    public string GetUnassignedHeaderText(int count)
        => SafeFormat(UnassignedGanttHeaderTextFormat, "미할당 간트\n보관 중 {0}건", count);

    /// <summary>오더 간트 선택 작업 헤더. 포맷 문제 시 기본 포맷({0})으로 폴백한다.</summary>
    public string GetOrderSelectedTaskHeaderText(string taskName)
        => SafeFormat(OrderGanttSelectedTaskHeaderFormat, "선택 작업\n{0}", taskName);

    /// <summary>
    /// Falls back when the format is null or breaks string.Format, for example "{1}" with a single
    /// argument. The fallback format must itself be valid, because it is not protected.
    /// </summary>
    private static string SafeFormat(string format, string fallbackFormat, object arg)
    {
        if (format == null)
        {
            return string.Format(fallbackFormat, arg);
        }
        try
        {
            // Extra text without placeholders is fine. A format with no {0} just drops the
            // argument.
            return string.Format(format, arg);
        }
        catch (FormatException)
        {
            return string.Format(fallbackFormat, arg);
        }
    }

    /// <summary>방어 복사본을 만든다.</summary>
    public AuxGanttMessageSettings Clone() => new()
    {
        OrderGanttPlaceholderHeaderText = OrderGanttPlaceholderHeaderText,
        OrderGanttSelectedTaskHeaderFormat = OrderGanttSelectedTaskHeaderFormat,
        OrderGanttPlaceholderDepsText = OrderGanttPlaceholderDepsText,
        OrderGanttNoDepsText = OrderGanttNoDepsText,
        UnassignedGanttPlaceholderHeaderText = UnassignedGanttPlaceholderHeaderText,
        UnassignedGanttHeaderTextFormat = UnassignedGanttHeaderTextFormat,
        UnassignedGanttPlaceholderText = UnassignedGanttPlaceholderText,
    };
}
