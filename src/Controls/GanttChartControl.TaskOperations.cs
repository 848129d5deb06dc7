/*
 * Provides the control's task-level operations: selection queries, bulk delete and mutation by id,
 * add/update/upsert with subtree flattening, per-resource break calendars, read-only and move-mode
 * settings, stepwise moves, and canvas mouse routing. Data edits end in refresh routines that roll
 * up summaries, recompute dependency conflicts, reset bindings and invalidate the chart.
 * Mouse-down goes to panning first, then the lens popup, then the mouse event processor. Mouse-up
 * tries a park drop before normal processing. Raw mouse moves drive panning and the drag ghost
 * directly, while a sampled stream of the same event feeds HandleMouseMove. Turning on read-only
 * cancels any drag, resize or link drag in progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Concurrent;
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Services;
using SyncGantt.Services.Lens;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;

namespace SyncGantt.Controls;

/// <summary>
/// Contrôle Gantt Chart utilisant SkiaSharp pour le rendu
/// </summary>
public partial class GanttChartControl : UserControl, IGanttCommandHost, IParkUnparkContext, IAuxGanttHostContext, IGanttMenuHost, IGanttRenderHost, ISelectionSyncHost
{
    /// <summary>
    /// Gestionnaire d'événements clavier pour le Gantt.
    /// </summary>
    public GanttKeyboardHandler KeyboardHandler => _keyboardHandler;

    /// <summary>
    /// Only the selection service's primary task; use GetSelectedTasks for the whole
    /// multi-selection.
    /// </summary>
    public GanttTask? GetSelectedTask() => _selectionService.SelectedTask;

    public ISet<int> GetSelectedTaskIds() => _selectionService.SelectedTaskIds;

    public List<GanttTask> GetSelectedTasks()
    {
        ISet<int> ids = _selectionService.SelectedTaskIds;
        // Skips the scan of the display list when nothing is selected.
        if (ids.Count == 0)
        {
            return new List<GanttTask>();
        }

        // Filters the current display tasks, so the result follows display order and leaves out
        // selected ids that are not in that list.
        return GetCurrentDisplayTasks().Where(t => ids.Contains(t.Id)).ToList();
    }

    /// <summary>Normalizes ids to a deduplicated hash + the matching tasks present in <see cref="_tasks"/>.</summary>
    private (HashSet<int> ids, List<GanttTask> targets)? ResolveTargets(IReadOnlyCollection<int>? ids)
    {
        // Null or empty input yields null, which callers treat as "nothing to act on".
        if (ids == null || ids.Count == 0)
        {
            return null;
        }

        // A HashSet from the caller is reused as is; any other collection is deduplicated, e.g.
        // [3, 3, 7] becomes {3, 7}.
        var idSet = ids as HashSet<int> ?? new HashSet<int>(ids);
        var targets = _tasks.Where(t => idSet.Contains(t.Id)).ToList();
        // Returns null when no id matches a task; when it does return, idSet may still hold ids
        // with no matching task.
        return targets.Count == 0 ? null : (idSet, targets);
    }

    public int DeleteTasksByIds(IReadOnlyCollection<int> ids)
    {
        // Read-only mode deletes nothing and reports 0.
        if (_isReadOnly)
        {
            return 0;
        }

        // The nullable tuple pattern fails on null, so unknown or empty ids return 0 without
        // touching links or selection.
        if (ResolveTargets(ids) is not (var idSet, var targets))
        {
            return 0;
        }

        foreach (var task in targets)
        {
            _tasks.Remove(task);
        }

        // Link cleanup runs after the tasks are gone and uses the full id set, so links to
        // requested ids with no matching task are cleared as well.
        _dependencyService.RemoveLinksReferencing(idSet, _tasks);
        // The whole selection is cleared, including tasks that were not deleted.
        _selectionService.ClearSelection();
        RefreshAfterBulkChange();
        // Counts removed tasks, not requested ids: {1, 2, 99} with only 1 and 2 present returns 2.
        return targets.Count;
    }

    public void ApplyToTasks(IReadOnlyCollection<int> ids, Action<GanttTask> mutate, bool resolveDependencies = false)
    {
        // A null mutator or read-only mode makes the call a no-op with no refresh.
        if (_isReadOnly || mutate is null)
            return;
        if (ResolveTargets(ids) is not (_, var targets))
            return;

        // The drag commit context, and with it the display-task list, is built only when
        // dependency resolution is requested; otherwise each task is simply recalculated.
        var ctx = resolveDependencies ? BuildDragCommitContext(0) : null;
        var allTasks = ctx != null ? GetCurrentDisplayTasks() : null;

        foreach (var task in targets)
        {
            mutate(task);
            // The calendar is resolved after the mutation, so an edit that changes the task's
            // calendar mapping is honoured.
            var cal = _mapService.GetCalendarForTask(task);
            var calSvc = _calendarCache.GetOrCreate(cal);
            if (ctx != null)
            {
                // The candidates for conflict resolution are the other tasks that share at least
                // one assigned resource with this task.
                var others = allTasks!.Where(t => t.Id != task.Id && t.AssignedResourceIdSet.Overlaps(task.AssignedResourceIdSet)).ToList();
                ctx.ResolveConflictsAndPropagate(task, others, calSvc);
            }
            else
            {
                _schedulingService.Recalculate(task, calSvc);
            }
        }
        // One refresh for the whole batch, not one per task.
        RefreshAfterBulkChange();
    }

    private void RefreshAfterBulkChange()
    {
        // Order matters: summaries roll up and filtered rows and layouts are refreshed before
        // bindings reset, so listeners see the new layout.
        OnTaskDataChanged();
        RefreshFilteredTasksIfActive();
        // Row layouts are only flagged here; they are rebuilt lazily where the flag is read.
        _rowLayoutsDirty = true;
        RefreshDependencyConflicts();
        _tasks.ResetBindings();
        InvalidateGantt(contentChanged: true);
    }

    public bool AddTask(GanttTask task)
    {
        // A task with subtasks is flattened and added node by node; every other input, null
        // included, goes straight to the command layer.
        if (task is not null && task.SubTasks.Count > 0)
            return AddTaskSubtree(task);
        return _commands.AddTask(task);
    }

    public bool UpdateTask(GanttTask task) => _commands.UpdateTask(task);

    public bool UpsertTask(GanttTask task)
    {
        // A null task is rejected here, before the id lookup.
        if (task == null)
        {
            return false;
        }

        // Presence is decided by id alone: an existing id updates, anything else adds.
        return GetTaskById(task.Id) == null ? AddTask(task) : UpdateTask(task);
    }

    /// <summary>
    /// Ajoute la racine et ses descendants (<see cref="GanttTask.SubTasks"/>) à plat dans le modèle ;
    /// identifiant manquant (&lt;= 0) renseigné par le prochain libre.
    /// </summary>
    private bool AddTaskSubtree(GanttTask root)
    {
        // Only the root gets an id here; the allocator is given both the task list and the parked
        // tasks.
        if (root!.Id <= 0)
        {
            root.Id = TaskIdAllocator.AllocateNextFreeId(_tasks, UnassignedParking.Parked);
        }

        var flat = new List<GanttTask> { root };
        // Flatten works on the list in place, and the loop adds whatever the list then holds.
        _hierarchyService.Flatten(flat);

        var any = false;
        foreach (var t in flat)
        {
            // |= keeps adding after a failed add; the result is true if at least one node was
            // added.
            any |= _commands.AddTask(t);
        }

        return any;
    }

    public bool RemoveTask(int taskId) => _commands.RemoveTask(taskId);

    /// <summary>
    /// Linear scan; with duplicate ids the first match wins.
    /// </summary>
    public GanttTask? GetTaskById(int taskId) => _tasks.FirstOrDefault(t => t.Id == taskId);

    public void RefreshResourceCalendar(WorkCalendar calendar)
    {
        // Registration must come before the cache refresh, and the change event is committed last,
        // once both are done.
        ArgumentNullException.ThrowIfNull(calendar);
        _mapService.RegisterCalendar(calendar);
        _calendarCache.Refresh(calendar);
        _calendarChanges.Commit(new CalendarChangedEventArgs { Kind = CalendarChangeKind.ResourceBreaksRefreshed, CalendarId = calendar.Id }, true);
    }

    public void RefreshResourceBreaks(int resourceId, IEnumerable<WorkBreak>? breaks, string? baseCalendarId = null)
    {
        // Null breaks become an empty list, which clears the resource's breaks.
        var breakList = breaks?.ToList() ?? new List<WorkBreak>();
        if (_breakEdit.SetBreaks(resourceId, breakList, true))
        {
            // A true result from SetBreaks clears the break selection by raising the event with
            // null.
            RaiseBreakSelectionChanged(null);
        }

        var resource = _resourceBacking.FindById(resourceId);
        var baseId = ResolveBreakBaseCalendarId(resourceId, baseCalendarId, resource);
        // An unknown base id falls back to the control's current calendar.
        var baseCalendar = _mapService.TryGetCalendarById(baseId, out var found) ? found : GetCurrentCalendar();
        // A derived per-resource calendar id, e.g. base "std" and resource 42 give "std#res42".
        var calendarId = $"{baseCalendar.Id}#res{resourceId}";
        var resourceCalendar = ResourceBreakCalendarBuilder.Build(baseCalendar, calendarId, breakList);
        _mapService.RegisterCalendar(resourceCalendar);
        // Maps by the resource object when it is found in the backing list, otherwise by raw id.
        if (resource != null)
        {
            _mapService.MapResource(resource, calendarId);
        }
        else
        {
            _mapService.MapResource(resourceId, calendarId);
        }

        // The cache refresh and the change event both target the derived calendar, not the base
        // one.
        _calendarCache.Refresh(resourceCalendar);
        _calendarChanges.Commit(new CalendarChangedEventArgs { Kind = CalendarChangeKind.ResourceBreaksRefreshed, CalendarId = calendarId, ResourceId = resourceId }, true);
    }

    private string ResolveBreakBaseCalendarId(int resourceId, string? explicitBaseId, Resource? resource)
    {
        // A non-blank explicit base id always wins.
        if (!string.IsNullOrWhiteSpace(explicitBaseId))
        {
            return explicitBaseId;
        }

        var currentId = resource != null ? _mapService.GetCalendarForResource(resource).Id : _mapService.GetCalendarForResourceId(resourceId).Id;
        var suffix = $"#res{resourceId}";
        // Strips this resource's own suffix so repeated refreshes don't stack ids: "std#res42"
        // resolves back to "std" instead of producing "std#res42#res42".
        return currentId.EndsWith(suffix, StringComparison.Ordinal) ? currentId[..^suffix.Length] : currentId;
    }

    public int SelectedTaskCount => _selectionService.SelectedCount;

    public void SelectTask(GanttTask task) => _selectionService.Select(task);

    public void SyncScrollFromGrid(int rowIndex) => _scrollSyncManager.SyncScrollFromGrid(rowIndex);

    internal void ResyncGridToChartScroll()
    {
        // No-op before the window handle exists.
        if (!IsHandleCreated)
        {
            return;
        }

        // Redraws only when the resync reports a change; false skips content invalidation.
        if (_scrollSyncManager.ResyncGridToChart())
        {
            InvalidateGantt(false);
        }
    }

    public void SelectTaskById(int taskId) => _selectionService.SelectById(taskId);

    #region Public Methods

    /// <summary>
    /// Indique si le redimensionnement des tâches est autorisé.
    /// </summary>
    public bool AllowTaskResize 
    { 
        get => _allowTaskResize; 
        set => _allowTaskResize = value; 
    }

    /// <summary>
    /// Mode lecture seule : aucune édition utilisateur de la planification, ni des liens de précédence.
    /// Complément de <see cref="AllowTaskResize"/>.
    /// </summary>
    public bool IsReadOnly
    {
        get => _isReadOnly;
        set
        {
            // An unchanged value skips both the cancellation and the cursor update.
            if (_isReadOnly == value)
                return;
            _isReadOnly = value;
            // Entering read-only aborts gestures already in progress; leaving it cancels nothing.
            if (value)
                CancelActiveEditingInteractions();
            if (GanttCanvas != null)
                GanttCanvas.Cursor = ResolveIdleCursor();
        }
    }

    private void CancelActiveEditingInteractions()
    {
        var anyCanceled = false;

        if (_taskDragHandler.IsDragging)
        {
            // Captured before cancelling, so the highlight is cleared only if one was actually
            // shown.
            var hadMovableHighlight = _taskDragHandler.MovableResourceIds != null;
            _taskDragHandler.CancelDrag();
            if (hadMovableHighlight)
                ClearDragHighlight();
            _moveCoordinator?.HideGhost();
            anyCanceled = true;
        }
        if (_taskResizeHandler.IsResizing)
        {
            _taskResizeHandler.CancelResize();
            anyCanceled = true;
        }
        if (_mouseEventProcessor.IsDependencyDragging)
        {
            _mouseEventProcessor.CancelDependencyDrag();
            anyCanceled = true;
        }
        // The break-edit gesture is cancelled every time but does not set anyCanceled, so on its
        // own it triggers no repaint or cursor reset.
        _mouseEventProcessor.CancelBreakEditGesture();

        // Lens drill-in : un drag lens en attente est abandonné.
        _lensPendingDragTask = null;

        // The cursor reset and repaint happen only when a drag, resize or link drag was actually
        // cancelled.
        if (anyCanceled)
        {
            GanttCanvas.Cursor = ResolveIdleCursor();
            InvalidateGantt(contentChanged: true);
        }
    }

    /// <summary>
    /// Sélectionne le mode de déplacement des tâches (éditable à l'exécution).
    /// </summary>
    public TaskMoveMode TaskMoveMode
    {
        get => _taskMoveMode;
        set
        {
            // Same value skips SetTaskMoveModeInternal.
            if (_taskMoveMode == value)
                return;

            SetTaskMoveModeInternal(value);
        }
    }

    /// <summary>
    /// Mode de propagation des calculs lorsqu'une tâche est modifiée ou que ses liens changent.
    /// Permet d'ajuster dynamiquement l'étendue des modifications.
    /// </summary>
    public SchedulePropagationMode SchedulePropagationMode
    {
        get => _schedulePropagationMode;
        set => _schedulePropagationMode = value;
    }

    /// <summary>
    /// Déplace la tâche sélectionnée vers l'avant selon la granularité courante.
    /// </summary>
    /// <returns>True si un déplacement a été appliqué.</returns>
    public bool MoveSelectedTaskForward()
    {
        // Moves by _moveAmount in _currentMoveUnit; with _moveAmount = 1 this is +1 and the
        // backward variant is -1.
        return MoveSelectedTask(_moveAmount);
    }

    /// <summary>
    /// Déplace la tâche sélectionnée vers l'arrière selon la granularité courante.
    /// </summary>
    /// <returns>True si un déplacement a été appliqué.</returns>
    public bool MoveSelectedTaskBackward()
    {
        return MoveSelectedTask(-_moveAmount);
    }

    /// <summary>
    /// Déplace la tâche sélectionnée selon la granularité courante.
    /// </summary>
    /// <param name="amount">Quantité signée à appliquer (positif = avant, négatif = arrière).</param>
    /// <returns>True si un déplacement a été appliqué.</returns>
    public bool MoveSelectedTask(int amount)
    {
        var task = GetSelectedTask();
        // Without a selected task nothing moves and the result is false.
        if (task == null)
        {
            return false;
        }

        return MoveTask(task, _currentMoveUnit, amount);
    }

    /// <summary>
    /// Déplace la tâche sélectionnée selon l'unité fournie.
    /// </summary>
    /// <param name="unit">Unité temporelle à utiliser.</param>
    /// <param name="amount">Montant signé du déplacement.</param>
    /// <returns>True si le déplacement a été appliqué.</returns>
    public bool MoveSelectedTaskByUnit(MoveUnit unit, int amount)
    {
        var task = GetSelectedTask();
        if (task == null)
        {
            return false;
        }

        return MoveTask(task, unit, amount);
    }

    /// <summary>
    /// Applique un déplacement arbitraire sur une tâche en fonction de l'unité indiquée.
    /// </summary>
    /// <param name="task">Tâche à déplacer.</param>
    /// <param name="unit">Unité temporelle.</param>
    /// <param name="amount">Montant signé.</param>
    /// <returns>True si la tâche a été modifiée.</returns>
    public bool MoveTask(GanttTask task, MoveUnit unit, int amount)
    {
        // Read-only refuses every move, keyboard-driven or programmatic.
        if (_isReadOnly)
        {
            return false;
        }

        bool moved = _movementCoordinator.MoveTask(task, unit, amount);

        // Refreshes only after a real move; unlike RefreshAfterBulkChange, it neither refreshes
        // filtered rows nor flags row layouts dirty.
        if (moved)
        {
            OnTaskDataChanged();
            RefreshDependencyConflicts();
            _tasks.ResetBindings();
            InvalidateGantt();
        }

        return moved;
    }

    #endregion

    #region Private Methods

    private void InitializeGanttChart()
    {
        // Initialiser l'API orientée grille
        TaskGridView.GanttChart = this;
        
        SetupScrollSynchronization();
        SetupEventHandlers();
        TaskGridView.FiltersChanged += OnFiltersChanged;
        TaskGridView.SelectionChanged += OnGridSelectionChanged;
        Load += GanttChartControl_Load;
        Resize += GanttChartControl_Resize;
    }

    private void SetupScrollSynchronization()
    {
        _scrollSyncManager.SetupScrollSynchronization();
    }

    private void SetupEventHandlers()
    {
        // Canvas handler wiring; each handler below runs on the UI thread as a normal WinForms
        // event.
        GanttCanvas.PaintSurface += OnGanttCanvasPaint;
        GanttCanvas.MouseWheel += OnGanttCanvasMouseWheel;
        GanttCanvas.MouseDown += OnGanttCanvasMouseDown;
        GanttCanvas.MouseUp += OnGanttCanvasMouseUp;
        // The raw MouseMove handler drives panning and the drag ghost on every event, unsampled.
        GanttCanvas.MouseMove += OnGanttCanvasMouseMoveGhost;
        GanttCanvas.MouseDoubleClick += OnGanttCanvasMouseDoubleClick;
        GanttCanvas.MouseCaptureChanged += OnGanttCanvasMouseCaptureChanged;
        // Leaving the canvas clears the link hover seed.
        GanttCanvas.MouseLeave += (_, _) => SetDependencyHoverSeed(null);
        GanttCanvas.SizeChanged += (_, _) =>
        {
            // Close the lens preview on canvas resize.
            if (_lensController is { State: LensPreviewState.Visible } lc)
                _lensController.Close(LensCloseReason.ViewChanged);
        };
        GanttCanvas.KeyDown += OnGanttCanvasKeyDown;
        GanttCanvas.KeyUp += OnGanttCanvasKeyUp;
        GanttCanvas.PreviewKeyDown += OnGanttCanvasPreviewKeyDown;

        // Disposes any earlier subscription so a repeated setup does not deliver moves twice.
        _mouseSubscription?.Dispose();
        // Sample passes on only the latest move in each 16 ms window, and ObserveOn marshals it
        // back to the synchronization context current at setup time.
        _mouseSubscription = Observable.FromEventPattern<MouseEventArgs>(GanttCanvas, "MouseMove")
            .Sample(TimeSpan.FromMilliseconds(16)) // ~60fps
            .ObserveOn(SynchronizationContext.Current!)
            .Subscribe(pattern => HandleMouseMove(pattern.EventArgs));

        _tasks.SortingStarted += OnTasksSortingStarted;
        _tasks.SortingCompleted += OnTasksSortingCompleted;
        // Gives the task list a reference to this control.
        _tasks.UIControl = this;
        _tasks.ListChanged += OnTasksListChanged;
        _resourceBacking.View.ListChanged += OnResourcesListChanged;
        
        _renderer.ZoomState.LevelChanged += OnZoomLevelChanged;
        _renderer.ZoomState.PixelsChanged += OnZoomPixelsChanged;
        _zoomFactorState.Changed += OnZoomFactorStateChanged;
    }

    private void OnTasksSortingStarted(object? sender, EventArgs e)
    {
        // Sorting start only repaints; the scroll bars are updated when sorting completes.
        InvalidateGantt();
    }

    private void OnTasksSortingCompleted(object? sender, EventArgs e)
    {
        UpdateScrollBars();
        InvalidateGantt();
    }

    private void OnTasksListChanged(object? sender, ListChangedEventArgs e)
    {
        // Runs on every list change, with a full invalidation only when the change type is Reset.
        _splitSetHighlight.InvalidateData(e.ListChangedType == ListChangedType.Reset);
        // The remaining work is skipped while sorting, because OnTasksSortingCompleted updates the
        // scroll bars and redraws afterwards.
        if (!_tasks.IsSorting)
        {
            _movableHighlight.OnDataChanged();
            _selectionService.RefreshSelection();
            // Appearance-only changes cannot alter row extents, so the scroll bar update is
            // skipped.
            if (!GanttTaskAppearanceProperties.IsAppearanceOnlyChange(e))
            {
                UpdateScrollBars();
            }
            InvalidateGantt();
        }

    }

    private void OnResourcesListChanged(object? sender, ListChangedEventArgs e)
    {
        // A resource list change flags row layouts dirty and cancels any in-progress break-edit
        // gesture.
        _rowLayoutsDirty = true;
        _movableHighlight.OnDataChanged();
        _mouseEventProcessor.CancelBreakEditGesture();
        RefreshCalendarBreakBlocksIfEnabled();
        UpdateScrollBars();
        InvalidateGantt();
    }

    /// <summary>
    /// Met à jour l'affichage
    /// </summary>
    private void UpdateLayout()
    {
        // Does nothing before the split container exists or while the control has zero width.
        if (MainSplitContainer == null || Width == 0) return;
        _leftWidth.Apply(MainSplitContainer, LeftPanelMaxWidth, HostLeftPanelWidth);
    }

    private void OnGanttCanvasMouseDown(object? sender, MouseEventArgs e)
    {
        // Un clic gauche libère l'override de surbrillance avant de traiter le clic.
        if (e.Button == MouseButtons.Left)
        {
            // Released before the pan and lens branches, so it happens even when the click is
            // consumed there.
            _splitSetHighlight.ReleaseOverride();
        }

        // In panning mode a left click only starts a pan; the lens and the processor never see it.
        if (_interactionMode == InteractionMode.Panning && e.Button == MouseButtons.Left)
        {
            BeginPan(ToLogicalMouse(e));
            return;
        }

        // Lens drill-in: clic inside popup → route to popup task; clic outside → dismiss
        // lens and fall through to canvas-level processing.
        if (_lensController is { State: LensPreviewState.Visible } lc && _lensRenderer is not null)
        {
            // Mouse coordinates are converted to logical canvas space before the popup hit test.
            var canvasPt = new SKPoint(ToLogicalX(e.X), ToLogicalY(e.Y));
            if (_lensController.HitTestPopup(canvasPt))
            {
                HandleLensPopupMouseDown(e, canvasPt);
                return;
            }
            // A click outside the popup closes the lens and continues to normal processing.
            _lensController.Close(LensCloseReason.ExternalClick);
        }

        _mouseEventProcessor.ProcessMouseDown(ToLogicalMouse(e));
    }

    /// <summary>
    /// Handles a mouse-down inside the drill-in lens popup. Bypasses the canvas-level processor
    /// and routes directly to the lens hit registry.
    /// </summary>
    private void HandleLensPopupMouseDown(MouseEventArgs e, SKPoint canvasPt)
    {
        // A hit on popup chrome with no task does nothing.
        if (!_lensRenderer!.TryHitTaskInPopup(canvasPt, out var lensTaskId))
            return;
        // Tasks are looked up in the filter-aware view, so an id that is filtered out is ignored.
        var task = _taskView.FilterAwareTasks.FirstOrDefault(t => t.Id == lensTaskId);
        if (task is null)
            return;

        // TaskClicked fires for left and right buttons before any selection change.
        if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
        {
            TaskClicked?.Invoke(this, new TaskClickedEventArgs { TaskId = task.Id, Task = task, Button = e.Button, Location = e.Location });
        }

        if (e.Button == MouseButtons.Right)
        {
            // A right click closes the lens and selects the task unless it is already selected or
            // the toggle modifier is held; the public event goes first, and the built-in menu
            // opens only if the event is not cancelled and built-in menus are enabled.
            _clickedTaskId = task.Id;
            _lensController?.Close(LensCloseReason.ModalOpened);
            if (!_selectionService.SelectedTaskIds.Contains(task.Id)
                && !_mouseShortcuts.IsHeld(MouseModifierRole.ToggleSelection, ActiveModifiers()))
                _selectionService.Select(task);
            var args = ContextMenuRequestFactory.CreateForChart(null, task.Id, null, _selectionService.SelectedTaskIds, e.Location, GanttCanvas.PointToScreen(e.Location), null);
            ContextMenuRequested?.Invoke(this, args);
            if (!args.Cancel && UseBuiltInContextMenu)
                _contextMenuManager.ShowTaskContextMenu(GanttCanvas, e.Location, task.Id, task.Name);
            return;
        }

        // Toggle takes precedence over extend when both modifiers are held.
        if (e.Button == MouseButtons.Left && _mouseShortcuts.IsHeld(MouseModifierRole.ToggleSelection, ActiveModifiers()))
        {
            _selectionService.ToggleSelect(task);
            return;
        }

        if (e.Button == MouseButtons.Left && _mouseShortcuts.IsHeld(MouseModifierRole.ExtendSelection, ActiveModifiers()))
        {
            _selectionService.Select(task);
            return;
        }

        // Other buttons stop here after the TaskClicked check.
        if (e.Button != MouseButtons.Left) return;

        // Plain click: select now (locked → always; unlocked → defer when inside a multi-selection, else now).
        if (!MultiSelectDragPlan.ShouldDeferSelectionCollapse(
                !_isReadOnly, false, _selectionService.SelectedTaskIds.Contains(task.Id)))
            _selectionService.Select(task);

        // Read-only mode selects the task but never arms a drag.
        if (_isReadOnly)
            return;

        // Arms a pending drag with the task, the press point and the modifiers held at press time;
        // mouse-up clears it if no drag has started.
        _lensPendingDragTask = task;
        _lensPendingDragMouseDown = new Point(e.X, e.Y);
        _lensPendingDragModifiers = ModifierKeys;
    }

    /// <summary>
    /// Starts an in-lens drag. The task's drag-time geometry is taken from the task bounds
    /// nearest to the lens source bounds.
    /// </summary>
    private void StartLensDrag(GanttTask task)
    {
        var movableIds = ResolveMovableResourceIds(task);

        // Empty bounds mean there is no lens source to match against.
        var lb = _lensController?.SourceBounds ?? SKRect.Empty;
        // Without source bounds, any bar of the task is used; otherwise the bar nearest the centre
        // of the source bounds.
        if (!(lb.IsEmpty
            ? _renderer.TryGetTaskBounds(task.Id, out var lensBounds)
            : _renderer.TryGetTaskBoundsNearest(task.Id, lb.MidX, lb.MidY, out lensBounds)))
        {
            // With no bar bounds the pending drag is dropped and no drag starts.
            _lensPendingDragTask = null;
            return;
        }

        // The drag starts from a synthetic cursor at the bar's centre, truncated to int, not from
        // the real press point.
        int mouseX = (int)lensBounds.MidX;
        int mouseY = (int)lensBounds.MidY;
        _taskDragHandler.TryStartDrag(
            task,
            mouseX,
            mouseY,
            movableIds,
            _renderer.ScrollX,
            _renderer.ScrollY,
            lensBounds.Left,
            lensBounds.Top,
            lensBounds.Height,
            lensBounds.Width,
            BuildDragSnapContext(task),
            modifiers: _lensPendingDragModifiers,
            companions: _mouseEventProcessor.BuildDragCompanions(task, mouseX, mouseY));

        // The movable-resource highlight is shown only when ResolveMovableResourceIds returns a
        // set.
        if (movableIds != null)
        {
            BeginDragHighlight(movableIds);
            _mouseEventProcessor.MarkMovableHighlightShown();
        }

        GanttCanvas.Cursor = Cursors.SizeAll;
        // The lens closes only after the drag has started, so the source bounds were still
        // readable above.
        _lensController?.Close(LensCloseReason.ViewChanged);
        _lensPendingDragTask = null;
        _dragAutoScrollTimer?.Start();
    }

    private void OnGanttCanvasMouseCaptureChanged(object? sender, EventArgs e)
    {
        if (!GanttCanvas.Capture)
        {
            // Losing capture always ends an active pan.
            if (_isPanning)
                EndPan();
            // If capture is lost while the left button is still down, the rubber band and
            // break-edit gestures are cancelled.
            if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left)
            {
                _mouseEventProcessor.CancelRubberBand();
                _mouseEventProcessor.CancelBreakEditGesture();
            }
        }
    }

    private void OnGanttCanvasMouseUp(object? sender, MouseEventArgs e)
    {
        // Releasing after a pan ends it and skips every other mouse-up handling.
        if (_isPanning)
        {
            EndPan();
            return;
        }

        // Lens drill-in: if popup is visible and no drag or resize is in progress,
        // route to click-only selection.
        if (_lensController is { State: LensPreviewState.Visible }
            && _lensController.HitTestPopup(new SKPoint(ToLogicalX(e.X), ToLogicalY(e.Y))))
        {
            // The pending lens drag is consumed whether or not a drag began.
            var pending = _lensPendingDragTask;
            _lensPendingDragTask = null;
            // A release inside the popup with no drag or resize is a plain click that selects the
            // pending task; an active drag falls through so it commits normally.
            if (!_taskDragHandler.IsDragging && !_taskResizeHandler.IsResizing)
            {
                if (pending is not null)
                    _selectionService.Select(pending);
                return;
            }
        }

        _lensPendingDragTask = null;
        // The park drop is tried first; when it succeeds, normal mouse-up processing is skipped
        // entirely.
        if (TryCommitParkDropAtCursor(Cursor.Position))
            return;

        // The ghost is hidden and the cursor reset before the processor handles the release.
        _moveCoordinator?.HideGhost();
        GanttCanvas.Cursor = ResolveIdleCursor();
        _mouseEventProcessor.ProcessMouseUp(ToLogicalMouse(e));
    }

    private void OnGanttCanvasMouseMoveGhost(object? sender, MouseEventArgs e)
    {
        // Panning uses logical mouse coordinates, while the drag ghost uses screen coordinates.
        if (_isPanning)
        {
            UpdatePan(ToLogicalMouse(e));
        }
        else
        {
            UpdateMainDragGhost(GanttCanvas.PointToScreen(e.Location));
        }
    }

    /// <summary>
    /// Commits a park drop only when the cursor is inside the unassigned canvas.
    /// Returns true if the park committed (the caller should skip normal mouse-up processing).
    /// </summary>
    internal bool TryCommitParkDropAtCursor(Point cursorScreen)
    {
        // Requires an active drag with a drag task, a move coordinator and a cursor inside the
        // unassigned canvas; otherwise false.
        if (!_taskDragHandler.IsDragging || _taskDragHandler.DragTask is not { } draggedTask || _moveCoordinator == null || !IsCursorInsideUnassignedCanvas(cursorScreen))
            return false;

        // Prefers the ghost's anchor and falls back to the anchor resolved from the task's
        // main-chart bar.
        var anchor = _moveCoordinator.GhostAnchor is { } ghostAnchor ? ghostAnchor : ResolveMainDragAnchor(draggedTask.Id);
        // The drag is cancelled rather than committed, so the chart applies no move before the
        // task is parked.
        _taskDragHandler.CancelDrag();
        _moveCoordinator.HideGhost();
        ClearDragHighlight();
        GanttCanvas.Cursor = Cursors.Default;
        ParkTaskToUnassignedAtDropPosition(draggedTask.Id, cursorScreen, anchor);
        return true;
    }

    #endregion
}
