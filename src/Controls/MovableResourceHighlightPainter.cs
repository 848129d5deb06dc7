using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SyncGantt.Models;

namespace SyncGantt.Controls;

/// <summary>
/// Draws an indicator on the right edge of resource rows while a Movable resource highlight is
/// applied. It is painted after the row and therefore remains above the selection fill and
/// hover overlay.
/// </summary>
internal sealed class MovableResourceHighlightPainter
{
    private static readonly SolidBrush MovableBrush = new(ColorTranslator.FromHtml("#DBEAFE"));
    private static readonly SolidBrush NonMovableBrush = new(ColorTranslator.FromHtml("#FEE2E2"));

    // High-visibility highlight; kept local so the grid theme cannot reduce its salience.
    private const int IndicatorWidth = 6;

    private readonly DataGridView _dataGridView;
    private ISet<int>? _movableResourceIds;
    private bool _tintNonMovable = true;

    public MovableResourceHighlightPainter(DataGridView dataGridView)
    {
        _dataGridView = dataGridView;
        _dataGridView.RowPostPaint += OnRowPostPaint;
    }

    public bool IsActive => _movableResourceIds != null;

    public void Apply(ISet<int>? movableIds, bool tintNonMovable)
    {
        _movableResourceIds = movableIds;
        _tintNonMovable = tintNonMovable;
        // Invalidated even when the set is unchanged, so a change of tint alone still repaints.
        _dataGridView.Invalidate();
    }

    public void Clear()
    {
        if (_movableResourceIds == null)
            return;
        _movableResourceIds = null;
        _dataGridView.Invalidate();
    }

    private void OnRowPostPaint(object? sender, DataGridViewRowPostPaintEventArgs e)
    {
        if (_movableResourceIds == null)
            return;
        // Rows not bound to a Resource, such as a new-row placeholder, get no indicator.
        if (_dataGridView.Rows[e.RowIndex].DataBoundItem is not Resource resource)
            return;

        bool isMovable = _movableResourceIds.Contains(resource.Id);
        // Rows outside the set get no bar when tinting is off, so only movable rows are marked.
        if (!isMovable && !_tintNonMovable)
            return;

        SolidBrush brush = isMovable ? MovableBrush : NonMovableBrush;
        // Placed against the client width rather than the row bounds, so the bar stays at the
        // visible right edge.
        int gridWidth = _dataGridView.ClientRectangle.Width;
        var bar = new Rectangle(gridWidth - IndicatorWidth, e.RowBounds.Top, IndicatorWidth, e.RowBounds.Height);
        e.Graphics.FillRectangle(brush, bar);
    }
}
