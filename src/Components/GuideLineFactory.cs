/*
 * Builds the pair of selection guide lines for a date range, taking label, color, dash and stroke
 * width per side from a settings object. The shorter overloads supply a task's dates or the
 * default settings.
 */
using SkiaSharp;
using SyncGantt.Models;

namespace SyncGantt.Components;

/// <summary>GuideLine 생성 유틸. Task의 시작/종료일로 Selection GuideLine 쌍을 만든다.</summary>
internal static class GuideLineFactory
{
    /// <summary>Task 시작/종료일로 GuideLine 2개를 만든다.</summary>
    public static List<GuideLine> CreateSelectionLines(GanttTask task)
        => CreateSelectionLines(task.StartDate, task.EndDate);

    /// <summary>임의 start/end 날짜로 GuideLine 2개를 만든다.</summary>
    public static List<GuideLine> CreateSelectionLines(DateTime start, DateTime end)
        => CreateSelectionLines(start, end, SelectionGuideLineSettings.Default);

    /// <summary>설정 묶음으로 GuideLine 2개를 만든다.</summary>
    public static List<GuideLine> CreateSelectionLines(DateTime start, DateTime end,
                                                       SelectionGuideLineSettings settings)
    {
        // The order is fixed: index 0 marks the start and index 1 marks the end, each using its
        // side's Effective dash style and stroke width.
        return new List<GuideLine>
        {
            new GuideLine
            {
                Date = start,
                Label = settings.StartLabel,
                Color = settings.StartColor,
                DashStyle = settings.EffectiveStartDashStyle,
                StrokeWidth = settings.EffectiveStartStrokeWidth
            },
            new GuideLine
            {
                Date = end,
                Label = settings.EndLabel,
                Color = settings.EndColor,
                DashStyle = settings.EffectiveEndDashStyle,
                StrokeWidth = settings.EffectiveEndStrokeWidth
            }
        };
    }
}
