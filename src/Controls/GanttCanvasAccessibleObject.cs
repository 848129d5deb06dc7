/*
 * Exposes the chart canvas to UI Automation as a chart whose children are task items. It holds no
 * task data itself: every query goes through the delegates given at construction, so the children
 * reflect the renderer's current state. Child i is the task whose id sits at position i of the
 * renderer's hit-order id list, looked up by id in the task sequence. Hit testing converts screen
 * coordinates to client coordinates before asking the renderer. Each request builds a new
 * TaskAccessibleObject, handing it a bounds lookup anchored at the current view center and the
 * selected-id source.
 */
using SyncGantt.Components;
using SyncGantt.Models;
using System.Drawing;
using System.Windows.Forms;

namespace SyncGantt.Controls;

/// <summary>
/// GanttChartControl canvas의 UIA accessible 객체.
/// 화면 리더에게 차트 role + 작업 항목 enumeration 제공.
/// </summary>
internal sealed class GanttCanvasAccessibleObject : Control.ControlAccessibleObject
{
    private readonly Func<GanttChartRenderer> _getRenderer;
    private readonly Func<IEnumerable<GanttTask>> _getTasks;
    private readonly Func<ISet<int>> _getSelectedIds;
    private readonly Func<SkiaSharp.SKPoint> _getViewCenter;

    public GanttCanvasAccessibleObject(
        GanttChartControl control,
        Func<GanttChartRenderer> getRenderer,
        Func<IEnumerable<GanttTask>> getTasks,
        Func<ISet<int>> getSelectedIds,
        Func<SkiaSharp.SKPoint> getViewCenter)
        : base(control)
    {
        _getRenderer = getRenderer;
        _getTasks = getTasks;
        _getSelectedIds = getSelectedIds;
        _getViewCenter = getViewCenter;
    }

    public override AccessibleRole Role => AccessibleRole.Chart;

    public override string Name => "간트 차트";

    public override int GetChildCount()
    {
        return _getRenderer().GetAccessibleTaskCount();
    }

    public override AccessibleObject? GetChild(int index)
    {
        var renderer = _getRenderer();
        var taskIds = renderer.GetTaskIdsInHitOrder();
        // An out-of-range index, including any index when the id list is empty, yields null
        // instead of throwing.
        if (index < 0 || index >= taskIds.Count)
            return null;

        // index 순서대로 taskId 회수
        int taskId = taskIds[index];
        var task = _getTasks().FirstOrDefault(t => t.Id == taskId);
        // An id in the hit order with no matching task in the task sequence also yields null.
        if (task == null)
            return null;

        return CreateTaskAccessible(task);
    }

    public override AccessibleObject? HitTest(int x, int y)
    {
        var renderer = _getRenderer();
        // Accessibility clients pass screen coordinates, while the renderer works in the owning
        // control's client coordinates.
        var clientPoint = Owner.PointToClient(new Point(x, y));
        if (renderer.TryHitTask(clientPoint.X, clientPoint.Y, out int taskId))
        {
            var task = _getTasks().FirstOrDefault(t => t.Id == taskId);
            if (task != null)
                return CreateTaskAccessible(task);
        }

        // A point over no task returns the canvas itself, so the chart is reported as the hit
        // element.
        return this;
    }

    private TaskAccessibleObject CreateTaskAccessible(GanttTask task)
    {
        return new TaskAccessibleObject(
            this,
            Owner,
            task,
            TryGetVisibleBounds,
            _getSelectedIds);
    }

    /// <summary>
    /// Asks the renderer for the task's bounds nearest the current view center, and returns null
    /// when the renderer reports none.
    /// </summary>
    private SkiaSharp.SKRect? TryGetVisibleBounds(int taskId)
    {
        var center = _getViewCenter();
        if (_getRenderer().TryGetTaskBoundsNearest(taskId, center.X, center.Y, out var bounds))
            return bounds;
        return null;
    }
}
