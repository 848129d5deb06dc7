using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SkiaSharp;

using SyncGantt.Models;
using SyncGantt.Services;
using SyncGantt.Services.Lens;
using SyncGantt.Models.Timeline;
using SyncGantt.Utils;

namespace SyncGantt.Controls;

public partial class GanttChartControl
{
    // ---------- 부트스트랩 메서드 (UI/Grid) ----------
    public void ApplyTestDataWrapper(TestDataWrapper wrapper)
    {
        // Guide lines are cleared first because the loop further down only adds to the collection;
        // without this, loading twice would duplicate every guide line.
        _renderer.GuideLines.Clear();
        // Resetting selection guide-line settings to defaults means a wrapper that omits them does
        // not inherit the previous load's values.
        SetSelectionGuideLineSettings(new SelectionGuideLineSettings());
        // 주문 사이드바 가이드라인도 비운다
        if (_orderHost.GuideLines.Count > 0)
            _orderHost.SetGuideLines([]);

        // If resource list is provided, map it
        if (wrapper.Resources != null && wrapper.Resources.Count > 0)
        {
            // Resources are mapped to calendars before any calendar or style is applied below, so
            // later steps that resolve per-resource calendars see the new mapping.
            _mapService.AutoMapResources(wrapper.Resources);
            _resourceBacking.Load(wrapper.Resources);
        }

        // Load TaskBarStyle
        if (wrapper.TaskBarStyle != null)
            SetTaskBarStyle(wrapper.TaskBarStyle);

        if (wrapper.TaskCaptionSettings != null)
            SetTaskCaptionSettings(wrapper.TaskCaptionSettings);

        if (wrapper.FontSettings != null)
            SetFontSettings(wrapper.FontSettings);

        // Load TaskStatusIconSettings
        if (wrapper.TaskStatusIconSettings != null)
            SetTaskStatusIconSettings(wrapper.TaskStatusIconSettings);

        // Load TaskStatusVisualRules
        if (wrapper.TaskStatusVisualRules != null)
            SetTaskStatusVisualRules(wrapper.TaskStatusVisualRules);

        // Apply calendar if provided
        if (wrapper.WorkCalendar != null)
            ApplyCalendar(wrapper.WorkCalendar);

        if (wrapper.DayStyleSettings != null)
            SetDayStyleSettings(wrapper.DayStyleSettings);

        if (wrapper.DependencyLinkStyle != null)
            SetDependencyLinkStyle(wrapper.DependencyLinkStyle);

        if (wrapper.TaskMoveMode.HasValue)
            SetTaskMoveModeInternal(wrapper.TaskMoveMode.Value);

        if (wrapper.TaskTooltipSettings != null)
            SetTaskTooltipSettings(wrapper.TaskTooltipSettings);
        if (wrapper.ResourceTooltipSettings != null)
            SetResourceTooltipSettings(wrapper.ResourceTooltipSettings);
        if (wrapper.LensPreviewSettings != null)
            SetLensPreviewSettings(wrapper.LensPreviewSettings);
        if (wrapper.MovableResourceHighlightSettings != null)
            SetMovableResourceHighlightSettings(wrapper.MovableResourceHighlightSettings);

        // Load visual highlight settings
        if (wrapper.SplitSetBorderSettings != null)
            SetSplitSetBorderSettings(wrapper.SplitSetBorderSettings);
        if (wrapper.CampaignHighlightSettings != null)
            SetCampaignHighlightSettings(wrapper.CampaignHighlightSettings);
        if (wrapper.DependencyViolationEvaluationMode.HasValue)
            DependencyViolationEvaluationMode = wrapper.DependencyViolationEvaluationMode.Value;
        // Boolean view options are only switched on here, never off: a false or missing value
        // leaves the current state unchanged.
        if (wrapper.ShowDependencyViolations == true)
            ShowDependencyViolations = true;
        if (wrapper.ShowDependencyLinks.HasValue)
            SetDependencyLinksVisible(wrapper.ShowDependencyLinks.Value);

        // Load non-working display settings
        if (wrapper.NonWorkingDisplayMode.HasValue)
        {
            // Starting from the current style keeps colour, stroke and dash values; only the
            // display mode and, when given, the height ratio are replaced.
            var s = GetNonWorkingSegmentStyle();
            s = s with { DisplayMode = wrapper.NonWorkingDisplayMode.Value };
            s = s with { HeightRatio = wrapper.NonWorkingHeightRatio ?? s.HeightRatio };
            ApplyNonWorkingSegmentStyle(s);
        }
        // As with the other "== true" checks, false in the wrapper does not hide an already
        // visible background.
        if (wrapper.ShowNonWorkingBackground == true)
            SetNonWorkingBackgroundVisible(true);

        // Load view-state settings
        if (wrapper.EnableAlternateRowBackground == true)
            SetAlternateRowBackgroundVisible(true);
        // ColorTranslator.FromHtml accepts "#RRGGBB" or named colours and throws on text it cannot
        // parse, which aborts the rest of this load.
        if (!string.IsNullOrWhiteSpace(wrapper.AlternateRowBackColor))
            SetAlternateRowBackColor(ColorTranslator.FromHtml(wrapper.AlternateRowBackColor));

        if (wrapper.ShowHolidayHeader == true)
            SetHolidayHeaderVisible(true);
        if (wrapper.ShowTodayLine == true)
            SetTodayLineVisible(true);
        if (wrapper.ShowDateBoundaryLines.HasValue)
            SetShowDateBoundaryLines(wrapper.ShowDateBoundaryLines.Value);
        if (wrapper.ShowPrepareTeardownDashedBorder.HasValue)
            SetPrepareTeardownDashedBorderVisible(wrapper.ShowPrepareTeardownDashedBorder.Value);
        if (wrapper.ShowSegmentEnvelopeOutline.HasValue)
            SetSegmentEnvelopeOutlineVisible(wrapper.ShowSegmentEnvelopeOutline.Value);
        if (wrapper.FullBarColorMode.HasValue)
            SetFullBarColorMode(wrapper.FullBarColorMode.Value);
        if (wrapper.ProgressBarLayout != null)
            SetProgressBarLayout(wrapper.ProgressBarLayout);
        if (wrapper.OverlapHighlightSettings != null)
            SetOverlapHighlightSettings(wrapper.OverlapHighlightSettings);

        // Load guide lines settings
        if (wrapper.ShowGuideLineLabels.HasValue)
            SetShowGuideLineLabels(wrapper.ShowGuideLineLabels.Value);
        // Appended after the Clear at the top, so the renderer ends with exactly the wrapper's
        // guide lines.
        if (wrapper.GuideLines != null && wrapper.GuideLines.Count > 0)
            foreach (var guide in wrapper.GuideLines) _renderer.GuideLines.Add(guide);

        // Load selection guideline settings
        if (wrapper.SelectionGuideLineSettings != null)
            SetSelectionGuideLineSettings(wrapper.SelectionGuideLineSettings);
        if (wrapper.ShowSelectionGuideLines == true)
            SetSelectionGuideLinesVisible(true);

        // Load task resize setting
        if (wrapper.AllowTaskResize.HasValue) _allowTaskResize = wrapper.AllowTaskResize.Value;

        // Load unassigned (parked) data
        if (wrapper.ParkedTasks is { Count: > 0 })
            UnassignedTaskService.Hydrate(wrapper.ParkedTasks);

        // Load unassigned panel view state (dock width / placement / visibility)
        if (wrapper.UnassignedGanttWidth.HasValue)
            SetUnassignedGanttWidth(wrapper.UnassignedGanttWidth.Value);
        if (wrapper.UnassignedGanttPlacement.HasValue)
            SetUnassignedGanttPlacement(wrapper.UnassignedGanttPlacement.Value);
        if (wrapper.ShowUnassignedGantt == true)
            SetUnassignedGanttVisible(true);

        // 주문 사이드바 상태(높이/가이드라인/표시)
        if (wrapper.OrderGanttHeight.HasValue)
            SetOrderGanttHeight(wrapper.OrderGanttHeight.Value);
        if (wrapper.OrderGanttGuideLines is { Count: > 0 })
            SetOrderGanttGuideLines(wrapper.OrderGanttGuideLines);
        if (wrapper.ShowOrderGantt == true)
            SetOrderGanttVisible(true);

        // These values are only stored here, not applied; they are consumed once tasks exist (the
        // scroll once the scroll bars exist too). A null in the wrapper overwrites any earlier pending value.
        _pendingCollapsedTaskIds = wrapper.CollapsedTaskIds;
        _pendingPinnedMovableTaskIds = wrapper.PinnedMovableTaskIds;
        _pendingDependencyViolations = wrapper.DependencyViolations;
        _pendingInitialSelectedTaskId = wrapper.InitialSelectedTaskId;
        _pendingInitialScrollDate = wrapper.InitialScrollDate;
    }

    public void SetHiddenSeamMode(HiddenSeamMode mode)
    {
        _renderer.HiddenSeamMode = mode;
        InvalidateGantt(contentChanged: true);
    }

    public void SetShowHiddenSeams(bool show)
    {
        _renderer.ShowHiddenSeams = show;
        UpdateScrollBars();
        InvalidateGantt(contentChanged: true);
    }

    public TaskBarStyle TaskBarStyle => _renderer.TaskBarStyle;

    public TaskStatusIconSettings TaskStatusIconSettings => _renderer.TaskStatusIconSettings;

    public DependencyLinkStyle DependencyLinkStyle => _renderer.DependencyLinkStyle;

    public void SetTaskBarStyle(TaskBarStyle style)
    {
        _renderer.TaskBarStyle = style;
        _orderHost.ApplyTaskBarStyle();
        _unassignedHost.ApplyTaskBarStyle();
        InvalidateGantt(true);
    }

    public void SetDependencyLinkStyle(DependencyLinkStyle style)
    {
        _renderer.DependencyLinkStyle = style;
        InvalidateGantt(true);
    }

    public void SetTaskStatusIconSettings(TaskStatusIconSettings settings)
    {
        _renderer.TaskStatusIconSettings = settings;
        InvalidateGantt(true);
    }

    public TaskCaptionSettings TaskCaptionSettings => _renderer.TaskCaptionSettings;

    public void SetTaskCaptionSettings(TaskCaptionSettings settings)
    {
        _renderer.TaskCaptionSettings = settings;
        _orderHost.ApplyCaptionSettings();
        _unassignedHost.ApplyCaptionSettings();
        InvalidateGantt(true);
    }

    public AuxGanttMessageSettings AuxGanttMessages => _auxGanttMessages;

    public void SetAuxGanttMessages(AuxGanttMessageSettings settings)
    {
        if (settings is null) throw new ArgumentNullException(nameof(settings));

        _auxGanttMessages = settings.Clone();
        _orderHost.ApplyMessages();
        _unassignedHost.ApplyMessages();
        _orderHost.UpdateHeaderLabel();
        _unassignedHost.UpdateHeaderLabel();
        _orderHost.InvalidateChartSurface();
        _unassignedHost.InvalidateChartSurface();
    }

    /// <summary>
    /// 차트·보조 간트 글꼴.
    /// </summary>
    public GanttFontSettings FontSettings => _fontSettings.Clone();

    public void SetFontSettings(GanttFontSettings settings)
    {
        // A null argument resets to the default settings instead of throwing; the clone keeps
        // later caller edits from leaking into the renderer.
        _fontSettings = settings?.Clone() ?? GanttFontSettings.Default;
        _renderer.FontSettings = _fontSettings;
        TaskGridView.ApplyFontSettings(
            GanttFontResolver.Resolve(_fontSettings, GanttFontScope.GridHeader),
            GanttFontResolver.Resolve(_fontSettings, GanttFontScope.GridCell));
        _orderHost.ApplyFontSettings();
        _unassignedHost.ApplyFontSettings();
        _auxHost.ApplyFontSettings();
        ApplyFontSettingsToAuxHeaderLabels();
        InvalidateGantt(true);
    }

    private void ApplyFontSettingsToAuxHeaderLabels()
    {
        var auxFont = GanttFontResolver.Resolve(_fontSettings, GanttFontScope.AuxLabel);
        // When the aux label font is the built-in default and was never customised, the host
        // headers keep their own fonts; once customised, a return to default is still pushed so
        // the headers revert.
        if (auxFont.IsBuiltInDefault && !_auxHeaderFontCustomized)
            return;

        _auxHeaderFontCustomized = !auxFont.IsBuiltInDefault;
        // Normal forces regular weight; bold passes no override so the Header role supplies its
        // weight.
        var normal = GanttTypography.WithRole(auxFont, GanttTypographyRole.Header, SkiaSharp.SKFontStyleWeight.Normal);
        var bold = GanttTypography.WithRole(auxFont, GanttTypographyRole.Header, weightOverride: null);
        _orderHost.ApplyHeaderFonts(normal, bold);
        _unassignedHost.ApplyHeaderFonts(normal, bold);
    }

    public void SetTaskTooltipSettings(TaskTooltipSettings settings)
    {
        _renderer.TaskTooltipSettings = settings;
        InvalidateGantt(true);
    }

    /// <summary>호스트가 특정 태스크의 툴팁 본문을 직접 생성할 때 사용한다.</summary>
    public Func<GanttTask, string?>? TaskTooltipContentResolver
    {
        get => _renderer.TaskTooltipContentResolver;
        set
        {
            // Skipping an unchanged delegate avoids re-applying it to the unassigned host.
            if (_renderer.TaskTooltipContentResolver == value) return;
            _renderer.TaskTooltipContentResolver = value;
            _unassignedHost.ApplyTooltipContentResolver();
        }
    }

    public void SetResourceTooltipSettings(ResourceTooltipSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        TaskGridView.ResourceTooltipSettings = settings.Clone();
    }

    public ResourceTooltipSettings GetResourceTooltipSettings()
        => TaskGridView.ResourceTooltipSettings.Clone();

    public bool ShowResourceTooltipAtMouseOver
    {
        get => TaskGridView.ResourceTooltipEnabled;
        set => TaskGridView.ResourceTooltipEnabled = value;
    }

    public void SetLensPreviewSettings(LensPreviewSettings settings)
    {
        if (settings is null)
            throw new ArgumentNullException(nameof(settings));

        _lensSettings = settings.Clone();
        _lensController?.UpdateSettings(_lensSettings);
        LensSettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    public void SetLensPreviewEnabled(bool enabled)
    {
        if (_lensSettings.Enabled == enabled)
            return;

        _lensSettings.Enabled = enabled;
        _lensController?.UpdateSettings(_lensSettings);
        if (!enabled)
            _lensController?.Close(LensCloseReason.SettingsChanged);
    }

    public LensPreviewSettings LensPreviewSettings => _lensSettings;

    public void SetTaskStatusVisualRules(IEnumerable<TaskStatusVisualRule> rules)
    {
        _renderer.SetTaskStatusVisualRules(rules);
        InvalidateGantt(true);
    }

    public void ClearTaskStatusVisualRules()
    {
        _renderer.ClearTaskStatusVisualRules();
        InvalidateGantt(true);
    }

    /// <summary>
    /// 태스크 아이콘 provider. 설정하면 차트를 다시 그린다.
    /// </summary>
    public Func<GanttTask, IEnumerable<TaskIconInfo>>? TaskIconResolver
    {
        get => _userTaskIconResolver;
        set
        {
            _userTaskIconResolver = value;
            RebuildInternalIconResolver();
            InvalidateGantt(true);
        }
    }

    public bool ShowDependencyViolations
    {
        get => _showDependencyViolations;
        set
        {
            if (_showDependencyViolations == value) return;
            _showDependencyViolations = value;
            _renderer.ShowDependencyViolations = value;
            // The full violation pass runs only when turning on; turning off just hides results
            // and leaves the stored states as they are.
            if (value) _violationCoordinator.Refresh(_tasks);
            // The icon resolver is rebuilt because the violation icon is composed into it only
            // while violations are shown.
            RebuildInternalIconResolver();
            InvalidateGantt(true);
        }
    }

    /// <summary>
    /// 위반 판정 방식. 바뀌면 전체 판정을 갱신한다.
    /// </summary>
    public DependencyViolationEvaluationMode DependencyViolationEvaluationMode
    {
        get => _violationCoordinator.EvaluationMode;
        set
        {
            if (_violationCoordinator.EvaluationMode == value) return;
            _violationCoordinator.EvaluationMode = value;
            _violationCoordinator.Refresh(_tasks);
            InvalidateGantt(true);
        }
    }

    /// <summary>
    /// 외부 위반 판정 콜백.
    /// 설정/해제마다 전체 판정을 갱신한다.
    /// </summary>
    public Func<DependencyViolationContext, bool>? DependencyViolationResolver
    {
        get => _violationCoordinator.Resolver;
        set
        {
            // Reference comparison is used so that assigning the same delegate again does not
            // trigger a full re-evaluation.
            if (ReferenceEquals(_violationCoordinator.Resolver, value)) return;
            _violationCoordinator.Resolver = value;
            _violationCoordinator.Refresh(_tasks);
            InvalidateGantt(true);
        }
    }

    /// <summary>
    /// 단일 의존성 링크의 외부 판단 위반 상태를 알려준다.
    /// </summary>
    public bool SetDependencyViolation(int predecessorId, int successorId, bool isViolated)
        => SetDependencyViolations(new[]
        {
            new DependencyViolationState
            {
                PredecessorId = predecessorId,
                SuccessorId = successorId,
                IsViolated = isViolated
            }
        }) > 0;

    /// <summary>
    /// 여러 의존성 링크의 외부 판단 위반 상태를 한 번에 알려준다. 반영된 것이 있으면
    /// <see cref="DependencyConflictsChanged"/>를 발생시킨다.
    /// </summary>
    public int SetDependencyViolations(IEnumerable<DependencyViolationState> states)
    {
        ArgumentNullException.ThrowIfNull(states);
        int applied = _dependencyService.ApplyViolationStates(states, _tasks);
        // Nothing was applied, so no redraw and no DependencyConflictsChanged event.
        if (applied == 0) return 0;
        InvalidateGantt(true);
        DependencyConflictsChanged?.Invoke(this, new DependencyConflictEventArgs
        {
            Result = _violationCoordinator.Collect(GetCurrentDisplayTasks())
        });
        return applied;
    }

    /// <summary>
    /// 태스크 → 이동 허용 리소스 id 집합.
    /// </summary>
    public Func<GanttTask, ISet<int>?>? MovableResourceResolver
    {
        get => _movableResourceResolver;
        set { _movableResourceResolver = value; PinPendingMovableTasks(); }
    }

    Func<GanttTask, ISet<int>?>? _movableResourceResolver;

    /// <summary>A snapshot's pins wait for the tasks and for the host's resolver, then are dropped.</summary>
    private void PinPendingMovableTasks()
    {
        if (_pendingPinnedMovableTaskIds is not { Count: > 0 } || MovableResourceResolver is null || _tasks.Count == 0) return;
        PinMovableResourceHighlight(_pendingPinnedMovableTaskIds);
        _pendingPinnedMovableTaskIds = null;
    }

    public Func<DragPreviewRequest, DragPreviewResult?>? DragPreviewResolver { get; set; }

    /// <summary>이동 가능 리소스 하이라이트 표시 여부.</summary>
    public bool ShowMovableResourceHighlight
    {
        get => _movableHighlight.Enabled;
        set => _movableHighlight.Enabled = value;
    }

    public void SetMovableResourceHighlightSettings(MovableResourceHighlightSettings settings) =>
        _movableHighlight.ApplySettings(settings);

    public MovableResourceHighlightSettings GetMovableResourceHighlightSettings() =>
        _movableHighlight.Settings.Clone();

    /// <summary>지정 태스크의 이동 가능 리소스 하이라이트를 고정한다.</summary>
    public bool PinMovableResourceHighlight(IReadOnlyCollection<int> taskIds) =>
        _movableHighlight.Pin(taskIds);

    /// <summary>현재 선택 태스크의 하이라이트를 고정한다.</summary>
    public bool PinMovableResourceHighlightForSelection() =>
        _movableHighlight.Pin(_selectionService.SelectedTaskIds.ToArray());

    public void ClearPinnedMovableResourceHighlight() => _movableHighlight.ClearPin();

    public bool IsMovableResourceHighlightPinned => _movableHighlight.IsPinActive;

    /// <summary>
    /// 태스크 id로 이동 가능 리소스를 판정한다. 배치된 태스크가 없으면 미배정 주차본으로 판정한다.
    /// </summary>
    private ISet<int>? ResolveMovableResourceIdsByTaskId(int taskId)
    {
        var task = _tasks.FirstOrDefault(t => t.Id == taskId);
        if (task != null)
            return ResolveMovableResourceIds(task);

        var parked = UnassignedParking.Find(taskId);
        // A task id found in neither the placed tasks nor the parking yields null, the same as
        // having no resolver.
        return parked == null ? null : ResolveMovableResourceIds(parked);
    }

    /// <summary>태스크 또는 미배정 주차본이 있는지.</summary>
    private bool TaskOrParkedExists(int taskId)
        => _tasks.Any(t => t.Id == taskId) || UnassignedParking.Find(taskId) != null;

    internal void BeginDragHighlight(ISet<int>? movableIds) =>
        _movableHighlight.BeginDrag(movableIds);

    internal void EndDragHighlight() => _movableHighlight.EndDrag();

    internal ISet<int>? ResolveMovableResourceIds(GanttTask task) =>
        MovableResourceResolver?.Invoke(task);

    /// <summary>
    /// 미배정 주차본은 <see cref="ParkedTaskMovableResolver"/>로 판정한다.
    /// </summary>
    internal ISet<int>? ResolveMovableResourceIds(ParkedTask parked)
    {
        // Without a movable-resource resolver no parked task can be judged, so null is returned.
        if (MovableResourceResolver is null) return null;
        return ParkedTaskMovableResolver.Resolve(parked, MovableResourceResolver);
    }

    public TaskIconInfo DependencyViolationIcon
    {
        get => _dependencyViolationIcon;
        set
        {
            _dependencyViolationIcon = value ?? throw new ArgumentNullException(nameof(value));
            if (_showDependencyViolations)
                InvalidateGantt(true);
        }
    }

    /// <summary>
    /// renderer에 주입하는 합성 resolver를 재구성한다.
    /// 외부 resolver는 유지하며 위반 아이콘을 해당 태스크 결과에 추가한다.
    /// </summary>
    private void RebuildInternalIconResolver()
    {
        var userResolver = _userTaskIconResolver;
        // With neither source active the renderer gets null instead of a delegate that would
        // always return null.
        if (!_showDependencyViolations && userResolver is null)
        {
            _renderer.TaskIconResolver = null;
            return;
        }

        // The user resolver is captured now; a later TaskIconResolver assignment calls this method
        // again to rebuild.
        _renderer.TaskIconResolver = task =>
        {
            List<TaskIconInfo>? result = null;

            if (_showDependencyViolations)
            {
                if (task.DependencyLinks is { Count: > 0 })
                {
                    foreach (var d in task.DependencyLinks)
                    {
                        if (!d.IsViolated) continue;
                        // At most one violation icon per task, however many of its links are
                        // violated; it comes before any user icons.
                        result = [_dependencyViolationIcon];
                        break;
                    }
                }
            }

            if (userResolver is not null)
            {
                var extra = userResolver(task);
                if (extra is not null)
                {
                    result ??= [];
                    result.AddRange(extra);
                }
            }

            // Returns null, not an empty list, when no icon applies.
            return result;
        };
    }

    public void SetTaskBarFillColor(SKColor color)
    {
        _renderer.TaskBarFillColor = color;
        InvalidateGantt(true);
    }

    public void SetTaskProgressFillColor(SKColor color)
    {
        _renderer.TaskProgressFillColor = color;
        InvalidateGantt(true);
    }

    /// <summary>
    /// 태스크 외형을 바꾼 뒤 차트를 다시 그린다.
    /// </summary>
    public void RefreshTaskAppearance() => InvalidateGantt(true);

    public void SetHideNonWorking(bool hide)
    {
        // Flattening or restoring the axis changes the whole mapping, so the on/off switch
        // anchors the visible start — only a zero scroll offset falls back to the edge behavior.
        ApplyTimelineMappingChange(() => _renderer.HideNonWorking = hide);
    }

    /// <summary>
    /// Applies a change to the unit↔pixel mapping while preserving the visible start date,
    /// so the current screen stays as still as possible instead of drifting to whichever
    /// ScrollX clamps first.
    /// </summary>
    private void ApplyTimelineMappingChange(Action apply)
    {
        // Capturing the anchor itself reads the current pixel scale.
        bool canAnchor =
            RightHScrollBar is not null &&
            GanttCanvas is not null &&
            GanttCanvas.Width > 0 &&
            _renderer.ScrollX > 0;

        // The anchor is read before apply() runs, so it reflects the old mapping; reading it
        // afterwards would convert the old ScrollX with the new scale and land on a different
        // date.
        var anchor = canAnchor ? GetVisibleDateRange().Start : default;

        // Running as a single frame keeps the intermediate state (new mapping, stale scroll range)
        // from being painted between steps.
        RunAsSingleFrame(() =>
        {
            apply();
            // Range and thumb must land together.
            UpdateScrollBars();

            // After the range settles, pin the old start date instead of the old pixel.
            if (canAnchor)
                _scrollSyncManager.SetVisibleRangeStart(anchor, LogicalCanvasWidth);

            InvalidateGantt(true);
        });
    }

    /// <summary>
    /// 현재 설정에서 비근무 구간 압축이 실제로 적용되는지.
    /// </summary>
    public bool IsNonWorkingCollapseEffective => _renderer.IsNonWorkingCollapseEffective;

    public void SetCollapsedWidthPolicy(CollapsedWidthPolicy policy)
    {
        // Returns early so an unchanged policy does not trigger a mapping rebuild and re-anchor.
        if (_renderer.CollapsedWidthPolicy == policy) return;
        ApplyTimelineMappingChange(() => _renderer.CollapsedWidthPolicy = policy);
    }

    public CollapsedWidthPolicy CollapsedWidthPolicy => _renderer.CollapsedWidthPolicy;

    public void SetCollapsedFixedGapPixels(int pixels)
    {
        // Negative gap widths are clamped to 0.
        _renderer.CollapsedFixedGapPixels = Math.Max(0, pixels);
        UpdateScrollBars();
        InvalidateGantt(true);
    }

    /// <summary>
    /// Applies all flattened non-working segment rendering properties at once.
    /// </summary>
    public void ApplyNonWorkingSegmentStyle(NonWorkingSegmentStyle style)
    {
        _renderer.NonWorkingSegmentDisplayMode = style.DisplayMode;
        _renderer.NonWorkingSegmentColor = style.Color;
        _renderer.NonWorkingSegmentStrokeWidth = style.StrokeWidth;
        _renderer.NonWorkingSegmentDashLength = style.DashLength;
        _renderer.NonWorkingSegmentDashGap = style.DashGap;
        _renderer.NonWorkingSegmentAlpha = style.Alpha;
        _renderer.NonWorkingSegmentHeightRatio = style.HeightRatio;
        _renderer.SyncNonWorkingSegmentStyle();
        InvalidateGantt(true);
    }

    /// <summary>Reads all flattened non-working segment rendering properties at once.</summary>
    public NonWorkingSegmentStyle GetNonWorkingSegmentStyle() => new()
    {
        DisplayMode = _renderer.NonWorkingSegmentDisplayMode,
        Color = _renderer.NonWorkingSegmentColor,
        StrokeWidth = _renderer.NonWorkingSegmentStrokeWidth,
        DashLength = _renderer.NonWorkingSegmentDashLength,
        DashGap = _renderer.NonWorkingSegmentDashGap,
        Alpha = _renderer.NonWorkingSegmentAlpha,
        HeightRatio = _renderer.NonWorkingSegmentHeightRatio
    };

    /// <summary>
    /// Uses a registered calendar id for hidden-seam boundary semantics.
    /// Empty or unknown ids clear the override.
    /// </summary>
    public void SetCollapsedCalendarOverrideId(string? calendarId)
    {
        // An empty id or one not registered clears the override; both paths still update scroll
        // bars because axis width can change.
        if (string.IsNullOrWhiteSpace(calendarId) || !_mapService.TryGetCalendarById(calendarId, out var cal))
        {
            _collapsedOverrideService = null;
            _renderer.SetCollapsedCalendarOverride(null);
            UpdateScrollBars();
            InvalidateGantt(true);
            return;
        }

        _collapsedOverrideService = _calendarCache.GetOrCreate(cal);
        _renderer.SetCollapsedCalendarOverride(_collapsedOverrideService);
        UpdateScrollBars();
        InvalidateGantt(true);
    }

    /// <summary>
    /// Returns registered calendar ids.
    /// </summary>
    public IEnumerable<string> GetRegisteredCalendarIds() => _mapService.GetRegisteredCalendarIds();

    /// <summary>
    /// Returns resource-to-calendar mappings.
    /// </summary>
    public IReadOnlyDictionary<int, string> GetResourceMappings()
        => _mapService.GetResourceMappings();

    /// <summary>
    /// Restyles the hidden seam without Skia types on the caller's side.
    /// </summary>
    public void ApplyHiddenSeamStyle(HiddenSeamStyle style)
    {
        _renderer.HiddenSeamColor    = new SKColor(style.Color.R, style.Color.G, style.Color.B, style.Color.A);
        // Stroke width is held at least 0.5 and dash length and gap at least 0.1, so a zero or
        // negative value cannot produce an invisible line or a zero-length dash pattern.
        _renderer.HiddenSeamStrokeWidth = Math.Max(0.5f, style.StrokeWidth);
        _renderer.HiddenSeamDashed      = style.IsDashed;
        _renderer.HiddenSeamDashLength  = Math.Max(0.1f,  style.DashLength);
        _renderer.HiddenSeamDashGap     = Math.Max(0.1f,  style.DashGap);
        InvalidateGantt(true);
    }

    /// <summary>
    /// Returns the hidden seam style currently in effect.
    /// </summary>
    public HiddenSeamStyle GetHiddenSeamStyle()
    {
        var c = _renderer.HiddenSeamColor;
        return new HiddenSeamStyle(
            System.Drawing.Color.FromArgb(c.Alpha, c.Red, c.Green, c.Blue),
            _renderer.HiddenSeamStrokeWidth,
            _renderer.HiddenSeamDashed,
            _renderer.HiddenSeamDashLength,
            _renderer.HiddenSeamDashGap
        );
    }

    public int GetCollapsedFixedGapPixels() => _renderer.CollapsedFixedGapPixels;

    /// <summary>
    /// Overload for callers that do not need the alignment/gap pair; centers the date.
    /// </summary>
    public void ScrollToDate(DateTime date) =>
        ScrollToDate(date, TimelineScrollAlignment.Center, 0);

    /// <summary>
    /// Scrolls the Timeline axis so the given date lands at the requested viewport alignment,
    /// with an optional offset of <paramref name="gapAsNoOfTimeUnits"/> axis-display units.
    /// No-ops when the scroll bar / canvas is not yet live.
    /// </summary>
    public void ScrollToDate(
        DateTime date,
        TimelineScrollAlignment alignment,
        int gapAsNoOfTimeUnits = 0)
    {
        if (RightHScrollBar is null || GanttCanvas is null || GanttCanvas.Width == 0) return;
        _scrollSyncManager.ScrollToDate(date, LogicalCanvasWidth, alignment, gapAsNoOfTimeUnits);
    }

    /// <summary>
    /// Current visible Timeline date range.
    /// </summary>
    public VisibleDateRange GetVisibleDateRange()
    {
        // Before the canvas has a width, the renderer's full view range is returned instead of a
        // computed viewport.
        if (GanttCanvas is null || GanttCanvas.Width <= 0)
            return new VisibleDateRange(_renderer.ViewStart, _renderer.ViewEnd);

        // The scale is synced first so the unit range uses the current pixels-per-unit.
        _renderer.SyncScale();
        var (startUnits, endUnits) = TimelineViewportMath.VisibleUnitRange(
            _renderer.ScrollX,
            LogicalCanvasWidth,
            _renderer.EffectivePixelsPerUnit);

        return new VisibleDateRange(_renderer.UnitsToDateTime(startUnits), _renderer.UnitsToDateTime(endUnits));
    }

    /// <summary>
    /// Keeps the current scale and moves the visible range start to the earlier of the two dates.
    /// </summary>
    public void SetVisibleDateRange(DateTime start, DateTime end)
    {
        if (RightHScrollBar is null || GanttCanvas is null || GanttCanvas.Width == 0) return;
        // Reversed arguments are swapped; only the start is used, since the scale is kept and the
        // width is fixed by the canvas.
        if (end < start)
            (start, end) = (end, start);
        _scrollSyncManager.SetVisibleRangeStart(start, LogicalCanvasWidth);
    }

    /// <summary>
    /// X: scroll along the time axis by a pixel delta.
    /// A no-op when the timeline fits inside the viewport (see <see cref="_hScrollNeeded"/>).
    /// </summary>
    public void ScrollHorizontalBy(int pixels)
    {
        if (RightHScrollBar is null || GanttCanvas is null || GanttCanvas.Width == 0) return;
        // A zero delta or a timeline that fits the viewport leaves the scroll position alone.
        if (pixels == 0 || !_hScrollNeeded) return;
        _scrollSyncManager.ScrollToPixel(_renderer.ScrollX + pixels);
    }

    public SyncGantt.Services.TaskSelectionService SelectionService => _selectionService;

}
