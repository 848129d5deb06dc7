/*
 * Provides the Gantt chart control's break editing and campaign highlighting, plus shorthand
 * properties that forward to the render pipeline and selection-sync objects. Public break methods
 * and the gesture callbacks OnBreakCreateRequested and OnBreakModifyRequested follow one path.
 * Each raises a cancellable "-ing" event, then commits either to the resource's supplied break
 * list through CommitSuppliedBreaks or to a per-resource calendar copy through
 * ApplyCalendarBlockEdit. It then selects the result and raises the matching "-ed" event.
 * Calendar-origin blocks are re-derived from the calendars for the current view range when
 * editing, its settings or the supplied lists change. The interaction mode decides whether break
 * editing is on, and turning it on cancels other editing gestures.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Services;
using SyncGantt.Services.Lens;
using SyncGantt.Utils;
using NodaTime;
using Timer = System.Windows.Forms.Timer;

namespace SyncGantt.Controls
{
    public partial class GanttChartControl : UserControl, IGanttCommandHost, IParkUnparkContext, IAuxGanttHostContext, IGanttMenuHost, IGanttRenderHost, ISelectionSyncHost
    {
        /// <summary>
        /// Composite format for the suffix that names a resource's own editable calendar copy. The
        /// refresh path and the block-edit path must both format it with invariant culture, so that
        /// the ids they build match when looked up.
        /// </summary>
        private const string OwnCalendarSuffixFormat = "#res{0}";
        private SplitSetHighlightCoordinator _splitSetHighlight;
        private CampaignHighlightCoordinator _campaignHighlight;
        SyncGantt.Components.GanttChartRenderer _renderer;
        TaskViewBacking _taskView;
        private ViewportVisibilityCoordinator _viewportVisibility;
        private ZoomPreviewCoordinator _zoomPreviewCoordinator;
        private const int ZoomSettleDebounceMs = 100;
        private Timer _dragAutoScrollTimer;
        private IDisposable? _mouseSubscription;
        private ScrollSyncManager _scrollSyncManager;
        private ServiceProvider? _serviceProvider;
        private IWorkCalendarService _calendarService;
        private ISchedulingService _schedulingService;
        private IRowOverlapResolver _rowOverlapResolver;
        /// <summary>
        /// Calendar registry used here to look up calendars by id, register per-resource copies and
        /// map a resource to a calendar id.
        /// </summary>
        private ResourceCalendarMapService _mapService;
        private ITaskMovementCoordinator _movementCoordinator;
        private ITaskHierarchyService _hierarchyService;
        private ITaskRollupService _rollupService;
        bool _inRollup;
        List<int> _pendingCollapsedTaskIds;
        List<int> _pendingPinnedMovableTaskIds;
        int? _pendingInitialSelectedTaskId;
        DateTime? _pendingInitialScrollDate;
        private ICalendarServiceCache _calendarCache;
        private IWorkCalendarService _collapsedOverrideService;
        private readonly CalendarChangeBatch _calendarChanges;
        private GanttRenderPipeline _renderPipeline;
        private bool _selectionGuidesDragActive;
        private MovableResourceHighlightCoordinator _movableHighlight;
        private LensPreviewController _lensController;
        LensPreviewRenderer _lensRenderer;
        /// <summary>Task awaiting a lens-preview drag threshold (MouseDown → move past threshold).</summary>
        GanttTask _lensPendingDragTask;
        Point _lensPendingDragMouseDown;
        Keys _lensPendingDragModifiers;
        TaskMoveMode _taskMoveMode;
        SchedulePropagationMode _schedulePropagationMode;
        /// <summary>
        /// When set, DeleteSelectedBreak refuses to delete, and break-edit mode shows the default
        /// cursor instead of the crosshair.
        /// </summary>
        private bool _isReadOnly;
        private bool _gridRowHeightSyncQueued;
        private int? _overlapTopTaskId;
        private DependencyViolationCoordinator _violationCoordinator;
        private List<DependencyViolationState> _pendingDependencyViolations;
        private MouseEventProcessor _mouseEventProcessor;
        private ViewportFramePresenter _framePresenter;
        /// <summary>
        /// Starts in Pointer mode; IsBreakEditMode, ResolveIdleCursor and
        /// SyncBreakEditWithInteractionMode all read this value.
        /// </summary>
        private InteractionMode _interactionMode = InteractionMode.Pointer;
        private bool _isPanning = false;
        private int _panStartMouseX, _panStartMouseY;
        private int _panStartScrollX, _panStartScrollY;
        TaskSelectionService _selectionService;
        SelectionSyncCoordinator _selectionSync;
        private GanttKeyboardHandler _keyboardHandler;
        KeyboardCommandProcessor _keyboardCommandProcessor;
        GanttContextMenuManager _contextMenuManager;
        GanttTaskCommandService _commands;
        AuxChartHost _auxHost;
        OrderGanttHost _orderHost;
        UnassignedGanttHost _unassignedHost;
        IUnassignedTaskService _unassignedService;
        bool _dragPreviewFollowsCalendar;
        bool _auxHeaderFontCustomized;
        Func<GanttTask, IEnumerable<TaskIconInfo>> _userTaskIconResolver;
        private bool _showDependencyViolations;
        /// <summary>
        /// Win32 message id for horizontal mouse-wheel input.
        /// </summary>
        private const int WM_MOUSEHWHEEL = 0x020E;
        private const int HorizontalWheelScrollStepPx = 64;
        private int _framePresentDeferDepth;

        TaskMoveCoordinator _moveCoordinator;
        ParkUnparkInteraction _parkUnpark;
        bool _dragInfraInitialized;
        internal const int DragAutoScrollEdgeBand = 36;
        private bool _hScrollNeeded = false;
        private const int DragAutoScrollMaxStep = 24;
        private IContainer components;
        private SplitContainer OrderGanttSplitContainer;
        private SplitContainer OrderGanttInnerSplit;
        private SplitContainer UnassignedSplitContainer;
        private SplitContainer UnassignedInnerSplit;
        private SplitContainer UnassignedRightSplitContainer;
        private SplitContainer OuterSplitContainer;
        private SplitContainer MainSplitContainer;
        private SplitContainer AuxSplitContainer;
        internal GanttGridViewControl TaskGridView;
        private SKControl GanttCanvas;
        private VScrollBar VerticalScrollBar;
        private HScrollBar LeftHScrollBar;
        private HScrollBar RightHScrollBar;
        private Panel ScrollBarPanel;

        /// <summary>
        /// Installs ClampBreakProposal as the coordinator's clamp callback, so proposed extents for
        /// calendar-origin blocks are bounded by the resource's working calendar before they are
        /// committed.
        /// </summary>
        private void WireBreakEditClamp()
        {
            _breakEdit.ClampProposal = ClampBreakProposal;
        }

        /// <summary>
        /// The setter derives the next mode from the current one through InteractionModeResolver
        /// and applies it with SetInteractionMode, so break editing shares the single mode-change
        /// entry point.
        /// </summary>
        public bool IsBreakEditMode
        {
            get => _interactionMode == InteractionMode.BreakEdit;
            set => SetInteractionMode(InteractionModeResolver.ApplyBreakEdit(_interactionMode, value));
        }

        public event EventHandler<BreakCreatingEventArgs>? BreakCreating;
        public event EventHandler<BreakCreatedEventArgs>? BreakCreated;
        public event EventHandler<BreakModifyingEventArgs>? BreakModifying;
        public event EventHandler<BreakModifiedEventArgs>? BreakModified;
        public event EventHandler<BreakDeletingEventArgs>? BreakDeleting;
        public event EventHandler<BreakDeletedEventArgs>? BreakDeleted;
        public event EventHandler<BreakDoubleClickedEventArgs>? BreakDoubleClicked;
        public event EventHandler<BreakSelectionChangedEventArgs>? BreakSelectionChanged;

        /// <summary>
        /// Null breaks throw before any state changes. A true result from SetBreaks is reported to
        /// listeners as a cleared selection. Calendar blocks are then re-derived and the chart
        /// repainted.
        /// </summary>
        public void SetResourceBreaks(int resourceId, IEnumerable<WorkBreak> breaks)
        {
            ArgumentNullException.ThrowIfNull(breaks);
            if (_breakEdit.SetBreaks(resourceId, breaks, false))
            {
                RaiseBreakSelectionChanged(null);
            }
            RefreshCalendarBreakBlocksIfEnabled();
            InvalidateGantt();
        }

        public IReadOnlyList<WorkBreak> GetResourceBreaks(int resourceId)
        {
            // ToArray returns a new array, so callers cannot change the coordinator's list through
            // the result.
            return _breakEdit.GetBreaks(resourceId).ToArray();
        }

        public ResourceBreakRef? SelectedBreak => _breakEdit.SelectedBreak;

        /// <summary>
        /// Returns false when nothing was selected; in that case no event is raised and no repaint
        /// is requested.
        /// </summary>
        public bool ClearBreakSelection()
        {
            if (!_breakEdit.ClearSelection())
            {
                return false;
            }
            RaiseBreakSelectionChanged(null);
            InvalidateGantt();
            return true;
        }

        /// <summary>
        /// Returns false in three cases: the chart is read-only, nothing is selected, or a
        /// BreakDeleting handler cancels. BreakDeleted is raised only after the removal has been
        /// committed.
        /// </summary>
        public bool DeleteSelectedBreak()
        {
            if (_isReadOnly)
            {
                return false;
            }
            ResourceBreakRef? selected = _breakEdit.SelectedBreak;
            if (selected is null)
            {
                return false;
            }
            BreakDeletingEventArgs deleting = new() { Resource = selected.Resource, Break = selected.Break };
            BreakDeleting?.Invoke(this, deleting);
            if (deleting.Cancel)
            {
                return false;
            }
            // A calendar-origin block is deleted by editing the resource's calendar copy, with the
            // block as the removed range and nothing added in its place.
            if (selected.Break.Origin == BreakOrigin.Calendar)
            {
                ApplyCalendarBlockEdit(selected.Resource, selected.Break, null, selected.Break.BreakType);
            }
            else
            {
                // List.Remove drops only the first break equal to the selection, so an identical
                // duplicate in the supplied list stays.
                List<WorkBreak> list = _breakEdit.GetSuppliedBreaks(selected.Resource.Id).ToList();
                list.Remove(selected.Break);
                CommitSuppliedBreaks(selected.Resource.Id, list);
            }
            BreakDeleted?.Invoke(this, new BreakDeletedEventArgs { Resource = selected.Resource, Break = selected.Break });
            return true;
        }

        /// <summary>
        /// The old settings are captured before applying so the effect of the change can be
        /// compared. If the settings did not change or editing is off, nothing is repainted. A
        /// change in opacity forces a rebuild of the base layer, and toggling IncludeCalendarBreaks
        /// re-derives the calendar blocks.
        /// </summary>
        public void SetBreakEditSettings(BreakEditSettings? settings)
        {
            BreakEditSettings oldSettings = _breakEdit.Settings;
            if (!_breakEdit.ApplySettings(settings) || !_breakEdit.IsEnabled)
            {
                return;
            }
            if (!_breakEdit.Settings.TaskBarOpacity.Equals(oldSettings.TaskBarOpacity))
            {
                ApplyBreakEditTaskLayerOpacity();
                _baseLayerDirty = true;
            }
            if (_breakEdit.Settings.IncludeCalendarBreaks != oldSettings.IncludeCalendarBreaks)
            {
                RefreshCalendarBreakBlocksIfEnabled();
            }
            InvalidateGantt();
        }

        public BreakEditSettings GetBreakEditSettings()
        {
            return _breakEdit.Settings.Clone();
        }

        /// <summary>
        /// hadSelection is read before SetEnabled, because disabling can drop the selection. If the
        /// enabled state is already correct, the method returns early. Enabling cancels any other
        /// editing gesture and the rubber band so they do not run alongside break gestures.
        /// Disabling reports a cleared selection if one existed. Calendar blocks and task opacity
        /// are refreshed either way, followed by a full repaint.
        /// </summary>
        private void SyncBreakEditWithInteractionMode()
        {
            bool enable = _interactionMode == InteractionMode.BreakEdit;
            bool hadSelection = _breakEdit.SelectedBreak is not null;
            if (!_breakEdit.SetEnabled(enable))
            {
                return;
            }
            if (enable)
            {
                CancelActiveEditingInteractions();
                _mouseEventProcessor.CancelRubberBand();
            }
            else if (hadSelection)
            {
                RaiseBreakSelectionChanged(null);
            }
            RefreshCalendarBreakBlocksIfEnabled();
            ApplyBreakEditTaskLayerOpacity();
            InvalidateGantt(true);
        }

        private void ApplyBreakEditTaskLayerOpacity()
        {
            // Task bars are dimmed to the configured opacity only while break editing is on; 1f
            // restores full opacity.
            _renderer.TaskLayerOpacity = _breakEdit.IsEnabled ? _breakEdit.Settings.TaskBarOpacity : 1f;
        }

        /// <summary>
        /// The crosshair appears only in break-edit mode on an editable chart; read-only charts
        /// keep the default cursor in that mode.
        /// </summary>
        private Cursor ResolveIdleCursor() => _interactionMode switch
        {
            InteractionMode.Panning => Cursors.SizeAll,
            InteractionMode.BreakEdit when !_isReadOnly => Cursors.Cross,
            _ => Cursors.Default,
        };

        /// <summary>
        /// Returns null in four cases: the grid is in task-tree mode, no resource lies under y, the
        /// resource has no row geometry, or y falls outside that resource's row band. On a hit it
        /// returns the resource with its content-space row top and height.
        /// </summary>
        private BreakEditRowTarget? ResolveBreakEditRowAtY(int y)
        {
            if (TaskGridView.IsTaskTreeMode)
            {
                return null;
            }
            int headerHeight = _renderer.EffectiveHeaderHeight;
            List<Resource> orderedResources = GetOrderedResourcesForLayout();
            List<RowLayoutInfo> rowLayouts = EnsureRowLayouts();
            Resource? resource = TaskDragHandler.ResolveResourceAtMouseY(
                y,
                headerHeight,
                _renderer.ScrollY,
                _taskMoveMode,
                rowLayouts,
                orderedResources,
                _renderer.RowHeight);
            if (resource is null)
            {
                return null;
            }
            (int rowTop, float rowHeight) geometry;
            var resolvedGeometry = DragRowSnapMath.ResolveRowGeometry(orderedResources, rowLayouts, resource.Id, _renderer.RowHeight);
            if (resolvedGeometry.HasValue)
                geometry = resolvedGeometry.GetValueOrDefault();
            else
                return null;
            // Converts control y into content space. For example, with header 40, ScrollY 200 and
            // y 100, localY is 200 + 60 = 260.
            int localY = _renderer.ScrollY + (y - headerHeight);
            // The row band is half-open. With rowTop 240 and height 30, localY 260 hits the row,
            // while 270 belongs to the next row.
            if (localY < geometry.rowTop || localY >= geometry.rowTop + geometry.rowHeight)
            {
                return null;
            }
            return new BreakEditRowTarget(resource, geometry.rowTop, geometry.rowHeight);
        }

        /// <summary>
        /// When editing is off or calendar breaks are excluded, this only clears the derived
        /// blocks. Otherwise each resource receives the blocks derived from its calendar over
        /// ViewStart to ViewEnd, capped by MaxCalendarBreakHours. Resources that are no longer
        /// present are emptied. Any change is reported as a cleared selection.
        /// </summary>
        private void RefreshCalendarBreakBlocksIfEnabled()
        {
            if (!_breakEdit.IsEnabled || !_breakEdit.Settings.IncludeCalendarBreaks)
            {
                if (_breakEdit.ClearCalendarBreaks())
                {
                    RaiseBreakSelectionChanged(null);
                }
                return;
            }
            bool changed = false;
            // Ids of the resources that still exist, used afterwards to empty blocks for resources
            // that have been removed.
            HashSet<int> present = new();
            // Derivation cache keyed by calendar id with ordinal comparison, so resources sharing
            // a calendar derive its blocks only once per refresh.
            Dictionary<string, List<WorkBreak>> derivedByBaseId = new(StringComparer.Ordinal);
            foreach (Resource resource in _resourceBacking.All)
            {
                present.Add(resource.Id);
                WorkCalendar baseCalendar = ResolveBreakEditBaseCalendar(resource, out string baseId);
                // Blocks already edited into the resource's own copy are shown from that copy.
                if (!_breakEdit.IsCalendarManaged(resource.Id) && _mapService.TryGetCalendarById(baseId + String.Format(CultureInfo.InvariantCulture, OwnCalendarSuffixFormat, resource.Id), out WorkCalendar own))
                {
                    (baseCalendar, baseId) = (own, own.Id);
                }
                if (!derivedByBaseId.TryGetValue(baseId, out List<WorkBreak>? derived))
                {
                    derived = CalendarBreakDerivation.Derive(
                        baseCalendar, _renderer.ViewStart, _renderer.ViewEnd, _breakEdit.Settings.MaxCalendarBreakHours);
                    derivedByBaseId[baseId] = derived;
                }
                // Using |= means a single changed resource is enough to raise the selection event,
                // and every resource is still updated.
                changed |= _breakEdit.SetCalendarBreaks(resource.Id, derived);
            }
            // Tracked resources that are absent from the backing list get an empty block list, so
            // their old blocks stop being drawn.
            foreach (int trackedId in _breakEdit.CalendarBreakResourceIds)
            {
                if (!present.Contains(trackedId))
                {
                    changed |= _breakEdit.SetCalendarBreaks(trackedId, Array.Empty<WorkBreak>());
                }
            }
            if (changed)
            {
                RaiseBreakSelectionChanged(null);
            }
        }

        private void ReleaseBreakSelectionOutside(IReadOnlyCollection<int> visibleResourceIds)
        {
            // An empty visible set with no active resource filter keeps the current selection, so
            // only a real filter result can release it.
            if (visibleResourceIds.Count == 0 && !TaskGridView.HasAnyResourceFilter)
            {
                return;
            }
            if (_breakEdit.ReleaseSelectionOutside(visibleResourceIds))
            {
                RaiseBreakSelectionChanged(null);
            }
        }

        private WorkCalendar ResolveBreakEditBaseCalendar(Resource resource, out string baseId)
        {
            // baseId keeps the resolved id even when that calendar is not registered; in that case
            // the current calendar is returned as its content.
            baseId = ResolveBreakBaseCalendarId(resource.Id, null, resource);
            return _mapService.TryGetCalendarById(baseId, out WorkCalendar calendar)
                ? calendar
                : GetCurrentCalendar();
        }

        /// <summary>
        /// Calendar blocks are edited per date on the resource's own calendar copy. removed and
        /// added may each be null, which covers create (added only), delete (removed only) and
        /// modify (both). The final calendar is applied through RefreshResourceCalendar.
        /// </summary>
        private void ApplyCalendarBlockEdit(Resource resource, WorkBreak? removed, WorkBreak? added, string name)
        {
            WorkCalendar baseCalendar = ResolveBreakEditBaseCalendar(resource, out string baseId);
            // Each resource edits its own copy of the calendar, named as the base id plus "#res"
            // and the resource id, with invariant culture. Resource 42 on base "Std" edits
            // "Std#res42". The suffix check stops a second edit from appending the suffix again.
            string ownSuffix = String.Format(CultureInfo.InvariantCulture, OwnCalendarSuffixFormat, resource.Id);
            if (!baseId.EndsWith(ownSuffix, StringComparison.Ordinal))
            {
                baseId += ownSuffix;
                // A copy left by an earlier edit is reused; otherwise the base is cloned under the
                // new id, registered, and announced as Registered.
                if (_mapService.TryGetCalendarById(baseId, out WorkCalendar existing))
                {
                    baseCalendar = existing;
                }
                else
                {
                    baseCalendar = CalendarBreakDerivation.CloneWithId(baseCalendar, baseId);
                    _mapService.RegisterCalendar(baseCalendar);
                    CalendarChanged?.Invoke(this, new CalendarChangedEventArgs
                    {
                        Kind = CalendarChangeKind.Registered,
                        CalendarId = baseId,
                    });
                }
                // Only resources that are not calendar-managed are remapped to their copy here,
                // and listeners are told with ResourceMapped. Calendar-managed resources have
                // their breaks refreshed at the end instead.
                if (!_breakEdit.IsCalendarManaged(resource.Id))
                {
                    _mapService.MapResource(resource, baseId);
                    CalendarChanged?.Invoke(this, new CalendarChangedEventArgs
                    {
                        Kind = CalendarChangeKind.ResourceMapped,
                        CalendarId = baseId,
                        ResourceId = resource.Id,
                    });
                }
            }
            // The sorted set merges the dates of the removed and added blocks. A move within one
            // day therefore applies a single change on that day, carrying both clamped slices.
            SortedSet<DateTime> dates = new();
            if (removed != null)
            {
                foreach (DateTime day in CalendarBreakDerivation.DatesOf(removed))
                {
                    dates.Add(day);
                }
            }
            if (added != null)
            {
                foreach (DateTime day in CalendarBreakDerivation.DatesOf(added))
                {
                    dates.Add(day);
                }
            }
            WorkCalendar edited = baseCalendar;
            foreach (DateTime day in dates)
            {
                // Each call returns a new calendar that feeds the next date, so edits accumulate
                // across every affected date. Each block is clamped to the date being edited.
                edited = CalendarBreakDerivation.ApplyBlockChangeOnDate(
                    edited,
                    day,
                    removed is null ? null : CalendarBreakDerivation.ClampToDay(removed, day),
                    added is null ? null : CalendarBreakDerivation.ClampToDay(added, day),
                    name);
            }
            RefreshResourceCalendar(edited);
            if (_breakEdit.IsCalendarManaged(resource.Id))
            {
                RefreshResourceBreaks(resource.Id, _breakEdit.GetSuppliedBreaks(resource.Id), baseId);
            }
        }

        /// <summary>
        /// Creation is allowed at any time when the new break will be supplied, using the same rule
        /// that OnBreakCreateRequested applies. Otherwise the time must be creatable in the
        /// resource's base calendar.
        /// </summary>
        private bool CanBeginBreakCreate(Resource resource, DateTime time)
        {
            return _breakEdit.HasSuppliedList(resource.Id)
                || !_breakEdit.Settings.IncludeCalendarBreaks
                || CalendarBreakDerivation.IsCreatableTime(ResolveBreakEditBaseCalendar(resource, out _), time);
        }

        /// <summary>
        /// Only calendar-origin proposals are clamped. For an existing break this depends on its
        /// origin; for a new one it uses the origin rule of creation. The anchor is the break's
        /// current extent, or the proposal itself when creating. Move gestures are flagged so the
        /// clamp can treat them as moves.
        /// </summary>
        private (DateTime start, DateTime end) ClampBreakProposal(Resource resource, BreakGestureKind kind, WorkBreak? target, DateTime start, DateTime end)
        {
            if (!(target is not null
                    ? target.Origin == BreakOrigin.Calendar
                    : !_breakEdit.HasSuppliedList(resource.Id) && _breakEdit.Settings.IncludeCalendarBreaks))
            {
                return (start, end);
            }
            (DateTime, DateTime) anchor = target != null ? (target.Start, target.End) : (start, end);
            (DateTime start, DateTime end) clamped = CalendarBreakDerivation.ClampToWorkingWindow(
                ResolveBreakEditBaseCalendar(resource, out _), start, end, kind == BreakGestureKind.Move, anchor);
            // With no working run left to bind it, an existing break keeps its
            // original place rather than committing an empty block.
            return target is not null && clamped.end <= clamped.start
                ? (target.Start, target.End)
                : clamped;
        }

        private WorkBreak? FindCalendarBlockOverlapping(int resourceId, DateTime start, DateTime end)
        {
            // The overlap test is half-open, so a block from 10:00 to 12:00 does not match a query
            // from 12:00 to 13:00.
            return _breakEdit.GetBreaks(resourceId)
                .FirstOrDefault(b => b.Origin == BreakOrigin.Calendar && b.Start < end && start < b.End);
        }

        private void OnBreakCreateRequested(BreakCreatingEventArgs creating)
        {
            // The origin is set before BreakCreating is raised. The break is then built from the
            // event args after handlers run, so any change a handler makes to times, type, key or
            // origin is honored.
            creating.Origin = _breakEdit.HasSuppliedList(creating.Resource.Id) || !_breakEdit.Settings.IncludeCalendarBreaks
                ? BreakOrigin.Supplied
                : BreakOrigin.Calendar;
            BreakCreating?.Invoke(this, creating);
            if (creating.Cancel)
            {
                return;
            }
            WorkBreak candidate = new(creating.StartTime, creating.EndTime, creating.BreakType, creating.Key, creating.Origin);
            WorkBreak committed;
            if (creating.Origin == BreakOrigin.Calendar)
            {
                ApplyCalendarBlockEdit(creating.Resource, null, candidate, creating.BreakType);
                // After the calendar edit, the derived block may differ from the candidate. The
                // overlapping derived block is therefore what gets selected and reported, falling
                // back to the candidate if none is found.
                committed = FindCalendarBlockOverlapping(creating.Resource.Id, candidate.Start, candidate.End) ?? candidate;
            }
            else
            {
                List<WorkBreak> list = _breakEdit.GetSuppliedBreaks(creating.Resource.Id).ToList();
                list.Add(candidate);
                CommitSuppliedBreaks(creating.Resource.Id, list);
                committed = candidate;
            }
            SelectBreakAndNotify(new ResourceBreakRef(creating.Resource, committed));
            BreakCreated?.Invoke(this, new BreakCreatedEventArgs { Resource = creating.Resource, Break = committed });
        }

        private void OnBreakModifyRequested(BreakGestureCommit commit)
        {
            ResourceBreakRef? target = commit.Break;
            if (target is null)
            {
                return;
            }
            // Every gesture kind other than the two resizes is reported as a Move.
            BreakModificationKind kind = commit.Kind switch
            {
                BreakGestureKind.ResizeStart => BreakModificationKind.ResizeStart,
                BreakGestureKind.ResizeEnd => BreakModificationKind.ResizeEnd,
                _ => BreakModificationKind.Move,
            };
            BreakModifyingEventArgs modifying = new()
            {
                Resource = target.Resource,
                Break = target.Break,
                Kind = kind,
                ProposedStart = commit.Start,
                ProposedEnd = commit.End,
            };
            BreakModifying?.Invoke(this, modifying);
            if (modifying.Cancel)
            {
                return;
            }
            // The with-expression keeps type, key and origin and changes only the extent.
            WorkBreak modified = target.Break with { Start = commit.Start, End = commit.End };
            WorkBreak committed;
            if (target.Break.Origin == BreakOrigin.Calendar)
            {
                ApplyCalendarBlockEdit(target.Resource, target.Break, modified, target.Break.BreakType);
                committed = FindCalendarBlockOverlapping(target.Resource.Id, modified.Start, modified.End) ?? modified;
            }
            else
            {
                List<WorkBreak> list = _breakEdit.GetSuppliedBreaks(target.Resource.Id).ToList();
                // The supplied break is located by equality. If it is no longer in the list, the
                // method stops without committing, selecting or raising BreakModified.
                int previousIndex = list.IndexOf(target.Break);
                if (previousIndex < 0)
                {
                    return;
                }
                list[previousIndex] = modified;
                CommitSuppliedBreaks(target.Resource.Id, list);
                committed = modified;
            }
            SelectBreakAndNotify(new ResourceBreakRef(target.Resource, committed));
            BreakModified?.Invoke(this, new BreakModifiedEventArgs
            {
                Resource = target.Resource,
                OriginalBreak = target.Break,
                Break = committed,
                Kind = kind,
            });
        }

        /// <summary>
        /// Supplied lists of calendar-managed resources go through RefreshResourceBreaks with no
        /// base calendar id. All other resources follow the same path as SetResourceBreaks.
        /// </summary>
        private void CommitSuppliedBreaks(int resourceId, List<WorkBreak> list)
        {
            if (_breakEdit.IsCalendarManaged(resourceId))
            {
                RefreshResourceBreaks(resourceId, list, null);
                return;
            }
            if (_breakEdit.SetBreaks(resourceId, list, false))
            {
                RaiseBreakSelectionChanged(null);
            }
            RefreshCalendarBreakBlocksIfEnabled();
            InvalidateGantt();
        }

        private void SelectBreakAndNotify(ResourceBreakRef target)
        {
            // BreakSelectionChanged is raised only when Select reports that the selection actually
            // changed.
            if (_breakEdit.Select(target))
            {
                RaiseBreakSelectionChanged(target);
            }
        }

        private void RaiseBreakSelectionChanged(ResourceBreakRef? selected)
        {
            BreakSelectionChanged?.Invoke(this, new BreakSelectionChangedEventArgs { Selected = selected });
        }

        BreakEditCoordinator IGanttRenderHost.BreakEdit => _breakEdit;

        private void InitializeCampaignHighlight()
        {
            // The providers are lambdas, so each highlight pass reads the live task list, parked
            // tasks and selection.
            _campaignHighlight = new CampaignHighlightCoordinator(
                tasksProvider: CampaignTaskSource,
                selectionProvider: () => _selectionService.SelectedTaskIds,
                requestRepaint: () => InvalidateGantt());
        }

        /// <summary>
        /// Parked tasks stay in the same highlight world as chart tasks: a parked
        /// leader's campaign band fans toward its held followers. Parked tasks are
        /// never drawn, so they contribute frames and participation — nothing else.
        /// </summary>
        private IEnumerable<GanttTask> CampaignTaskSource()
        {
            IReadOnlyList<ParkedTask> parked = UnassignedParking.Parked;
            if (parked.Count == 0)
            {
                // When nothing is parked, the chart's task list is returned directly without
                // building a concatenation.
                return _tasks;
            }
            return _tasks.Concat(parked.Select(p => p.Task));
        }

        public void SetCampaignHighlightSettings(CampaignHighlightSettings? settings)
        {
            _campaignHighlight.ApplySettings(settings);
        }

        public CampaignHighlightSettings GetCampaignHighlightSettings()
        {
            return _campaignHighlight.Settings.Clone();
        }

        public void HighlightCampaign(string campaignId)
        {
            _campaignHighlight.Highlight(campaignId);
        }

        public void ClearCampaignHighlight()
        {
            _campaignHighlight.Clear();
        }

        internal IReadOnlyCollection<string> HighlightedCampaignIds => _campaignHighlight.HighlightedCampaignIds;
        /// <summary>
        /// These look like fields but forward to _taskView and _renderPipeline. Writes such as
        /// _baseLayerDirty go straight into the pipeline's state, and those objects must exist
        /// before any of these members is read.
        /// </summary>
        private SortableBindingList<GanttTask> _tasks => _taskView.Tasks;
        internal GanttRenderPipeline RenderPipeline => _renderPipeline;
        private bool _isPainting => _renderPipeline.IsPainting;
        private bool _baseLayerDirty { get => _renderPipeline.BaseLayerDirty; set => _renderPipeline.BaseLayerDirty = value; }
        private bool _resourceTaskMapDirty { get => _renderPipeline.ResourceTaskMapDirty; set => _renderPipeline.ResourceTaskMapDirty = value; }
        private List<RowLayoutInfo> _rowLayoutsCache => _renderPipeline.RowLayoutsCache;
        private bool _rowLayoutsDirty { get => _renderPipeline.RowLayoutsDirty; set => _renderPipeline.RowLayoutsDirty = value; }

        /// <summary>
        /// The selection-sync coordinator owns this flag and the click state below, so the control
        /// and the coordinator read and write the same values.
        /// </summary>
        private bool _suppressChartSelectionSync
        {
            get => _selectionSync.SuppressChartSelectionSync;
            set => _selectionSync.SuppressChartSelectionSync = value;
        }

        private DateTime _clickedTime
        {
            get => _selectionSync.ClickedTime;
            set => _selectionSync.ClickedTime = value;
        }

        private int _clickedTaskId
        {
            get => _selectionSync.ClickedTaskId;
            set => _selectionSync.ClickedTaskId = value;
        }

        private Resource? _clickedResource
        {
            get => _selectionSync.ClickedResource;
            set => _selectionSync.ClickedResource = value;
        }

        private AuxChartControl? _unassignedChartControl => _unassignedHost.ChartControl;

        /// <summary>
        /// Created on first access from the parking store and dependency service, then cached for
        /// later calls.
        /// </summary>
        public IUnassignedTaskService UnassignedTaskService =>
            _unassignedService ??= new UnassignedTaskService(_parking, _dependencyService);

        public UnassignedTaskParking UnassignedParking => _parking;

        public IGanttDialogProvider? DialogProvider { get; set; }

        public event EventHandler<DependencyConflictEventArgs>? DependencyConflictsChanged;
        public event EventHandler<TaskClickedEventArgs>? TaskClicked;
        public event EventHandler<TaskClickedEventArgs>? TaskDoubleClicked;
        public event EventHandler<TaskActivatingEventArgs>? TaskActivating;
        public event EventHandler<TaskSelectionChangedEventArgs>? TaskSelectionChanged;
        public event EventHandler<UnassignedTaskSelectionChangedEventArgs>? UnassignedTaskSelectionChanged;
        public event EventHandler<TaskModifyingEventArgs>? TaskModifying;
        public event EventHandler<TaskModifiedEventArgs>? TaskModified;
    }
}
