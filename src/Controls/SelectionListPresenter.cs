/*
 * Turns Gantt tasks into checkable list rows with precomputed display text and color. BuildRows
 * sorts tasks and creates a row for each one, starting checked. ToRow uses ResolveBarColor,
 * JoinResourceNames and FormatDuration for the row's fixed fields. Only the Checked flag can
 * change after that: ApplyCheckAll writes it, and CheckedIds collects the ids of rows where it is
 * set.
 */
using System.ComponentModel;
using System.Drawing;
using SyncGantt.Models;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

/// <summary>목록 행 하나. 목록 팝업과 골라보기 패널이 공유한다.</summary>
/// <remarks>
/// 체크 상태만 바뀌어도 바인딩된 셀이 다시 그려지도록 <see cref="INotifyPropertyChanged"/>로 알린다.
/// </remarks>
public sealed class SelectionListRow : INotifyPropertyChanged
{
    private bool _checked;

    public SelectionListRow(
        int id,
        bool isChecked,
        Color barColor,
        string name,
        DateTime startDate,
        DateTime endDate,
        string durationText,
        string resourceNames,
        string status,
        double progress)
    {
        Id = id;
        _checked = isChecked;
        BarColor = barColor;
        Name = name;
        StartDate = startDate;
        EndDate = endDate;
        DurationText = durationText;
        ResourceNames = resourceNames;
        Status = status;
        Progress = progress;
    }

    public int Id { get; }

    public bool Checked
    {
        get => _checked;
        set
        {
            // Setting the same value returns early, so bound cells get no redundant change
            // notification.
            if (_checked == value) return;
            _checked = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Checked)));
        }
    }

    public Color BarColor { get; }

    public string Name { get; }

    public DateTime StartDate { get; }

    public DateTime EndDate { get; }

    public string DurationText { get; }

    public string ResourceNames { get; }

    public string Status { get; }

    public double Progress { get; }

    public event PropertyChangedEventHandler? PropertyChanged;
}

/// <summary>
/// 목록 팝업과 골라보기 패널이 쓰는 행 프레젠터.
/// 이유: 표시 글자·색·행 생성이 두 화면에서 달라지지 않도록 여기로 모은다.
/// </summary>
public static class SelectionListPresenter
{
    /// <summary>
    /// This overload passes no resource lookup, so names come only from each allocation's own
    /// Resource.
    /// </summary>
    public static SelectionListRow ToRow(GanttTask task)
        => ToRow(task, true);

    public static SelectionListRow ToRow(
        GanttTask task,
        bool isChecked,
        IReadOnlyDictionary<int, Resource>? resourcesById = null)
    {
        ArgumentNullException.ThrowIfNull(task);

        return new SelectionListRow(
            task.Id,
            isChecked,
            ResolveBarColor(task),
            task.Name,
            task.StartDate,
            task.EndDate,
            FormatDuration(task.Duration),
            JoinResourceNames(task, resourcesById),
            task.Status,
            task.Progress);
    }

    public static List<SelectionListRow> BuildRows(
        IEnumerable<GanttTask> selected,
        IReadOnlyDictionary<int, Resource>? resourcesById = null)
    {
        ArgumentNullException.ThrowIfNull(selected);

        // Tasks with the same start date are ordered by Id, so the row order stays the same
        // between builds.
        return selected
            .OrderBy(t => t.StartDate)
            .ThenBy(t => t.Id)
            .Select(t => ToRow(t, true, resourcesById))
            .ToList();
    }

    public static HashSet<int> CheckedIds(IEnumerable<SelectionListRow> rows)
    {
        ArgumentNullException.ThrowIfNull(rows);

        // Rows that share an Id collapse into one entry in the set.
        return rows.Where(r => r.Checked).Select(r => r.Id).ToHashSet();
    }

    public static void ApplyCheckAll(IReadOnlyList<SelectionListRow> rows, bool isChecked)
    {
        ArgumentNullException.ThrowIfNull(rows);

        foreach (SelectionListRow row in rows) row.Checked = isChecked;
    }

    public static Color ResolveBarColor(GanttTask task)
    {
        // A task's own bar color wins. Without one, the color is the Accent of the Light preset
        // for the task's derived state.
        if (task.BarColor is not null) return task.BarColor.Value.ToSystemColor();

        TaskBarState state = TaskBarStatePresets.DeriveState(task);
        return TaskBarStatePresets.Light[state].Accent.ToSystemColor();
    }

    /// <remarks>
    /// <paramref name="resourcesById"/>에 배정 자원 ID가 있으면 그 자원 이름을, 없으면 배정에 담긴 자원 이름을 쓴다.
    /// </remarks>
    public static string JoinResourceNames(
        GanttTask task,
        IReadOnlyDictionary<int, Resource>? resourcesById = null)
    {
        // A matching entry in resourcesById replaces the allocation's Resource. Null, empty or
        // blank names are dropped, and the rest are trimmed before the ordinal, case-sensitive
        // dedupe. So "Kim " and "Kim" merge, but "kim" stays separate.
        IEnumerable<string> names = task.ResourceAllocations
            .Select(a =>
                (resourcesById is not null && resourcesById.TryGetValue(a.ResourceId, out Resource? current)
                    ? current
                    : a.Resource)?.Name)
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Select(n => n!.Trim())
            .Distinct(StringComparer.Ordinal);

        return string.Join(", ", names);
    }

    /// <remarks>
    /// 총 일수는 내림하고, 남은 시간은 반올림한다.
    /// </remarks>
    public static string FormatDuration(TimeSpan duration)
    {
        // Zero and negative durations both show as "0시간".
        if (duration <= TimeSpan.Zero)
        {
            return "0시간";
        }

        int totalDays = (int)duration.TotalDays;
        // Math.Round on a double rounds midpoints to even, so 2.5 leftover hours become 2. As an
        // example, 1 day 23.6 hours gives totalDays 1 and hours round(23.6) = 24, which the next
        // step turns into "2일".
        int hours = (int)Math.Round(duration.TotalHours - totalDays * 24.0);

        // 남은 시간이 반올림으로 24가 되면 하루로 올린다.
        if (hours >= 24)
        {
            totalDays++;
            hours = 0;
        }

        if (totalDays <= 0)
        {
            // Durations under a day never show as zero hours. For example, 20 minutes rounds to 0
            // hours but displays as "1시간".
            return $"{Math.Max(1, hours)}시간";
        }

        return hours <= 0
            ? $"{totalDays}일"
            : $"{totalDays}일 {hours}시간";
    }
}
