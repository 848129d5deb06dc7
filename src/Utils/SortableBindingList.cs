using System.ComponentModel;

namespace SyncGantt.Utils;

/// <summary>
/// A BindingList that sorts (IBindingList, several columns through IBindingListView), filters in place
/// with BindingSource-style expressions (<see cref="BindingListFilterEngine"/>) and shows extra
/// (IExtraValues) columns through ITypedList.
/// While filtered, the list holds only the matching items; the full list is kept aside and comes back
/// on <see cref="RemoveFilter"/>.
/// </summary>
public class SortableBindingList<T> : BindingList<T>, IBindingListView, ITypedList
{
    private ListSortDescriptionCollection? _sortDescriptions;
    private string? _filter;
    private List<T>? _unfilteredItems;
    private bool _replacing;
    private IReadOnlyList<string> _extraPropertyNames = Array.Empty<string>();

    public SortableBindingList()
    {
    }

    public SortableBindingList(List<T> items) : base(items)
    {
    }

    /// <summary>Raised before a sort reorders the list.</summary>
    public event EventHandler? SortingStarted;

    /// <summary>Raised after a sort has reordered the list and reset the bindings.</summary>
    public event EventHandler? SortingCompleted;

    /// <summary>Control whose thread the sorting events are raised on; may be null.</summary>
    public Control? UIControl { get; set; }

    /// <summary>True while a sort runs, including the list reset it raises.</summary>
    public bool IsSorting { get; private set; }

    /// <summary>Replaces the whole content with one reset notification, keeping the active filter and sort.</summary>
    public void ReplaceAll(IReadOnlyList<T> items)
    {
        if (_unfilteredItems != null)
        {
            _unfilteredItems = new List<T>(items);
            ReplaceVisible(BindingListFilterEngine.FilterItems(_unfilteredItems, _filter!));
        }
        else
        {
            ReplaceVisible(items);
        }
    }

    /// <summary>
    /// Sets the extra keys shown as columns (ITypedList). Keys that name a declared property are
    /// skipped. Returns true when the set of extra columns changed.
    /// </summary>
    public bool SetExtraPropertyNames(IEnumerable<string> names)
    {
        var declared = TypeDescriptor.GetProperties(typeof(T));
        var next = (names ?? Enumerable.Empty<string>())
            .Where(n => !string.IsNullOrWhiteSpace(n) && declared.Find(n, true) == null)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (next.SequenceEqual(_extraPropertyNames)) return false;
        _extraPropertyNames = next;
        return true;
    }

    #region Sorting

    protected override bool SupportsSortingCore => true;

    protected override bool IsSortedCore => _sortDescriptions != null;

    protected override PropertyDescriptor? SortPropertyCore =>
        _sortDescriptions is { Count: > 0 } ? _sortDescriptions[0]!.PropertyDescriptor : null;

    protected override ListSortDirection SortDirectionCore =>
        _sortDescriptions is { Count: > 0 } ? _sortDescriptions[0]!.SortDirection : ListSortDirection.Ascending;

    protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
    {
        ApplySort(new ListSortDescriptionCollection(new[] { new ListSortDescription(prop, direction) }));
    }

    protected override void RemoveSortCore()
    {
        _sortDescriptions = null;
    }

    public void ApplySort(ListSortDescriptionCollection sorts)
    {
        IsSorting = true;
        try
        {
            RaiseOnUi(SortingStarted);
            _sortDescriptions = sorts;
            SortItems(sorts);
            ResetBindings();
        }
        finally
        {
            IsSorting = false;
        }
        RaiseOnUi(SortingCompleted);
    }

    public ListSortDescriptionCollection SortDescriptions => _sortDescriptions ?? new ListSortDescriptionCollection();

    public bool SupportsAdvancedSorting => true;

    private void SortItems(ListSortDescriptionCollection sorts)
    {
        // A stable sort, so rows that compare equal keep their order.
        var comparer = new MultiPropertyComparer<T>(sorts);
        var sorted = Items.OrderBy(x => x, comparer).ToList();
        Items.Clear();
        foreach (var item in sorted) Items.Add(item);
    }

    private void RaiseOnUi(EventHandler? handler)
    {
        if (handler == null) return;
        var ui = UIControl;
        if (ui is { IsHandleCreated: true, InvokeRequired: true })
            ui.Invoke(handler, this, EventArgs.Empty);
        else
            handler(this, EventArgs.Empty);
    }

    #endregion

    #region Filtering

    public bool SupportsFiltering => true;

    /// <summary>Filter expression, such as "Id = 3 OR Id = 7"; null or blank shows every item.</summary>
    public string? Filter
    {
        get => _filter;
        set
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                RemoveFilter();
                return;
            }
            var all = _unfilteredItems ?? new List<T>(Items);
            _filter = value;
            _unfilteredItems = all;
            ReplaceVisible(BindingListFilterEngine.FilterItems(all, value!));
        }
    }

    /// <summary>Brings back every item (in the active sort order, if any).</summary>
    public void RemoveFilter()
    {
        if (_unfilteredItems == null) return;
        var all = _unfilteredItems;
        _unfilteredItems = null;
        _filter = null;
        ReplaceVisible(all);
    }

    /// <summary>
    /// Replaces the visible items through the base list (so item change notifications stay hooked)
    /// and raises one reset.
    /// </summary>
    private void ReplaceVisible(IEnumerable<T> items)
    {
        bool raise = RaiseListChangedEvents;
        RaiseListChangedEvents = false;
        _replacing = true;
        try
        {
            ClearItems();
            foreach (var item in items.ToList()) InsertItem(Count, item);
            if (_sortDescriptions != null) SortItems(_sortDescriptions);
        }
        finally
        {
            _replacing = false;
            RaiseListChangedEvents = raise;
        }
        ResetBindings();
    }

    // While filtered, edits of the visible list are mirrored into the full list.
    protected override void InsertItem(int index, T item)
    {
        base.InsertItem(index, item);
        if (_unfilteredItems != null && !_replacing) _unfilteredItems.Add(item);
    }

    protected override void RemoveItem(int index)
    {
        if (_unfilteredItems != null && !_replacing) _unfilteredItems.Remove(this[index]);
        base.RemoveItem(index);
    }

    protected override void SetItem(int index, T item)
    {
        if (_unfilteredItems != null && !_replacing)
        {
            int at = _unfilteredItems.IndexOf(this[index]);
            if (at >= 0) _unfilteredItems[at] = item;
        }
        base.SetItem(index, item);
    }

    protected override void ClearItems()
    {
        if (_unfilteredItems != null && !_replacing) _unfilteredItems.Clear();
        base.ClearItems();
    }

    #endregion

    #region ITypedList

    public string GetListName(PropertyDescriptor[]? listAccessors) => typeof(T).Name;

    public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[]? listAccessors)
    {
        if (listAccessors is { Length: > 0 })
            return ListBindingHelper.GetListItemProperties(listAccessors[listAccessors.Length - 1].PropertyType);

        var declared = TypeDescriptor.GetProperties(typeof(T));
        if (_extraPropertyNames.Count == 0) return declared;

        var all = declared.Cast<PropertyDescriptor>().ToList();
        foreach (var name in _extraPropertyNames)
            all.Add(new ExtraValuePropertyDescriptor(name, typeof(T)));
        return new PropertyDescriptorCollection(all.ToArray());
    }

    #endregion
}
