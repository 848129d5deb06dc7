/*
 * Loads tasks into the chart, applies calendar changes, and sets the display options and settings
 * that the renderer and task grid read. LoadTasks rebuilds the task list in a fixed order:
 * hierarchy, allocation links, per-task scheduling, link normalization and rollup. Then it
 * restores pending collapse, violation and selection state and sets the view range. The calendar
 * methods record each change through _calendarChanges, and ApplyCalendarChanges re-schedules all
 * tasks and raises CalendarChanged for each recorded change. The dependency display modes decide
 * which (predecessor, successor) link keys the renderer shows, taken from the hovered task or the
 * selection. Most setters write a value to _renderer and redraw, and most settings objects are
 * cloned on the way in and the way out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Services;
using SyncGantt.Utils;

namespace SyncGantt.Controls
{
    public partial class GanttChartControl : UserControl, IGanttCommandHost, IParkUnparkContext, IAuxGanttHostContext, IGanttMenuHost, IGanttRenderHost, ISelectionSyncHost
    {
        /// <summary>
        /// Gets a task's scheduler in two steps: the map service picks the calendar for the task,
        /// and the cache returns or creates the calendar service for that calendar, the same lookup
        /// LoadTasks does inline.
        /// </summary>
        private IWorkCalendarService ResolveTaskCalendar(GanttTask task) =>
            _calendarCache.GetOrCreate(_mapService.GetCalendarForTask(task));

        /// <summary>
        /// Edits bar style for the context targets, either the multi-selection or the clicked task.
        /// With no targets the result changes the control-wide style and fill mode; with targets
        /// the applier writes per-task changes. Without a dialog provider nothing happens.
        /// </summary>
        internal void OpenTaskBarStyleDialog()
        {
            if (DialogProvider is null)
            {
                return;
            }

            var targets = ResolveContextTargetTasks();
            // The first target, if there is one, goes in as the reference task, along with the
            // global style, fill mode, progress layout and the number of targets being edited.
            var context = SyncGantt.Services.TaskBarStyleEditApplier.BuildContext(
                targets.Count > 0 ? targets[0] : null,
                TaskBarStyle,
                _renderer.BarFillMode,
                targets.Count,
                _renderer.ProgressBarLayout);
            var result = DialogProvider.EditTaskBarStyle(this, context);
            // A null result leaves every style and mode unchanged.
            if (result is null)
            {
                return;
            }

            if (targets.Count == 0)
            {
                // The global style is written only when its value differs from what the dialog was
                // shown, so confirming without edits causes no SetTaskBarStyle call.
                if (!result.Style.ValueEquals(context.Style))
                {
                    SetTaskBarStyle(result.Style);
                }

                // Mode is optional. When it is null or equal to the shown global mode, fill mode
                // stays as it is. Full maps to true, and any other mode maps to false (accent
                // stripe).
                if (result.Mode is { } m && m != context.GlobalMode)
                {
                    SetFullBarColorMode(m == BarFillMode.Full);
                }
                return;
            }

            // The chart is redrawn only when ApplyToTasks reports that at least one task changed.
            if (SyncGantt.Services.TaskBarStyleEditApplier.ApplyToTasks(targets, context, result))
            {
                InvalidateGantt();
            }
        }

        /// <summary>
        /// With more than one task selected, returns every selected task in _tasks order. Otherwise
        /// it returns only the clicked task, even when a different single task is selected, and an
        /// empty list when no task has the clicked id. Example: selection {2,4,9} gives three
        /// tasks; selection {2} with clicked id 7 gives [task 7].
        /// </summary>
        private List<GanttTask> ResolveContextTargetTasks()
        {
            if (_selectionService.SelectedCount > 1)
            {
                return _tasks.Where(t => _selectionService.IsSelected(t.Id)).ToList();
            }

            var clicked = _tasks.FirstOrDefault(t => t.Id == _clickedTaskId);
            return clicked is null ? [] : [clicked];
        }

        internal void OpenDependencyLinkStyleDialog()
        {
            if (DialogProvider is null)
            {
                return;
            }

            var result = DialogProvider.EditDependencyLinkStyle(this, DependencyLinkStyle);
            if (result is not null)
            {
                SetDependencyLinkStyle(result);
            }
        }

        #region 화살표 조작

        /// <summary>
        /// Works on the link the mouse processor holds as a (predecessor id, successor id) pair.
        /// Conflicts are refreshed and the chart redrawn only when the service reports that the
        /// type actually changed.
        /// </summary>
        internal void ChangeDependencyTypeInternal(DependencyType newType)
        {
            if (_mouseEventProcessor.SelectedDependency is null)
            {
                return;
            }

            var (prevId, succId) = _mouseEventProcessor.SelectedDependency.Value;

            var allTasks = GetCurrentDisplayTasks();
            var changed = _dependencyService.ChangeDependencyType(prevId, succId, newType, allTasks);
            if (changed)
            {
                RefreshDependencyConflicts();
                InvalidateGantt();
            }
        }

        /// <summary>
        /// Read-only mode blocks deletion. After removal, the selected link is cleared in both the
        /// mouse processor and the renderer, and the active badge is dropped, so neither keeps
        /// pointing at the removed pair.
        /// </summary>
        internal void DeleteSelectedDependency()
        {
            if (_isReadOnly || _mouseEventProcessor.SelectedDependency is null)
            {
                return;
            }

            var (prevId, succId) = _mouseEventProcessor.SelectedDependency.Value;
            var currentTasks = GetCurrentDisplayTasks();
            _dependencyService.RemoveDependency(prevId, succId, currentTasks);

            // 상태 초기화
            _mouseEventProcessor.SelectedDependency = null;
            _renderer.SetSelectedDependency(null);
            _renderer.ClearActiveBadge();

            RefreshDependencyConflicts();
            InvalidateGantt();
        }

        #endregion

        /// <summary>
        /// Guards against re-entry: while _inRollup is set, any nested call that arrives during
        /// hierarchy refresh or rollup returns at once. The flag is reset in finally, so an
        /// exception cannot leave later data changes ignored. Visible-task and row invalidation run
        /// after the guard is released.
        /// </summary>
        private void OnTaskDataChanged()
        {
            // 이미 롤업 중이면 무시 (무한 루프 방지)
            if (_inRollup)
            {
                return;
            }

            _inRollup = true;

            try
            {
                // 1. 계층 구조 및 메타데이터 갱신
                _hierarchyService.RefreshHierarchyMetadata(_tasks);

                // 2. 상위 업무 날짜 요약 롤업 수행
                _rollupService.RollupAll(_tasks);
            }
            finally
            {
                _inRollup = false;
            }

            // 3. UI 리프레시 (가상화 데이터 무효화)
            _taskView.InvalidateVisibleTasks();

            // Marks row layouts for recomputation instead of rebuilding them here.
            _rowLayoutsDirty = true;
            RefreshTaskTreeGridRowsIfActive();
        }

        /// <summary>
        /// Acts only in task tree mode. Grid rows are rebuilt while chart selection sync is
        /// suppressed, so selection events raised by the rebuild are not pushed back to the chart.
        /// The previous flag value is restored rather than false, so an outer suppression such as
        /// ToggleTaskExpansionViaGlyph's stays in place. Finally the selection service's ids are
        /// applied back to the grid.
        /// </summary>
        private void RefreshTaskTreeGridRowsIfActive()
        {
            if (!TaskGridView.IsTaskTreeMode)
            {
                return;
            }

            bool wasSuppressed = _suppressChartSelectionSync;
            _suppressChartSelectionSync = true;
            try
            {
                TaskGridView.RefreshTaskTreeRows(GetRenderTasks());
            }
            finally
            {
                _suppressChartSelectionSync = wasSuppressed;
            }

            SyncGridSelection(_selectionService.SelectedTaskIds);
        }

        public WorkCalendar GetCurrentCalendar()
        {
            return _calendarService.Calendar;
        }

        /// <summary>
        /// Returns a new list, so adding or removing items on it does not change _tasks, though the
        /// task objects themselves are shared.
        /// </summary>
        public IEnumerable<GanttTask> GetTasks()
        {
            return _tasks.ToList();
        }

        /// <summary>
        /// Returns the renderer's live list; edits made through it show up after RefreshGuideLines.
        /// </summary>
        public IList<GuideLine> GetGuideLines() => _renderer.GuideLines;

        /// <summary>
        /// Replaces the contents in place, so a list obtained earlier from GetGuideLines sees the
        /// new lines.
        /// </summary>
        public void SetGuideLines(IEnumerable<GuideLine> lines)
        {
            _renderer.GuideLines.Clear();
            foreach (var l in lines)
            {
                _renderer.GuideLines.Add(l);
            }

            InvalidateGantt();
        }

        public void RefreshGuideLines() => InvalidateGantt();

        /// <summary>
        /// 외부(MainForm)에서 파싱이 완료된 객체 리스트를 전달받아 화면을 초기화합니다.
        /// </summary>
        public void LoadTasks(IEnumerable<GanttTask> tasks)
        {
            // List-change notifications stay off during the rebuild so bound views are not told
            // about each Clear and Add. They are switched back on further down and followed by a
            // single ResetBindings.
            _resourceBacking.MarkAllocationsDirty();
            _tasks.RaiseListChangedEvents = false;
            _tasks.Clear();
            var taskList = tasks.ToList();
            _hierarchyService.Flatten(taskList);
            // Allocations read from JSON hold only ids; they are linked to their resources before
            // each task looks up its resource's calendar.
            _resourceBacking.EnsureAllocationsLinked(taskList);
            foreach (var task in taskList)
            {
                var taskCalendar = _mapService.GetCalendarForTask(task);
                var taskScheduler = _calendarCache.GetOrCreate(taskCalendar);

                _schedulingService.Recalculate(task, taskScheduler);
                _tasks.Add(task);
            }

            // Runs after every task is added and scheduled, so normalization, hierarchy metadata
            // and the summary rollup see the whole recalculated set.
            DependencyLinkNormalizer.Normalize(_tasks);
            _hierarchyService.RefreshHierarchyMetadata(_tasks);
            _rollupService.RollupAll(_tasks);
            // Expansion state starts fresh. Pending collapsed ids are applied only when they
            // resolve to a summary task, so unknown or non-summary ids are skipped, and the
            // pending set is used once and then dropped.
            _expansionState.Clear();
            if (_pendingCollapsedTaskIds is { Count: > 0 })
            {
                foreach (var id in _pendingCollapsedTaskIds)
                {
                    var t = _tasks.FirstOrDefault(t => t.Id == id);
                    if (t is { IsSummary: true })
                    {
                        _expansionState.SetExpanded(id, false);
                    }
                }
                _pendingCollapsedTaskIds = null;
            }
            RecalculateFilterProjectionIfActive();
            _taskView.InvalidateVisibleTasks();
            _rowLayoutsDirty = true;
            _renderPipeline.ForgetLanePlacement();
            _resourceTaskMapDirty = true;

            _tasks.RaiseListChangedEvents = true;
            _tasks.ResetBindings();
            RefreshTaskTreeGridRowsIfActive();
            if (_tasks.Count > 0)
            {
                // The view runs from the earliest start at midnight to the day after the latest
                // end at midnight, plus one month. Example: tasks spanning 3 Mar 14:00 to 20 Mar
                // 09:30 give ViewStart 3 Mar 00:00 and ViewEnd 21 Apr 00:00. With no tasks the
                // view range is left unchanged.
                var minDate = _tasks.Min(t => t.StartDate);
                var maxDate = _tasks.Max(t => t.EndDate);

                minDate = new DateTime(minDate.Year, minDate.Month, minDate.Day, 0, 0, 0);
                maxDate = new DateTime(maxDate.Year, maxDate.Month, maxDate.Day, 0, 0, 0).AddDays(1); // 다음 날 00시

                _renderer.ViewStart = minDate;
                _renderer.ViewEnd = maxDate.AddMonths(1);
            }
            RefreshCalendarBreakBlocksIfEnabled();
            // Live violations are recomputed only when violation display is on. Pending violation
            // states are applied once after that and then cleared.
            if (_showDependencyViolations)
            {
                _violationCoordinator.Refresh(_tasks);
            }
            if (_pendingDependencyViolations is { Count: > 0 })
            {
                _dependencyService.ApplyViolationStates(_pendingDependencyViolations, _tasks);
                _pendingDependencyViolations = null;
            }
            // Pending pins and the initial selection are applied after bindings are reset and grid
            // rows refreshed. Scroll bars are updated before the pending initial date is scrolled
            // to.
            PinPendingMovableTasks();
            if (_pendingInitialSelectedTaskId is int selectedId)
            {
                SelectTaskById(selectedId);
                _pendingInitialSelectedTaskId = null;
            }
            UpdateScrollBars();
            ScrollToPendingInitialDate();

            InvalidateGantt();
        }

        /// <summary>
        /// Sets the default calendar in the cache, the renderer and the map service, then commits
        /// with timeline remeasurement always requested.
        /// </summary>
        public void ApplyCalendar(WorkCalendar calendar)
        {
            _calendarCache.UpdateDefault(calendar);
            _renderer.SetCalendar(calendar);
            _mapService.SetDefaultCalendar(calendar);

            _calendarChanges.Commit(new CalendarChangedEventArgs
            {
                Kind = CalendarChangeKind.DefaultApplied,
                CalendarId = calendar.Id
            }, remeasureTimeline: true);
        }

        /// <summary>
        /// Registers the calendar with the map service and refreshes the cache's entry for it. The
        /// timeline is remeasured only when IsNonWorkingCollapseEffective is true.
        /// </summary>
        public void RegisterCalendar(WorkCalendar calendar)
        {
            ArgumentNullException.ThrowIfNull(calendar);
            _mapService.RegisterCalendar(calendar);
            _calendarCache.Refresh(calendar);

            _calendarChanges.Commit(new CalendarChangedEventArgs
            {
                Kind = CalendarChangeKind.Registered,
                CalendarId = calendar.Id
            }, IsNonWorkingCollapseEffective);
        }

        /// <summary>
        /// The whole list is checked before anything is registered, so a null entry throws with no
        /// calendar registered. The registrations run inside a BeginCalendarUpdate scope that is
        /// disposed when the method returns. An empty list registers nothing.
        /// </summary>
        public void RegisterCalendars(IEnumerable<WorkCalendar> calendars)
        {
            ArgumentNullException.ThrowIfNull(calendars);
            var list = calendars.ToList();
            if (list.Exists(c => c is null))
            {
                throw new ArgumentException("캘린더 목록에 null이 있습니다.", nameof(calendars));
            }

            using var _ = BeginCalendarUpdate();
            foreach (var calendar in list)
            {
                RegisterCalendar(calendar);
            }
        }

        public IDisposable BeginCalendarUpdate() => _calendarChanges.Begin();

        /// <summary>
        /// When the resource is loaded, the mapping goes through the resource object; otherwise
        /// only the id is mapped.
        /// </summary>
        public void MapResource(int resourceId, string calendarId)
        {
            // A loaded resource takes the id onto itself too, since its own CalendarId is read before the map.
            var resource = _resourceBacking.FindById(resourceId);
            if (resource != null) _mapService.MapResource(resource, calendarId);
            else _mapService.MapResource(resourceId, calendarId);

            _calendarChanges.Commit(new CalendarChangedEventArgs
            {
                Kind = CalendarChangeKind.ResourceMapped,
                CalendarId = calendarId,
                ResourceId = resourceId
            }, IsNonWorkingCollapseEffective);
        }

        /// <summary>
        /// Break blocks are refreshed and every task is re-scheduled before the redraw.
        /// CalendarChanged is raised last, once per change in list order, so handlers already see
        /// the updated schedule.
        /// </summary>
        private void ApplyCalendarChanges(
            bool remeasureTimeline,
            IReadOnlyList<CalendarChangedEventArgs> changes)
        {
            RefreshCalendarBreakBlocksIfEnabled();
            RecalculateAllTasks();
            if (remeasureTimeline)
            {
                UpdateScrollBars();
            }

            InvalidateGantt();

            foreach (var change in changes)
            {
                CalendarChanged?.Invoke(this, change);
            }
        }

        public DependencyDisplayMode CurrentDependencyDisplayMode => _dependencyDisplayMode;

        /// <summary>
        /// Setting the current value does nothing. Turning the feature off clears the hover seed,
        /// so selection-driven filtering falls back to the selected tasks.
        /// </summary>
        public bool ShowDependencyHighlightAtMouseOver
        {
            get => _dependencyHoverHighlight.Enabled;
            set
            {
                if (_dependencyHoverHighlight.Enabled == value)
                {
                    return;
                }
                _dependencyHoverHighlight.Enabled = value;
                if (!value)
                {
                    SetDependencyHoverSeed(null);
                }
            }
        }

        /// <summary>
        /// Hidden also clears the filter and the selected link. All clears the filter. The two
        /// selection modes rebuild the filter from hover or selection. Any other value only stores
        /// the mode and redraws.
        /// </summary>
        public void SetDependencyDisplayMode(DependencyDisplayMode mode)
        {
            _dependencyDisplayMode = mode;
            switch (mode)
            {
                case DependencyDisplayMode.Hidden:
                    _renderer.SetDependencyVisibleFilter(null);
                    _renderer.ShowDependencyLinks = false;
                    _mouseEventProcessor.SelectedDependency = null;
                    _renderer.SetSelectedDependency(null);
                    break;
                case DependencyDisplayMode.All:
                    _renderer.SetDependencyVisibleFilter(null);
                    _renderer.ShowDependencyLinks = true;
                    break;
                case DependencyDisplayMode.SelectedOnly:
                case DependencyDisplayMode.SelectedChain:
                    _renderer.ShowDependencyLinks = true;
                    ApplySelectionDependencyFilter();
                    break;
            }
            InvalidateGantt();
        }

        /// <summary>
        /// Showing only moves Hidden to All, so SelectedOnly or SelectedChain stays in place when
        /// links are already visible. Hiding moves any other mode to Hidden.
        /// </summary>
        public void SetDependencyLinksVisible(bool show)
        {
            if (show)
            {
                if (_dependencyDisplayMode == DependencyDisplayMode.Hidden)
                {
                    SetDependencyDisplayMode(DependencyDisplayMode.All);
                }
            }
            else if (_dependencyDisplayMode != DependencyDisplayMode.Hidden)
            {
                SetDependencyDisplayMode(DependencyDisplayMode.Hidden);
            }
        }

        /// <summary>
        /// The seed is the hovered task when there is one, otherwise all selected ids. Example:
        /// hovered 5 with selection {2,3} gives seeds {5}. Chain mode collects keys along the
        /// dependency chain; the other mode adds each seed's direct links. With no seeds the filter
        /// is an empty set. Returns false when the current filter already holds the same keys.
        /// </summary>
        private bool ApplySelectionDependencyFilter()
        {
            IReadOnlyCollection<int> seeds = _dependencyHoverHighlight.HoveredTaskId is int hoveredId
                ? new[] { hoveredId }
                : _selectionService.SelectedTaskIds;

            var keys = new HashSet<(int, int)>();
            if (seeds.Count > 0)
            {
                _dependencyChainIndex.EnsureBuilt(_tasks);
                if (_dependencyDisplayMode == DependencyDisplayMode.SelectedChain)
                {
                    keys = DependencyHighlightCalculator.GetChainLinkKeys(seeds, _dependencyChainIndex);
                }
                else
                {
                    foreach (var tid in seeds)
                    {
                        DependencyHighlightCalculator.AddDirectLinkKeys(tid, _dependencyChainIndex, keys);
                    }
                }
            }

            var existing = _renderer.DependencyVisibleFilter;
            if (existing is not null && existing.SetEquals(keys))
            {
                return false;
            }

            _renderer.SetDependencyVisibleFilter(keys);
            return true;
        }

        /// <summary>
        /// Returns early when the hover seed did not change, when the mode is not selection-driven,
        /// or when the filter stayed the same. Only when all three checks pass does it mark the
        /// base layer dirty and request a canvas repaint instead of a full InvalidateGantt.
        /// </summary>
        private void SetDependencyHoverSeed(int? taskId)
        {
            if (!_dependencyHoverHighlight.TryUpdate(taskId, _dependencyDisplayMode))
            {
                return;
            }

            if (!DependencyHoverHighlightCoordinator.IsSelectionDrivenMode(_dependencyDisplayMode))
            {
                return;
            }

            if (!ApplySelectionDependencyFilter())
            {
                return;
            }

            // 바/타임라인 X·행 랩은 건드리지 않고 배경의 연결선 레이어만 갱신합니다.
            _baseLayerDirty = true;
            RequestCanvasRepaint();
        }

        /// <summary>
        /// Sets the mode and filter directly from taskId, without going through hover or selection
        /// seeds.
        /// </summary>
        public void HighlightDependencies(int taskId)
        {
            ApplyDependencyHighlight(
                DependencyDisplayMode.SelectedOnly,
                DirectLinkKeys(taskId));
        }

        public void HighlightDependencyChain(int taskId)
        {
            _dependencyChainIndex.EnsureBuilt(_tasks);
            ApplyDependencyHighlight(
                DependencyDisplayMode.SelectedChain,
                DependencyHighlightCalculator.GetChainLinkKeys(new[] { taskId }, _dependencyChainIndex));
        }

        /// <summary>
        /// The chain index is built before it is queried; the result holds only the links that
        /// touch taskId directly.
        /// </summary>
        private HashSet<(int, int)> DirectLinkKeys(int taskId)
        {
            _dependencyChainIndex.EnsureBuilt(_tasks);
            var keys = new HashSet<(int, int)>();
            DependencyHighlightCalculator.AddDirectLinkKeys(taskId, _dependencyChainIndex, keys);
            return keys;
        }

        /// <summary>
        /// Stores the mode, forces links visible and installs the given keys as the filter, then
        /// redraws.
        /// </summary>
        private void ApplyDependencyHighlight(
            DependencyDisplayMode mode,
            ISet<(int, int)> keys)
        {
            _dependencyDisplayMode = mode;
            _renderer.ShowDependencyLinks = true;
            _renderer.SetDependencyVisibleFilter(keys);
            InvalidateGantt();
        }

        /// <summary>
        /// Returns to All, not to whatever mode was active before the highlight.
        /// </summary>
        public void ClearDependencyHighlight()
        {
            SetDependencyDisplayMode(DependencyDisplayMode.All);
        }

        public void SetNonWorkingBackgroundVisible(bool show)
        {
            _renderer.ShowNonWorkingBackground = show;
            InvalidateGantt();
        }

        /// <summary>
        /// Changes only the grid; the chart is not invalidated.
        /// </summary>
        public void SetAlternateRowBackgroundVisible(bool show)
        {
            TaskGridView.EnableAlternateRowBackground = show;
        }

        public RectSelectMode RubberBandSelectMode
        {
            get => _renderer.RubberBandSelectMode;
            set => _renderer.RubberBandSelectMode = value;
        }

        public void SetAlternateRowBackColor(Color color)
        {
            TaskGridView.AlternateRowBackColor = color;
        }

        /// <summary>
        /// The header band changes the renderer's header height, so the grid's column header height
        /// is matched to EffectiveHeaderHeight and the scroll bars are recomputed.
        /// </summary>
        public void SetNonWorkingHeaderVisible(bool show)
        {
            _renderer.ShowNonWorkingHeaderBand = show;
            TaskGridView.SetColumnHeadersHeight(_renderer.EffectiveHeaderHeight);
            UpdateScrollBars();
            InvalidateGantt();
        }

        public void SetHolidayHeaderVisible(bool show)
        {
            _renderer.ShowHolidayHeader = show;
            InvalidateGantt();
        }

        public void SetTodayLineVisible(bool show)
        {
            _renderer.ShowTodayLine = show;
            InvalidateGantt();
        }

        public void SetShowDateBoundaryLines(bool show)
        {
            _renderer.ShowDateBoundaryLines = show;
            InvalidateGantt();
        }

        public bool ShowDateBoundaryLines => _renderer.ShowDateBoundaryLines;

        public void SetPrepareTeardownDashedBorderVisible(bool show)
        {
            _renderer.ShowPrepareTeardownDashedBorder = show;
            InvalidateGantt();
        }

        public void SetSegmentEnvelopeOutlineVisible(bool show)
        {
            _renderer.ShowSegmentEnvelopeOutline = show;
            InvalidateGantt();
        }

        /// <summary>
        /// true maps to Full and false maps to AccentStripe.
        /// </summary>
        public void SetFullBarColorMode(bool fullBar)
        {
            _renderer.BarFillMode = fullBar ? BarFillMode.Full : BarFillMode.AccentStripe;
            InvalidateGantt();
        }

        /// <summary>
        /// A null layout becomes Default, and a given layout is cloned so the caller's instance is
        /// not kept. A value equal to the current layout returns without changes. Otherwise the
        /// order host and the unassigned host receive the layout as well.
        /// </summary>
        public void SetProgressBarLayout(ProgressBarLayout layout)
        {
            var normalized = layout?.Clone() ?? ProgressBarLayout.Default;
            if (normalized.ValueEquals(_renderer.ProgressBarLayout))
            {
                return;
            }

            _renderer.ProgressBarLayout = normalized;
            _orderHost.ApplyProgressBarLayout();
            _unassignedHost.ApplyProgressBarLayout();
            InvalidateGantt();
        }

        public ProgressBarLayout GetProgressBarLayout() => _renderer.ProgressBarLayout.Clone();

        /// <summary>
        /// Same handling as the progress layout: null becomes Default, the value is cloned, and an
        /// equal value is a no-op.
        /// </summary>
        public void SetOverlapHighlightSettings(OverlapHighlightSettings settings)
        {
            var normalized = settings?.Clone() ?? OverlapHighlightSettings.Default;
            if (normalized.ValueEquals(_renderer.OverlapHighlight))
            {
                return;
            }

            _renderer.OverlapHighlight = normalized;
            InvalidateGantt();
        }

        /// <summary>
        /// A null renderer value reads as Default; the returned copy can be edited freely.
        /// </summary>
        public OverlapHighlightSettings GetOverlapHighlightSettings()
            => (_renderer.OverlapHighlight ?? OverlapHighlightSettings.Default).Clone();

        /// <summary>요약 업무 펼침 상태가 바뀔 때 발생합니다(행 높이·표시 목록 재계산 후).</summary>
        public event EventHandler<TaskExpansionChangedEventArgs> TaskExpansionChanged;

        // ── 섬머리 행 확장/축소 ───────────────────────────────────────

        /// <summary>섬머리 행의 확장 상태를 토글합니다.</summary>
        /// <param name="taskId">업무 ID</param>
        /// <returns>토글되었으면 true</returns>
        public bool ToggleTaskExpansion(int taskId)
        {
            // Only summary tasks toggle. Toggle returns the new expanded state, which goes into
            // the event.
            var task = _tasks.FirstOrDefault(t => t.Id == taskId);
            if (task == null || !task.IsSummary)
            {
                return false;
            }

            var expanded = _expansionState.Toggle(taskId);
            OnExpansionChanged(taskId, expanded);
            return true;
        }

        /// <summary>차트 글리프 전용 — 접힘 변경 시 격자 선택을 재동기화합니다.</summary>
        internal void ToggleTaskExpansionViaGlyph(int taskId)
        {
            // Outside tree mode this is a plain toggle. In tree mode, chart selection sync is
            // suppressed during the toggle, and PostGridSelectionResync runs from finally even if
            // the toggle throws.
            if (!TaskGridView.IsTaskTreeMode)
            {
                ToggleTaskExpansion(taskId);
                return;
            }

            _suppressChartSelectionSync = true;
            try
            {
                ToggleTaskExpansion(taskId);
            }
            finally
            {
                PostGridSelectionResync();
            }
        }

        /// <summary>섬머리 행 확장/축소 상태를 강제 설정합니다.</summary>
        public void SetTaskExpanded(int taskId, bool expanded)
        {
            var task = _tasks.FirstOrDefault(t => t.Id == taskId);
            if (task == null || !task.IsSummary)
            {
                return;
            }

            // SetExpanded returns false when the task is already in the requested state, and then
            // no event is raised.
            if (!_expansionState.SetExpanded(taskId, expanded))
            {
                return;
            }

            OnExpansionChanged(taskId, expanded);
        }

        /// <summary>모든 섬머리 행을 확장합니다.</summary>
        public void ExpandAllSummaries()
        {
            // When nothing is collapsed no event fires. The event's null TaskId means all
            // summaries.
            if (_expansionState.CollapsedTaskIds.Count == 0)
            {
                return;
            }

            _expansionState.ExpandAll();
            OnExpansionChanged(null, true);
        }

        /// <summary>모든 섬머리 행을 축소합니다(계층 자식 숨김).</summary>
        public void CollapseAllSummaries()
        {
            // Only summary ids are collapsed; with no summaries no event fires.
            var summaryIds = _tasks.Where(t => t.IsSummary).Select(t => t.Id).ToList();
            if (summaryIds.Count == 0)
            {
                return;
            }

            _expansionState.CollapseAll(summaryIds);
            OnExpansionChanged(null, false);
        }

        public bool IsTaskExpanded(int taskId) => _expansionState.IsExpanded(taskId);

        /// <summary>
        /// Visible rows and layouts are invalidated and the grid rows rebuilt before the repaint
        /// and scroll bar update. The event is raised last.
        /// </summary>
        private void OnExpansionChanged(int? taskId, bool isExpanded)
        {
            _taskView.InvalidateVisibleTasks();
            _rowLayoutsDirty = true;

            RefreshTaskTreeGridRowsIfActive();
            InvalidateGantt();
            UpdateScrollBars();

            TaskExpansionChanged?.Invoke(this, new TaskExpansionChangedEventArgs
            {
                TaskId = taskId,
                IsExpanded = isExpanded
            });
        }

        /// <summary>시작·종료·오늘 가이드라인 표시 여부를 설정합니다.</summary>
        public void SetGuideLinesVisible(bool show)
        {
            _renderer.ShowGuideLines = show;
            InvalidateGantt();
        }

        /// <summary>
        /// The selected task's guide lines are rebuilt right away, so switching the option adds or
        /// removes them without waiting for a selection change.
        /// </summary>
        public void SetSelectionGuideLinesVisible(bool show)
        {
            _renderer.ShowSelectionGuideLines = show;
            RebuildSelectionGuideLines(_selectionService.SelectedTask);
            InvalidateGantt();
        }

        public void SetSelectionGuideLineSettings(SelectionGuideLineSettings settings)
        {
            // Null becomes a fresh default, and the lines are rebuilt with the new settings.
            _renderer.SelectionGuideLineSettings = settings?.Clone() ?? new SelectionGuideLineSettings();
            RebuildSelectionGuideLines(_selectionService.SelectedTask);
            InvalidateGantt();
        }

        public SelectionGuideLineSettings GetSelectionGuideLineSettings() =>
            _renderer.SelectionGuideLineSettings.Clone();

        public void SetShowGuideLineLabels(bool show)
        {
            _renderer.ShowGuideLineLabels = show;
            InvalidateGantt();
        }

        public bool ShowGuideLineLabels => _renderer.ShowGuideLineLabels;

        public void SetDragSnapSettings(DragSnapSettings settings)
        {
            _dragSnapSettings = settings?.Clone() ?? new DragSnapSettings();
            InvalidateGantt();
        }

        public DragSnapSettings GetDragSnapSettings()
        {
            return _dragSnapSettings.Clone();
        }

        [DefaultValue(false)]
        public bool DragPreviewFollowsCalendar
        {
            // Assigning the current value does nothing and causes no redraw.
            get => _dragPreviewFollowsCalendar;
            set
            {
                if (_dragPreviewFollowsCalendar == value) return;
                _dragPreviewFollowsCalendar = value;
                InvalidateGantt();
            }
        }

        public void SetResizeTimeSnapSettings(ResizeTimeSnapSettings settings)
        {
            _taskResizeHandler.TimeSnapSettings = settings?.Clone() ?? new ResizeTimeSnapSettings();
            // Redraws with contentChanged set to false.
            InvalidateGantt(contentChanged: false);
        }

        public ResizeTimeSnapSettings GetResizeTimeSnapSettings()
            => _taskResizeHandler.TimeSnapSettings.Clone();

        public void SetWheelShortcutSettings(WheelShortcutSettings settings)
        {
            // Only stored, with no redraw; null becomes the default settings.
            _wheelShortcuts = settings?.Clone() ?? WheelShortcutSettings.CreateDefault();
        }

        public WheelShortcutSettings GetWheelShortcutSettings() => _wheelShortcuts.Clone();

        public void SetMouseShortcutSettings(MouseShortcutSettings settings)
        {
            _mouseShortcuts = settings?.Clone() ?? MouseShortcutSettings.CreateDefault();
        }

        public MouseShortcutSettings GetMouseShortcutSettings() => _mouseShortcuts.Clone();

        /// <summary>
        /// Lines are built from the task's start and end only when selection guides are shown and a
        /// task is given; otherwise the set is emptied.
        /// </summary>
        private void RebuildSelectionGuideLines(GanttTask task)
        {
            _renderer.SetSelectionGuideLines(
                _renderer.ShowSelectionGuideLines && task is not null
                    ? GuideLineFactory.CreateSelectionLines(task.StartDate, task.EndDate, _renderer.SelectionGuideLineSettings)
                    : Enumerable.Empty<GuideLine>());

            // 표시(Show) 옵션이 꺼져 있으면 캐시를 무효화하지 않음 → 불필요한 전량 재렌더 차단
            if (_renderer.ShowSelectionGuideLines) _baseLayerDirty = true;
        }

        /// <summary>
        /// While a drag or resize runs with selection guides shown, the guides are kept out of the
        /// base layer. When dragging ends they are rebuilt from the selected task's dates, which
        /// may have moved. If the state has not changed it returns early, so the base layer is not
        /// marked dirty on every mouse move.
        /// </summary>
        private void UpdateSelectionGuideDragState()
        {
            var dragging = _renderer.ShowSelectionGuideLines
                && (_taskDragHandler.IsDragging || _taskResizeHandler.IsResizing);

            if (dragging == _selectionGuidesDragActive) return;

            _selectionGuidesDragActive = dragging;
            _renderer.SuppressSelectionGuideLinesInBase = dragging;
            if (!dragging)
            {
                RebuildSelectionGuideLines(_selectionService.SelectedTask);
            }

            _baseLayerDirty = true;
        }

        /// <summary>
        /// The settings object is stored as given, without cloning, and GetDayStyleSettings returns
        /// that same instance.
        /// </summary>
        public void SetDayStyleSettings(DayStyleSettings settings)
        {
            _renderer.DayStyles = settings;
            InvalidateGantt();
        }

        public DayStyleSettings GetDayStyleSettings() => _renderer.DayStyles;
    }
}
