using SyncGantt.Controls;

namespace SyncGantt.Models;

/// <summary>
/// 보조차트의 시리즈 숨김 상태. 모드마다 resourceCode 키 HashSet 을 따로 둔다
/// (서브리소스 히스토그램, 인적자원 히스토그램, 재고 추세).
/// </summary>
public sealed class AuxChartSeriesVisibility
{
    /// <summary>
    /// Ordinal comparison makes codes case-sensitive, so "A1" and "a1" are separate series.
    /// </summary>
    private readonly HashSet<string> _hiddenSubResourceCodes = new(StringComparer.Ordinal);
    private readonly HashSet<string> _hiddenHumanResourceCodes = new(StringComparer.Ordinal);
    private readonly HashSet<string> _hiddenInventoryItemCodes = new(StringComparer.Ordinal);

    /// <summary>시리즈 숨김 토글을 지원하는 모드인지.</summary>
    public static bool SupportsSeriesToggle(AuxChartMode mode)
        => mode is AuxChartMode.SubResourceHistogram
            or AuxChartMode.HumanResourceHistogram
            or AuxChartMode.InventoryTrend;

    public IReadOnlyCollection<string> HiddenSubResourceCodes => _hiddenSubResourceCodes;

    public IReadOnlyCollection<string> HiddenHumanResourceCodes => _hiddenHumanResourceCodes;

    public IReadOnlyCollection<string> HiddenInventoryItemCodes => _hiddenInventoryItemCodes;

    /// <summary>모드의 숨겨진 resourceCode 집합(토글 대상이 아닌 모드는 빈 집합).</summary>
    public IReadOnlyCollection<string> HiddenCodes(AuxChartMode mode)
        => SetFor(mode) ?? (IReadOnlyCollection<string>)Array.Empty<string>();

    public bool IsHidden(AuxChartMode mode, string code) => SetFor(mode)?.Contains(code) ?? false;

    /// <summary>
    /// 클릭 토글: 숨기면 true, 복귀하면 false, 모드가 토글 대상이 아니면 false.
    /// </summary>
    internal bool Toggle(AuxChartMode mode, string code)
    {
        HashSet<string>? set = SetFor(mode);
        if (set is null)
        {
            return false;
        }
        // Add returning false means the code was already hidden, so the second branch un-hides it.
        if (set.Add(code))
        {
            return true;
        }
        set.Remove(code);
        return false;
    }

    /// <summary>숨김 상태를 지정한다. 집합이 바뀌었으면 true.</summary>
    internal bool SetHidden(AuxChartMode mode, string code, bool hidden)
    {
        HashSet<string>? set = SetFor(mode);
        if (set is null)
        {
            return false;
        }
        // True only when membership actually changed; hiding a code that is already hidden returns
        // false.
        return hidden ? set.Add(code) : set.Remove(code);
    }

    /// <summary>이 모드의 숨김 시리즈를 전부 복귀시키고 복귀한 개수를 반환한다.</summary>
    internal int Clear(AuxChartMode mode)
    {
        HashSet<string>? set = SetFor(mode);
        if (set is null || set.Count == 0)
        {
            return 0;
        }
        int count = set.Count;
        set.Clear();
        return count;
    }

    /// <summary>
    /// 현재 살아 있는 코드 목록에 없는 코드를 숨김 집합에서 제거하고 제거한 개수를 반환한다.
    /// 목록이 비어 있으면 숨김 집합도 모두 비운다.
    /// </summary>
    internal int PruneMissing(AuxChartMode mode, IEnumerable<string> livingCodes)
    {
        HashSet<string>? set = SetFor(mode);
        // A null living list leaves everything untouched, while an empty list removes every hidden
        // code.
        if (set is null || set.Count == 0 || livingCodes is null)
        {
            return 0;
        }
        // The living codes are copied into an Ordinal set so lookups match the hidden set's
        // comparer and each check is O(1).
        HashSet<string> living = new(livingCodes, StringComparer.Ordinal);
        return set.RemoveWhere(code => !living.Contains(code));
    }

    private HashSet<string>? SetFor(AuxChartMode mode)
        => mode switch
        {
            AuxChartMode.SubResourceHistogram => _hiddenSubResourceCodes,
            AuxChartMode.HumanResourceHistogram => _hiddenHumanResourceCodes,
            AuxChartMode.InventoryTrend => _hiddenInventoryItemCodes,
            _ => null,
        };
}
