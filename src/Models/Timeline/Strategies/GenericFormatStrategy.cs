/*
 * Labels bottom cells with BottomFormat and offers a shorter top label made of the text after the
 * last space.
 */
using System.Collections.Generic;

namespace SyncGantt.Models.Timeline.Strategies;

public class GenericFormatStrategy : HeaderUnitStrategyBase
{
    public override string GetBottomLabel(ZoomLevelInfo settings, DateTime unitStart) =>
        unitStart.ToString(settings.BottomFormat);

    public override IReadOnlyList<string> GetTopLabelCandidates(ZoomLevelInfo settings, string groupKey)
    {
        string full = GetTopLabelFromGroupKey(settings, groupKey);
        int lastSpace = full.LastIndexOf(' ');
        // A result of -1 means there is no space and 0 means only a leading one, so there is
        // nothing to shorten; for "2024 Q1" the candidates are "2024 Q1", then "Q1".
        if (lastSpace <= 0)
        {
            return new[] { full };
        }

        // 공간이 부족하면 마지막 공백 앞부분을 생략해 끝부분만 표출한다.
        return new[] { full, full[(lastSpace + 1)..] };
    }
}
