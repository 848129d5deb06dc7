/*
 * Describes one task to accessibility clients as a list item. Name, description, state and value
 * are computed from the task on every read. Selection comes from the shared selected-id set, and
 * the on-screen rectangle comes from the bounds delegate supplied by the canvas object. Navigation
 * first finds this item among its parent's children by comparing Value, which is the task id, and
 * then steps from that position. Because every child request creates a new object, reference
 * equality cannot identify the item.
 */
using SyncGantt.Models;
using System.Drawing;
using System.Windows.Forms;

namespace SyncGantt.Controls;

/// <summary>
/// 개별 작업 행의 UIA accessible 객체.
/// 화면 리더에게 작업 행 정보 (이름, 진행률, 상태 등) 제공.
/// </summary>
internal sealed class TaskAccessibleObject : AccessibleObject
{
    private readonly AccessibleObject _parent;
    private readonly Control _control;
    private readonly GanttTask _task;
    private readonly Func<int, SkiaSharp.SKRect?> _tryGetBounds;
    private readonly Func<ISet<int>> _getSelectedIds;

    public TaskAccessibleObject(
        AccessibleObject parent,
        Control control,
        GanttTask task,
        Func<int, SkiaSharp.SKRect?> tryGetBounds,
        Func<ISet<int>> getSelectedIds)
    {
        _parent = parent;
        _control = control;
        _task = task;
        _tryGetBounds = tryGetBounds;
        _getSelectedIds = getSelectedIds;
    }

    /// <summary>
    /// A blank name falls back to the id: id 7 with an empty name reads "Task 7 (start ~ end)".
    /// </summary>
    public override string? Name =>
        $"{(string.IsNullOrWhiteSpace(_task.Name) ? $"Task {_task.Id}" : _task.Name)} ({_task.StartDate:yyyy-MM-dd} ~ {_task.EndDate:yyyy-MM-dd})";

    /// <summary>
    /// Progress and day count are rounded to whole numbers by F0, and a null status reads as "없음".
    /// </summary>
    public override string? Description =>
        $"진행률: {_task.Progress:F0}%, 상태: {_task.Status ?? "없음"}, 기간: {_task.Duration.TotalDays:F0}일";

    public override AccessibleRole Role => AccessibleRole.ListItem;

    public override AccessibleStates State
    {
        get
        {
            var states = AccessibleStates.Selectable | AccessibleStates.Focusable;
            var selectedIds = _getSelectedIds();
            // A null set counts as not selected. A selected task reports both Selected and
            // Focused.
            if (selectedIds?.Contains(_task.Id) ?? false)
                states |= AccessibleStates.Selected | AccessibleStates.Focused;
            return states;
        }
    }

    public override AccessibleObject? Navigate(AccessibleNavigation navdir)
    {
        // Only a canvas parent can enumerate siblings, so any other parent gives no navigation.
        if (_parent is not GanttCanvasAccessibleObject canvasParent)
            return null;

        var childCount = canvasParent.GetChildCount();

        // 현재 내 인덱스 찾기
        int myIndex = -1;
        string myValue = _task.Id.ToString();
        // This is a linear scan, and each GetChild builds a fresh object, so the match compares
        // task ids through Value.
        for (int i = 0; i < childCount; i++)
        {
            var child = canvasParent.GetChild(i);
            if (child is TaskAccessibleObject t && t.Value == myValue)
            {
                myIndex = i;
                break;
            }
        }

        // If this task is no longer among the children, navigation yields null.
        if (myIndex < 0)
            return null;

        // With 5 children and myIndex 4, Next gives null and Previous gives child 3. FirstChild
        // and LastChild return the first and last siblings, not children of this item.
        return navdir switch
        {
            AccessibleNavigation.Next or AccessibleNavigation.Down => myIndex + 1 < childCount ? canvasParent.GetChild(myIndex + 1) : null,
            AccessibleNavigation.Previous or AccessibleNavigation.Up => myIndex - 1 >= 0 ? canvasParent.GetChild(myIndex - 1) : null,
            AccessibleNavigation.FirstChild => childCount > 0 ? canvasParent.GetChild(0) : null,
            AccessibleNavigation.LastChild => childCount > 0 ? canvasParent.GetChild(childCount - 1) : null,
            _ => null,
        };
    }

    public override Rectangle Bounds
    {
        get
        {
            var visible = _tryGetBounds(_task.Id);
            if (!visible.HasValue)
                return Rectangle.Empty;

            // The casts truncate the float coordinates, so 12.7 becomes 12.
            var rect = new Rectangle(
                (int)visible.Value.Left,
                (int)visible.Value.Top,
                (int)visible.Value.Width,
                (int)visible.Value.Height);
            // Only the location is converted to screen coordinates, and the size stays the same.
            return new Rectangle(_control.PointToScreen(rect.Location), rect.Size);
        }
    }

    public override AccessibleObject? Parent => _parent;

    /// <summary>
    /// Navigate relies on this id text to find the item's index.
    /// </summary>
    public override string? Value => _task.Id.ToString();
}
