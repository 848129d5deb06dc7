/*
 * Handles input and layout for the main Gantt canvas. Double-clicks, wheel and tilt-wheel input,
 * and keys first check the lens preview popup and any active drag, resize or break-edit gesture.
 * Only then do they fall through to the mouse, keyboard, zoom and scroll helpers. Layout methods
 * keep the main split container's panel minimum sizes and splitter distance consistent with the
 * control width, then resync the auxiliary hosts' splitters and timelines. Repaints go through
 * PresentFrameOrRepaint, and the _framePresentDeferDepth counter lets RunZoomOperation and
 * RunAsSingleFrame turn nested presents into plain invalidations followed by one final present.
 * The public members at the end mostly forward to the aux, order and unassigned hosts.
 */
using SyncGantt.Controls;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using System.Drawing;
using System.Drawing.Drawing2D;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using NodaTime;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Models.Events;
using SyncGantt.Services;
using SyncGantt.Services.Lens;

namespace SyncGantt.Controls;

public partial class GanttChartControl : UserControl, IGanttCommandHost, IParkUnparkContext, IAuxGanttHostContext, IGanttMenuHost, IGanttRenderHost, ISelectionSyncHost
{
    /// <summary>메인 캔버스에서 드래그 중일 때 우측 리소스 Gantt 위로 올라오면 고스트 표시</summary>
    internal void UpdateMainDragGhost(Point screenPt)
    {
        // The ghost is touched only while a task drag is active and a move coordinator exists;
        // otherwise its current state is left as it is.
        if (_moveCoordinator is null || !_taskDragHandler.IsDragging)
        {
            return;
        }

        GanttTask? drag = _taskDragHandler.DragTask;
        if (drag is null)
        {
            return;
        }

        // The ghost is shown only while the cursor is over the unassigned canvas. The Hand cursor
        // marks a cross-canvas drop, and SizeAll restores the normal move cursor.
        bool overResourceCanvas = IsCursorInsideUnassignedCanvas(screenPt);
        // Visibility is captured before the change so the repaint below happens only when it
        // actually flips.
        var wasVisible = _moveCoordinator.IsGhostVisible;

        if (overResourceCanvas)
        {
            // Width and anchor are resolved in main-canvas coordinates (fromMain: true), so the
            // ghost keeps the bar's size and grab point.
            int ghostWidthPx = ResolveDragGhostWidth(drag.Id, fromMain: true);
            Point anchor = ResolveMainDragAnchor(drag.Id);
            _moveCoordinator.ShowGhost(drag, screenPt, ghostWidthPx, anchor);
            GanttCanvas.Cursor = Cursors.Hand;
        }
        else
        {
            _moveCoordinator.HideGhost();
            GanttCanvas.Cursor = Cursors.SizeAll;
        }

        // contentChanged false only resyncs auxiliary timelines and presents. It avoids rebuilding
        // the base layer and task caches for a ghost-only change.
        if (_moveCoordinator.IsGhostVisible != wasVisible)
        {
            InvalidateGantt(contentChanged: false);
        }
    }

    /// <summary>메인 Gantt 좌표계 기준으로 드래그 시작 마우스 ↔ 바 좌상단 오프셋을 교차 캔버스에 전달</summary>
    private Point ResolveMainDragAnchor(int taskId)
    {
        // The anchor is the offset from the drag-start mouse position to the bar's top-left
        // corner, so the ghost sits under the cursor where the bar was grabbed.
        Point mouseScreen = new(_taskDragHandler.DragStartMouseX, _taskDragHandler.DragStartMouseY);

        // A positive recorded height means the drag handler captured the bar rectangle at drag
        // start, and that rectangle is used. Otherwise the renderer's current bounds for the task
        // are used.
        if (_taskDragHandler.DragOriginalBarHeight > 0f)
        {
            var barBounds = SKRect.Create(
                _taskDragHandler.DragOriginalBarLeft,
                _taskDragHandler.DragOriginalBarTop,
                _taskDragHandler.DragOriginalBarWidth,
                _taskDragHandler.DragOriginalBarHeight);
            return TaskMoveGhostGeometry.ComputeAnchor(mouseScreen, barBounds);
        }

        // With no bounds available the anchor is Point.Empty, so the ghost is placed with zero
        // offset from the cursor.
        if (!_renderer.TryGetTaskBounds(taskId, out SKRect bounds))
        {
            return Point.Empty;
        }

        return TaskMoveGhostGeometry.ComputeAnchor(mouseScreen, bounds);
    }

    private void OnGanttCanvasMouseDoubleClick(object? sender, MouseEventArgs e)
    {
        // Lens popup hit testing works in logical coordinates, so the mouse position is converted
        // before it is checked.
        if (_lensController is { State: LensPreviewState.Visible } && _lensRenderer is not null)
        {
            var lensLogical = new SKPoint((float)ToLogicalX(e.X), (float)ToLogicalY(e.Y));
            // Every double-click inside the popup is consumed by the return below, even when no
            // task is hit, so the main mouse processor never sees it.
            if (_lensController.HitTestPopup(lensLogical))
            {
                if (_lensRenderer.TryHitTaskInPopup(lensLogical, out int lensTaskId))
                {
                    // The id is resolved against the filter-aware task list; an id not found there
                    // does nothing.
                    GanttTask? lensTask = _taskView.FilterAwareTasks.FirstOrDefault(t => t.Id == lensTaskId);
                    if (lensTask is not null)
                    {
                        _lensPendingDragTask = null;
                        var activatingArgs = new TaskActivatingEventArgs { TaskId = lensTask.Id, Task = lensTask, IsSummary = lensTask.IsSummary };
                        // Subscribers can set Cancel to suppress activation; the task editor opens
                        // only if no subscriber cancelled.
                        TaskActivating?.Invoke(this, activatingArgs);
                        if (!activatingArgs.Cancel)
                        {
                            _commands.EditTask(lensTask);
                        }
                    }
                }
                return;
            }
        }

        // Double-clicks outside a visible popup go to the mouse processor with coordinates
        // converted to logical units.
        _mouseEventProcessor.ProcessMouseDoubleClick(ToLogicalMouse(e));
    }

    private void OnGanttCanvasMouseWheel(object? sender, MouseEventArgs e)
    {
        // Every wheel action changes the view, so a visible lens is closed first whatever the
        // resolved action is.
        if (_lensController is { State: LensPreviewState.Visible })
        {
            _lensController.Close(LensCloseReason.ViewChanged);
        }

        // The action is chosen from the current modifier keys; an action not listed here does
        // nothing.
        switch (_wheelShortcuts.Resolve(ActiveModifiers()))
        {
            case WheelAction.ScaleZoom:
                // Only the sign of Delta matters here: each event zooms one step in or out, and a
                // zero delta does nothing.
                if (e.Delta > 0)
                {
                    ZoomInFactor();
                }
                else if (e.Delta < 0)
                {
                    ZoomOutFactor();
                }

                break;

            case WheelAction.TimeZoom:
                // The lambda writes changed, and RunZoomOperation defers frame presentation until
                // the zoom manager returns, then presents once.
                bool changed = false;
                RunZoomOperation(() =>
                    changed = _zoomManager.HandleMouseWheel(ToLogicalX(e.X), e.Delta, CreateZoomContext()));
                // The extra repaint is requested only when the zoom manager reports that the time
                // scale actually changed.
                if (changed)
                {
                    RequestCanvasRepaint();
                }

                break;

            case WheelAction.HorizontalScroll:
                // A vertical wheel delta is turned into a horizontal pixel offset using the fixed
                // step HorizontalWheelScrollStepPx.
                ApplyHorizontalWheelScroll(WheelScrollMath.HorizontalDeltaFromVerticalWheel(
                    e.Delta,
                    HorizontalWheelScrollStepPx));
                break;

            case WheelAction.VerticalScroll:
                _scrollSyncManager.HandleMouseWheelScroll(e.Delta);
                break;
        }
    }

    /// <summary>Windows가 전달하는 수평 틸트 휠(WM_MOUSEHWHEEL). 캔버스 밖에서 올 때도 있어 화면 좌표로 판정한다.</summary>
    protected override void WndProc(ref Message m)
    {
        // The message is consumed (Result zero, base handler skipped) only when it was handled;
        // otherwise default window processing runs.
        if (m.Msg == WM_MOUSEHWHEEL && TryHandleHorizontalTiltWheel(m.WParam))
        {
            m.Result = IntPtr.Zero;
            return;
        }

        base.WndProc(ref m);
    }

    private bool TryHandleHorizontalTiltWheel(nint wParam)
    {
        // Before the scroll manager exists, or after disposal, the message is left to the base
        // handler.
        if (IsDisposed || _scrollSyncManager is null)
        {
            return false;
        }

        if (!_wheelShortcuts.TiltWheelEnabled)
        {
            return false;
        }

        // The cursor is tested in screen coordinates against the main canvas and each aux canvas,
        // because the message can arrive for a cursor that is over an aux chart.
        Point cursorScreen = CursorPositionProvider();
        if (!IsCursorInsideMainCanvas(cursorScreen) && !IsCursorInsideAnyAuxCanvas(cursorScreen))
        {
            return false;
        }

        // A zero delta is reported as unhandled so the base handler still sees the message.
        int delta = WheelScrollMath.DeltaFromWParam(wParam);
        if (delta == 0)
        {
            return false;
        }

        ApplyHorizontalWheelScroll(WheelScrollMath.HorizontalDeltaFromTiltWheel(delta, HorizontalWheelScrollStepPx));
        return true;
    }

    private void ApplyHorizontalWheelScroll(int scrollDeltaPx)
    {
        // A zero offset returns early, so a visible lens is not closed for no scroll.
        if (scrollDeltaPx == 0)
        {
            return;
        }

        if (_lensController is { State: LensPreviewState.Visible })
        {
            _lensController.Close(LensCloseReason.ViewChanged);
        }

        ScrollHorizontalBy(scrollDeltaPx);
    }

    /// <summary>
    /// The aux, order and unassigned chart surfaces are checked in turn; a hit on any one counts.
    /// </summary>
    private bool IsCursorInsideAnyAuxCanvas(Point screenPt) =>
        IsOverAuxDragSurface(_auxHost.ChartControl, screenPt)
        || IsOverAuxDragSurface(_orderHost.ChartControl, screenPt)
        || IsOverAuxDragSurface(_unassignedHost.ChartControl, screenPt);

    private void OnGanttCanvasPreviewKeyDown(object? sender, PreviewKeyDownEventArgs e)
    {
        // When the key yields, IsInputKey is left unchanged so the host's normal key processing
        // applies.
        if (ShouldYieldKeyToHost(e.KeyData))
        {
            return;
        }

        // Marking the key as an input key makes WinForms deliver it to KeyDown instead of treating
        // it as a navigation or dialog key.
        if (_keyboardHandler.HandlePreviewKeyDown(e))
        {
            e.IsInputKey = true;
        }
    }

    /// <summary>
    /// 호스트 단축키 또는 <see cref="CanvasKeyPreview"/>가 양보한 경우 true.
    /// 이때 캔버스에서 Tab 예약 등 IsInputKey를 가로채지 않으며, KeyDown 체인으로 이벤트가 전달된다.
    /// </summary>
    private bool ShouldYieldKeyToHost(Keys keyData)
    {
        // The reserved-key lookup is the default answer; CanvasKeyPreview subscribers can flip it
        // either way through YieldToHost.
        bool yield = _keyboardHandler.HostReservedKeys.Contains(keyData);
        if (CanvasKeyPreview is null)
        {
            return yield;
        }

        var previewArgs = new GanttCanvasKeyPreviewEventArgs(keyData) { YieldToHost = yield };
        CanvasKeyPreview.Invoke(this, previewArgs);
        return previewArgs.YieldToHost;
    }

    private void OnGanttCanvasKeyDown(object? sender, KeyEventArgs e)
    {
        // Host subscribers run first; if one sets Handled, all built-in key handling below is
        // skipped.
        CanvasKeyDown?.Invoke(this, e);
        if (e.Handled)
        {
            return;
        }

        // Escape is resolved in priority order: lens, resize, drag, break-edit gesture or
        // selection, then rubber band. The first one that consumes it stops the chain.
        if (e.KeyCode == Keys.Escape)
        {
            if (_lensController is { State: LensPreviewState.Visible })
            {
                _lensController.Close(LensCloseReason.Esc);
                e.Handled = true;
                return;
            }
        }

        if (e.KeyCode == Keys.Escape)
        {
            if (_taskResizeHandler.IsResizing)
            {
                _taskResizeHandler.CancelResize();
                GanttCanvas.Cursor = Cursors.Default;
                InvalidateGantt();
                e.Handled = true;
                return;
            }

            if (_taskDragHandler.IsDragging)
            {
                // This is read before CancelDrag so the highlight decision reflects the drag being
                // cancelled.
                bool wasResourceMove = _taskDragHandler.MovableResourceIds is not null;
                _taskDragHandler.CancelDrag();
                if (wasResourceMove)
                {
                    ClearDragHighlight();
                }

                // A cross-canvas ghost may be showing, so it is hidden along with the cancelled
                // drag.
                _moveCoordinator?.HideGhost();
                GanttCanvas.Cursor = Cursors.Default;
                InvalidateGantt();
                e.Handled = true;
                return;
            }

            // Short-circuit order: the break selection is cleared only if no break-edit gesture
            // was cancelled and break editing is enabled.
            if (_mouseEventProcessor.CancelBreakEditGesture()
                || (_breakEdit.IsEnabled && ClearBreakSelection()))
            {
                e.Handled = true;
                return;
            }

            if (_mouseEventProcessor.CancelRubberBand())
            {
                GanttCanvas.Cursor = Cursors.Default;
                e.Handled = true;
                return;
            }
        }

        // Delete is consumed only when break editing is on and a break was actually deleted;
        // otherwise it falls through to the keyboard handler.
        if (e.KeyCode == Keys.Delete && _breakEdit.IsEnabled && DeleteSelectedBreak())
        {
            e.Handled = true;
            return;
        }

        // Pressing or releasing a modifier can change the live resize preview, so this runs on
        // both KeyDown and KeyUp.
        RefreshResizePreviewOnModifierChange();

        _keyboardHandler.HandleKeyDown(e);
    }

    private void OnGanttCanvasKeyUp(object? sender, KeyEventArgs e)
    {
        CanvasKeyUp?.Invoke(this, e);
        RefreshResizePreviewOnModifierChange();
    }

    private void RefreshResizePreviewOnModifierChange()
    {
        // The repaint is requested only when the resize handler reports that the new modifiers
        // changed its preview.
        if (_taskResizeHandler.TryUpdateModifiers(Control.ModifierKeys))
        {
            RequestCanvasRepaint();
        }
    }

    private void OnKeyboardCommandRequested(object? sender, KeyboardCommandEventArgs e)
    {
        // Clearing the selection also drops the split-set highlight override before the command
        // processor runs.
        if (e.Command == KeyboardCommandType.ClearSelection)
        {
            _splitSetHighlight.ReleaseOverride();
        }

        _keyboardCommandProcessor.ProcessCommand(e);
    }

    /// <summary>SelectionService 변경 시 메인 Gantt 하이라이트 갱신</summary>
    private void OnSelectionServiceChanged(object? sender, TaskSelectionChangedEventArgs e)
    {
        // Order: highlights, renderer selection state, scroll into view, grid, aux charts, guide
        // lines and the dependency filter. A synchronous refresh follows, and the public event is
        // raised last so subscribers see the updated state.
        _splitSetHighlight.OnSelectionChanged();
        _movableHighlight.OnSelectionChanged();

        _renderer.SelectedTaskIndex = e.CurrentIndex;
        // An empty selection is stored as null in the renderer rather than as an empty set.
        _renderer.SelectedTaskIds = e.SelectedTaskIds.Count > 0 ? e.SelectedTaskIds : null;

        if (e.CurrentTask != null)
        {
            EnsureTaskVisible(e.CurrentTask);
        }

        // 격행 하이라이트 동기화
        SyncGridSelection(e.SelectedTaskIds);

        // 보조 차트 동기화
        _orderHost.SyncSelection();
        _unassignedHost.SyncSelection();

        // 선택 가이드라인 재계산
        RebuildSelectionGuideLines(e.CurrentTask);

        _campaignHighlight.OnSelectionChanged();

        // 선택 연동 의존선 키 (DependencyDisplayMode == Selection) — 캔버스 Invalidate 전에 계산해 동일 프레임에 반영
        if (DependencyHoverHighlightCoordinator.IsSelectionDrivenMode(_dependencyDisplayMode))
        {
            ApplySelectionDependencyFilter();
            // The content-changed invalidation also marks the base layer dirty and resyncs
            // auxiliary data for the new dependency keys.
            InvalidateGantt(contentChanged: true);
        }

        // 보조 자원 차트 선택 동기화
        _auxHost.SyncSelection();

        // Refresh paints synchronously, and only once the window handle exists.
        if (base.IsHandleCreated)
        {
            GanttCanvas?.Refresh();
        }

        TaskSelectionChanged?.Invoke(this, e);
    }

    /// <summary>선택 작업에 해당하는 그리드 행을 격행으로 표시 (Gantt 차트·선 강조와 독립)</summary>
    private void SyncGridSelection(ISet<int> selectedTaskIds)
    {
        _selectionSync.SyncGridSelection(selectedTaskIds);
    }

    /// <summary>그리드 행 선택 변경 → 통합 SelectionService로 동기화</summary>
    private void OnGridSelectionChanged(object? sender, EventArgs e)
    {
        _selectionSync.HandleGridSelectionChanged();
    }
    private void EnsureTaskVisible(GanttTask task)
    {
        _viewportVisibility.EnsureTaskVisible(task);
    }

    /// <summary>줌 레벨 변경 이벤트 핸들러</summary>
    private void OnZoomLevelChanged(ZoomLevel newLevel)
    {
        // The zoom manager updates its state first, so the PixelsPerUnit read below is the value
        // after the level change.
        _zoomManager.HandleZoomLevelChanged(CreateZoomContext());
        InvalidateGanttForZoom();

        // ZoomChangedEventArgs 생성 및 발생
        var args = new ZoomChangedEventArgs
        {
            Level = newLevel,
            PixelsPerUnit = _renderer.CurrentPixelsPerUnit
        };
        ZoomChanged?.Invoke(this, args);
    }

    /// <summary>단위 픽셀 변경 이벤트 핸들러</summary>
    private void OnZoomPixelsChanged(int newPixels)
    {
        // The event reports the level from the renderer's zoom state and the pixel count passed
        // in.
        _zoomManager.HandleZoomPixelsChanged(CreateZoomContext());
        InvalidateGanttForZoom();

        var args = new ZoomChangedEventArgs
        {
            Level = _renderer.ZoomState.CurrentLevel,
            PixelsPerUnit = newPixels
        };
        ZoomChanged?.Invoke(this, args);
    }

    /// <summary>컨트롤 로드 완료 이벤트 핸들러</summary>
    private void GanttChartControl_Load(object? sender, EventArgs e)
    {
        // On load, layout is applied first. The grid header height is then matched to the
        // renderer's effective header, and any pending initial scroll is tried.
        ApplyLayoutUpdate();
        TaskGridView.SetColumnHeadersHeight(_renderer.EffectiveHeaderHeight);
        ScrollToPendingInitialDate();
    }

    /// <summary>A snapshot's initial scroll date waits for the scroll bars, which are set up with the handle.</summary>
    private void ScrollToPendingInitialDate()
    {
        // All three conditions are needed: a pending date, a created handle and a non-zero canvas
        // width. If any is missing, the date stays pending.
        if (_pendingInitialScrollDate is not DateTime date || !IsHandleCreated || GanttCanvas.Width == 0) return;
        ScrollToDate(date, Models.Timeline.TimelineScrollAlignment.Left);
        // The date is cleared only after scrolling, so the initial scroll runs at most once.
        _pendingInitialScrollDate = null;
    }

    /// <summary>컨트롤 크기 변경 이벤트 핸들러</summary>
    private void GanttChartControl_Resize(object? sender, EventArgs e)
    {
        // A resize reapplies layout, then the unassigned chart's placement, then every auxiliary
        // splitter, in that order.
        ApplyLayoutUpdate();
        _unassignedHost?.ReapplyPlacementLayout();
        SyncAllLeftSplitters();
    }

    /// <summary>세로 스크롤바가 표시될 때만 차지하는 우측 여백(메인 분할영역 폭 보정용)</summary>
    internal int VerticalScrollBarGutterWidth =>
        _scrollSyncManager?.VScrollNeeded == true ? VerticalScrollBar.Width : 0;

    /// <summary>
    /// 호스트에서 스플리터만 움직인 경우 등, 메인 분할을 강제로 재적용한다.
    /// </summary>
    public void RefreshSplitLayout()
    {
        // This does nothing before the handle exists, since splitter distances set then would not
        // reflect real sizes.
        if (MainSplitContainer is null || !base.IsHandleCreated)
        {
            return;
        }

        // With the unassigned chart on the right and expanded, its inner split is fitted to the
        // right panel's client size first.
        if (_unassignedHost.Placement == UnassignedGanttPlacement.Right
            && !UnassignedRightSplitContainer.Panel2Collapsed)
        {
            var rightPanel = UnassignedSplitContainer.Panel2;
            UnassignedRightSplitContainer.SetBounds(0, 0, rightPanel.ClientSize.Width, rightPanel.ClientSize.Height);
            _unassignedHost.ReapplyPlacementLayout();
        }

        Control? parent = MainSplitContainer.Parent;
        // The width comes from the parent's client area, or the control's own width with no
        // parent. The vertical scroll bar gutter is then subtracted so the split stops at the bar.
        int mainHostOuterW = parent?.ClientSize.Width ?? Width;
        int splitW = mainHostOuterW - VerticalScrollBarGutterWidth;
        int splitH = parent?.ClientSize.Height ?? Height;

        MainSplitContainer.SetBounds(x: 0, y: 0, width: splitW, height: splitH);
        NormalizeSplitterMinSizes();

        int minSum = MainSplitContainer.Panel1MinSize + MainSplitContainer.Panel2MinSize +
                     MainSplitContainer.SplitterWidth;
        // If the two panel minimums plus the splitter do not fit, no valid distance exists, and
        // the method returns without the final layout pass.
        if (splitW < minSum)
        {
            return;
        }

        int oldSd = MainSplitContainer.SplitterDistance;

        // Example: splitW 1000, Panel2MinSize 200 and SplitterWidth 4 give a maximum of 796. With
        // Panel1MinSize 100, an old distance of 900 becomes 796 and 50 becomes 100.
        int maxSdByPanel =
            splitW - MainSplitContainer.Panel2MinSize - MainSplitContainer.SplitterWidth;
        int newSd =
            Math.Clamp(oldSd, MainSplitContainer.Panel1MinSize, Math.Max(MainSplitContainer.Panel1MinSize, maxSdByPanel));

        MainSplitContainer.SuspendLayout();

        try
        {
            // Writing newSd - 1 first makes the second assignment a real change, so the panels are
            // laid out again even when newSd equals the old distance.
            MainSplitContainer.SplitterDistance = Math.Max(MainSplitContainer.Panel1MinSize, newSd - 1);
            MainSplitContainer.SplitterDistance = newSd;
        }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentOutOfRangeException)
        {
            /* 폼 로드/크기 조정 타이밍에 따른 정상적인 실패 (무시) */
        }
        finally
        {
            // Layout is resumed in finally, so a swallowed exception from the setter never leaves
            // the container suspended.
            MainSplitContainer.ResumeLayout(performLayout: true);
        }

        ApplyLayoutUpdate();
    }

    /// <summary>도면(좌)/보조 화면(우) 가로 비율 (0.0~1.0, 호스트 저장용)</summary>
    public double GetLeftTableDiagramWidthRatio()
    {
        // The live splitter is used when the container has a width. Otherwise the stored explicit
        // ratio is used, or 0 if none was set.
        if (MainSplitContainer is not null && MainSplitContainer.Width > 0)
        {
            return SplitLayoutMath.SplitterDistanceToRatio(
                MainSplitContainer.SplitterDistance,
                MainSplitContainer.Width);
        }

        return _leftWidth.ExplicitRatio ?? 0d;
    }

    /// <summary>도면(좌)/보조 화면(우) 가로 비율 설정 (0.0~1.0)</summary>
    public void SetLeftTableDiagramWidthRatio(double ratio)
    {
        // A ratio passed while the container has no width is dropped and not stored.
        if (MainSplitContainer is null || MainSplitContainer.Width <= 0)
        {
            return;
        }

        _leftWidth.SetExplicitRatio(ratio);

        UpdateLayout();
        UpdateScrollBars();
        InvalidateGantt(contentChanged: false);
    }

    /// <summary>좌측 테이블 특정 컬럼 폭 제어 지시</summary>
    public void SetLeftTableColumnWidth(int columnIndex, int width)
    {
        TaskGridView.SetColumnWidth(columnIndex, width);
        ApplyLayoutUpdate();
        InvalidateGantt(contentChanged: false);
    }

    /// <summary>
    /// 작업 행 높이 설정(논리 픽셀). 호스트에서 저장·복원합니다.
    /// Y 좌표는 <see cref="GanttConstants.RowHeight"/>를 기준으로 계산되므로 정적 값도 함께 갱신합니다.
    /// </summary>
    public void SetRowHeight(int height)
    {
        // Heights below 1 are clamped to 1. GanttConstants.RowHeight is static, so the value is
        // set on the type rather than on this control instance.
        int h = Math.Max(1, height);
        GanttConstants.RowHeight = h;
        _renderer.RowHeight = h;
        TaskGridView.ChartRowHeight = h;
        // Cached row layouts are flagged for recomputation on the next layout or paint.
        _rowLayoutsDirty = true;

        ApplyScaleFactorToSurfaces();
        ApplyLayoutUpdate();
        InvalidateGantt();
    }

    /// <summary>그리드 행 드래그로 캔버스 배율을 갱신했을 때만(그리드 UI는 이미 갱신됨) 레이아웃만 맞춥니다.</summary>
    internal void SyncRowHeightFromGrid(int height)
    {
        // Unlike SetRowHeight, this leaves the static constant and the grid untouched and does no
        // layout or repaint itself.
        _renderer.RowHeight = Math.Max(1, height);
        _rowLayoutsDirty = true;
    }

    /// <summary>현재 마우스 편집 모드. 호스트는 그리드 드래그 정책·캔버스 충돌 방지에 사용합니다.</summary>
    public InteractionMode CurrentInteractionMode => _interactionMode;

    /// <summary>
    /// 좌측 테이블과 캔버스가 공유하는 마우스 모드를 설정합니다.
    /// </summary>
    public void SetInteractionMode(InteractionMode mode)
    {
        // Setting the current mode again is a no-op, so an active pan is not ended.
        if (_interactionMode == mode)
        {
            return;
        }

        // A running pan is ended first so mouse capture is released before the mode and cursor
        // change.
        EndPan();
        _interactionMode = mode;
        SyncBreakEditWithInteractionMode();
        if (GanttCanvas is not null)
        {
            GanttCanvas.Cursor = ResolveIdleCursor();
        }
    }

    /// <summary>호스트 토글 버튼용. Panning 모드 켜기/끄기.</summary>
    public void SetPanningMode(bool enabled) =>
        SetInteractionMode(InteractionModeResolver.ApplyPanning(_interactionMode, enabled));

    /// <summary>호스트 토글 버튼용. Link 모드 켜기/끄기.</summary>
    public void SetLinkMode(bool enabled) =>
        SetInteractionMode(InteractionModeResolver.ApplyLink(_interactionMode, enabled));

    private void BeginPan(MouseEventArgs e)
    {
        // The starting mouse and scroll positions are recorded because UpdatePan measures from
        // them rather than adding increments.
        _isPanning = true;
        _panStartMouseX = e.X;
        _panStartMouseY = e.Y;
        _panStartScrollX = _renderer.ScrollX;
        _panStartScrollY = _renderer.ScrollY;

        if (GanttCanvas is not null)
        {
            GanttCanvas.Cursor = Cursors.SizeAll;
            // Capture keeps mouse moves coming to the canvas while the cursor is outside it during
            // a pan.
            GanttCanvas.Capture = true;
        }
    }

    private void UpdatePan(MouseEventArgs e)
    {
        int deltaX = e.X - _panStartMouseX;
        int deltaY = e.Y - _panStartMouseY;

        // Example: start ScrollX 300 and a mouse move of 50 px right gives PanTo(250), so the
        // content follows the cursor.
        _scrollSyncManager.PanTo(_panStartScrollX - deltaX, _panStartScrollY - deltaY);
    }

    private void EndPan()
    {
        // Calling this without an active pan does nothing, so it is safe to call before every mode
        // switch.
        if (!_isPanning)
        {
            return;
        }

        _isPanning = false;
        if (GanttCanvas is not null)
        {
            GanttCanvas.Capture = false;
            GanttCanvas.Cursor = ResolveIdleCursor();
        }
    }

    private void ApplyLayoutUpdate()
    {
        // Minimum sizes are normalized before the panels are laid out, UpdateLayout reads the
        // settled panels, scroll bars follow the layout, and aux splitters come last.
        NormalizeSplitterMinSizes();
        EnsureMainPanelsLaidOut();
        UpdateLayout();
        UpdateScrollBars();
        SyncAllLeftSplitters();
    }

    /// <summary>좌측 패널 폭 변경 시 보조 화면 타임라인을 스플리터에 맞춤</summary>
    private void SyncAllLeftSplitters()
    {
        _orderHost?.SyncInnerSplitter();
        _unassignedHost?.SyncInnerSplitter();
        _auxHost?.SyncSplitterDistance();
    }

    /// <summary>좌측 컨테이너 최대 폭 (그리드 전체 폭 + 우측 경계선 여유)</summary>
    private int LeftPanelMaxWidth => TaskGridView.TotalColumnWidth + 2;

    /// <summary>
    /// 호스트 리소스 그리드 컬럼이 있으면 좌측 패널 최대 폭, 없으면 null.
    /// </summary>
    private int? HostLeftPanelWidth
    {
        get
        {
            // Without host resource grid columns there is no fixed left width, so null is
            // returned.
            if (!TaskGridView.HasHostResourceGridColumns)
            {
                return null;
            }

            return LeftPanelMaxWidth;
        }
    }

    private void NormalizeSplitterMinSizes()
    {
        if (MainSplitContainer is null || MainSplitContainer.Width == 0)
        {
            return;
        }

        // Example: Width 800, Panel1MinSize 150 and SplitterWidth 4 give avail 646. The diagram
        // minimum is capped at 646 and never goes below 1.
        int avail = MainSplitContainer.Width - MainSplitContainer.Panel1MinSize - MainSplitContainer.SplitterWidth;
        MainSplitContainer.Panel2MinSize = Math.Clamp(GanttConstants.LeftPanelDiagramMinWidth, 1, Math.Max(1, avail));
    }

    private void ApplyDragTravelLimit()
    {
        if (MainSplitContainer is null || MainSplitContainer.Width == 0)
        {
            return;
        }

        // The left side is at least the full grid width plus its border, and whatever remains
        // becomes the right panel's minimum. That minimum is clamped between the diagram minimum
        // and the room left after Panel1MinSize.
        int leftWidth = Math.Max(LeftPanelMaxWidth, MainSplitContainer.SplitterDistance);
        int rightMin = MainSplitContainer.Width - leftWidth - MainSplitContainer.SplitterWidth;
        int maxAllowed = MainSplitContainer.Width - MainSplitContainer.Panel1MinSize - MainSplitContainer.SplitterWidth;
        MainSplitContainer.Panel2MinSize = Math.Clamp(rightMin, GanttConstants.LeftPanelDiagramMinWidth, Math.Max(GanttConstants.LeftPanelDiagramMinWidth, maxAllowed));
    }

    private void EnsureMainPanelsLaidOut()
    {
        if (MainSplitContainer is null || MainSplitContainer.Width <= 0)
        {
            return;
        }

        // This is the width Panel2 should have for the current splitter distance; a negative value
        // means the layout is not usable yet.
        int expected = MainSplitContainer.Width - MainSplitContainer.SplitterDistance - MainSplitContainer.SplitterWidth;
        if (expected < 0)
        {
            return;
        }

        // 이미 실제 배치가 기대와 일치하면 강제 PerformLayout 생략 (과도한 UI 재계산 방지)
        if (MainSplitContainer.Panel2.Width == expected)
        {
            return;
        }

        MainSplitContainer.PerformLayout();
    }

    /// <summary>스플리터 이동 시 SplitterDistance 비율 저장</summary>
    private void MainSplitContainer_SplitterMoved(object? sender, SplitterEventArgs e)
    {
        // The ratio is stored before the minimum sizes and auxiliary splitters are resynced, so
        // later layout passes use the new position.
        _leftWidth.OnSplitterMoved(MainSplitContainer);
        NormalizeSplitterMinSizes();
        SyncAllLeftSplitters();

        // 스플리터 드래그 중 과도한 리페인트 방지를 위해 BeginInvoke
        if (base.IsHandleCreated)
        {
            base.BeginInvoke(new Action(() => UpdateScrollBars()));
        }
    }

    /// <summary>스플리터 이동 시 캔버스 리페인트 및 보조 차트 타임라인 동기화</summary>
    private void OuterSplitContainer_SplitterMoved(object? sender, SplitterEventArgs e)
    {
        if (!base.IsHandleCreated)
        {
            return;
        }

        // Only a real change in canvas height is acted on; the last seen height is cached to skip
        // repeated events.
        int canvasH = GanttCanvas.Height;
        if (canvasH == _lastOuterCanvasHeight)
        {
            return;
        }

        _lastOuterCanvasHeight = canvasH;
        // The base layer is marked dirty now, while the scroll bars, repaint and timeline sync are
        // deferred to a single posted callback.
        _baseLayerDirty = true;
        base.BeginInvoke(new Action(() =>
        {
            UpdateScrollBars();
            GanttCanvas.Invalidate();
            SyncAllAuxiliaryTimelines();
        }));

        // 구분선 조정으로 보조 차트 높이가 바뀌면 확장/접기 버튼 표시 여부 갱신
        if (IsAuxChartVisible)
        {
            AuxChartHeightChanged?.Invoke(this, new AuxChartHeightChangedEventArgs
            {
                NewHeight = OuterSplitContainer.Panel2.Height
            });
        }
    }

    private void SyncAllAuxiliaryTimelines()
    {
        // Each auxiliary host is synced in a fixed order: aux, order, then unassigned.
        _auxHost.SyncTimeline();
        _orderHost.SyncTimeline();
        _unassignedHost.SyncTimeline();
    }

    private void SyncAllAuxiliaryScaleFactors()
    {
        _auxHost.ApplyScaleFactor();
        _orderHost.ApplyScaleFactor();
        _unassignedHost.ApplyScaleFactor();
    }

    private void SyncAllAuxiliaryData()
    {
        _auxHost.SyncData();
        _orderHost.SyncData();
        _unassignedHost.SyncData();
    }

    private void InvalidateGantt(bool contentChanged = true)
    {
        // A content change dirties the base layer, resource map and visible-task cache, resyncs
        // aux data, closes the lens and cancels zoom preview. A view-only change just resyncs aux
        // timelines. Both end in a present.
        if (contentChanged)
        {
            _baseLayerDirty = true;
            _resourceTaskMapDirty = true;
            _taskView.InvalidateVisibleTasks();
            _campaignHighlight.InvalidateData();
            SyncAllAuxiliaryData();
            CloseLensForViewChange();
            _zoomPreviewCoordinator?.Cancel();
        }
        else
        {
            SyncAllAuxiliaryTimelines();
        }

        PresentFrameOrRepaint();
    }

    private void InvalidateGanttForZoom()
    {
        // 줌(픽셀단위) 중에는 본캔버스만 repaint 하면 됨 — 전체 base 갱신은 제스처 종료 시에만
        if (!(_zoomPreviewCoordinator?.RegisterZoomStep() ?? false))
        {
            // The base layer is rebuilt here only when no preview coordinator took the step;
            // otherwise the rebuild waits for OnZoomGestureSettled.
            _baseLayerDirty = true;
        }

        CloseLensForViewChange();
        SyncAllAuxiliaryTimelines();
        PresentFrameOrRepaint();
    }

    /// <summary>plateau/zoom debounce 종료 — base 한 번만 갱신.</summary>
    private void OnZoomGestureSettled()
    {
        // Once the gesture settles, the base layer is rebuilt a single time for the final zoom.
        _baseLayerDirty = true;
        RequestCanvasRepaint();
    }

    private void RunZoomOperation(Action zoomOperation)
    {
        _zoomPreviewCoordinator?.BeginOperation();
        // Raising the depth turns presents made during the operation into plain invalidations.
        // finally restores it even if the operation throws, ends the preview, then presents once.
        _framePresentDeferDepth++;
        try
        {
            zoomOperation();
        }
        finally
        {
            _framePresentDeferDepth--;
            _zoomPreviewCoordinator?.EndOperation();
            PresentFrameOrRepaint();
        }
    }

    private void CloseLensForViewChange()
    {
        // The lens is closed only if it is not already hidden, but its render cache is invalidated
        // in every case.
        if (_lensController is not null && _lensController.State != LensPreviewState.Hidden)
        {
            _lensController.Close(LensCloseReason.ViewChanged);
        }

        _lensRenderer?.InvalidateCache();
    }

    private void RequestCanvasRepaint()
    {
        if (!base.IsHandleCreated)
        {
            return;
        }

        // Calls from another thread are marshalled to the UI thread with BeginInvoke instead of
        // touching the canvas directly.
        if (base.InvokeRequired)
        {
            base.BeginInvoke(new Action(() => GanttCanvas?.Invalidate()));
            return;
        }

        GanttCanvas?.Invalidate();
    }

    /// <summary>메인→우하→우상 Invalidate를 한 묶음으로 처리(창 최대화·줌 지연 완화).</summary>
    private void RunAsSingleFrame(Action operation)
    {
        // Nesting example: inside RunZoomOperation the depth reaches 2, the inner finally sees 1
        // and only invalidates, and the outer finally presents the frame.
        _framePresentDeferDepth++;
        try
        {
            operation();
        }
        finally
        {
            _framePresentDeferDepth--;
            PresentFrameOrRepaint();
        }
    }

    /// <summary>작업·뷰포트 변경 단위의 원자적 표시 갱신.</summary>
    private void PresentFrameOrRepaint()
    {
        // While deferred, only an invalidation is requested. Otherwise the frame presenter is used
        // when one exists, with a plain invalidation as the fallback.
        if (_framePresentDeferDepth > 0)
        {
            RequestCanvasRepaint();
            return;
        }

        if (_framePresenter is not null)
        {
            _framePresenter.PresentOrInvalidate();
            return;
        }

        RequestCanvasRepaint();
    }

    private void PresentCompositeFrame()
    {
        // Invalidate followed by Update paints the main canvas synchronously before the auxiliary
        // hosts present, so they appear in the same frame.
        if (GanttCanvas is { IsHandleCreated: true })
        {
            GanttCanvas.Invalidate();
            GanttCanvas.Update();
        }

        _auxHost.PresentFrameIfVisible();
        _orderHost.PresentFrameIfVisible();
        _unassignedHost.PresentFrameIfVisible();
    }

    /// <summary>보조 자원 Gantt 패널 가시성 (호스트 주도)</summary>
    public bool IsAuxChartVisible => _auxHost.IsVisible;

    public void SetAuxChartVisible(bool visible) => _auxHost.SetVisible(visible);

    /// <summary>보조 차트 렌더러 등록 (초기 렌더러 교체 용도)</summary>
    public void SetAuxChartRenderer(IAuxChartRenderer renderer, AuxChartMode mode = AuxChartMode.ResourceHistogram)
    {
        // The mode defaults to the resource histogram when the caller gives none.
        _auxHost.SetRenderer(renderer, mode);
    }

    /// <summary>Sub-Resource 사용량 데이터 로드</summary>
    public void LoadSubResourceUsage(IEnumerable<SubResource> subResources, IEnumerable<SubResourceUsagePoint> usages)
    {
        _auxHost.LoadSubResourceUsage(subResources, usages);
    }

    /// <summary>
    /// 우하단 Human-Resource 가용률 히스토그램용 사용량 데이터를 로드합니다.
    /// </summary>
    public void LoadHumanResourceUsage(
        IEnumerable<HumanResource> humanResources,
        IEnumerable<HumanResourceUsagePoint> usages) =>
        LoadHumanResourceUsage(humanResources, usages, null);

    /// <summary>가용량(Capacity) 데이터도 함께 로드</summary>
    public void LoadHumanResourceUsage(
        IEnumerable<HumanResource> humanResources,
        IEnumerable<HumanResourceUsagePoint> usages,
        IEnumerable<HumanResourceCapacityPoint>? capacities) =>
        _auxHost.LoadHumanResourceUsage(humanResources, usages, capacities);

    /// <summary>우하단 Inventory-Trend 추이 — 호스트에서 데이터 전달</summary>
    public void LoadInventoryTrend(
        IEnumerable<InventoryItem> items,
        IEnumerable<InventoryTrendPoint> points) =>
        _auxHost.LoadInventoryTrend(items, points);

    /// <summary>Inventory 소요량 Y축 스케일 방식</summary>
    public InventoryValueScale InventoryValueScale
    {
        // These properties read and write the auxiliary host directly, with no extra layout or
        // repaint here.
        get => _auxHost.InventoryValueScale;
        set => _auxHost.InventoryValueScale = value;
    }

    /// <summary>호스트 토글 — 표시 대상 itemType 집합 설정</summary>
    public IReadOnlyCollection<InventoryItemType> InventoryEnabledItemTypes
    {
        get => _auxHost.InventoryEnabledItemTypes;
        set => _auxHost.InventoryEnabledItemTypes = value;
    }

    /// <summary>호스트 셀 선택 — 차트 표시 Inventory 코드 제한</summary>
    public IReadOnlyCollection<string> InventoryVisibleItemCodes
    {
        get => _auxHost.InventoryVisibleItemCodes;
        set => _auxHost.InventoryVisibleItemCodes = value;
    }

    /// <summary>호스트 셀 선택 — Human-Resource 히스토그램 표시 자원 코드 제한</summary>
    public IReadOnlyCollection<string> HumanResourceVisibleCodes
    {
        get => _auxHost.HumanResourceVisibleCodes;
        set => _auxHost.HumanResourceVisibleCodes = value;
    }

    /// <summary>호스트 셀 선택 — Sub-Resource 차트 표시 ResourceCode 제한</summary>
    public IReadOnlyCollection<string> SubResourceVisibleCodes
    {
        get => _auxHost.SubResourceVisibleCodes;
        set => _auxHost.SubResourceVisibleCodes = value;
    }

    /// <summary>
    /// 자원 히스토그램을 Gantt 화면 선택에 따라 필터링할지 여부
    /// </summary>
    public bool FilterResourceHistogramBySelection
    {
        get => _auxHost.FilterResourceHistogramBySelection;
        set => _auxHost.FilterResourceHistogramBySelection = value;
    }

    /// <summary>보조 차트 선택 강조 사용 여부</summary>
    public bool HighlightAuxChartSelection
    {
        get => _auxHost.HighlightSelectionEnabled;
        set => _auxHost.HighlightSelectionEnabled = value;
    }

    /// <summary>보조 차트 범례 클릭시 선 숨김/보임 토글</summary>
    public bool AuxLegendSeriesToggleEnabled
    {
        get => _auxHost.LegendSeriesToggleEnabled;
        set => _auxHost.LegendSeriesToggleEnabled = value;
    }

    /// <summary>
    /// The auxiliary host's result is returned unchanged.
    /// </summary>
    public bool SetAuxChartSeriesHidden(AuxChartMode mode, string code, bool hidden) =>
        _auxHost.SetSeriesHidden(mode, code, hidden);

    /// <summary>
    /// ToArray copies the codes, so the caller gets a snapshot that later hide or show changes do
    /// not alter.
    /// </summary>
    public IReadOnlyCollection<string> GetAuxChartHiddenSeriesCodes(AuxChartMode mode) =>
        _auxHost.HiddenSeriesCodes(mode).ToArray();

    /// <summary>
    /// The value returned is whatever count the auxiliary host reports for the cleared series.
    /// </summary>
    public int ClearAuxChartHiddenSeries(AuxChartMode mode) =>
        _auxHost.ClearHiddenSeries(mode);

    /// <summary>Production order Gantt 패널 가시성 (호스트 주도)</summary>
    public bool IsOrderGanttVisible => _orderHost.IsVisible;

    public void SetOrderGanttVisible(bool visible) => _orderHost.SetVisible(visible);

    /// <summary>Production order Gantt 패널 높이</summary>
    public int OrderGanttHeight => _orderHost.Height;

    public void SetOrderGanttHeight(int height) => _orderHost.SetHeight(height);

    /// <summary>작업 그리드 헤더 필터 표시 여부 설정</summary>
    public void SetGridHeaderFilterVisible(bool visible) => TaskGridView.HeaderFilterVisible = visible;
}
