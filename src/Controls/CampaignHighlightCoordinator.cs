using SkiaSharp;
using SyncGantt.Components;
using SyncGantt.Models;

namespace SyncGantt.Controls;

/// <summary>
/// 차트의 캠페인 하이라이트 상태(설정·명시 선택·데이터 사본·파생 밴드·캠페인→색인 팔레트)를 소유한다.
/// 차트 그리기는 ActiveBands/ColorFor로 소비한다.
///
/// 파생 계산(밴드 계산·팔레트 색인 부여)은 데이터 버전이 바뀌고 작업 서명까지 달라졌을 때만 다시 돈다.
/// 데이터 사본은 InvalidateData 통보로 낡힌다 — 자동 변경 감지는 두지 않는다.
/// </summary>
internal sealed class CampaignHighlightCoordinator
{
    private readonly Func<IEnumerable<GanttTask>> _tasksProvider;
    private readonly Func<ISet<int>> _selectionProvider;
    private readonly Action _requestRepaint;

    private CampaignHighlightSettings _settings = CampaignHighlightSettings.Default;

    // 명시 선택(Highlight 명령으로 켜진 경우)
    private bool _explicitActive;
    private string? _explicitCampaignId;

    // 데이터 사본/파생 — 버전이 낡았을 때만 다시 만든다
    private int _dataVersion;
    /// <summary>
    /// -1 never equals a version counted from 0, so the first read always builds the snapshot.
    /// </summary>
    private int _snapshotVersion = -1;

    private long? _snapshotSignature; // CampaignBandCalculator.ComputeSignature 결과 — 같으면 사본·파생을 다시 만들지 않는다
    private Dictionary<int, CampaignBand>? _bands;
    private readonly List<GanttTask> _snapshot = new List<GanttTask>();
    private readonly Dictionary<int, GanttTask> _tasksById = new Dictionary<int, GanttTask>();

    // 캠페인 → 팔레트 색인 — 사본이 바뀔 때 새 캠페인만 추가한다
    private readonly Dictionary<string, int> _paletteIndex = new Dictionary<string, int>(StringComparer.Ordinal);
    private readonly List<string> _paletteScratch = new List<string>();

    // 강조 캠페인 집합 — 선택·명시 선택·데이터가 바뀔 때만 다시 만든다
    private bool _highlightDirty = true;
    private readonly HashSet<string> _highlighted = new HashSet<string>(StringComparer.Ordinal);
    private readonly HashSet<string> _highlightScratch = new HashSet<string>(StringComparer.Ordinal);

    public CampaignHighlightCoordinator(
        Func<IEnumerable<GanttTask>> tasksProvider,
        Func<ISet<int>> selectionProvider,
        Action requestRepaint)
    {
        _tasksProvider = tasksProvider;
        _selectionProvider = selectionProvider;
        _requestRepaint = requestRepaint;
        // ColorResolver is assigned once here; consumers can compare it by reference across
        // frames.
        ColorResolver = ColorFor; // 참조가 안정적인 resolver — 호출부마다 새 위임체가 할당되지 않게 한다
    }

    public CampaignHighlightSettings Settings => _settings;

    /// <summary>하이라이트 밴드 그리기에 넘기는 캠페인 색 해석기.</summary>
    public Func<string, SKColor> ColorResolver { get; }

    /// <summary>CampaignHighlight 설정을 적용하고 다시 그린다.</summary>
    public void ApplySettings(CampaignHighlightSettings settings)
    {
        _settings = settings?.Clone() ?? CampaignHighlightSettings.Default;
        _requestRepaint();
    }

    /// <summary>
    /// 차트 선택이 바뀌면 명시 선택을 풀고 강조 집합을 낡힌다. 명시 선택이 켜져 있었고 하이라이트가
    /// 켜진 상태에서만 다시 그린다.
    /// </summary>
    public void OnSelectionChanged()
    {
        bool wasExplicit = _explicitActive;
        _explicitActive = false;
        _explicitCampaignId = null;
        _highlightDirty = true;
        // A non-explicit highlight depends on the selection, which the caller repaints anyway;
        // only dropping an explicit pin needs a repaint here.
        if (wasExplicit && _settings.Enabled)
            _requestRepaint();
    }

    /// <summary>지정한 캠페인 한 개로 명시 선택을 고정하고 다시 그린다 — 해제는 선택 변경으로 한다.</summary>
    public void Highlight(string? campaignId)
    {
        _explicitActive = true;
        // Blank ids pin an empty highlight, which is how Clear suppresses selection-driven
        // highlighting until the next selection change.
        _explicitCampaignId = string.IsNullOrWhiteSpace(campaignId) ? null : campaignId;
        _highlightDirty = true;
        if (_settings.Enabled)
            _requestRepaint();
    }

    public void Clear()
    {
        Highlight(null);
    }

    /// <summary>
    /// 소비자 데이터가 바뀐 뒤 부른다 — 다음 조회에서 데이터 사본·파생(밴드·색인 팔레트)을 다시 확인한다.
    /// </summary>
    public void InvalidateData()
    {
        // Only the version is bumped. The signature check later may still skip a rebuild when the
        // tasks did not really change.
        _dataVersion++;
    }

    /// <summary>하이라이트된 캠페인 ID 집합.</summary>
    internal IReadOnlyCollection<string> HighlightedCampaignIds
    {
        get
        {
            EnsureHighlighted(EnsureSnapshot());
            return _highlighted;
        }
    }

    /// <summary>
    /// 현재 화면에 그릴 하이라이트 밴드(행 키별). 하이라이트가 꺼져 있거나 강조 캠페인·밴드가 없으면 null.
    /// </summary>
    public IReadOnlyDictionary<int, CampaignBand>? ActiveBands
    {
        get
        {
            if (!_settings.Enabled)
                return null;
            bool snapshotRefreshed = EnsureSnapshot();
            bool highlightRefreshed = EnsureHighlighted(snapshotRefreshed);
            if (_highlighted.Count == 0)
                return null;
            // Bands are recomputed when the snapshot or the highlight set changed, and otherwise
            // reused.
            if (_bands is null || snapshotRefreshed || highlightRefreshed)
                _bands = CampaignBandCalculator.Compute(_snapshot, _highlighted);
            return _bands.Count > 0 ? _bands : null;
        }
    }

    /// <summary>캠페인의 하이라이트 색 — 단색 모드면 설정 색, 아니면 캠페인의 팔레트 색인 색.</summary>
    public SKColor ColorFor(string campaignId)
    {
        if (_settings.ColorMode == CampaignBandColorMode.Solid)
            return _settings.SolidColor;

        EnsureSnapshot();
        if (!_paletteIndex.TryGetValue(campaignId, out int paletteIndex))
            return _settings.SolidColor; // 방어적 — 사본에 없는 캠페인

        return CampaignBandPalette.ColorAt(paletteIndex);
    }

    /// <summary>
    /// 데이터 버전이 낡았을 때만 작업 서명을 계산하고, 서명이 달라졌으면 사본과 팔레트를 다시 만든다.
    /// 사본을 실제로 다시 만들었는지를 돌려준다.
    /// </summary>
    private bool EnsureSnapshot()
    {
        if (_snapshotVersion == _dataVersion)
            return false;

        // The version is marked current before the signature check, so an unchanged signature is
        // not recomputed until the next InvalidateData.
        _snapshotVersion = _dataVersion;
        // The provider's sequence is enumerated twice, once for the signature and once for the
        // copy, so it must yield the same tasks both times.
        IEnumerable<GanttTask> tasks = _tasksProvider();

        long signature = CampaignBandCalculator.ComputeSignature(tasks);
        if (signature == _snapshotSignature)
            return false;

        _snapshotSignature = signature;
        _bands = null;
        _highlightDirty = true;

        _snapshot.Clear();
        _tasksById.Clear();
        foreach (GanttTask task in tasks)
        {
            _snapshot.Add(task);
            _tasksById[task.Id] = task;
        }

        RegisterPaletteEntries();
        return true;
    }

    /// <summary>
    /// 현재 모드(명시 선택 우선 / 없으면 차트 선택)에서 강조 캠페인 집합을 다시 만든다. 강조 집합이 낡았거나,
    /// 명시 선택이 아닐 때 데이터가 바뀐 경우에만 돈다. 집합이 실제로 바뀌었으면 true.
    /// </summary>
    private bool EnsureHighlighted(bool dataChanged)
    {
        // An explicit pin ignores data changes. A selection-driven set is rebuilt when the data
        // changed, since the campaign of a selected task may have changed.
        if (!_highlightDirty && (!dataChanged || _explicitActive))
            return false;
        _highlightDirty = false;

        _highlightScratch.Clear();
        if (_explicitActive)
        {
            if (!string.IsNullOrWhiteSpace(_explicitCampaignId))
                _highlightScratch.Add(_explicitCampaignId!);
        }
        else
        {
            ISet<int> selected = _selectionProvider();
            if (selected.Count > 0)
                CampaignBandCalculator.CollectCampaignIds(_tasksById, selected, _highlightScratch);
        }

        if (_highlightScratch.SetEquals(_highlighted))
            return false;
        _highlighted.Clear();
        _highlighted.UnionWith(_highlightScratch);
        return true;
    }

    /// <summary>
    /// 사본에 새로 나타난 캠페인에 팔레트 색인을 부여한다. 새 캠페인들은 ID 순(Ordinal)으로 정렬해 번호를 매기고,
    /// 이미 색인을 가진 캠페인은 그대로 둔다.
    /// </summary>
    private void RegisterPaletteEntries()
    {
        _paletteScratch.Clear();
        foreach (GanttTask task in _snapshot)
        {
            if (task.IsSummary || !CampaignBandCalculator.HasCampaign(task))
                continue;
            string campaignId = task.CampaignId;
            if (_paletteIndex.ContainsKey(campaignId) || _paletteScratch.Contains(campaignId))
                continue;
            _paletteScratch.Add(campaignId);
        }

        if (_paletteScratch.Count == 0)
            return;

        // New campaigns are sorted so that a batch of ids gets the same indices regardless of task
        // order. Existing indices never move, so colours stay stable.
        _paletteScratch.Sort(StringComparer.Ordinal);
        foreach (string id in _paletteScratch)
            _paletteIndex[id] = _paletteIndex.Count;
    }
}
