/*
 * Hosts a DataGridView that runs either as a resource grid or as a task tree beside a
 * GanttChartControl, and keeps both aligned. The constructor wires custom cell painting, mouse
 * handling and a bottom gutter that pads the control by whatever the grid's own horizontal scroll
 * bar does not cover. It then posts one chart rescroll for each batch of padding changes.
 * OnCellTextPainting draws every body cell itself through SkiaTextBridge, adding a tree glyph or a
 * resource color dot in Name cells. The row-height methods copy the chart's row layout onto the
 * visible rows, scaled by the zoom factor.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using SyncGantt.Components.DataGridViewAutoFilter;
using SyncGantt.Models;
using SyncGantt.Services;
using SyncGantt.Services.CellColoringSystem;
using SyncGantt.Utils;
using SyncGantt.Components.Skia;
using DrawingRect = System.Drawing.Rectangle;

namespace SyncGantt.Controls
{
    public partial class GanttGridViewControl : UserControl
    {
        /// <summary>
        /// The total space wanted below the grid; SyncBottomGutter subtracts the visible scroll bar
        /// height to get the padding.
        /// </summary>
        private int _bottomGutterHeight;
        private HScrollBar? _ownHScrollBar;
        /// <summary>
        /// True while a rescroll callback is posted but has not run, so further padding changes do
        /// not post another.
        /// </summary>
        private bool _bottomGutterResyncQueued;
        /// <summary>
        /// Set while SelectRowsById runs so that a nested call returns at once.
        /// </summary>
        private bool _suppressSelectionSync;
        private readonly DataGridViewCellColorAdapter _cellColorAdapter;
        private readonly ResourceRowTooltipController _tooltipController;
        /// <summary>
        /// Non-null exactly while the grid is in resource mode; IsResourceMode reads this field.
        /// </summary>
        private SortableBindingList<Resource>? _resourceDataSource;
        private BindingSource? _resourceBindingSource;
        private Action<List<int>>? _resourceFilterResultHandler;
        /// <summary>
        /// Null or empty means no id row filter; otherwise only these resource ids stay visible.
        /// </summary>
        private HashSet<int>? _visibleResourceIdFilter;
        /// <summary>
        /// Source is the list count when Count was computed; a different list count makes the cache
        /// stale.
        /// </summary>
        private (int Source, int Count)? _visibleResourceCountCache;
        /// <summary>
        /// Null when the host has given no columns or an empty set.
        /// </summary>
        private IReadOnlyList<ResourceGridColumn>? _resourceGridColumns;
        private bool _enableAlternateRowBackground;
        /// <summary>
        /// The zoom-scaled fonts are owned here; ApplyScaledFonts disposes the previous pair after
        /// assigning the new ones.
        /// </summary>
        private Font? _scaledCellFont;
        private Font? _scaledHeaderFont;
        /// <summary>
        /// True after a non-default font was applied, so a later switch back to the defaults is
        /// still carried out.
        /// </summary>
        private bool _fontCustomized;
        private readonly SkiaTextBridge _textBridge = new SkiaTextBridge();
        private readonly ResourceMetricsCalculator _metricsCalculator = new ResourceMetricsCalculator();
        private Color _alternateRowBackColor = ColorTranslator.FromHtml("#F6F7F9");
        private bool _headerFilterVisible = true;
        /// <summary>
        /// 1 means no scaling, and ScaleH returns heights unchanged.
        /// </summary>
        private float _zoomScale = 1f;
        /// <summary>
        /// Unscaled header height, kept so the header can be scaled again from it on each zoom
        /// change.
        /// </summary>
        private int _baseColumnHeadersHeight = GanttConstants.HeaderHeight;
        private ResolvedFontStyle _headerFontStyle = GanttFontResolver.Resolve(null, GanttFontScope.GridHeader);
        private ResolvedFontStyle _cellFontStyle = GanttFontResolver.Resolve(null, GanttFontScope.GridCell);

        #region Components
        public GanttChartControl GanttChart { get; set; }
        /// 공개 다이얼로그 SPI. 호출자가 set하지 않으면 GanttChart가 보유한 Provider 상속.
        private IGanttDialogProvider? _dialogProvider;
        /// <summary>
        /// An explicit provider wins; without one, the chart's provider is used, and null is
        /// returned when neither exists.
        /// </summary>
        public IGanttDialogProvider? DialogProvider
        {
            get => _dialogProvider ?? GanttChart?.DialogProvider;
            set => _dialogProvider = value;
        }
        private IContainer components;
        protected DataGridView dataGridView1;
        private ContextMenuStrip columnHeaderContextMenu;
        private ToolStripMenuItem clearFiltersMenuItem;
        private readonly MovableResourceHighlightPainter _highlightPainter;
        #endregion

        /// <summary>
        /// InitializeComponent must run first, because every later step uses dataGridView1.
        /// </summary>
        public GanttGridViewControl()
        {
            InitializeComponent();
            // Fonts are applied here from the resolved default styles before any mode is set up.
            ApplyScaledFonts();
            DoubleBuffered = true;
            EnableDoubleBuffer(dataGridView1);
            _cellColorAdapter = new DataGridViewCellColorAdapter();
            _highlightPainter = new MovableResourceHighlightPainter(dataGridView1);
            _tooltipController = new ResourceRowTooltipController(dataGridView1, () => IsResourceMode);
            // This handler paints the text of every body cell; header cells keep default painting.
            dataGridView1.CellPainting += OnCellTextPainting;
            // Both handlers share CellMouseDown; the tree one acts only on left clicks in tree
            // mode, and the resource one only on right clicks on resource rows.
            dataGridView1.CellMouseDown += OnTaskTreeCellMouseDown;
            dataGridView1.CellMouseDown += OnResourceRowRightMouseDown;
            DataGridViewAutoFilterColumnHeaderCell.RouteMonoHeaderClicks(dataGridView1);
            dataGridView1.MouseWheel += DataGridView1_MouseWheel;
            // Must follow the grid's creation, since it looks for the HScrollBar among the grid's
            // child controls.
            AttachBottomGutter();
            // 가로 스크롤 시 컬럼 헤더 영역을 다시 그린다
            dataGridView1.Scroll += (s, e) =>
            {
                // The header is repainted on horizontal scrolls only, so it follows the shifted
                // columns.
                if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
                {
                    var headerRect = new DrawingRect(0, 0, dataGridView1.Width, dataGridView1.ColumnHeadersHeight);
                    dataGridView1.Invalidate(headerRect);
                }
            };
        }

        #region Layout

        /// <summary>
        /// Negative values become 0, and setting the same value again does nothing.
        /// </summary>
        internal int BottomGutterHeight
        {
            get => _bottomGutterHeight;
            set
            {
                value = Math.Max(0, value);
                if (_bottomGutterHeight == value) return;
                _bottomGutterHeight = value;
                SyncBottomGutter();
            }
        }

        private void AttachBottomGutter()
        {
            // If the grid has no HScrollBar child, the gutter is applied as full padding and never
            // reacts to the scroll bar.
            _ownHScrollBar = dataGridView1.Controls.OfType<HScrollBar>().FirstOrDefault();
            if (_ownHScrollBar != null)
            {
                _ownHScrollBar.VisibleChanged += (_, _) => SyncBottomGutter();
            }
        }

        /// <summary>
        /// For example, a 20 px gutter with a visible 17 px scroll bar gives 3 px of padding; with
        /// the bar hidden it gives 20 px. A 10 px gutter with a 17 px bar gives 0.
        /// </summary>
        private void SyncBottomGutter()
        {
            var scrollBar = _ownHScrollBar;
            var hScrollHeight = scrollBar is { Visible: true } ? scrollBar.Height : 0;
            var paddingBottom = Math.Max(0, _bottomGutterHeight - hScrollHeight);
            // When the padding is already right, nothing changes and no rescroll is posted.
            if (Padding.Bottom == paddingBottom) return;
            Padding = new Padding(Padding.Left, Padding.Top, Padding.Right, paddingBottom);
            RequestResyncAfterBottomGutterChange();
        }

        /// <summary>
        /// Several padding changes in one pass lead to a single posted rescroll. Before the handle
        /// exists, BeginInvoke cannot be used, so nothing is posted.
        /// </summary>
        private void RequestResyncAfterBottomGutterChange()
        {
            if (_bottomGutterResyncQueued || !IsHandleCreated) return;

            _bottomGutterResyncQueued = true;
            BeginInvoke(new Action(() =>
            {
                // The flag is cleared before the chart call, so a change made during the rescroll
                // can post again.
                _bottomGutterResyncQueued = false;
                // The posted call can run after the control is gone, so disposal is checked first.
                if (!IsDisposed) GanttChart?.ResyncGridToChartScroll();
            }));
        }

        /// <summary>
        /// A second layout pass runs only when the docked grid did not land exactly on the padded
        /// client area after the first.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (dataGridView1.Dock == DockStyle.Fill && dataGridView1.Bounds != PaddedClientRectangle())
                base.OnLayout(e);
        }

        /// <summary>
        /// Width and height are floored at 0 so that padding larger than the control does not give
        /// a negative size.
        /// </summary>
        private DrawingRect PaddedClientRectangle()
        {
            var bounds = ClientRectangle;
            return new DrawingRect(
                bounds.Left + Padding.Left,
                bounds.Top + Padding.Top,
                Math.Max(0, bounds.Width - Padding.Horizontal),
                Math.Max(0, bounds.Height - Padding.Vertical));
        }

        #endregion

        #region Pass-through
        /// <summary>
        /// Hides UserControl.Scroll so that subscribers get the inner grid's scroll events.
        /// </summary>
        public new event ScrollEventHandler Scroll
        {
            add => dataGridView1.Scroll += value;
            remove => dataGridView1.Scroll -= value;
        }

        public event DataGridViewCellPaintingEventHandler CellPainting
        {
            add => dataGridView1.CellPainting += value;
            remove => dataGridView1.CellPainting -= value;
        }

        public event EventHandler SelectionChanged
        {
            add => dataGridView1.SelectionChanged += value;
            remove => dataGridView1.SelectionChanged -= value;
        }

        public DataGridViewSelectedRowCollection SelectedRows => dataGridView1.SelectedRows;

        public int RowCount => dataGridView1.RowCount;

        public DataGridViewColumnCollection Columns => dataGridView1.Columns;

        public DataGridViewRowCollection Rows => dataGridView1.Rows;

        internal DataGridView InnerDataGridView => dataGridView1;

        public bool EnableAlternateRowBackground
        {
            get => _enableAlternateRowBackground;
            set
            {
                _enableAlternateRowBackground = value;
                ApplyAlternateRowStyle();
            }
        }

        public Color AlternateRowBackColor
        {
            get => _alternateRowBackColor;
            set
            {
                _alternateRowBackColor = value;
                ApplyAlternateRowStyle();
            }
        }

        /// <summary>
        /// Color.Empty removes the alternating override, so alternate rows fall back to the default
        /// back color.
        /// </summary>
        private void ApplyAlternateRowStyle()
        {
            dataGridView1.AlternatingRowsDefaultCellStyle.BackColor =
                _enableAlternateRowBackground ? _alternateRowBackColor : Color.Empty;
            // Mono's grid does not repaint for a changed style.
            dataGridView1.Invalidate();
        }
        #endregion

        private void OnCellTextPainting(object? sender, DataGridViewCellPaintingEventArgs e)
        {
            // Header cells and calls without Graphics or a style are left to default painting.
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || e.Graphics is null || e.CellStyle is null)
                return;

            // The background and selection are painted first; the default content painting is then
            // skipped through Handled.
            e.PaintBackground(e.ClipBounds, true);

            var column = dataGridView1.Columns[e.ColumnIndex];
            var item = dataGridView1.Rows[e.RowIndex].DataBoundItem;

            var font = e.CellStyle.Font ?? dataGridView1.Font;

            // 그리드 셀의 Padding·내부 테두리 두께를 반영한 텍스트 영역
            var cellBoundsRect = GridCellTextLayout.TextBounds(
                e.CellBounds,
                e.AdvancedBorderStyle ?? dataGridView1.AdvancedCellBorderStyle,
                e.CellStyle.Padding,
                font);
            // Text is taken from the formatted value, so column formats such as MM-dd apply; null
            // becomes an empty string.
            var text = e.FormattedValue as string
                       ?? e.FormattedValue?.ToString()
                       ?? string.Empty;

            // In tree mode, the Name cell is indented, may get a glyph and a bold font, and shows
            // the raw task name.
            if (_taskTreeMode
                && column.DataPropertyName == "Name"
                && item is GanttTask treeTask)
            {
                var decorated = PaintTaskTreeNameDecorations(e.Graphics, e.CellBounds, treeTask, font);
                cellBoundsRect = decorated.Item1;
                font = decorated.Item2;
                text = treeTask.Name;
            }
            else if (!_taskTreeMode
                     && column.DataPropertyName == "Name"
                     && item is Resource resource)
            {
                // In resource mode, the Name cell gets a colored dot; its text bounds stay as
                // computed.
                DrawResourceColorDot(e.Graphics, e.CellBounds, resource);
            }

            // Selected rows use the selection fore color, so the text stays readable on the
            // selection back color.
            var foreColor = (e.State & DataGridViewElementStates.Selected) != 0
                ? e.CellStyle.SelectionForeColor
                : e.CellStyle.ForeColor;
            // The grid alignment is converted for the text bridge, and right-to-left mirrors it.
            var alignment = SyncGantt.Components.Skia.SkiaTextBridge.ToContentAlignment(e.CellStyle.Alignment,
                dataGridView1.RightToLeft == RightToLeft.Yes);
            _textBridge.DrawText(e.Graphics, text, cellBoundsRect, font, foreColor, alignment, true);

            // Marks the cell as painted, so the grid does not draw its own text over this one.
            e.Handled = true;
        }

        private static void DrawResourceColorDot(Graphics graphics, DrawingRect cellBounds, Resource resource)
        {
            // The color comes from the Id; for example, Id 12 gives 12 % 5 = 2, the third color,
            // and Id -7 gives 7 % 5 = 2 as well.
            var color = ResourceAccentPalette[Math.Abs(resource.Id) % ResourceAccentPalette.Length];
            const int diameter = GanttConstants.GridViewResourceDotSize;
            // The dot is placed a fixed padding from the left and centered vertically in the cell.
            var place = new DrawingRect(
                cellBounds.Left + GanttConstants.GridViewResourceDotLeftPadding,
                cellBounds.Top + (cellBounds.Height - diameter) / 2,
                diameter,
                diameter);
            using var brush = new SolidBrush(color);
            var smoothingMode = graphics.SmoothingMode;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            graphics.FillEllipse(brush, place);
            graphics.SmoothingMode = smoothingMode;
        }

        #region GanttGridViewControl 개별 툴팁 지원

        /// <summary>
        /// 리소스 모드 툴팁 설정값.
        /// </summary>
        internal ResourceTooltipSettings ResourceTooltipSettings { get => _tooltipController.Settings; set => _tooltipController.Settings = value; }

        /// <summary>리소스 모드 툴팁 on/off.</summary>
        internal bool ResourceTooltipEnabled { get => _tooltipController.Enabled; set => _tooltipController.Enabled = value; }

        // 🎯 추가: 호버된 컬럼 인덱스를 저장하는 필드
        private int _hoveredColumnIndex = -1;

        /// <summary>
        /// 호스트가 채우는 캔버스 행 높이. 리셋 경로에서 행을 원래대로 맞추기 위한 값.
        /// </summary>
        internal int ChartRowHeight { get; set; } = GanttConstants.RowHeight;

        #endregion

        private void dataGridView1_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            // 헤더 셀 위에 마우스가 올라왔는지 확인
            if (e.RowIndex == -1 && e.ColumnIndex >= 0)
            {
                // 내부 필드에 현재 호버링 중인 컬럼 인덱스를 저장합니다.
                _hoveredColumnIndex = e.ColumnIndex;

                // 제어권을 되찾기 위해 해당 헤더 셀만 다시 그리도록 강제합니다.
                dataGridView1.InvalidateCell(e.ColumnIndex, e.RowIndex);
            }
        }

        private void dataGridView1_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex == -1 && e.ColumnIndex >= 0)
            {
                // 마우스가 벗어나면 다시 그려서 원래 디자인으로 돌립니다.
                var leftColumn = _hoveredColumnIndex;
                // The index saved on enter is cleared first, and that column's header is then
                // repainted.
                _hoveredColumnIndex = -1; // 호버 상태 초기화
                dataGridView1.InvalidateCell(leftColumn, e.RowIndex);
            }
        }

        // 행 높이 변경 시 차트 행 높이 동기화하여 그리드/차트가 항상 1:1 정렬을 유지하게 한다.
        private void dataGridView1_RowHeightChanged(object? sender, DataGridViewRowEventArgs e)
        {
            // Heights under 1 are raised to 1 before they are compared or copied.
            int newHeight = e.Row.Height;
            if (newHeight < 1) newHeight = 1;

            // 차트 행 높이가 이미 동일하면 재레이아웃/재바인딩/재정렬을 전부 건너뛴다
            if (newHeight == ChartRowHeight) return;

            // Both controls suspend layout so that the row-by-row changes below do not trigger a
            // layout each time.
            SuspendLayout();
            GanttChart?.SuspendLayout();
            try
            {
                // ChartRowHeight is updated before the rows change, so any later height events
                // with this same value stop at the equality check above.
                ChartRowHeight = newHeight;
                // This writes a static value shared by all users of GanttConstants, not only this
                // grid.
                GanttConstants.RowHeight = newHeight;
                // The chart's private members are looked up by name through reflection; if one is
                // missing, that step is skipped.
                GanttChart?.SyncRowHeightFromGrid(newHeight);

                // ScrollBars 는 Resize 에서만 갱신되므로 행 높이 변경에 따른 숨김/표시 상태를 명시적으로 재계산
                GanttChart?.GetType().GetMethod("UpdateScrollBars",
                    BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(GanttChart, null);

                if (GanttChart?.GetType().GetField("GanttCanvas",
                        BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(GanttChart) is Control canvas)
                {
                    // Bitmap 재생성은 크기 변경(Resize)에서만 수행되므로 명시적 무효화 필요
                    canvas.Invalidate();
                }

                // 그리드 일치화 작업 — RowTemplate·기존 행을 차트와 같은 새 값으로 맞춘다.
                dataGridView1.RowTemplate.Height = newHeight;
                // Every row gets the new height, including hidden ones, so they match when they
                // are shown again.
                foreach (DataGridViewRow row in dataGridView1.Rows)
                {
                    row.Height = newHeight;
                }

                dataGridView1.Invalidate();
            }
            finally
            {
                // Layout resumes without an immediate pass; the Invalidate above only schedules a
                // repaint.
                ResumeLayout(performLayout: false);
                GanttChart?.ResumeLayout(performLayout: false);
            }
        }

        /// <summary>
        /// Releases the fonts, the bridge and the binding sources this control created; the
        /// handlers are unhooked before the sources are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cellColorAdapter?.Dispose();
                _textBridge?.Dispose();
                _treeSummaryFont?.Dispose();
                _scaledCellFont?.Dispose();
                _scaledHeaderFont?.Dispose();
                DisposeTaskTreeBindingSource();
                DisposeResourceBindingSource();
                _tooltipController?.Dispose();
            }
            base.Dispose(disposing);
        }

        // ===== DataGridView 바인딩을 이용한 필터 확장 메서드들 =====

        /// <summary>
        /// 특정 컬럼에 필터가 적용되어 있는지 확인합니다.
        /// </summary>
        /// <param name="columnName">확인할 컬럼의 DataPropertyName</param>
        /// <returns>해당 컬럼의 필터 존재 여부</returns>
        public bool HasColumnFilter(string columnName)
        {
            // Returns false whenever the grid is not bound through a BindingSource.
            if (!(dataGridView1.DataSource is BindingSource bs))
                return false;

            var filter = bs.Filter;
            // This is a plain substring test on the filter text, so the name counts wherever it
            // appears in the expression.
            return !string.IsNullOrEmpty(filter) && filter.Contains(columnName);
        }

        /// <summary>
        /// The grid is created as a MonoDataGridView; several values set here are overwritten later
        /// by ApplyGridViewBaseStyle when a mode is set up.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            dataGridView1 = new MonoDataGridView();
            columnHeaderContextMenu = new ContextMenuStrip(components);
            clearFiltersMenuItem = new ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)dataGridView1).BeginInit();
            columnHeaderContextMenu.SuspendLayout();
            SuspendLayout();
            //
            // dataGridView1
            //
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToDeleteRows = false;
            dataGridView1.AllowUserToOrderColumns = true;
            dataGridView1.BackgroundColor = Color.White;
            dataGridView1.BorderStyle = BorderStyle.None;
            dataGridView1.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            dataGridView1.ColumnHeadersHeight = 60;
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dataGridView1.Dock = DockStyle.Fill;
            dataGridView1.EnableHeadersVisualStyles = false;
            dataGridView1.GridColor = Color.LightGray;
            dataGridView1.Location = new Point(0, 0);
            dataGridView1.MultiSelect = true;
            dataGridView1.Name = "dataGridView1";
            dataGridView1.ReadOnly = true;
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.RowHeadersWidth = 32;
            dataGridView1.ScrollBars = ScrollBars.Horizontal;
            dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView1.ShowCellToolTips = false;
            dataGridView1.Size = new Size(1629, 712);
            dataGridView1.TabIndex = 0;

            // 컬럼 헤더 위 마우스 움직임 감지 이벤트 추가
            dataGridView1.CellMouseEnter += dataGridView1_CellMouseEnter;
            dataGridView1.CellMouseLeave += dataGridView1_CellMouseLeave;
            dataGridView1.KeyDown += dataGridView1_KeyDown;
            //
            // columnHeaderContextMenu
            //
            columnHeaderContextMenu.Items.AddRange(new ToolStripItem[] { clearFiltersMenuItem });
            columnHeaderContextMenu.Name = "columnHeaderContextMenu";
            columnHeaderContextMenu.Size = new Size(167, 26);
            //
            // clearFiltersMenuItem
            //
            clearFiltersMenuItem.Name = "clearFiltersMenuItem";
            clearFiltersMenuItem.Size = new Size(166, 22);
            clearFiltersMenuItem.Text = "모든 필터 클리어";
            clearFiltersMenuItem.Click += clearFiltersMenuItem_Click;
            //
            // GanttGridViewControl
            //
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(dataGridView1);
            Name = "GanttGridViewControl";
            Size = new Size(1629, 712);
            ((System.ComponentModel.ISupportInitialize)dataGridView1).EndInit();
            columnHeaderContextMenu.ResumeLayout(false);
            ResumeLayout(false);

        }

        // ===== Pixel-perfect 행 동기화 =====

        /// <summary>
        /// 행 높이 동기화 (개별 행)
        /// </summary>
        public void SetRowHeight(int rowIndex, int height)
        {
            // An index outside the row range is ignored without an error.
            if (rowIndex >= 0 && rowIndex < dataGridView1.Rows.Count)
            {
                dataGridView1.Rows[rowIndex].Height = height;
            }
        }

        /// <summary>
        /// 행 높이 배치 설정 (여러 행 일괄)
        /// </summary>
        public void SetRowHeights(System.Collections.Generic.Dictionary<int, int> rowHeights)
        {
            // Layout is suspended for the whole batch and resumed in finally, so keys outside the
            // row range are simply skipped.
            dataGridView1.SuspendLayout();
            try
            {
                foreach (var kvp in rowHeights)
                {
                    if (kvp.Key >= 0 && kvp.Key < dataGridView1.Rows.Count)
                    {
                        dataGridView1.Rows[kvp.Key].Height = kvp.Value;
                    }
                }
            }
            finally
            {
                dataGridView1.ResumeLayout();
            }
        }

        /// <summary>
        /// 모든 행 높이를 기본값으로 재설정
        /// </summary>
        public void ResetRowHeights()
        {
            // Rows return to the zoom-scaled chart height; for example, ChartRowHeight 24 at zoom
            // 1.5 gives 36.
            dataGridView1.SuspendLayout();
            try
            {
                dataGridView1.RowTemplate.Height = ScaleH(ChartRowHeight);

                foreach (DataGridViewRow row in dataGridView1.Rows)
                {
                    row.Height = ScaleH(ChartRowHeight);
                }
            }
            finally
            {
                dataGridView1.ResumeLayout();
            }
        }

        /// <summary>
        /// GanttChart의 행 레이아웃과 동기화
        /// </summary>
        public void SyncRowHeightsWithLayouts(System.Collections.Generic.List<RowLayoutInfo> rowLayouts)
        {
            // With null or empty layouts, all rows fall back to the uniform height.
            if (rowLayouts == null || rowLayouts.Count == 0)
            {
                ResetRowHeights();
                return;
            }

            dataGridView1.SuspendLayout();
            try
            {
                // Visible 행만 순차적으로 레이아웃과 매칭
                int layoutIndex = 0;
                // Layouts are matched to visible rows only. For example, rows [visible, hidden,
                // visible] with heights [30, 40] set row 0 to 30 and row 2 to 40. Rows left after
                // the layouts run out keep their heights.
                for (int i = 0; i < dataGridView1.Rows.Count && layoutIndex < rowLayouts.Count; i++)
                {
                    if (dataGridView1.Rows[i].Visible)
                    {
                        int height = ScaleH(rowLayouts[layoutIndex].RowHeight);
                        // A row is set only when its height changes, which avoids extra
                        // height-change events and relayout.
                        if (dataGridView1.Rows[i].Height != height)
                        {
                            dataGridView1.Rows[i].Height = height;
                        }
                        layoutIndex++;
                    }
                }
            }
            finally
            {
                dataGridView1.ResumeLayout();
            }
        }
        #region Helpers
        /// <summary>
        /// _headerFilterVisible 상태를 반영하여 각 컬럼 헤더 셀의 FilterTextBox 노출 여부를 갱신합니다.
        /// 컬럼 타입에 관계없이 각 셀의 HeaderTextBoxEnabled를 직접 제어합니다.
        /// </summary>
        private void ApplyHeaderCellSettings()
        {
            // Only auto-filter header cells are changed; other header cells are skipped.
            foreach (DataGridViewColumn column in dataGridView1.Columns)
            {
                if (column.HeaderCell is DataGridViewAutoFilterColumnHeaderCell headerCell)
                {
                    headerCell.HeaderTextBoxEnabled = _headerFilterVisible;
                    // FilterTextBox에도 동일 텍스트 브리지 주입 — 그리드 텍스트 경로 단일화.
                    headerCell.TextBridge = _textBridge;
                    // 헤더 우클릭 메뉴: 모든 필터 클리어
                    headerCell.ContextMenuStrip = columnHeaderContextMenu;
                }
            }
            // Repaints the whole grid so the header filter boxes appear or disappear at once.
            dataGridView1.Invalidate();
        }

        /// <summary>
        /// DoubleBuffered is a non-public property on DataGridView, so it is set through
        /// reflection.
        /// </summary>
        private static void EnableDoubleBuffer(DataGridView dgv)
        {
            // .Net Core 강제 DoubleBuffered 적용
            typeof(DataGridView).InvokeMember(
            "DoubleBuffered",
            BindingFlags.NonPublic
            | BindingFlags.Instance
            | BindingFlags.SetProperty,
            null, dgv, new object[] { true }
            );
        }
        #endregion
    }
}
