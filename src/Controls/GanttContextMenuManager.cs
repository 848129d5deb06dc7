/*
 * Builds and drives two right-click menus for a Gantt canvas: one for tasks and one for dependency
 * links. Each item is kept in a field so its text, enabled state and checks can be reset before
 * every show. Each Show method first checks the host's UseBuiltInContextMenu flag, then reads
 * selection count, dialog provider and read-only state from the host, and then opens the menu at
 * the given point. Every click is forwarded to an IGanttMenuHost method, so this class holds no
 * task or dependency data of its own. The preset submenu is rebuilt from the host's preset service
 * each time the task menu is prepared.
 */
using SyncGantt.Models;
using SyncGantt.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace SyncGantt.Controls;

/// <summary>
/// Context menu styling and show-position state for SyncGanttControl.
/// </summary>
[SuppressMessage("Minor Code Smell", "S1200:Split this class, it has too many responsibilities", Justification = "Domain invariant: extracted from god TimeLine class")]
internal sealed class GanttContextMenuManager : IDisposable
{
    /// <summary>
    /// The host is read for state at construction and on every show, and it receives every click;
    /// the handlers pass no task id, so the host must track which task or link was clicked.
    /// </summary>
    private readonly IGanttMenuHost _owner;
    private readonly ContextMenuStrip _contextMenu;
    private readonly ToolStripMenuItem _addMenuItem;
    private readonly ToolStripMenuItem _addWithPresetMenuItem;
    private readonly ToolStripMenuItem _editMenuItem;
    private readonly ToolStripMenuItem _deleteMenuItem;
    private readonly ToolStripMenuItem _moveModeMenuItem;
    private readonly ToolStripMenuItem _manualModeMenuItem;
    private readonly ToolStripMenuItem _autoModeMenuItem;
    private readonly ToolStripMenuItem _stackModeMenuItem;
    private readonly ToolStripMenuItem _overlapModeMenuItem;
    private readonly ToolStripMenuItem _taskBarStyleMenuItem;
    private readonly ToolStripMenuItem _depLinkStyleMenuItem;
    private readonly ToolStripMenuItem _parkMenuItem;

    private readonly ContextMenuStrip _dependencyContextMenu;
    private readonly ToolStripMenuItem _depTypeMenuItem;
    private readonly ToolStripMenuItem _depDeleteMenuItem;

    /// <summary>
    /// CurrentTaskMoveMode is read only once here for the initial check marks; later mode changes
    /// show up only after UpdateMoveModeChecks is called.
    /// </summary>
    public GanttContextMenuManager(IGanttMenuHost owner)
    {
        _owner = owner;
        _contextMenu = new ContextMenuStrip
        {
            Renderer = new BContextMenuRenderer(),
            Font = GanttFonts.CreateGdiMediumFont(GanttConstants.ContextMenuFontSize),
            Padding = new Padding(GanttConstants.ContextMenuContainerPadding),
            ShowImageMargin = false
        };
        // Menu size is only known once it opens, so the rounded clip is applied from the Opened
        // event rather than here.
        AttachRoundedRegion(_contextMenu);

        _addMenuItem = new ToolStripMenuItem("작업 추가", null, OnAddTaskClick);
        // This item has no click handler; it only opens its submenu, which RefreshPresetSubmenu
        // fills and refills.
        _addWithPresetMenuItem = new ToolStripMenuItem("프리셋으로 추가");
        _editMenuItem = new ToolStripMenuItem("작업 편집", null, OnEditTaskClick);
        _deleteMenuItem = new ToolStripMenuItem("작업 삭제", null, OnDeleteTaskClick)
        {
            ForeColor = ColorTranslator.FromHtml("#C84342")
        };
        _moveModeMenuItem = new ToolStripMenuItem("이동 모드");
        // CheckOnClick is off for all four mode items, so a click does not toggle its own mark;
        // marks change only through UpdateMoveModeChecks, which reads the host's actual mode.
        _manualModeMenuItem = new ToolStripMenuItem(
            "수동 모드 (충돌 시 이동 불가)",
            null,
            OnManualModeClick)
        {
            Checked = owner.CurrentTaskMoveMode == TaskMoveMode.Manual,
            CheckOnClick = false
        };
        _autoModeMenuItem = new ToolStripMenuItem(
            "자동 모드 (자동 밀어내기)",
            null,
            OnAutoModeClick)
        {
            Checked = owner.CurrentTaskMoveMode == TaskMoveMode.Auto,
            CheckOnClick = false
        };
        _stackModeMenuItem = new ToolStripMenuItem(
            "스택 모드 (겹침 허용)",
            null,
            OnStackModeClick)
        {
            Checked = owner.CurrentTaskMoveMode == TaskMoveMode.Stack,
            CheckOnClick = false
        };
        _overlapModeMenuItem = new ToolStripMenuItem(
            "겹침 모드 (같은 로우 겹쳐 표시)",
            null,
            OnOverlapModeClick)
        {
            Checked = owner.CurrentTaskMoveMode == TaskMoveMode.Overlap,
            CheckOnClick = false
        };
        _moveModeMenuItem.DropDownItems.Add(_manualModeMenuItem);
        _moveModeMenuItem.DropDownItems.Add(_autoModeMenuItem);
        _moveModeMenuItem.DropDownItems.Add(_stackModeMenuItem);
        _moveModeMenuItem.DropDownItems.Add(_overlapModeMenuItem);

        _taskBarStyleMenuItem = new ToolStripMenuItem("Task Bar 스타일", null, OnTaskBarStyleClick);
        _depLinkStyleMenuItem = new ToolStripMenuItem("의존성 라인 스타일", null, OnDepLinkStyleClick);
        _parkMenuItem = new ToolStripMenuItem("미할당 간트로 이동(&P)", null,
                                              OnParkClick);

        // Fills the preset submenu before the item goes into the menu; it is filled again on every
        // ApplyTaskMenuState call.
        RefreshPresetSubmenu();

        _contextMenu.Items.AddRange(new ToolStripItem[]
        {
            _addMenuItem,
            _addWithPresetMenuItem,
            new ToolStripSeparator(),
            _editMenuItem,
            _deleteMenuItem,
            _parkMenuItem,
            new ToolStripSeparator(),
            _moveModeMenuItem,
            new ToolStripSeparator(),
            _taskBarStyleMenuItem,
            _depLinkStyleMenuItem
        });

        _dependencyContextMenu = new ContextMenuStrip
        {
            Renderer = new BContextMenuRenderer(),
            Font = GanttFonts.CreateGdiMediumFont(GanttConstants.ContextMenuFontSize),
            Padding = new Padding(GanttConstants.ContextMenuContainerPadding),
            ShowImageMargin = false
        };
        AttachRoundedRegion(_dependencyContextMenu);

        _depTypeMenuItem = new ToolStripMenuItem("의존성 유형");
        // One item per DependencyType value, with the value stored in Tag.
        // ApplyDependencyMenuState and OnDependencyTypeClick read that Tag back, so every child of
        // this submenu must carry a DependencyType.
        foreach (DependencyType type in Enum.GetValues<DependencyType>())
        {
            var item = new ToolStripMenuItem(type.ToString(), null, OnDependencyTypeClick)
            {
                Tag = type
            };
            _depTypeMenuItem.DropDownItems.Add(item);
        }

        _depDeleteMenuItem = new ToolStripMenuItem("의존성 삭제", null, OnDependencyDeleteClick)
        {
            ForeColor = ColorTranslator.FromHtml("#C84342")
        };

        _dependencyContextMenu.Items.AddRange(new ToolStripItem[]
        {
            _depTypeMenuItem,
            new ToolStripSeparator(),
            _depDeleteMenuItem
        });
    }

    public void ShowTaskContextMenu(Control canvas, Point location, int clickedTaskId, string? taskName)
    {
        // When the host turns the built-in menu off, no state is applied and nothing is shown.
        if (!_owner.UseBuiltInContextMenu)
        {
            return;
        }

        ApplyTaskMenuState(clickedTaskId, taskName);
        _contextMenu.Show(canvas, location);
    }

    /// <summary>
    /// A negative clickedTaskId means the click hit empty canvas, not a task. The items are reused
    /// across shows, so every text and enabled flag that varies is set again on each path.
    /// </summary>
    internal void ApplyTaskMenuState(int clickedTaskId, string? taskName)
    {
        int selectedCount = _owner.SelectedTaskCount;
        bool hasDialog = _owner.DialogProvider != null;

        _taskBarStyleMenuItem.Visible = hasDialog;
        _depLinkStyleMenuItem.Visible = hasDialog;
        // A multi-selection wins over the clicked task. With 3 tasks selected, the count label is
        // used; with one or none selected, the wording depends on whether a task was hit, falling
        // back to the global label on empty canvas.
        _taskBarStyleMenuItem.Text = selectedCount > 1
            ? $"Task Bar 스타일 (선택 {selectedCount}개 작업)"
            : clickedTaskId >= 0 ? "Task Bar 스타일 (선택 작업)" : "Task Bar 스타일 (전역)";

        // Rebuilt on each show so presets added or removed since the last show appear.
        RefreshPresetSubmenu();

        // On a task, adding is disabled and edit also needs a dialog provider; on empty canvas
        // only the add items are enabled.
        if (clickedTaskId >= 0)
        {
            _addMenuItem.Enabled = false;
            _addWithPresetMenuItem.Enabled = false;
            _editMenuItem.Enabled = hasDialog;
            _deleteMenuItem.Enabled = true;
            _parkMenuItem.Enabled = true;

            if (selectedCount > 1)
            {
                _deleteMenuItem.Text = $"선택된 {selectedCount}개 작업 삭제";
                _parkMenuItem.Text = $"선택된 {selectedCount}개 작업을 미할당으로 이동(&P)";
            }
            else
            {
                _deleteMenuItem.Text = taskName != null ? $"Delete '{taskName}'" : "Delete Task";
                _parkMenuItem.Text = "미할당 간트로 이동(&P)";
            }
        }
        else
        {
            _addMenuItem.Enabled = true;
            _addWithPresetMenuItem.Enabled = true;
            _editMenuItem.Enabled = false;
            _deleteMenuItem.Enabled = false;
            _deleteMenuItem.Text = "Delete Task";
            _parkMenuItem.Enabled = false;
            _parkMenuItem.Text = "미할당 간트로 이동(&P)";
        }

        // Checked last, so read-only overrides whatever the branches above enabled; the two style
        // items are left as set by hasDialog.
        if (_owner.IsReadOnly)
        {
            _addMenuItem.Enabled = false;
            _addWithPresetMenuItem.Enabled = false;
            _editMenuItem.Enabled = false;
            _deleteMenuItem.Enabled = false;
            _parkMenuItem.Enabled = false;
        }
    }

    public void ShowDependencyContextMenu(Control canvas, Point location, DependencyType? currentType)
    {
        if (!_owner.UseBuiltInContextMenu)
        {
            return;
        }

        ApplyDependencyMenuState(currentType);
        _dependencyContextMenu.Show(canvas, location);
    }

    internal void ApplyDependencyMenuState(DependencyType? currentType)
    {
        // With a null currentType every type item is unchecked; otherwise only the item whose Tag
        // equals it is checked.
        foreach (ToolStripItem item in _depTypeMenuItem.DropDownItems)
        {
            if (item is ToolStripMenuItem menuItem)
            {
                menuItem.Checked = currentType.HasValue && (DependencyType)menuItem.Tag! == currentType.Value;
            }
        }

        // In read-only mode the whole type submenu and the delete item are disabled, but the menu
        // still opens.
        _depTypeMenuItem.Enabled = !_owner.IsReadOnly;
        _depDeleteMenuItem.Enabled = !_owner.IsReadOnly;
    }

    internal ContextMenuStrip TaskMenu => _contextMenu;
    internal ContextMenuStrip DependencyMenu => _dependencyContextMenu;

    /// <summary>
    /// lastW and lastH are captured per menu by this closure, so a new region is built only when
    /// that menu's size changes between openings.
    /// </summary>
    private static void AttachRoundedRegion(ContextMenuStrip menu, int radius = GanttConstants.ContextMenuContainerRadius)
    {
        int lastW = 0, lastH = 0;
        menu.Opened += (_, _) =>
        {
            int w = menu.Width, h = menu.Height;
            // A menu that has not been laid out yet reports a zero size; no path is built for it.
            if (w <= 0 || h <= 0)
            {
                return;
            }

            if (w == lastW && h == lastH)
            {
                return;
            }

            // The rectangle is one pixel smaller than the menu. For a 200 by 150 menu it runs from
            // 0,0 with width 199 and height 149, so the rounded edge stays inside the visible
            // area.
            using var path = RoundedRectHelper.CreatePath(new Rectangle(0, 0, w - 1, h - 1), radius);
            // The previous Region is disposed before it is replaced, so resizes do not pile up GDI
            // regions.
            menu.Region?.Dispose();
            menu.Region = new Region(path);
            lastW = w;
            lastH = h;
        };
    }

    /// <summary>
    /// Call after the host changes its move mode. Exactly one of the four items ends up checked for
    /// a known mode.
    /// </summary>
    public void UpdateMoveModeChecks()
    {
        TaskMoveMode mode = _owner.CurrentTaskMoveMode;
        _manualModeMenuItem.Checked = mode == TaskMoveMode.Manual;
        _autoModeMenuItem.Checked = mode == TaskMoveMode.Auto;
        _stackModeMenuItem.Checked = mode == TaskMoveMode.Stack;
        _overlapModeMenuItem.Checked = mode == TaskMoveMode.Overlap;
    }

    /// <summary>
    /// Items are removed from the end so the indexes still to visit do not shift, and each removed
    /// item is disposed because it is no longer owned by any collection.
    /// </summary>
    public void RefreshPresetSubmenu()
    {
        for (int i = _addWithPresetMenuItem.DropDownItems.Count - 1; i >= 0; i--)
        {
            ToolStripItem item = _addWithPresetMenuItem.DropDownItems[i];
            _addWithPresetMenuItem.DropDownItems.RemoveAt(i);
            item.Dispose();
        }

        IReadOnlyList<TaskPreset> presets = _owner.TaskPresetService.Presets;
        foreach (var preset in presets)
        {
            var item = new ToolStripMenuItem(preset.PresetName, null, OnAddWithPresetClick)
            {
                Tag = preset
            };
            _addWithPresetMenuItem.DropDownItems.Add(item);
        }

        // The manage entry appears only when a dialog provider exists. The separator is added only
        // when presets are listed above it, so an empty list shows the manage entry alone.
        if (_owner.DialogProvider != null)
        {
            if (presets.Count > 0)
            {
                _addWithPresetMenuItem.DropDownItems.Add(new ToolStripSeparator());
            }
            _addWithPresetMenuItem.DropDownItems.Add(new ToolStripMenuItem(
                "프리셋 관리...", null, OnManagePresetsClick));
        }
    }

    #region Context-menu Handlers
    private void OnAddWithPresetClick(object? sender, EventArgs e)
    {
        // Items without a TaskPreset in Tag, such as the separator or manage entry, fall through
        // and do nothing.
        if (sender is ToolStripMenuItem menuItem &&
            menuItem.Tag is TaskPreset preset)
        {
            _owner.AddTaskWithPreset(preset);
        }
    }

    private void OnParkClick(object? sender, EventArgs e)
    {
        _owner.ParkClickedTaskToUnassigned();
    }

    private void OnManagePresetsClick(object? sender, EventArgs e)
    {
        _owner.OpenPresetManager();
    }

    private void OnAddTaskClick(object? sender, EventArgs e)
    {
        _owner.AddTaskAt();
    }

    private void OnEditTaskClick(object? sender, EventArgs e)
    {
        _owner.EditTaskById();
    }

    private void OnDeleteTaskClick(object? sender, EventArgs e)
    {
        _owner.DeleteTaskById();
    }

    private void OnManualModeClick(object? sender, EventArgs e)
    {
        _owner.SetTaskMoveMode(TaskMoveMode.Manual);
    }

    private void OnAutoModeClick(object? sender, EventArgs e)
    {
        _owner.SetTaskMoveMode(TaskMoveMode.Auto);
    }

    private void OnStackModeClick(object? sender, EventArgs e)
    {
        _owner.SetTaskMoveMode(TaskMoveMode.Stack);
    }

    private void OnOverlapModeClick(object? sender, EventArgs e)
    {
        _owner.SetTaskMoveMode(TaskMoveMode.Overlap);
    }

    private void OnTaskBarStyleClick(object? sender, EventArgs e)
    {
        _owner.OpenTaskBarStyleDialog();
    }

    private void OnDepLinkStyleClick(object? sender, EventArgs e)
    {
        _owner.OpenDependencyLinkStyleDialog();
    }

    /// <summary>
    /// The Tag was set to a DependencyType in the constructor and is cast straight back to pass the
    /// chosen type to the host.
    /// </summary>
    private void OnDependencyTypeClick(object? sender, EventArgs e)
    {
        if (sender is not ToolStripMenuItem menuItem)
        {
            return;
        }

        var type = (DependencyType)menuItem.Tag!;
        _owner.ChangeDependencyType(type);
    }

    private void OnDependencyDeleteClick(object? sender, EventArgs e)
    {
        _owner.DeleteSelectedDependency();
    }
    #endregion

    /// <summary>
    /// Child items are disposed along with their parent drop-down, so the preset and dependency
    /// type entries are not listed one by one; both menus are disposed after their named items.
    /// </summary>
    public void Dispose()
    {
        _addMenuItem.Dispose();
        _addWithPresetMenuItem.Dispose();    // also disposes child preset items
        _editMenuItem.Dispose();
        _deleteMenuItem.Dispose();
        _moveModeMenuItem.Dispose();
        _manualModeMenuItem.Dispose();
        _autoModeMenuItem.Dispose();
        _stackModeMenuItem.Dispose();
        _overlapModeMenuItem.Dispose();
        _taskBarStyleMenuItem.Dispose();
        _depLinkStyleMenuItem.Dispose();
        _parkMenuItem.Dispose();
        _depTypeMenuItem.Dispose();          // also disposes child dependency type items
        _depDeleteMenuItem.Dispose();
        _contextMenu.Dispose();
        _dependencyContextMenu.Dispose();
    }
}
