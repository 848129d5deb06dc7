/*
 * Turns a Gantt task into tooltip text. Each visible settings item becomes one line, either a
 * template with {Name} placeholders or a single caption source shown as "label: value", and the
 * lines are joined with "\n". An internal overload lets a host resolver supply the whole text
 * instead. That text has its line breaks normalized and its trailing whitespace trimmed. A
 * separate static method formats the tooltip for a hidden time gap as its date range plus a
 * compact duration.
 */
using System.Text.RegularExpressions;
using SyncGantt.Models;
using SyncGantt.Models.Timeline;
using SyncGantt.Utils;

namespace SyncGantt.Services;

public sealed class TaskTooltipContentService
{
    /// <summary>
    /// Group 1 holds the word characters between the braces, so "{Progress}" yields "Progress";
    /// text without braces is never touched.
    /// </summary>
    private static readonly Regex PlaceholderPattern = new(@"\{(\w+)\}", RegexOptions.Compiled);

    public List<string> BuildTooltipLines(GanttTask task, TaskTooltipSettings settings)
    {
        var lines = new List<string>();

        // Items are emitted in Order, not list order; a hidden item is skipped, template or not.
        foreach (var item in settings.Items.OrderBy(i => i.Order))
        {
            if (!item.Visible) continue;

            if (item.IsTemplateMode)
            {
                // A template that resolves to an empty string adds no line.
                var resolved = ResolveFormatTemplate(task, item.FormatTemplate);
                if (!string.IsNullOrEmpty(resolved))
                    lines.Add(resolved);
            }
            else
            {
                var caption = ResolveCaptionValue(task, item.Source);
                // An empty caption drops the whole line, label included, so unset fields leave no
                // "Label: " stub.
                if (!string.IsNullOrEmpty(caption))
                {
                    // Only a null label falls back to the default; an empty label is kept and
                    // yields ": value".
                    var label = item.Label ?? TaskTooltipSettings.GetDefaultLabel(item.Source);
                    lines.Add($"{label}: {caption}");
                }
            }
        }

        return lines;
    }

    public string FormatTaskTooltip(GanttTask task, TaskTooltipSettings settings)
    {
        return string.Join("\n", BuildTooltipLines(task, settings));
    }

    /// <summary>
    /// A non-null resolver replaces settings entirely: a null or whitespace result gives an empty
    /// tooltip and does not fall back to the settings items.
    /// </summary>
    internal string FormatTaskTooltip(
        GanttTask task,
        TaskTooltipSettings settings,
        Func<GanttTask, string?>? contentResolver)
    {
        if (contentResolver is not null)
            return NormalizeHostContent(contentResolver(task)) ?? string.Empty;

        return FormatTaskTooltip(task, settings);
    }

    /// <summary>
    /// Returns null rather than an empty string, so callers can chain with ??.
    /// </summary>
    internal static string? NormalizeHostContent(string? hostContent)
    {
        if (string.IsNullOrWhiteSpace(hostContent))
            return null;

        return GanttText.NormalizeLineBreaks(hostContent).TrimEnd();
    }

    public static string FormatHiddenGapTooltip(HiddenGap gap)
    {
        var start = gap.Start;
        var end = gap.End;
        var d = gap.Duration;
        string durationText;
        // One day or more gives days, hours and minutes, so 1 day 2 h 30 min becomes "1일 2시간 30분";
        // seconds are always dropped.
        if (d.TotalDays >= 1)
        {
            int days = (int)d.TotalDays;
            int hours = d.Hours;
            int minutes = d.Minutes;
            durationText = days > 0 ? $"{days}일 {hours}시간 {minutes}분" : $"{hours}시간 {minutes}분";
        }
        else if (d.TotalHours >= 1)
        {
            // Between one hour and one day gives whole hours plus minutes, so 90 minutes becomes
            // "1시간 30분".
            durationText = $"{(int)d.TotalHours}시간 {d.Minutes}분";
        }
        else
        {
            // Under an hour shows minutes only, so a 45-second gap shows "0분".
            durationText = $"{d.Minutes}분";
        }
        return $"숨김: {start:yyyy-MM-dd HH:mm} ~ {end:yyyy-MM-dd HH:mm} ({durationText})";
    }

    internal static string ResolveFormatTemplate(GanttTask task, string template)
    {
        return PlaceholderPattern.Replace(template, match =>
        {
            var name = match.Groups[1].Value;
            // Names match TaskCaptionSource case-insensitively. Unknown names like "{foo}" stay
            // verbatim. Numeric names such as "{3}" also parse as enum values, and undefined ones
            // resolve to an empty string.
            if (Enum.TryParse<TaskCaptionSource>(name, ignoreCase: true, out var source))
                return ResolveCaptionValue(task, source);
            return match.Value;
        });
    }

    internal static string ResolveCaptionValue(GanttTask task, TaskCaptionSource source)
    {
        // Progress has no decimals (42.6 becomes "43"). Duration is in days with one decimal (36 h
        // becomes "1.5d"). Dates use yyyy-MM-dd. Numbers follow the current culture. Any unmatched
        // source yields an empty string, which BuildTooltipLines treats as "skip".
        return source switch
        {
            TaskCaptionSource.Name => task.Name,
            TaskCaptionSource.Status => task.Status,
            TaskCaptionSource.Progress => task.Progress.ToString("F0"),
            TaskCaptionSource.Description => task.Description,
            TaskCaptionSource.Priority => task.Priority.ToString(),
            TaskCaptionSource.StartDate => task.StartDate.ToString("yyyy-MM-dd"),
            TaskCaptionSource.EndDate => task.EndDate.ToString("yyyy-MM-dd"),
            TaskCaptionSource.Duration => task.Duration.TotalDays.ToString("F1") + "d",
            TaskCaptionSource.EffortHours => task.EffortHours.ToString("F1") + "h",
            TaskCaptionSource.Mode => task.Mode.ToString(),
            TaskCaptionSource.WorkingDuration => task.WorkingDuration.TotalHours.ToString("F1") + "h",
            _ => string.Empty,
        };
    }
}
