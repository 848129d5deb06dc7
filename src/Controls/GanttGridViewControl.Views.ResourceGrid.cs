using System.ComponentModel;
using System.Linq;
using SyncGantt.Models;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

public partial class GanttGridViewControl
{
    #region ResourceGridMode

    // 리소스 필터 적용 메서드
    public void ApplyResourceFilter(List<int> resourceIds)
    {
        if (dataGridView1.DataSource is BindingSource bindingSource)
        {
            // CurrentCell is cleared because the grid will not hide the current row.
            dataGridView1.CurrentCell = null;
            // Null or empty ids mean no filter: every row becomes visible.
            var filterSet = (resourceIds is { Count: > 0 }) ? new HashSet<int>(resourceIds) : null;
            SetRowVisibilityFilter(filterSet);
            var visibleIds = ApplyRowVisibility(filterSet);
            _resourceFilterResultHandler?.Invoke(visibleIds);
            if (IsResourceMode) GanttChart?.OnResourceGridRowsRebuilt();
        }
        FiltersChanged?.Invoke(this, EventArgs.Empty);
    }

    private List<int> ApplyRowVisibility(HashSet<int>? filterSet)
    {
        dataGridView1.CurrentCell = null;
        var visibleIds = new List<int>();
        foreach (DataGridViewRow row in dataGridView1.Rows)
        {
            if (row.DataBoundItem is Resource resource)
            {
                var visible = filterSet == null || filterSet.Contains(resource.Id);
                // The current row cannot be hidden without an exception, so it keeps its state; it
                // still counts in the returned ids.
                if (row.Index != dataGridView1.CurrentRow?.Index)
                    row.Visible = visible;
                if (visible) visibleIds.Add(resource.Id);
            }
        }
        return visibleIds;
    }

    private void ReapplyRowVisibilityFilter()
    {
        var filter = _visibleResourceIdFilter;
        // Empty or null filter means nothing to reapply.
        if (filter == null || filter.Count <= 0) return;
        ApplyRowVisibility(filter);
        GanttChart?.OnResourceGridRowsRebuilt();
    }

    /// <summary>
    /// 리소스 필터 제거
    /// </summary>
    public void RemoveResourceFilter()
    {
        SetRowVisibilityFilter(null);
        foreach (DataGridViewRow row in dataGridView1.Rows)
            row.Visible = true;

        _resourceFilterResultHandler?.Invoke(GetActiveResourceIds());
        FiltersChanged?.Invoke(this, EventArgs.Empty);
    }

    private void SetRowVisibilityFilter(HashSet<int>? filter)
    {
        _visibleResourceIdFilter = filter;
        _visibleResourceCountCache = null; // 필터 변경 → 표시 행수 캐시 무효화
    }

    /// <summary>
    /// 리소스 필터가 활성화되어 있는지 확인
    /// </summary>
    public bool HasResourceFilter
    {
        get
        {
            if (dataGridView1.DataSource is BindingSource bindingSource)
            {
                // The list's own filter is read too: under Mono the source stores Filter only after
                // the list has raised its reset, so the reset's handlers would see no filter.
                return !string.IsNullOrEmpty(bindingSource.Filter)
                    || !string.IsNullOrEmpty((bindingSource.List as IBindingListView)?.Filter)
                    || (IsResourceMode && (_visibleResourceIdFilter?.Count ?? 0) > 0);
            }
            return false;
        }
    }

    /// <summary>
    /// 리소스 필터(바인딩 Filter 또는 행 가시성) 활성 여부.
    /// </summary>
    internal bool HasAnyResourceFilter => HasResourceFilter;

    /// <summary>
    /// 현재 활성화된 리소스 필터 ID들 가져오기
    /// </summary>
    public List<int> GetActiveResourceFilter()
    {
        // The ids of the rows the filters leave, or none while no filter is set.
        List<int> resourceIds = HasResourceFilter ? GetActiveResourceIds() : new();

        return resourceIds;
    }

    /// <summary>
    /// 리소스 필터 상태 정보
    /// </summary>
    public string GetResourceFilterStatus()
    {
        if (!HasResourceFilter)
        {
            return "리소스 필터 없음";
        }

        return $"리소스 필터 활성";
    }

    // ===== 추가 확장 메서드들 =====

    /// <summary>
    /// 현재 표시중인 데이터 소스 반환 (Resource/GanttTask 리스트)
    /// </summary>
    public object? GetDataSource()
    {
        if (dataGridView1.DataSource is BindingSource bindingSource)
        {
            return bindingSource.DataSource;
        }
        return dataGridView1.DataSource;
    }

    /// <summary>
    /// 현재 표시중인 행 수 반환 (Resource 또는 GanttTask 리스트)
    /// </summary>
    public int GetDisplayRowCount()
    {
        var dataSource = GetDataSource();
        return dataSource switch
        {
            SortableBindingList<Resource> resources => CountVisibleResources(resources),
            SortableBindingList<GanttTask> tasks => tasks.Count,
            _ => -1
        };
    }

    /// <summary>
    /// 행 가시성 필터로 표시 중인 리소스 수 — 리스트 크기가 같으면 캐시된 값을 쓴다.
    /// </summary>
    private int CountVisibleResources(SortableBindingList<Resource> resources)
    {
        var filter = _visibleResourceIdFilter;
        if (filter is not { Count: > 0 }) return resources.Count;

        // Cache is keyed only on the list count; it is also cleared by list changes and filter
        // changes.
        if (_visibleResourceCountCache is { } cache && cache.Source == resources.Count)
            return cache.Count;

        var visible = 0;
        foreach (var resource in resources)
            if (filter.Contains(resource.Id)) visible++;
        _visibleResourceCountCache = (resources.Count, visible);
        return visible;
    }

    /// <summary>
    /// 리소스 모드 여부
    /// </summary>
    internal bool IsResourceMode => _resourceDataSource != null;

    /// <summary>호스트가 리소스 컬럼을 채운 리소스 모드인가.</summary>
    internal bool HasHostResourceGridColumns => IsResourceMode && _resourceGridColumns != null;

    /// <summary>리소스 모드 데이터 소스(null = 작업 그리드).</summary>
    internal SortableBindingList<Resource>? CurrentResourceList => _resourceDataSource;

    /// <summary>
    /// 원본 순서를 유지하며 표시 ID 집합에 든 리소스만 고른다 — 집합이 비었으면 원본 전체.
    /// </summary>
    internal static List<Resource> ComposeOrderedVisibleResources(
        IReadOnlyList<Resource> ordered, ISet<int>? visibleIds)
    {
        // An empty set means show all, and a copy is returned so callers cannot change the source.
        if (visibleIds == null || visibleIds.Count == 0) return new List<Resource>(ordered);
        var result = new List<Resource>(ordered.Count);
        foreach (var resource in ordered)
            if (visibleIds.Contains(resource.Id)) result.Add(resource);
        return result;
    }

    /// <summary>
    /// 적용된 필터를 반영한 화면 순서 그대로의 리소스 목록. 필터가 없으면 원본 전체.
    /// </summary>
    public List<Resource> GetOrderedResources()
    {
        var source = CurrentResourceList;
        if (source == null) return new List<Resource>();
        return ComposeOrderedVisibleResources(source, _visibleResourceIdFilter);
    }
    #endregion
}
