using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace SyncGantt.Controls;

/// <summary>
/// The two WinForms DPI members (.NET Framework 4.7) that Mono's WinForms lacks. Under Mono, which has no
/// per-monitor DPI, logical units are device units and the DPI never changes; elsewhere the real members run.
/// Each call to a missing member stays in its own method, so Mono never compiles it.
/// </summary>
internal static class MonoWinForms
{
    internal static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

    public static int LogicalToDeviceUnits(Control control, int value) => IsMono ? value : DeviceUnits(control, value);

    public static void OnDpiChangedAfterParent(Control control, EventHandler handler)
    {
        if (!IsMono) HookDpiChanged(control, handler);
    }

    /// <summary>
    /// Sets the grid's first displayed row. Mono's DataGridView only keeps the value; its rows follow the hidden
    /// vertical bar when it handles a resize, which a <see cref="MonoDataGridView"/> asks for.
    /// </summary>
    public static void SetFirstDisplayedScrollingRowIndex(DataGridView grid, int rowIndex)
    {
        grid.FirstDisplayedScrollingRowIndex = rowIndex;
        if (IsMono && grid is MonoDataGridView rows) rows.ScrollRowsTo(rowIndex);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static int DeviceUnits(Control control, int value) => control.LogicalToDeviceUnits(value);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void HookDpiChanged(Control control, EventHandler handler)
    {
        control.DpiChangedAfterParent -= handler;
        control.DpiChangedAfterParent += handler;
    }
}

/// <summary>
/// The grid's DataGridView, which mends under Mono its row scrolling and Ctrl+click; elsewhere it is a plain
/// DataGridView. Rows scroll through the vertical bar: it takes the offset of the row's top, and the grid scrolls
/// its rows to the bar's value as it does on a resize.
/// </summary>
internal sealed class MonoDataGridView : DataGridView
{
    private int _rowsOffset;
    private bool _inWheel;
    private bool _holdSelectionChanged;

    internal void ScrollRowsTo(int rowIndex)
    {
        var offset = 0;
        for (var i = 0; i < rowIndex; i++)
            if (Rows[i].Visible) offset += Rows[i].Height;
        VerticalScrollBar.Maximum = Math.Max(VerticalScrollBar.Maximum, offset);
        VerticalScrollBar.Value = _rowsOffset = offset;
        OnResize(EventArgs.Empty);
    }

    /// <summary>Mono's wheel moves the bar a few pixels after the MouseWheel handlers chose the row.</summary>
    protected override void OnMouseWheel(MouseEventArgs e)
    {
        _inWheel = true;
        base.OnMouseWheel(e);
        _inWheel = false;
        if (MonoWinForms.IsMono) ScrollRowsTo(FirstDisplayedScrollingRowIndex);
    }

    /// <summary>
    /// Mono also scrolls the rows on its own (to a new current cell), keeps FirstDisplayedScrollingRowIndex and
    /// reports a horizontal scroll: the top row is read back and the scroll reported as vertical.
    /// </summary>
    protected override void OnScroll(ScrollEventArgs e)
    {
        if (MonoWinForms.IsMono && !_inWheel && VerticalScrollingOffset != _rowsOffset)
        {
            _rowsOffset = VerticalScrollingOffset;
            FirstDisplayedScrollingRowIndex = HitTest(1, ColumnHeadersHeight + 1).RowIndex;
            e = new ScrollEventArgs(e.Type, e.OldValue, e.NewValue, ScrollOrientation.VerticalScroll);
        }
        base.OnScroll(e);
    }

    /// <summary>
    /// Mono's mouse-down on a bound grid moves the list position, which selects the clicked row alone, and Ctrl
    /// then toggles it off: with Ctrl held the rows selected before are kept, the clicked row toggled, and the
    /// selection change raised once.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
        var row = HitTest(e.X, e.Y).RowIndex;
        if (!MonoWinForms.IsMono || ModifierKeys != Keys.Control || row < 0)
        {
            base.OnMouseDown(e);
            return;
        }
        var kept = SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).ToList();
        _holdSelectionChanged = true;
        base.OnMouseDown(e);
        foreach (var i in kept) Rows[i].Selected = true;
        Rows[row].Selected = !kept.Contains(row);
        _holdSelectionChanged = false;
        base.OnSelectionChanged(EventArgs.Empty);
    }

    protected override void OnSelectionChanged(EventArgs e)
    {
        if (!_holdSelectionChanged) base.OnSelectionChanged(e);
    }
}
