/*
 * Answers whether a task bar or resource rows are visible in the chart body, and scrolls to bring
 * them into view. All chart state comes through the constructor's delegates and the renderer and
 * is read at each call, so results follow the latest layout and mode. Horizontal checks go through
 * TaskBarSpanMath with the renderer's synced scale. Vertical checks use painted row layouts in
 * resource mode and a fixed row height in tree mode. The scrolling itself is done by the
 * scrollToRow and scrollToDate callbacks.
 */
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Controls;

/// <summary>
/// 可視域の幾何判定と再配置を担う小さな協調クラス。
///
/// ## 座標系
///  - **横**: renderer のスケール基準(<c>ViewStart</c>..<c>ViewEnd</c>, 1 単位=
///    <c>EffectivePixelsPerUnit</c> px)。横方向の判定の clip rect は本体エリア全幅に取る。
///  - **縦**: リソースモードは描画済みの行レイアウト(なければ 1 行 1 レーン)、ツリーモードは
///    レーン分割を持たない 1 タスク 1 行の <c>row × rowHeight</c> 算出式。
/// </summary>
internal sealed class ViewportVisibilityCoordinator
{
    private readonly GanttChartRenderer _renderer;
    /// <summary>
    /// These delegates are invoked on each query rather than copied into values, so a caller's mode
    /// switch or re-layout shows up without rebuilding this object.
    /// </summary>
    private readonly System.Func<int> _logicalCanvasWidth;
    private readonly System.Func<int> _logicalCanvasHeight;
    private readonly System.Func<bool> _isTaskTreeMode;
    private readonly System.Func<List<GanttTask>> _treeDisplayTasks;
    private readonly System.Func<List<Resource>> _orderedResources;
    private readonly System.Func<List<RowLayoutInfo>> _paintedRowLayouts;
    private readonly System.Func<List<Resource>, Dictionary<int, List<GanttTask>>> _resourceTaskMap;
    private readonly System.Func<int, GanttTask?> _findTask;
    private readonly System.Func<bool> _isPainting;
    private readonly System.Action<int> _scrollToRow;
    private readonly System.Action<System.DateTime> _scrollToDate;

    public ViewportVisibilityCoordinator(
        GanttChartRenderer renderer,
        System.Func<int> logicalCanvasWidth,
        System.Func<int> logicalCanvasHeight,
        System.Func<bool> isTaskTreeMode,
        System.Func<List<GanttTask>> treeDisplayTasks,
        System.Func<List<Resource>> orderedResources,
        System.Func<List<RowLayoutInfo>> paintedRowLayouts,
        System.Func<List<Resource>, Dictionary<int, List<GanttTask>>> resourceTaskMap,
        System.Func<int, GanttTask?> findTask,
        System.Func<bool> isPainting,
        System.Action<int> scrollToRow,
        System.Action<System.DateTime> scrollToDate)
    {
        _renderer = renderer;
        _logicalCanvasWidth = logicalCanvasWidth;
        _logicalCanvasHeight = logicalCanvasHeight;
        _isTaskTreeMode = isTaskTreeMode;
        _treeDisplayTasks = treeDisplayTasks;
        _orderedResources = orderedResources;
        _paintedRowLayouts = paintedRowLayouts;
        _resourceTaskMap = resourceTaskMap;
        _findTask = findTask;
        _isPainting = isPainting;
        _scrollToRow = scrollToRow;
        _scrollToDate = scrollToDate;
    }

    /// <summary>
    /// 本体エリアの縦に見えているリソースモードの行レンジ。ツリーモードは
    /// `null`。先頭/末尾行が縦に切れているとき `FirstClipped`/`LastClipped` を立てる。
    /// </summary>
    public VisibleResourceRowRange? GetVisibleResourceRowRange()
    {
        // Tree mode and a canvas with no width or height both give null; otherwise the body height
        // is passed to VisibleRows.
        if (_isTaskTreeMode() || !TryGetBody(out _, out int bodyHeight))
        {
            return null;
        }

        List<Resource> resources = _orderedResources();
        VisibleRowSpan? span = ViewportVisibilityMath.VisibleRows(
            resources.Count,
            _renderer.ScrollY,
            bodyHeight,
            RowHeightPx,
            _paintedRowLayouts());
        if (span is not VisibleRowSpan range)
        {
            return null;
        }

        // First and Last index the same ordered list, so the ids and indices returned refer to the
        // same rows.
        return new VisibleResourceRowRange(
            resources[range.First].Id,
            resources[range.Last].Id,
            range.First,
            range.Last,
            range.FirstClipped,
            range.LastClipped);
    }

    /// <summary>
    /// 対象リソースの行へ縦だけスクロールする。描画中・ツリーモード・対象行がないときは `false`。
    /// </summary>
    public bool ScrollToResourceRow(int resourceId)
    {
        if (_isPainting() || _isTaskTreeMode())
        {
            return false;
        }

        List<Resource> resources = _orderedResources();
        // The row index is the resource's position in the ordered list, which is what scrollToRow
        // takes.
        int row = resources.FindIndex(r => r.Id == resourceId);
        if (row < 0)
        {
            return false;
        }

        _scrollToRow(row);
        return true;
    }

    public bool IsTaskInView(int taskId)
    {
        GanttTask? task = _findTask(taskId);
        return task != null && IsTaskInView(task);
    }

    /// <summary>
    /// タスクのバーが横・縦ともに可視域に入っているか。
    /// </summary>
    public bool IsTaskInView(GanttTask task)
    {
        if (!TryGetBody(out int width, out int bodyHeight))
        {
            return false;
        }

        // Both directions must pass; the && skips reading row layouts when the bar is off to the
        // side.
        return IsHorizontallyInView(task, width, bodyHeight) && IsVerticallyInView(task, bodyHeight, _paintedRowLayouts(), out _);
    }

    public bool EnsureTaskVisible(int taskId)
    {
        GanttTask? task = _findTask(taskId);
        return task != null && EnsureTaskVisible(task);
    }

    /// <summary>
    /// タスクのバーが見えるようスクロールする。横方向を先に寄せてから縦を判定・設定する。
    /// 描画中やレイアウト未確定のときは `false` を返す。戻り値は再配置後に可視域へ
    /// 入っているか。
    /// </summary>
    public bool EnsureTaskVisible(GanttTask task)
    {
        if (_isPainting() || !TryGetBody(out int width, out int bodyHeight))
        {
            return false;
        }

        // Row layouts are read once before scrolling and reused for the final check, so the result
        // is judged against the layout painted before this call.
        List<RowLayoutInfo> rowLayouts = _paintedRowLayouts();
        // Horizontal scroll comes first, aimed at the task's start date; the vertical check then
        // finds the anchor row.
        if (!IsHorizontallyInView(task, width, bodyHeight))
        {
            _scrollToDate(task.StartDate);
        }

        // anchorRow stays -1 when the task has no row, either because it is missing from the tree
        // list or has no matching resource row. No vertical scroll is then made, and the method
        // returns false.
        if (!IsVerticallyInView(task, bodyHeight, rowLayouts, out int anchorRow) && anchorRow >= 0)
        {
            _scrollToRow(anchorRow);
        }

        return IsHorizontallyInView(task, width, bodyHeight) && IsVerticallyInView(task, bodyHeight, rowLayouts, out _);
    }

    private int RowHeightPx => System.Math.Max(1, _renderer.RowHeight);

    // 可視域の横の判定は描画と同じ場所にバーが見えていることを表す。
    // バーの横位置は本体エリアの縦の分割に依存しないため、clip rect は常に
    // 本体エリア全幅(Width × BodyHeight)に取る。
    private bool TryGetBody(out int width, out int bodyHeight)
    {
        width = _logicalCanvasWidth();
        int height = _logicalCanvasHeight();

        // ヘッダ高を除いた本体エリア。
        bodyHeight = System.Math.Max(1, height - _renderer.EffectiveHeaderHeight);
        // bodyHeight is set even when false is returned; callers then ignore it.
        return width > 0 && height > 0;
    }

    private bool IsHorizontallyInView(GanttTask task, int width, int bodyHeight)
    {
        // The scale is synced before it is read, so the check matches the current zoom and view
        // range.
        _renderer.SyncScale();
        var clip = new System.Drawing.Rectangle(0, _renderer.EffectiveHeaderHeight, width, bodyHeight);
        return TaskBarSpanMath.IsHorizontallyInView(
            task,
            _renderer.CurrentScale,
            _renderer.ViewStart,
            _renderer.ViewEnd,
            _renderer.EffectivePixelsPerUnit,
            _renderer.ScrollX,
            clip);
    }

    private bool IsVerticallyInView(GanttTask task, int bodyHeight, List<RowLayoutInfo>? rowLayouts, out int anchorRow)
    {
        anchorRow = -1;
        int scrollY = _renderer.ScrollY;
        int rowHeight = RowHeightPx;

        if (_isTaskTreeMode())
        {
            // ツリーモードは行レイアウトを持たないため、1 タスク 1 行の算出式で判定する。
            anchorRow = _treeDisplayTasks().FindIndex(t => t.Id == task.Id);
            // When the task is found, its row begins at anchorRow × rowHeight and is treated as a
            // single lane; for example, row 5 at 24 px begins at 120.
            if (anchorRow < 0)
            {
                return false;
            }

            (float yTree, float heightTree) = TaskBarSpanMath.LaneSlot(anchorRow * rowHeight, rowHeight, 1, 0);
            return ViewportVisibilityMath.IsBandInView(yTree, heightTree, scrollY, bodyHeight);
        }

        List<Resource> resources = _orderedResources();
        Dictionary<int, List<GanttTask>> resourceTaskMap = _resourceTaskMap(resources);
        // A task can sit in several resource rows. The first row holding it becomes the scroll
        // anchor, and the task counts as visible if any of its rows is visible.
        foreach (int resourceId in task.AssignedResourceIds)
        {
            // Resources whose mapped task list lacks this task are skipped, as are ids missing
            // from the ordered list.
            if (!resourceTaskMap.TryGetValue(resourceId, out List<GanttTask>? entries) || !entries.Contains(task))
            {
                continue;
            }

            int lane = resources.FindIndex(r => r.Id == resourceId);
            if (lane < 0)
            {
                continue;
            }

            if (anchorRow < 0)
            {
                anchorRow = lane;
            }

            (float y, float height) = LaneSlotOf(task, lane, rowHeight, rowLayouts);
            if (ViewportVisibilityMath.IsBandInView(y, height, scrollY, bodyHeight))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// タスクが割り当てられた {リソース行 × レーン} のスロット Y/高。行レイアウトがないときは
    /// `RowTop = row × rowHeight`、高さ `rowHeight` の 1 レーンとして扱う。
    /// </summary>
    private static (float Top, float Height) LaneSlotOf(GanttTask task, int row, int rowHeight, List<RowLayoutInfo>? rowLayouts)
    {
        // The painted layout is used only when one exists for this row index; the task's lane
        // comes from TaskLanes, else lane 0.
        if (rowLayouts != null && rowLayouts.Count > 0 && row < rowLayouts.Count)
        {
            RowLayoutInfo layout = rowLayouts[row];
            int lane = layout.TaskLanes.TryGetValue(task.Id, out int l) ? l : 0;
            return TaskBarSpanMath.LaneSlot(layout.RowTop, layout.RowHeight, layout.LaneCount, lane);
        }

        // Without layouts, row 3 at 24 px starts at 72 and holds one lane.
        return TaskBarSpanMath.LaneSlot(row * rowHeight, rowHeight, 1, 0);
    }
}
