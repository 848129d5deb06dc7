using SyncGantt.Components;
using SyncGantt.Models;

namespace SyncGantt.Controls;

/// <summary>
/// 분할 세트 테두리 강조 대상을 정한다.
/// 1순위는 <see cref="Highlight"/>로 건 명시 키이고, <see cref="ReleaseOverride"/>나 선택 변경으로 풀린다.
/// 명시 키가 없으면 선택한 작업들과 파킹된 선택 작업의 세트를 합쳐 강조한다.
/// <see cref="Clear"/>는 다음 해제까지 강조를 숨긴다.
/// </summary>
internal sealed class SplitSetHighlightCoordinator
{
    private readonly Func<IReadOnlyList<GanttTask>> _taskSource;
    private readonly Func<ISet<int>> _selectedIds;
    private readonly Func<int?> _parkedSelectedId;
    private readonly Func<int, GanttTask?> _findParkedTask;
    private readonly Action _requestRepaint;

    private string? _explicitKey;
    private bool _suppressed;
    private SplitSetIndex? _index;
    private IReadOnlyList<GanttTask>? _members;
    private SplitSetBorderSettings _settings = SplitSetBorderSettings.Default;

    public SplitSetHighlightCoordinator(
        Func<IReadOnlyList<GanttTask>> taskSource,
        Func<ISet<int>> selectedIds,
        Func<int?> parkedSelectedId,
        Func<int, GanttTask?> findParkedTask,
        Action requestRepaint)
    {
        _taskSource = taskSource;
        _selectedIds = selectedIds;
        _parkedSelectedId = parkedSelectedId;
        _findParkedTask = findParkedTask;
        _requestRepaint = requestRepaint;
    }

    public SplitSetBorderSettings Settings => _settings;

    /// <summary>강조할 세트 — 설정이 꺼졌거나 <see cref="Clear"/>로 숨긴 동안은 비어 있다.</summary>
    public IReadOnlyList<GanttTask> ActiveMembers
        => !_settings.Enabled || _suppressed ? None : _members ??= Resolve();

    public void ApplySettings(SplitSetBorderSettings? settings)
    {
        SplitSetBorderSettings next = settings?.Clone() ?? SplitSetBorderSettings.Default;

        // Applying settings while hidden always lifts the Clear suppression, even if the settings
        // are unchanged.
        if (_settings.ValueEquals(next) && !_suppressed) return;
        _settings = next;
        _suppressed = false;
        _members = null;
        _requestRepaint();
    }

    public void OnSelectionChanged()
    {
        // 선택이 바뀌면 명시 강조를 풀고 선택 기준으로 돌아간다.
        ResetOverride();
    }

    /// <summary>1순위 오버라이드를 해제한다 — ActiveMembers가 다시 선택을 따른다.</summary>
    public void ReleaseOverride()
    {
        if (ResetOverride()) _requestRepaint();
    }

    /// <summary>
    /// 파킹된 선택이 바뀌면 오버라이드를 풀고, 강조가 있었거나 파킹된 선택이 있으면 다시 그린다.
    /// </summary>
    public void OnParkedSelectionChanged()
    {
        // 지우기 전에 강조가 있었는지를 잰다.
        bool clearedManualHighlight = _members is { Count: > 0 };

        ResetOverride();

        if (!_settings.Enabled)
        {
            return;
        }

        if (clearedManualHighlight)
        {
            _requestRepaint();
            return;
        }

        bool parkedRoot = _parkedSelectedId() is not null;

        if (parkedRoot)
        {
            _requestRepaint();
        }
    }

    /// <summary>
    /// 작업 목록이 바뀐 신호 — 색인과 멤버 캐시를 버린다. <paramref name="listReset"/>이면 오버라이드도 치운다.
    /// </summary>
    public void InvalidateData(bool listReset = false)
    {
        _index = null;
        _members = null;
        if (listReset) ResetOverride();
    }

    public void Highlight(string splitGroupKey)
    {
        string? key = string.IsNullOrWhiteSpace(splitGroupKey) ? null : splitGroupKey;
        // A blank key counts as no key, which makes Highlight with blank text act like releasing
        // the explicit key and lifting suppression.
        if (_explicitKey == key && !_suppressed) return;
        _explicitKey = key;
        _suppressed = false;
        _members = null;
        if (_settings.Enabled)
        {
            _requestRepaint();
        }
    }

    public void Clear()
    {
        // Repeating Clear while already hidden with no key does nothing and requests no repaint.
        if (_suppressed && _explicitKey == null) return;
        _explicitKey = null;
        _suppressed = true;
        _members = null;

        if (_settings.Enabled)
        {
            _requestRepaint();
        }
    }

    private bool ResetOverride()
    {
        bool changed = _explicitKey != null || _suppressed;
        _explicitKey = null;
        _suppressed = false;
        _members = null;
        return changed;
    }

    private IReadOnlyList<GanttTask> Resolve()
    {
        // The index is built once from the task source and reused until InvalidateData drops it.
        SplitSetIndex index = _index ??= SplitSetIndex.Build(_taskSource());
        if (_explicitKey is { } explicitKey) return index.Members(explicitKey);

        // 명시 키가 없으면 선택한 모든 작업의 세트를 합쳐 건다.
        string? first = null;
        // The first key is held outside the buffer, so the buffer holds only the other distinct
        // keys. The buffer is reused across calls.
        _keyBuffer.Clear();
        foreach (int taskId in _selectedIds())
        {
            AddKey(index.KeyOf(taskId), ref first);
        }

        // 파킹된 선택 작업이 세트 멤버면 그 세트도 더한다.
        int? parked = _parkedSelectedId();
        if (parked is { } parkedId
            && _findParkedTask(parkedId) is { } parkedTask
            && SplitSetIndex.IsMember(parkedTask)) AddKey(parkedTask.SplitGroupKey, ref first);

        // If no selected or parked task belongs to a set, there is nothing to highlight.
        if (first == null) return None;

        // 세트가 하나뿐이면 그대로 돌려준다.
        if (_keyBuffer.Count == 0) return index.Members(first);

        // Members are copied into a new list so that adding the other sets never changes the
        // index's own lists.
        List<GanttTask> merged = new(index.Members(first));
        foreach (string key in _keyBuffer)
        {
            merged.AddRange(index.Members(key));
        }
        return merged;
    }

    private void AddKey(string? key, ref string? firstKey)
    {
        if (key == null) return;
        if (firstKey == null)
        {
            firstKey = key;
        }
        else if (!string.Equals(key, firstKey, StringComparison.Ordinal))
        {
            _keyBuffer.Add(key);
        }
    }

    private readonly HashSet<string> _keyBuffer = new(StringComparer.Ordinal);
    private static readonly IReadOnlyList<GanttTask> None = Array.Empty<GanttTask>();
}
