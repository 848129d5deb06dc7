/*
 * Builds the Gantt control's nested split layout and wires helper coordinators to the control's
 * live state. The layout runs from the order split, through the unassigned and right-side splits,
 * to the outer split, then to the grid-plus-canvas split. The highlight and viewport coordinators
 * get delegates instead of copied values, so every call reads the current tasks, selection and
 * scroll state. Their public pass-through methods need InitializeSplitSetHighlight and
 * InitializeViewportVisibility to have run first.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SyncGantt.Components;
using SyncGantt.Models;
using SyncGantt.Services;
using SyncGantt.Utils;

namespace SyncGantt.Controls
{
    /// <summary>
    /// 간트 차트 컨트롤.
    /// </summary>
    public partial class GanttChartControl : UserControl, IGanttCommandHost, IParkUnparkContext, IAuxGanttHostContext, IGanttMenuHost, IGanttRenderHost, ISelectionSyncHost
    {
        #region Windows Forms Designer generated code

        /// <summary>
        /// Every container is suspended before it is configured and resumed afterwards, so layout
        /// is not recalculated per property. The order list and unassigned list start collapsed
        /// through Panel1Collapsed, and the right side panel and aux area start collapsed through
        /// Panel2Collapsed. LeftHScrollBar and ScrollBarPanel are created but not added to any
        /// container here.
        /// </summary>
        private void InitializeComponent()
        {
            this.OrderGanttSplitContainer = new System.Windows.Forms.SplitContainer();
            this.OrderGanttInnerSplit = new System.Windows.Forms.SplitContainer();
            this.UnassignedSplitContainer = new System.Windows.Forms.SplitContainer();
            this.UnassignedInnerSplit = new System.Windows.Forms.SplitContainer();
            this.UnassignedRightSplitContainer = new System.Windows.Forms.SplitContainer();
            this.OuterSplitContainer = new System.Windows.Forms.SplitContainer();
            this.MainSplitContainer = new System.Windows.Forms.SplitContainer();
            this.AuxSplitContainer = new System.Windows.Forms.SplitContainer();
            this.TaskGridView = new GanttGridViewControl();
            this.GanttCanvas = new SkiaSharp.Views.Desktop.SKControl();
            this.VerticalScrollBar = new System.Windows.Forms.VScrollBar();
            this.LeftHScrollBar = new System.Windows.Forms.HScrollBar();
            this.RightHScrollBar = new System.Windows.Forms.HScrollBar();
            this.ScrollBarPanel = new System.Windows.Forms.Panel();

            ((System.ComponentModel.ISupportInitialize)(this.OrderGanttSplitContainer)).BeginInit();
            this.OrderGanttSplitContainer.Panel1.SuspendLayout();
            this.OrderGanttSplitContainer.Panel2.SuspendLayout();
            this.OrderGanttSplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.OrderGanttInnerSplit)).BeginInit();
            this.OrderGanttInnerSplit.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UnassignedSplitContainer)).BeginInit();
            this.UnassignedSplitContainer.Panel1.SuspendLayout();
            this.UnassignedSplitContainer.Panel2.SuspendLayout();
            this.UnassignedSplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UnassignedRightSplitContainer)).BeginInit();
            this.UnassignedRightSplitContainer.Panel1.SuspendLayout();
            this.UnassignedRightSplitContainer.Panel2.SuspendLayout();
            this.UnassignedRightSplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UnassignedInnerSplit)).BeginInit();
            this.UnassignedInnerSplit.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.OuterSplitContainer)).BeginInit();
            this.OuterSplitContainer.Panel1.SuspendLayout();
            this.OuterSplitContainer.Panel2.SuspendLayout();
            this.OuterSplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MainSplitContainer)).BeginInit();
            this.MainSplitContainer.Panel1.SuspendLayout();
            this.MainSplitContainer.Panel2.SuspendLayout();
            this.MainSplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AuxSplitContainer)).BeginInit();
            this.AuxSplitContainer.SuspendLayout();
            this.SuspendLayout();

            // OrderGanttSplitContainer (주문리스트 / 간트차트 분할 — 최상단)
            this.OrderGanttSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.OrderGanttSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.OrderGanttSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.OrderGanttSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.OrderGanttSplitContainer.Name = "OrderGanttSplitContainer";

            this.OrderGanttSplitContainer.Panel1.Controls.Add(this.OrderGanttInnerSplit);
            this.OrderGanttSplitContainer.Panel2.Controls.Add(this.UnassignedSplitContainer);
            this.OrderGanttSplitContainer.Panel1MinSize = 60;
            this.OrderGanttSplitContainer.Panel2MinSize = 200;
            this.OrderGanttSplitContainer.SplitterWidth = 4;
            this.OrderGanttSplitContainer.BackColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
            this.OrderGanttSplitContainer.Size = new System.Drawing.Size(817, 600);
            this.OrderGanttSplitContainer.SplitterDistance = 70;
            this.OrderGanttSplitContainer.Panel1Collapsed = true;
            this.OrderGanttSplitContainer.TabIndex = 0;

            // OrderGanttInnerSplit
            this.OrderGanttInnerSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.OrderGanttInnerSplit.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.OrderGanttInnerSplit.Location = new System.Drawing.Point(0, 0);
            this.OrderGanttInnerSplit.Name = "OrderGanttInnerSplit";
            this.OrderGanttInnerSplit.TabIndex = 0;
            this.OrderGanttInnerSplit.Panel1MinSize = 50;
            this.OrderGanttInnerSplit.Panel2MinSize = 50;
            this.OrderGanttInnerSplit.Size = new System.Drawing.Size(800, 70);
            this.OrderGanttInnerSplit.SplitterDistance = 350;
            this.OrderGanttInnerSplit.SplitterWidth = 3;
            this.OrderGanttInnerSplit.IsSplitterFixed = true;

            // UnassignedSplitContainer
            this.UnassignedSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UnassignedSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.UnassignedSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.UnassignedSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.UnassignedSplitContainer.Name = "UnassignedSplitContainer";
            this.UnassignedSplitContainer.Panel1.Controls.Add(this.UnassignedInnerSplit);
            this.UnassignedSplitContainer.Panel2.Controls.Add(this.UnassignedRightSplitContainer);
            this.UnassignedSplitContainer.Panel1MinSize = 60;
            this.UnassignedSplitContainer.Panel2MinSize = 200;
            this.UnassignedSplitContainer.SplitterWidth = 4;
            this.UnassignedSplitContainer.BackColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
            this.UnassignedSplitContainer.Size = new System.Drawing.Size(817, 530);
            this.UnassignedSplitContainer.SplitterDistance = 90;
            this.UnassignedSplitContainer.Panel1Collapsed = true;
            this.UnassignedSplitContainer.TabIndex = 0;

            // UnassignedInnerSplit
            this.UnassignedInnerSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UnassignedInnerSplit.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.UnassignedInnerSplit.Location = new System.Drawing.Point(0, 0);
            this.UnassignedInnerSplit.Name = "UnassignedInnerSplit";
            this.UnassignedInnerSplit.TabIndex = 0;
            this.UnassignedInnerSplit.Panel1MinSize = 50;
            this.UnassignedInnerSplit.Panel2MinSize = 50;
            this.UnassignedInnerSplit.Size = new System.Drawing.Size(800, 90);
            this.UnassignedInnerSplit.SplitterDistance = 350;
            this.UnassignedInnerSplit.SplitterWidth = 3;
            this.UnassignedInnerSplit.IsSplitterFixed = true;

            // UnassignedRightSplitContainer
            this.UnassignedRightSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UnassignedRightSplitContainer.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.UnassignedRightSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.UnassignedRightSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.UnassignedRightSplitContainer.Name = "UnassignedRightSplitContainer";
            this.UnassignedRightSplitContainer.Panel1.Controls.Add(this.OuterSplitContainer);
            this.UnassignedRightSplitContainer.Panel1MinSize = 200;
            this.UnassignedRightSplitContainer.Panel2MinSize = 180;
            this.UnassignedRightSplitContainer.SplitterWidth = 4;
            this.UnassignedRightSplitContainer.BackColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
            this.UnassignedRightSplitContainer.Size = new System.Drawing.Size(817, 530);
            this.UnassignedRightSplitContainer.Panel2Collapsed = true;
            this.UnassignedRightSplitContainer.TabIndex = 0;

            // OuterSplitContainer
            this.OuterSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.OuterSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.OuterSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.OuterSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.OuterSplitContainer.Name = "OuterSplitContainer";
            this.OuterSplitContainer.Panel1.Controls.Add(this.MainSplitContainer);
            this.OuterSplitContainer.Panel1.Controls.Add(this.VerticalScrollBar);
            this.OuterSplitContainer.Panel2.Controls.Add(this.AuxSplitContainer);
            this.OuterSplitContainer.Panel1MinSize = 200;
            this.OuterSplitContainer.Panel2MinSize = 80;
            this.OuterSplitContainer.SplitterWidth = 4;
            this.OuterSplitContainer.BackColor = System.Drawing.ColorTranslator.FromHtml("#FFFFFF");
            this.OuterSplitContainer.Size = new System.Drawing.Size(800, 580);
            this.OuterSplitContainer.SplitterDistance = 400;
            this.OuterSplitContainer.Panel2Collapsed = true;
            this.OuterSplitContainer.TabIndex = 0;
            this.OuterSplitContainer.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OuterSplitContainer_SplitterMoved);

            // MainSplitContainer (그리드 + 캔버스)
            this.MainSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.MainSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.MainSplitContainer.Name = "MainSplitContainer";
            this.MainSplitContainer.Panel1.Controls.Add(this.TaskGridView);
            this.MainSplitContainer.Panel1MinSize = 150;
            this.MainSplitContainer.Panel2.Controls.Add(this.GanttCanvas);
            this.MainSplitContainer.Panel2.Controls.Add(this.RightHScrollBar);
            this.MainSplitContainer.Panel2MinSize = 200;
            this.MainSplitContainer.Size = new System.Drawing.Size(800, 400);
            this.MainSplitContainer.SplitterDistance = 350;
            this.MainSplitContainer.SplitterWidth = 3;
            this.MainSplitContainer.TabIndex = 0;

            this.MainSplitContainer.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.MainSplitContainer_SplitterMoved);

            // AuxSplitContainer
            this.AuxSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AuxSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.AuxSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.AuxSplitContainer.Name = "AuxSplitContainer";
            this.AuxSplitContainer.Panel1MinSize = 50;
            this.AuxSplitContainer.Panel2MinSize = 50;
            this.AuxSplitContainer.Size = new System.Drawing.Size(800, 176);
            this.AuxSplitContainer.SplitterDistance = 350;
            this.AuxSplitContainer.SplitterWidth = 3;
            this.AuxSplitContainer.IsSplitterFixed = true;
            this.AuxSplitContainer.TabIndex = 0;

            // TaskGridView
            this.TaskGridView.ColumnHeadersHeight = 60;
            this.TaskGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TaskGridView.GanttChart = null;
            this.TaskGridView.HorizontalScrollingOffset = 0;
            this.TaskGridView.Location = new System.Drawing.Point(0, 0);
            this.TaskGridView.Name = "TaskGridView";
            this.TaskGridView.Size = new System.Drawing.Size(350, 400);
            this.TaskGridView.TabIndex = 0;

            // GanttCanvas
            this.GanttCanvas.AccessibleName = "메인 간트 캔버스";
            this.GanttCanvas.AccessibleDescription = "리소스별 작업바가 렌더링되는 메인 간트 차트 영역";
            this.GanttCanvas.AccessibleRole = System.Windows.Forms.AccessibleRole.Chart;
            this.GanttCanvas.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GanttCanvas.Location = new System.Drawing.Point(0, 0);
            this.GanttCanvas.Name = "GanttCanvas";
            this.GanttCanvas.Size = new System.Drawing.Size(447, 380);
            this.GanttCanvas.TabIndex = 0;

            // VerticalScrollBar
            this.VerticalScrollBar.Dock = System.Windows.Forms.DockStyle.Right;
            this.VerticalScrollBar.Location = new System.Drawing.Point(800, 0);
            this.VerticalScrollBar.Name = "VerticalScrollBar";
            this.VerticalScrollBar.AccessibleName = "메인 간트 수직 스크롤바";
            this.VerticalScrollBar.Visible = false;
            this.VerticalScrollBar.Size = new System.Drawing.Size(17, 400);
            this.VerticalScrollBar.TabIndex = 1;

            // LeftHScrollBar (MainSplitContainer에 추가하지 않음)
            this.LeftHScrollBar.Location = new System.Drawing.Point(0, 0);
            this.LeftHScrollBar.Name = "LeftHScrollBar";
            this.LeftHScrollBar.Size = new System.Drawing.Size(0, 0);
            this.LeftHScrollBar.Visible = false;

            // RightHScrollBar
            this.RightHScrollBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.RightHScrollBar.Name = "RightHScrollBar";
            this.RightHScrollBar.Size = new System.Drawing.Size(447, System.Windows.Forms.SystemInformation.HorizontalScrollBarHeight);
            this.RightHScrollBar.TabIndex = 1;

            this.ScrollBarPanel.Size = new System.Drawing.Size(0, 0);
            this.ScrollBarPanel.Visible = false;

            // GanttChartControl
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.OrderGanttSplitContainer);
            this.Name = "GanttChartControl";
            this.AccessibleName = "간트 차트";
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Chart;
            this.Size = new System.Drawing.Size(817, 600);

            this.OrderGanttSplitContainer.Panel1.ResumeLayout(false);
            this.OrderGanttSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.OrderGanttSplitContainer)).EndInit();
            this.OrderGanttSplitContainer.ResumeLayout(false);
            this.OrderGanttInnerSplit.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.OrderGanttInnerSplit)).EndInit();
            this.UnassignedSplitContainer.Panel1.ResumeLayout(false);
            this.UnassignedSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.UnassignedSplitContainer)).EndInit();
            this.UnassignedSplitContainer.ResumeLayout(false);
            this.UnassignedRightSplitContainer.Panel1.ResumeLayout(false);
            this.UnassignedRightSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.UnassignedRightSplitContainer)).EndInit();
            this.UnassignedRightSplitContainer.ResumeLayout(false);
            this.UnassignedInnerSplit.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.UnassignedInnerSplit)).EndInit();
            this.OuterSplitContainer.Panel1.ResumeLayout(false);
            this.OuterSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.OuterSplitContainer)).EndInit();
            this.OuterSplitContainer.ResumeLayout(false);
            this.MainSplitContainer.Panel1.ResumeLayout(false);
            this.MainSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.MainSplitContainer)).EndInit();
            this.MainSplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.AuxSplitContainer)).EndInit();
            this.AuxSplitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>선택된 각 작업의 재배치 가능 자원 집합을 구합니다.</summary>
        private List<ISet<int>> ResolveSelectedMovableResourceSets()
        {
            var sets = new List<ISet<int>>();
            var selected = _selectionService.SelectedTaskIds;
            // A non-empty grid selection takes precedence, and in that case the unassigned list's
            // selection is ignored entirely.
            if (selected.Count > 0)
            {
                foreach (var t in _tasks)
                {
                    if (!selected.Contains(t.Id)) continue;
                    sets.Add(ResolveMovableResourceIds(t));
                    // The loop stops as soon as each selected id has produced a set. For example,
                    // with 2 selected ids among 100 tasks, it ends at the second match instead of
                    // scanning all 100.
                    if (sets.Count == selected.Count) break;
                }

                return sets;
            }

            // With no grid selection, this fallback yields at most one set, from the parked task
            // selected in the unassigned list. If neither source has a selection, the list is
            // returned empty.
            var unassignedId = _unassignedHost?.SelectedTaskId;
            if (unassignedId is { } uid)
            {
                var parked = UnassignedParking.Find(uid);
                if (parked is not null)
                    sets.Add(ResolveMovableResourceIds(parked));
            }

            return sets;
        }

        private void ApplyPanelChrome()
        {
            BackColor = ColorTranslator.FromHtml("#F8F9FB");
            this.Padding = new Padding(6);

            // The gutter containers attach the hairline painter with false, and the hairline
            // containers below attach it with true.
            foreach (var split in GutterSplitContainers())
                HairlineSplitterPainter.Attach(split, false);

            foreach (var split in HairlineSplitContainers())
                HairlineSplitterPainter.Attach(split, true);

            foreach (var panel in CardPanels())
                PanelCardChrome.Attach(panel);
        }

        /// <summary>시안 gutter-* SplitContainer.</summary>
        internal IEnumerable<SplitContainer> GutterSplitContainers()
        {
            yield return OrderGanttSplitContainer;
            yield return UnassignedSplitContainer;
            yield return UnassignedRightSplitContainer;
            yield return OuterSplitContainer;
        }

        /// <summary>시안 panel-split / fill-split / tp-split (1px tracked-hairline).</summary>
        internal IEnumerable<SplitContainer> HairlineSplitContainers()
        {
            yield return OrderGanttInnerSplit;
            yield return UnassignedInnerSplit;
            yield return MainSplitContainer;
            yield return AuxSplitContainer;
        }

        /// <summary>시안 panel-card / work-list card chrome.</summary>
        internal IEnumerable<Panel> CardPanels()
        {
            yield return OrderGanttSplitContainer.Panel1;
            yield return UnassignedSplitContainer.Panel1;
            yield return OuterSplitContainer.Panel1;
            yield return OuterSplitContainer.Panel2;
            yield return UnassignedRightSplitContainer.Panel2;
        }

        private void InitializeSplitSetHighlight()
        {
            // Each lambda is evaluated when the coordinator calls it, so highlights follow
            // selection changes in either the grid or the unassigned list without re-creating the
            // coordinator.
            _splitSetHighlight = new SplitSetHighlightCoordinator(
                () => _tasks,
                () => _selectionService.SelectedTaskIds,
                () => _unassignedHost?.SelectedTaskId,
                taskId => UnassignedParking.Find(taskId)?.Task,
                () => InvalidateGantt(false));
        }

        /// <summary>분할셋 외곽선 설정을 적용합니다.</summary>
        public void SetSplitSetBorderSettings(SplitSetBorderSettings settings) =>
            _splitSetHighlight.ApplySettings(settings);

        /// <summary>분할셋 외곽선 설정의 복사본을 조회합니다.</summary>
        public SplitSetBorderSettings GetSplitSetBorderSettings() => _splitSetHighlight.Settings.Clone();

        /// <summary>분할셋 전체를 강조합니다.</summary>
        public void HighlightSplitSet(string splitGroupKey) => _splitSetHighlight.Highlight(splitGroupKey);

        /// <summary>분할셋 강조를 해제합니다.</summary>
        public void ClearSplitSetHighlight() => _splitSetHighlight.Clear();

        /// <summary>
        /// The explicit interface implementation exposes the coordinator only to callers that hold
        /// the control as an IGanttRenderHost.
        /// </summary>
        SplitSetHighlightCoordinator IGanttRenderHost.SplitSetHighlight => _splitSetHighlight;

        private void InitializeViewportVisibility()
        {
            // Canvas size reads return 0 while GanttCanvas is null. Lane row layouts are passed
            // only when UsesLaneRowHeights is true, and null otherwise.
            _viewportVisibility = new ViewportVisibilityCoordinator(
                _renderer,
                () => GanttCanvas is null ? 0 : LogicalCanvasWidth,
                () => GanttCanvas is null ? 0 : LogicalCanvasHeight,
                () => TaskGridView.IsTaskTreeMode,
                () => TaskGridView.GetTreeDisplayTasks(),
                GetOrderedResourcesForLayout,
                () => UsesLaneRowHeights ? _renderPipeline.RowLayoutsCache : null,
                resources => _renderPipeline.ResourceTaskMapFor(resources),
                GetTaskById,
                () => _isPainting,
                rowIndex => _scrollSyncManager.SyncScrollFromGrid(rowIndex),
                ScrollToDate);
        }

        /// <summary>현재 뷰포트에서 보이는 자원 행 범위.</summary>
        public VisibleResourceRowRange? GetVisibleResourceRowRange() =>
            _viewportVisibility.GetVisibleResourceRowRange();

        /// <summary>지정 자원 행이 보이도록 스크롤합니다.</summary>
        public bool ScrollToResourceRow(int resourceId) => _viewportVisibility.ScrollToResourceRow(resourceId);

        public bool IsTaskInView(int taskId) => _viewportVisibility.IsTaskInView(taskId);

        public bool EnsureTaskVisible(int taskId) => _viewportVisibility.EnsureTaskVisible(taskId);

        /// <summary>
        /// Returns false for a null aux chart or when no visible screen bounds can be found.
        /// Because the bounds are in screen coordinates, pt must also be a screen point.
        /// </summary>
        internal static bool IsOverAuxDragSurface(AuxChartControl? aux, Point pt)
        {
            if (aux is null) return false;
            var b = ControlVisibleBounds.TryGetVisibleScreenBounds(aux.DragSurface);
            return b is { } bounds && bounds.Contains(pt);
        }
    }
}
