using System.ComponentModel;
using System.Windows.Forms;

namespace SyncGantt.Components.DataGridViewAutoFilter;

/// <summary>
/// A binding source that follows filter clears made on its underlying list: when the list
/// resets after its own filter was dropped, this source drops its Filter string as well.
/// </summary>
internal sealed class ListFilterFollowingBindingSource : BindingSource
{
    /// <summary>
    /// Wipes this source's filter when the underlying list reports a reset while it no
    /// longer carries a filter of its own, so the view reflects the cleared state.
    /// </summary>
    protected override void OnListChanged(ListChangedEventArgs e)
    {
        // Only resets count; item-level changes never clear this source's filter.
        if (e.ListChangedType == ListChangedType.Reset && ListDroppedFilter())
        {
            // Cleared before the base raises ListChanged, so handlers already see Filter empty.
            Filter = null;
        }

        base.OnListChanged(e);
    }

    private bool ListDroppedFilter()
    {
        // An empty Filter returns false, so a reset raised by clearing Filter does not run the
        // clear again.
        if (string.IsNullOrEmpty(Filter))
        {
            return false;
        }

        // A list without IBindingListView filtering support never counts as having dropped a
        // filter.
        return List is IBindingListView view
            && view.SupportsFiltering
            && view.Filter is null;
    }
}
