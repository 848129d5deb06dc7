using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Controls;

/// <summary>
/// Cross-host contract for the right-click menu and its command glue: the handlers the
/// menu's commands run and the host state its enable predicates and group flags read,
/// exposed as an interface so the menu reaches the host only through these members.
/// </summary>
internal interface IGanttMenuHost
{
    bool UseBuiltInContextMenu { get; }
    /// <summary>
    /// Read by the menu's enable predicates.
    /// </summary>
    int SelectedTaskCount { get; }
    IGanttDialogProvider DialogProvider { get; }
    bool IsReadOnly { get; }
    TaskMoveMode CurrentTaskMoveMode { get; }
    TaskPresetService TaskPresetService { get; }
    void AddTaskAt();
    void AddTaskWithPreset(TaskPreset preset);
    /// <summary>
    /// EditTaskById and DeleteTaskById take no id, so the id comes from host state.
    /// </summary>
    void EditTaskById();
    void DeleteTaskById();
    void ParkClickedTaskToUnassigned();
    void SetTaskMoveMode(TaskMoveMode mode);
    void OpenTaskBarStyleDialog();
    void OpenDependencyLinkStyleDialog();
    void OpenPresetManager();
    void ChangeDependencyType(DependencyType newType);
    void DeleteSelectedDependency();
}
