/*
 * Turns the movable-resource highlight on and off; it works only in resource mode and delegates
 * painting and state to _highlightPainter.
 */
using SyncGantt.Services.CellColoringSystem;

namespace SyncGantt.Controls;

public partial class GanttGridViewControl
{
    public void ApplyMovableResourceHighlight(ISet<int> movableIds, bool tintNonMovable = true)
    {
        if (_resourceDataSource == null) return; // 리소스 모드 아님 → 무시
        // With tintNonMovable false, only the movable rows are marked.
        _highlightPainter.Apply(movableIds, tintNonMovable);
    }

    public void ClearMovableResourceHighlight() => _highlightPainter.Clear();

    internal bool IsMovableResourceHighlightActive => _highlightPainter.IsActive;
}
