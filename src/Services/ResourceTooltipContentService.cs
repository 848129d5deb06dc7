using System.Text.RegularExpressions;
using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// 리소스 마우스 오버 말풍선 본문 조립.
/// 순수 로직이라 WinForms 핸들 없이 단위 테스트할 수 있다.
/// </summary>
public sealed class ResourceTooltipContentService
{
    private static readonly Regex PlaceholderPattern = new(@"\{(\w+)\}", RegexOptions.Compiled);

    /// <summary>
    /// 리소스 항목별 표시 텍스트 목록을 조립한다.
    /// 템플릿 모드에서 치환 대상 필드가 모두 비어 있으면 항목 전체가 빠진다.
    /// </summary>
    public List<string> BuildTooltipLines(Resource resource, ResourceTooltipSettings settings)
    {
        var lines = new List<string>();

        // The Visible check applies to every item, template items included.
        foreach (var item in settings.Items.OrderBy(i => i.Order))
        {
            if (!item.Visible) continue;

            if (item.IsTemplateMode)
            {
                var resolved = ResolveFormatTemplate(resource, item.FormatTemplate, out bool allFieldsEmpty);
                // A template that resolved to an empty string is dropped even when it used no
                // fields.
                if (!allFieldsEmpty && !string.IsNullOrEmpty(resolved))
                    lines.Add(resolved);
                continue;
            }

            var value = ResolveFieldValue(resource, item.Source);
            if (string.IsNullOrEmpty(value)) continue;

            // A null Label falls back to the default for the source; an empty string is kept, and
            // the line then starts with ": ".
            var label = item.Label ?? ResourceTooltipSettings.GetDefaultLabel(item.Source);
            lines.Add($"{label}: {value}");
        }

        return lines;
    }

    /// <summary>개행으로 연결한 본문.</summary>
    public string FormatResourceTooltip(Resource resource, ResourceTooltipSettings settings)
        => string.Join("\n", BuildTooltipLines(resource, settings));

    private static string ResolveFormatTemplate(Resource resource, string template, out bool allFieldsEmpty)
    {
        bool sawField = false;
        bool sawValue = false;

        string resolved = PlaceholderPattern.Replace(template, match =>
        {
            // An unknown key such as {foo} is left in the output, does not count as a field, and
            // so cannot make the item vanish.
            if (!TryParseField(match.Groups[1].Value, out var field))
                return match.Value; // 알 수 없는 키는 원문 그대로

            // Any recognised field counts, even one whose value is empty, so "{Name}{Email}" with
            // both empty sets allFieldsEmpty.
            sawField = true;
            string value = ResolveFieldValue(resource, field);
            if (!string.IsNullOrEmpty(value)) sawValue = true;
            return value;
        });

        // 필드를 하나도 안 본 템플릿은 정적 문구이므로 항상 표시한다.
        allFieldsEmpty = sawField && !sawValue;
        return resolved;
    }

    private static bool TryParseField(string key, out ResourceTooltipField field)
    {
        field = ResourceTooltipField.Code;
        // Without this guard, Enum.TryParse would accept "{3}" as the enum value 3; the regex's
        // \w+ always gives at least one character, so key[0] exists.
        if (char.IsDigit(key[0])) return false; // 열거형이 숫자 문자열을 그대로 파싱하는 것 방지

        // IsDefined also rejects any value TryParse accepts that is not a named member.
        return Enum.TryParse(key, ignoreCase: true, out field)
               && Enum.IsDefined(field);
    }

    /// <summary>필드의 표시 문자열. 비어 있으면 호출부가 항목을 뺀다.</summary>
    internal static string ResolveFieldValue(Resource resource, ResourceTooltipField field)
        => field switch
        {
            ResourceTooltipField.Code => string.IsNullOrWhiteSpace(resource.Code)
                ? resource.Id.ToString()
                : resource.Code,
            ResourceTooltipField.Name => resource.Name,
            ResourceTooltipField.DivisionCode => resource.DivisionCode,
            ResourceTooltipField.DivisionName => string.IsNullOrWhiteSpace(resource.DivisionName)
                ? resource.Department
                : resource.DivisionName,
            ResourceTooltipField.Department => resource.Department,
            ResourceTooltipField.Email => resource.Email,
            ResourceTooltipField.CalendarId => resource.CalendarId,
            ResourceTooltipField.Capacity => $"{resource.Capacity:F1}h",
            ResourceTooltipField.StartDate => resource.StartDate.ToString("yyyy-MM-dd"),
            ResourceTooltipField.EndDate => resource.EndDate.ToString("yyyy-MM-dd"),
            ResourceTooltipField.IsActive => resource.IsActive ? "활성" : "비활성",
            _ => string.Empty
        };
}
