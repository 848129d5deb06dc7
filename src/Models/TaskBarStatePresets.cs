/*
 * Gives each task-bar state light-theme body, accent and text colors, a caption prefix and a
 * display name. DeriveState picks a state from a task's progress, then its status text, then its
 * priority. Every state it returns has an entry in Light.
 */
using SkiaSharp;

namespace SyncGantt.Models;

public readonly record struct TaskBarStateStyle(
    SKColor Body,
    SKColor Accent,
    SKColor Text);

public static class TaskBarStatePresets
{
    /// <summary>
    /// Hover, Selected, Dragging and Resizing reuse this style, so those states look the same as
    /// Default.
    /// </summary>
    private static readonly TaskBarStateStyle DefaultStyle = FromHex("#EEF3FF", "#3D6BFF", "#1F43BE");

    public static readonly Dictionary<TaskBarState, TaskBarStateStyle> Light = new()
    {
        [TaskBarState.Default] = DefaultStyle,
        [TaskBarState.Hover] = DefaultStyle,
        [TaskBarState.Selected] = DefaultStyle,
        [TaskBarState.Dragging] = DefaultStyle,
        [TaskBarState.Resizing] = DefaultStyle,
        [TaskBarState.Completed] = FromHex("#EAFBF3", "#17A673", "#0F5C41"),
        [TaskBarState.Delayed] = FromHex("#FDF5E4", "#C48412", "#6A4706"),
        [TaskBarState.Violation] = FromHex("#FDECEC", "#C84342", "#7A2828"),
        [TaskBarState.Critical] = FromHex("#F3EDFF", "#7C3AED", "#4C1D95")
    };

    private static TaskBarStateStyle FromHex(string bodyHex, string accentHex, string textHex) =>
        new(SKColor.Parse(bodyHex), SKColor.Parse(accentHex), SKColor.Parse(textHex));

    /// <summary>
    /// States without a symbol get an empty prefix, and each symbol ends in a space so it can be
    /// joined straight onto text.
    /// </summary>
    public static string GetStatePrefix(TaskBarState state) => state switch
    {
        TaskBarState.Completed => "✓ ",
        TaskBarState.Delayed => "! ",
        TaskBarState.Violation => "⚠ ",
        TaskBarState.Critical => "◆ ",
        _ => string.Empty
    };

    /// <summary>
    /// Any state not listed, such as Hover or Selected, falls back to the default name.
    /// </summary>
    public static string GetStateDisplayName(TaskBarState state) => state switch
    {
        TaskBarState.Completed => "완료",
        TaskBarState.Delayed => "지연",
        TaskBarState.Violation => "위반",
        TaskBarState.Critical => "크리티컬",
        _ => "기본"
    };

    public static TaskBarState DeriveState(GanttTask task)
    {
        // Progress comes first, so a task at 100 whose status says delayed still shows as
        // Completed.
        if (task.Progress >= 100.0) return TaskBarState.Completed;

        if (!string.IsNullOrEmpty(task.Status))
        {
            switch (task.Status)
            {
                // Matching ignores case only, so extra spaces or other wording fall through to the
                // priority check.
                case var s when string.Equals(s, "완료", StringComparison.OrdinalIgnoreCase) ||
                                 string.Equals(s, "합격", StringComparison.OrdinalIgnoreCase) ||
                                 string.Equals(s, "Completed", StringComparison.OrdinalIgnoreCase):
                    return TaskBarState.Completed;
                case var s when string.Equals(s, "지연", StringComparison.OrdinalIgnoreCase) ||
                                 string.Equals(s, "Delayed", StringComparison.OrdinalIgnoreCase):
                    return TaskBarState.Delayed;
                case var s when string.Equals(s, "불합격", StringComparison.OrdinalIgnoreCase) ||
                                 string.Equals(s, "Violation", StringComparison.OrdinalIgnoreCase):
                    return TaskBarState.Violation;
                case var s when string.Equals(s, "크리티컬", StringComparison.OrdinalIgnoreCase) ||
                                 string.Equals(s, "Critical", StringComparison.OrdinalIgnoreCase):
                    return TaskBarState.Critical;
            }
        }

        // If no status matched, a task with priority 3 or more that is under half done is
        // Critical. For example, priority 3 at 40 gives Critical, while at 50 it gives Default.
        if (task.Priority >= 3 && task.Progress < 50.0) return TaskBarState.Critical;

        return TaskBarState.Default;
    }
}
