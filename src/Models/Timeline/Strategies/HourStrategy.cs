/*
 * Labels hour-level headers: when a top group key parses with TopFormat, it gets a Korean weekday
 * abbreviation, and progressively shorter candidates are offered for narrow groups.
 */
using System.Collections.Generic;
using System.Globalization;

namespace SyncGantt.Models.Timeline.Strategies;

public class HourStrategy : GenericFormatStrategy
{
    public override string GetTopLabelFromGroupKey(ZoomLevelInfo settings, string groupKey)
    {
        if (!DateTime.TryParseExact(
                groupKey, settings.TopFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
            return groupKey;

        return $"{groupKey} ({parsed.ToString("ddd", KoreanCulture)})";
    }

    private static readonly CultureInfo KoreanCulture = CultureInfo.GetCultureInfo("ko-KR");

    // 시간 단위는 요일이 붙은 전체 라벨부터 점점 축약하며 탐색한다.
    public override IReadOnlyList<string> GetTopLabelCandidates(ZoomLevelInfo settings, string groupKey)
    {
        // An unparseable key falls back to GenericFormatStrategy's candidates, which are the raw
        // key and, if it contains a space, its tail after the last space.
        if (!DateTime.TryParseExact(
                groupKey, settings.TopFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
            return base.GetTopLabelCandidates(settings, groupKey);

        string dow = parsed.ToString("ddd", KoreanCulture);
        // Ordered from longest to shortest: the full key with the weekday, month-day with the
        // weekday, month-day alone, then the day number alone.
        return new[]
        {
            $"{groupKey} ({dow})",
            $"{parsed:MM-dd} ({dow})",
            parsed.ToString("MM-dd"),
            parsed.ToString("dd")
        };
    }
}
