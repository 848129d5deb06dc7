/*
 * Filters one column through a popup, either by a text condition (a condition combo plus one or
 * two value boxes) or by ticking values in a checked list. Each change updates the shared
 * allFilterItems and currentState, asks IFilterService for a filter expression, and raises
 * FilterApplied. Initialize must run before use: it stores the column and items, clones any
 * previous state, and lets the service adjust it. It then restores the text and list inputs. Text
 * search rewrites IsChecked and IsVisible on every item, and the list is rebuilt from the visible
 * items. Placeholder text is recognized by its literal strings and a gray ForeColor. When focus
 * leaves the popup entirely, a deferred check raises FilterCanceled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using SyncGantt.Services.FilterService;
using SyncGantt.Models;
using SyncGantt.Models.Filter;
using SyncGantt.Utils;

namespace SyncGantt.Controls
{
    /// <summary>
    /// 필터 팝업 UI 컨트롤
    /// </summary>
    public class FilterPopupControl : UserControl
    {
        #region Constants

        #region UI Constants

        /// <summary>
        /// These strings double as markers: handlers compare Text against them, so a box showing
        /// one of these values is treated as holding no input.
        /// </summary>
        private const string PlaceholderListSearch = "Search...";
        private const string PlaceholderFilter = "Filter...";
        private const string PlaceholderFrom = "From";
        private const string PlaceholderTo = "To";
        // 빠른 타이핑 시 불필요한 필터링 방지
        private const int SearchDebounceIntervalMs = 300;
        // Between 조건 선택 시 두 필드를 표시하도록 패널 높이 조정
        private const int TextSearchPanelHeightBetween = 92;
        // 일반 조건 선택 시 패널 높이
        private const int TextSearchPanelHeightNormal = 62;

        #endregion

        #region Filter Condition Labels

        /// <summary>
        /// ComboBoxItem.ToString returns these labels for display. The order in which
        /// InitializeConditionComboBox adds them fixes each condition's index, and index 0
        /// (Contains) is the default.
        /// </summary>
        private const string LabelContains = "포함";
        private const string LabelNotContains = "포함하지 않음";
        private const string LabelEquals = "같음";
        private const string LabelNotEquals = "같지 않음";
        private const string LabelStartsWith = "시작";
        private const string LabelEndsWith = "끝";
        private const string LabelIsEmpty = "비어있음";
        private const string LabelIsNotEmpty = "비어있지 않음";
        private const string LabelGreaterThan = "보다 큼";
        private const string LabelLessThan = "보다 작음";
        private const string LabelBetween = "범위";

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Raised after each checkbox change, condition change and debounced text edit, with the
        /// service-built expression and the currentState object.
        /// </summary>
        public event EventHandler<FilterAppliedEventArgs>? FilterApplied;
        /// <summary>
        /// Raised only by CheckAndCloseIfFocusLost, once focus has left the popup and all of its
        /// children.
        /// </summary>
        public event EventHandler? FilterCanceled;

        #endregion

        #region Fields

        // Service
        private readonly IFilterService _filterService;

        // UI Controls
        private System.Windows.Forms.Timer searchTimer;

        // State
        private List<SyncGantt.Models.Filter.FilterItem> allFilterItems = new();
        /// <summary>
        /// Working state for this popup. Initialize replaces it, from previousState.Clone() when a
        /// previous state is given, and most handlers write Mode, Condition and search values into
        /// it.
        /// </summary>
        private SyncGantt.Models.Filter.FilterState currentState = new();
        /// <summary>
        /// Set while UpdateCheckAllState assigns checkAllCheckBox.Checked, so that programmatic
        /// change does not re-run SetAllVisibleItemsChecked and raise another filter.
        /// </summary>
        private bool isUpdatingCheckAll = false;
        /// <summary>
        /// Passed to the service's BuildFilterExpression. It is set only by Initialize.
        /// </summary>
        private string columnName = string.Empty;

        // 포커스 추적
        private bool _isCheckingFocus = false;

        // 라운드 리전 갱신 최적화: 마지막 적용 크기 캐싱
        private int _lastRegionW = 0;
        /// <summary>
        /// Size the current Region was built for. Zero means no region has been applied yet, so the
        /// first non-empty size always builds one.
        /// </summary>
        private int _lastRegionH = 0;

        #endregion

        #region Constructors

        /// <summary>
        /// Uses a concrete FilterService for callers that supply no service.
        /// </summary>
        public FilterPopupControl() : this(new FilterService())
        {
        }

        public FilterPopupControl(IFilterService filterService)
        {
            _filterService = filterService;
            // The order matters. InitializeComponent creates the child controls every later step
            // touches. SetupEventHandlers runs before InitializeConditionComboBox, so setting
            // SelectedIndex there already fires the condition handler once, before any outside
            // subscriber can attach.
            InitializeComponent();
            ApplyBDesignStyle();
            InitializeSearchTimer();
            SetupEventHandlers();
            InitializeConditionComboBox();
            SetupChildControlFocusTracking();

            // ControlStyles.Selectable을 활성화하여 Control 자체도 포커스를 받을 수 있도록 설정
            this.SetStyle(ControlStyles.Selectable, true);
            // Together with the Selectable style, this lets the control itself receive focus as
            // well as its children.
            this.TabStop = true;

            // VisibleChanged 이벤트 핸들러 등록 - 컨트롤이 보일 때 초기 포커스 설정
            this.VisibleChanged += FilterPopupControl_VisibleChanged;
        }

        #endregion

        #region B-Style Design Helpers

        /// <summary>
        /// B안(모던·플랫) 팝업 스타일 적용
        /// </summary>
        private void ApplyBDesignStyle()
        {
            // Any exception during styling is swallowed, and construction continues with whatever
            // styling was already applied.
            try
            {
                this.BackColor = Color.White;
                this.Size = new Size(GanttConstants.FilterPopupWidth, this.Height);
                this.Padding = new Padding(1);

                // The same fonts are shared by all field controls. The select-all box gets the
                // bold variant.
                Font medium = GanttFonts.CreateGdiMediumFont(9f);
                Font semiBold = GanttFonts.CreateGdiFont(9f, FontStyle.Bold);

                Control[] fieldControls = new Control[] { conditionComboBox, searchValueTextBox, searchValue2TextBox, listSearchTextBox, filterCheckedListBox };
                foreach (var c in fieldControls) c.Font = medium;
                checkAllCheckBox.Font = semiBold;

                filterCheckedListBox.BackColor = Color.White;

                // Subtracts 2 for the 1-pixel Padding on each side. For example, a width of 220
                // with hPad 10 gives a panel width of 218 and a field width of 198.
                int panelWidth = this.Width - 2;
                int hPad = GanttConstants.FilterPopupContentPaddingX;
                int vPad = GanttConstants.FilterPopupContentPaddingTop;
                int fieldWidth = panelWidth - hPad * 2;

                textSearchModePanel.Width = panelWidth;
                textSearchModePanel.BackColor = Color.White;
                // The bottom padding is 4 pixels less than the top padding, which brings the text
                // panel closer to the list panel below it.
                textSearchModePanel.Padding = new Padding(hPad, vPad, hPad, vPad - 4);

                checkBoxModePanel.Width = panelWidth;
                checkBoxModePanel.BackColor = Color.White;
                checkBoxModePanel.Padding = new Padding(hPad, vPad - 4, hPad, hPad);

                foreach (var tb in new[] { listSearchTextBox, searchValueTextBox, searchValue2TextBox })
                {
                    tb.Width = fieldWidth;
                    tb.BorderStyle = BorderStyle.FixedSingle;
                }
                conditionComboBox.Width = fieldWidth;
                checkAllCheckBox.Width = fieldWidth;
                filterCheckedListBox.Width = fieldWidth;

                // Must run after the widths are set, because the clear link is positioned from
                // this.Width.
                AddBStyleHeaderFooter();

                const int radius = GanttConstants.FilterPopupRadius;
                // Re-applied on every resize. ApplyRoundedRegion skips the work when the size has
                // not changed.
                this.Resize += (_, __) => ApplyRoundedRegion(radius);
                ApplyRoundedRegion(radius);

                // Removing the handler before adding it keeps a single subscription even if this
                // method runs again.
                this.Paint -= OnPaintBDesignBorder;
                this.Paint += OnPaintBDesignBorder;
            }
            catch { }
        }

        /// <summary>
        /// 헤더(필터 + 지우기)를 패널에 추가
        /// </summary>
        private void AddBStyleHeaderFooter()
        {
            // Builds a top-docked header with a title label and a right-anchored "clear" link,
            // separated from the body by a light bottom line.
            Font semiBold = GanttFonts.CreateGdiFont(9.5f, FontStyle.Bold);
            Font small = GanttFonts.CreateGdiMediumFont(8.5f);
            const int hPad = GanttConstants.FilterPopupContentPaddingX;

            Panel header = new Panel { Dock = DockStyle.Top, Height = GanttConstants.FilterPopupHeaderHeight, BackColor = Color.White };
            Label lblTitle = new Label { Text = "필터", Font = semiBold, ForeColor = ColorTranslator.FromHtml("#1A1D23"), AutoSize = true, Location = new Point(hPad + 2, 10) };
            LinkLabel btnClear = new LinkLabel
            {
                Text = "지우기",
                Font = small,
                LinkColor = ColorTranslator.FromHtml("#5B6270"),
                ActiveLinkColor = ColorTranslator.FromHtml("#3D6BFF"),
                LinkBehavior = LinkBehavior.HoverUnderline,
                AutoSize = true,
                Anchor = AnchorStyles.Right | AnchorStyles.Top
            };
            // SetItemChecked raises ItemCheck for each row that changes, so each uncheck goes
            // through the deferred ItemCheck handler, which writes it to the FilterItem and
            // re-applies the filter. Clearing the value boxes raises their TextChanged, which runs
            // the text search only when the box is not gray.
            btnClear.LinkClicked += (_, __) =>
            {
                try
                {
                    for (int i = 0; i < filterCheckedListBox.Items.Count; i++) filterCheckedListBox.SetItemChecked(i, false);
                    searchValueTextBox.Text = string.Empty;
                    searchValue2TextBox.Text = string.Empty;
                }
                catch { }
            };
            // Right-aligns the link with the same hPad + 2 inset the title uses on the left.
            btnClear.Location = new Point(this.Width - btnClear.PreferredWidth - (hPad + 2), 11);
            header.Controls.Add(lblTitle);
            header.Controls.Add(btnClear);
            // Draws a one-pixel separator along the header's bottom edge on every header paint.
            header.Paint += (_, pe) =>
            {
                using (Pen bp = new Pen(ColorTranslator.FromHtml("#F2F4F7")))
                    pe.Graphics.DrawLine(bp, 0, header.Height - 1, header.Width, header.Height - 1);
            };

            // Rebuilds the collection with the existing controls in their current order and then
            // appends the header. Docking lays controls out from the end of the collection
            // backward, so the header ends up above the top-docked text panel.
            Control[] existingControls = this.Controls.Cast<Control>().ToArray();
            this.Controls.Clear();
            foreach (var c in existingControls) this.Controls.Add(c);
            this.Controls.Add(header);

            // Initial height is header plus text panel plus the minimum body height. A later
            // Resize re-runs the rounded region.
            this.Height = GanttConstants.FilterPopupHeaderHeight + textSearchModePanel.Height + GanttConstants.FilterPopupBodyMinHeight;
        }

        /// <summary>
        /// 팝업 본체 라운드 윤곽선을 직접 그림(회색 보더 + 둥근 모서리)
        /// </summary>
        private void OnPaintBDesignBorder(object? sender, PaintEventArgs e)
        {
            // The path uses Width - 1 and Height - 1 so a one-pixel pen stays inside the client
            // area on the right and bottom edges.
            using (Pen bp = new Pen(ColorTranslator.FromHtml("#E7E9EF")))
            using (GraphicsPath gp = RoundedRectHelper.CreatePath(new Rectangle(0, 0, Width - 1, Height - 1), GanttConstants.FilterPopupRadius))
            {
                // The previous smoothing mode is restored so other Paint handlers on the same
                // Graphics are unaffected.
                var old = e.Graphics.SmoothingMode;
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                e.Graphics.DrawPath(bp, gp);
                e.Graphics.SmoothingMode = old;
            }
        }

        /// <summary>
        /// 팝업 창 전체를 라운드 영역으로 잘라 모서리를 둥글게 만듦(배경이 각진 모서리 밖으로 새지 않게)
        /// </summary>
        private void ApplyRoundedRegion(int radius)
        {
            // 캐싱 로직: 크기가 변경될 때만 Region을 재생성하여 GDI 핸들 점유 최소화
            int currentW = this.Width;
            int currentH = this.Height;

            // A zero or negative size, such as before layout, would produce an invalid path, so
            // nothing is built.
            if (currentW <= 0 || currentH <= 0) return;
            if (currentW == _lastRegionW && currentH == _lastRegionH) return; // 크기 변화 없으면 스킵

            using (GraphicsPath gp = RoundedRectHelper.CreatePath(new Rectangle(0, 0, currentW - 1, currentH - 1), radius))
            {
                // The old Region is disposed before it is replaced, so only one region handle is
                // held at a time.
                this.Region?.Dispose();
                this.Region = new Region(gp);
                // The cache is updated only after the new region is assigned, so a failure in
                // CreatePath leaves the next call free to retry.
                _lastRegionW = currentW;
                _lastRegionH = currentH;
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Focus is set through BeginInvoke so it runs after the show sequence finishes rather than
        /// inside VisibleChanged.
        /// </summary>
        private void FilterPopupControl_VisibleChanged(object? sender, EventArgs? e)
        {
            if (this.Visible)
            {
                this.BeginInvoke(new Action(() =>
                {
                    SetInitialFocus();
                }));
            }
        }

        /// <summary>
        /// 초기화면에 입력 포커스를 설정
        /// 텍스트 검색 모드가 선택된 경우 searchValueTextBox에 포커스를 설정
        /// 리스트 필터 모드인 경우 listSearchTextBox에 포커스를 설정
        /// </summary>
        public void SetInitialFocus()
        {
            // 텍스트 검색 모드가 선택된 경우 (searchValueTextBox가 표시됨)
            if (searchValueTextBox.Visible)
            {
                // The text value box wins whenever it is visible. It is hidden for IsEmpty and
                // IsNotEmpty, so focus then falls to the list search box. Focus raises Enter,
                // which already clears a gray placeholder.
                searchValueTextBox.Focus();
                // The color is then forced to normal text, so the box no longer counts as gray for
                // TextChanged and UpdateCurrentStateFromUI.
                searchValueTextBox.SelectAll();
                // ForeColor 갱신
                searchValueTextBox.ForeColor = SystemColors.WindowText;
            }
            // 리스트 필터 모드인 경우 (listSearchTextBox가 표시됨)
            else if (listSearchTextBox.Visible)
            {
                listSearchTextBox.Focus();
                listSearchTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Debounce timer: every TextChanged on the value boxes restarts it, and the Tick handler
        /// stops it before applying. For example, typing three characters within 300 ms each gives
        /// one FilterApplied 300 ms after the last key.
        /// </summary>
        private void InitializeSearchTimer()
        {
            // Disposes any earlier timer if initialization runs again.
            searchTimer?.Dispose();
            searchTimer = new System.Windows.Forms.Timer();
            searchTimer.Interval = SearchDebounceIntervalMs;
            searchTimer.Tick += SearchTimer_Tick;
        }

        private void SetupChildControlFocusTracking()
        {
            // Leave on the popup and on each input schedules a focus check, so clicking outside
            // from any of them can cancel.
            AttachLeaveEventToControl(this);
            AttachLeaveEventToControl(listSearchTextBox);
            AttachLeaveEventToControl(conditionComboBox);
            AttachLeaveEventToControl(searchValueTextBox);
            AttachLeaveEventToControl(searchValue2TextBox);
            AttachLeaveEventToControl(textSearchModePanel);
        }

        private void AttachLeaveEventToControl(Control? control)
        {
            if (control != null)
            {
                control.Leave += Control_Leave;
            }
        }

        private void Control_Leave(object? sender, EventArgs? e)
        {
            // Null/Disposed 체크: 컨트롤이 유효하지 않으면 즉시 종료
            if (!IsHandleCreated || IsDisposed)
                return;

            // While a check is already queued, further Leave events (one per nested control) add
            // nothing.
            if (_isCheckingFocus)
                return;

            _isCheckingFocus = true;
            // Deferred because during Leave focus has not yet settled on its new target, so
            // ContainsFocus would not reflect it. The flag is cleared in finally even if the check
            // throws.
            this.BeginInvoke(new Action(() =>
            {
                try
                {
                    CheckAndCloseIfFocusLost();
                }
                finally
                {
                    _isCheckingFocus = false;
                }
            }));
        }

        /// <summary>
        /// Raises FilterCanceled only when the handle exists, the popup is visible and parented,
        /// and no part of it holds focus.
        /// </summary>
        private void CheckAndCloseIfFocusLost()
        {
            // Null/Disposed 체크
            if (!IsHandleCreated || IsDisposed)
                return;

            // 팝업이 보이지 않거나 Parent가 없으면 종료
            if (!Visible || Parent == null)
                return;

            // 팝업 내 어느 곳이든 포커스가 있으면 유지
            if (ContainsFocus)
                return;

            // FilterCanceled 이벤트 발생
            FilterCanceled?.Invoke(this, EventArgs.Empty);
        }

        private void SetupEventHandlers()
        {
            // List search
            listSearchTextBox.TextChanged += ListSearchTextBox_TextChanged;
            // The text boxes also receive Control_Leave from SetupChildControlFocusTracking, so
            // leaving one runs both its placeholder handler and the focus check.
            listSearchTextBox.Enter += ListSearchTextBox_Enter;
            listSearchTextBox.Leave += ListSearchTextBox_Leave;

            // Check all
            checkAllCheckBox.CheckedChanged += CheckAllCheckBox_CheckedChanged;

            // CheckBox items - ItemCheck 이벤트에서만 IsChecked 상태 업데이트
            filterCheckedListBox.ItemCheck += FilterCheckedListBox_ItemCheck;

            // Text search
            conditionComboBox.SelectedIndexChanged += ConditionComboBox_SelectedIndexChanged;
            searchValueTextBox.TextChanged += SearchValueTextBox_TextChanged;
            searchValueTextBox.Enter += SearchValueTextBox_Enter;
            searchValueTextBox.Leave += SearchValueTextBox_Leave;
            searchValue2TextBox.TextChanged += SearchValue2TextBox_TextChanged;
            searchValue2TextBox.Enter += SearchValue2TextBox_Enter;
            searchValue2TextBox.Leave += SearchValue2TextBox_Leave;
        }

        /// <summary>
        /// Rebuilds the list from scratch, so repeated calls do not duplicate entries.
        /// </summary>
        private void InitializeConditionComboBox()
        {
            conditionComboBox.Items.Clear();
            conditionComboBox.Items.Add(new ComboBoxItem(LabelContains, SyncGantt.Models.Filter.TextSearchCondition.Contains));
            conditionComboBox.Items.Add(new ComboBoxItem(LabelNotContains, SyncGantt.Models.Filter.TextSearchCondition.NotContains));
            conditionComboBox.Items.Add(new ComboBoxItem(LabelEquals, SyncGantt.Models.Filter.TextSearchCondition.Equals));
            conditionComboBox.Items.Add(new ComboBoxItem(LabelNotEquals, SyncGantt.Models.Filter.TextSearchCondition.NotEquals));
            conditionComboBox.Items.Add(new ComboBoxItem(LabelStartsWith, SyncGantt.Models.Filter.TextSearchCondition.StartsWith));
            conditionComboBox.Items.Add(new ComboBoxItem(LabelEndsWith, SyncGantt.Models.Filter.TextSearchCondition.EndsWith));
            conditionComboBox.Items.Add(new ComboBoxItem(LabelIsEmpty, SyncGantt.Models.Filter.TextSearchCondition.IsEmpty));
            conditionComboBox.Items.Add(new ComboBoxItem(LabelIsNotEmpty, SyncGantt.Models.Filter.TextSearchCondition.IsNotEmpty));
            conditionComboBox.Items.Add(new ComboBoxItem(LabelGreaterThan, SyncGantt.Models.Filter.TextSearchCondition.GreaterThan));
            conditionComboBox.Items.Add(new ComboBoxItem(LabelLessThan, SyncGantt.Models.Filter.TextSearchCondition.LessThan));
            conditionComboBox.Items.Add(new ComboBoxItem(LabelBetween, SyncGantt.Models.Filter.TextSearchCondition.Between));
            // Setting index 0 fires ConditionComboBox_SelectedIndexChanged, because its handler is
            // already attached.
            conditionComboBox.SelectedIndex = 0;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// 팝업 초기화
        /// </summary>
        /// <param name="columnName">컬럼 이름</param>
        /// <param name="filterItems">필터 항목</param>
        /// <param name="previousState">이전 상태 (선택사항)</param>
        public void Initialize(string columnName, List<SyncGantt.Models.Filter.FilterItem> filterItems, SyncGantt.Models.Filter.FilterState? previousState = null)
        {
            // The list reference is kept, not copied. This control and the service set IsChecked
            // and IsVisible on the caller's FilterItem objects in place.
            this.columnName = columnName;
            allFilterItems = filterItems;

            if (previousState != null)
            {
                // Later edits change only the clone, not the previousState object the caller
                // passed.
                currentState = previousState.Clone();
            }
            else
            {
                currentState = new SyncGantt.Models.Filter.FilterState();
            }

            // 서비스를 통해 초기 상태 조정
            _filterService.InitializeState(allFilterItems, currentState, previousState);

            // 텍스트 검색 상태 복원 (모드가 TextSearch로 설정된 경우에도 SearchValue가 있으면 적용)
            if (!string.IsNullOrEmpty(currentState.HeaderFilterText) &&
                previousState?.SelectedValues.Count == 0)
            {
                // 단일 값 텍스트 검색으로 간주
                currentState.SearchValue = currentState.HeaderFilterText;
                // Reached only when previousState is non-null. With null,
                // previousState?.SelectedValues.Count is null, and comparing null with 0 gives
                // false.
                currentState.Mode = SyncGantt.Models.Filter.FilterMode.TextSearch;
            }

            // The list is built first and the select-all box synced. Text search is then restored
            // and may rewrite the checks in TextSearch mode. The list search runs last, so its
            // visibility filtering is applied on top.
            RefreshCheckedListBox();
            UpdateCheckAllState();
            RestoreTextSearchMode();
            RestoreListSearchMode();
        }

        /// <summary>
        /// 이전의 리스트 필터 검색 모드 복원
        /// </summary>
        private void RestoreListSearchMode()
        {
            // Text is assigned while the box may still be gray, so its TextChanged handler returns
            // early. That is why the search is applied explicitly here after the color is set.
            if (!string.IsNullOrEmpty(currentState.ListSearchText))
            {
                listSearchTextBox.Text = currentState.ListSearchText;
                listSearchTextBox.ForeColor = SystemColors.WindowText;
                _filterService.ApplyListSearch(allFilterItems, currentState);
                RefreshCheckedListBox();
                UpdateCheckAllState();
                return;
            }

            // Assigning the placeholder raises TextChanged, but ApplySearchFilterToItems ignores
            // placeholder text.
            listSearchTextBox.Text = PlaceholderListSearch;
            listSearchTextBox.ForeColor = SystemColors.GrayText;
        }

        #endregion

        #region Private Methods - UI Management

        /// <summary>
        /// CheckedListBox 새로고침
        /// </summary>
        private void RefreshCheckedListBox()
        {
            // ItemCheck 이벤트를 일시적으로 제거하여 루프 방지
            filterCheckedListBox.ItemCheck -= FilterCheckedListBox_ItemCheck;

            // The handler is detached so rebuilding the rows does not reach
            // FilterCheckedListBox_ItemCheck. It is re-attached in finally even if adding a row
            // throws.
            try
            {
                // FilterItem을 ComboBoxItem으로 변환하지 않고 직접 추가
                filterCheckedListBox.Items.Clear();
                // Only visible items become rows, and the FilterItem objects are added directly.
                // Hidden items keep their IsChecked value but cannot be toggled.
                foreach (var item in allFilterItems.Where(i => i.IsVisible))
                {
                    filterCheckedListBox.Items.Add(item, item.IsChecked);
                }
            }
            finally
            {
                // ItemCheck 이벤트 재등록
                filterCheckedListBox.ItemCheck += FilterCheckedListBox_ItemCheck;
            }
        }

        #endregion

        #region Private Methods - Event Handlers

        private void ListSearchTextBox_Enter(object? sender, EventArgs? e)
        {
            // The box is cleared only when it shows the placeholder in gray, so real text that
            // matches the placeholder is kept.
            if (listSearchTextBox.Text == PlaceholderListSearch && listSearchTextBox.ForeColor == SystemColors.GrayText)
            {
                listSearchTextBox.Text = "";
                listSearchTextBox.ForeColor = SystemColors.WindowText;
            }
        }

        private void ListSearchTextBox_Leave(object? sender, EventArgs? e)
        {
            // Whitespace-only input reverts to the gray placeholder. The resulting TextChanged is
            // ignored.
            if (string.IsNullOrWhiteSpace(listSearchTextBox.Text))
            {
                listSearchTextBox.Text = PlaceholderListSearch;
                listSearchTextBox.ForeColor = SystemColors.GrayText;
            }
        }

        private void ListSearchTextBox_TextChanged(object? sender, EventArgs? e)
        {
            ApplySearchFilterToItems();
        }

        private void ApplySearchFilterToItems()
        {
            // Runs on every keystroke without debounce. It updates visibility and the list, but
            // raises no FilterApplied.
            if (listSearchTextBox.ForeColor == SystemColors.GrayText || listSearchTextBox.Text == PlaceholderListSearch)
                return;

            // Stored so RestoreListSearchMode can put the same search back when the popup is
            // reopened with this state.
            currentState.ListSearchText = listSearchTextBox.Text;
            _filterService.ApplyListSearch(allFilterItems, currentState);
            RefreshCheckedListBox();
            UpdateCheckAllState();
        }

        private void SearchTimer_Tick(object? sender, EventArgs? e)
        {
            // Stopping first makes each debounce period fire once.
            searchTimer.Stop();
            ApplyFilterImmediately();
        }

        private void CheckAllCheckBox_CheckedChanged(object? sender, EventArgs? e)
        {
            if (isUpdatingCheckAll)
                return;

            bool isChecked = checkAllCheckBox.CheckState == CheckState.Checked;

            // The service sets the check on the items it treats as visible, and the list rows are
            // then synced from those items.
            _filterService.SetAllVisibleItemsChecked(allFilterItems, isChecked);

            // CheckedListBox도 함께 업데이트하여 UI 반영
            for (int i = 0; i < filterCheckedListBox.Items.Count; i++)
            {
                if (filterCheckedListBox.Items[i] is SyncGantt.Models.Filter.FilterItem item)
                {
                    // Each row whose state changes raises ItemCheck, which queues its own deferred
                    // update and FilterApplied in addition to the one below.
                    filterCheckedListBox.SetItemChecked(i, item.IsChecked);
                }
            }

            // Mode is set after the bulk change, so the expression is built in CheckBoxList mode.
            currentState.Mode = SyncGantt.Models.Filter.FilterMode.CheckBoxList;
            ApplyFilterImmediately();
        }

        private void FilterCheckedListBox_ItemCheck(object? sender, ItemCheckEventArgs? e)
        {
            // BeginInvoke below needs a window handle, so events before the handle exists are
            // ignored.
            if (!IsHandleCreated)
                return;

            // ItemCheck fires before the CheckedListBox commits the new state. The work is
            // deferred so that UpdateCheckAllState and the filter run after the list reflects the
            // click. e.NewValue and the clicked item are read before the work is deferred.
            var clickedObject = filterCheckedListBox.Items[e!.Index];
            bool newChecked = e.NewValue == CheckState.Checked;
            this.BeginInvoke((MethodInvoker)delegate
            {
                // Windows CheckedListBox에서 클릭한 항목의 상태를 FilterItem에 반영
                // e.CurrentValue가 아닌 e.NewValue를 사용하여 클릭한 항목의 새로운 상태 확인
                if (clickedObject is SyncGantt.Models.Filter.FilterItem item)
                {
                    // The list may have been rebuilt since ItemCheck was raised, so the item is
                    // located again and takes the state the list now shows.
                    int index = filterCheckedListBox.Items.IndexOf(item);
                    // If the item is no longer a row, for example because a search hid it, it
                    // takes the NewValue captured at event time.
                    item.IsChecked = index >= 0 ? filterCheckedListBox.GetItemChecked(index) : newChecked;
                }

                // UpdateCheckAllState runs after Mode is set and switches Mode back to TextSearch
                // when all visible items are checked.
                currentState.Mode = SyncGantt.Models.Filter.FilterMode.CheckBoxList;
                UpdateCheckAllState();
                ApplyFilterImmediately();  // 즉시 필터 적용
            });
        }

        /// <summary>
        /// BuildFilterExpression also copies the UI values into currentState and syncs it from the
        /// items, so the event carries the updated state.
        /// </summary>
        private void ApplyFilterImmediately()
        {
            string filterExpression = BuildFilterExpression();
            FilterApplied?.Invoke(this, new FilterAppliedEventArgs(filterExpression, currentState, false));
        }

        private void UpdateCheckAllState()
        {
            // The flag covers the assignments below. Assigning the value Checked already has
            // raises no CheckedChanged.
            isUpdatingCheckAll = true;

            if (_filterService.AreAllVisibleItemsChecked(allFilterItems))
            {
                checkAllCheckBox.Checked = true;
                // 전체 선택 시 모드를 TextSearch로 변경
                currentState.Mode = SyncGantt.Models.Filter.FilterMode.TextSearch;
            }
            else
            {
                checkAllCheckBox.Checked = false;
            }

            isUpdatingCheckAll = false;
        }

        private void ConditionComboBox_SelectedIndexChanged(object? sender, EventArgs? e)
        {
            // With no selected item nothing changes, so currentState keeps its previous condition.
            if (conditionComboBox.SelectedItem is ComboBoxItem item)
            {
                currentState.Condition = item.Value;
                // 텍스트 검색 모드로 설정
                currentState.Mode = SyncGantt.Models.Filter.FilterMode.TextSearch;

                // Between 조건 선택 시 두 개의 입력 필드 표시
                bool isBetween = currentState.Condition == SyncGantt.Models.Filter.TextSearchCondition.Between;
                // The second value box is shown only for Between.
                searchValue2TextBox.Visible = isBetween;

                // Between 조건 선택 시 패널 높이 조정 (필터 박스 크기 증가)
                if (isBetween)
                {
                    // The Between height is 30 pixels taller, enough for the second box, which
                    // sits 27 pixels below the first in the designer layout.
                    textSearchModePanel.Height = TextSearchPanelHeightBetween;
                    SetPlaceholder(searchValueTextBox, PlaceholderFrom);
                    SetPlaceholder(searchValue2TextBox, PlaceholderTo);
                }
                else
                {
                    textSearchModePanel.Height = TextSearchPanelHeightNormal;
                    // SetPlaceholder overwrites only empty boxes and known placeholders, so
                    // leaving Between turns a "From" placeholder into "Filter..." but keeps a
                    // typed value.
                    SetPlaceholder(searchValueTextBox, PlaceholderFilter);
                }

                // IsEmpty, IsNotEmpty 조건일 때는 값 입력 필요 없음
                bool needsValue = currentState.Condition != SyncGantt.Models.Filter.TextSearchCondition.IsEmpty &&
                                  currentState.Condition != SyncGantt.Models.Filter.TextSearchCondition.IsNotEmpty;
                // Hidden for IsEmpty and IsNotEmpty. ApplyTextSearchToCheckBoxes still reads its
                // text, but does not treat an empty value as "select all" for these two
                // conditions.
                searchValueTextBox.Visible = needsValue;

                // The checks are updated before the expression is built, so the checkbox-based
                // parts of the state match the new condition.
                ApplyTextSearchToCheckBoxes();
                ApplyFilterImmediately();
            }
        }

        private void SetPlaceholder(TextBox textBox, string placeholder)
        {
            // Text is assigned before the gray color. If the box was in normal color, its
            // TextChanged handler still runs once, where the placeholder strings are read as empty
            // input.
            if (string.IsNullOrWhiteSpace(textBox.Text) || textBox.Text == PlaceholderFilter || textBox.Text == PlaceholderFrom || textBox.Text == PlaceholderTo)
            {
                textBox.Text = placeholder;
                textBox.ForeColor = SystemColors.GrayText;
            }
        }

        private void SearchValueTextBox_Enter(object? sender, EventArgs? e)
        {
            // Only "Filter..." or "From" in gray is cleared. The "To" placeholder belongs to the
            // second box.
            if (searchValueTextBox.Text == PlaceholderFilter || searchValueTextBox.Text == PlaceholderFrom)
            {
                if (searchValueTextBox.ForeColor == SystemColors.GrayText)
                {
                    searchValueTextBox.Text = "";
                    searchValueTextBox.ForeColor = SystemColors.WindowText;
                }
            }
        }

        private void SearchValueTextBox_Leave(object? sender, EventArgs? e)
        {
            if (string.IsNullOrWhiteSpace(searchValueTextBox.Text))
            {
                // The restored placeholder matches the current condition: "From" for Between,
                // otherwise "Filter...".
                string placeholder = currentState.Condition == SyncGantt.Models.Filter.TextSearchCondition.Between ? PlaceholderFrom : PlaceholderFilter;
                searchValueTextBox.Text = placeholder;
                searchValueTextBox.ForeColor = SystemColors.GrayText;
            }
        }

        private void SearchValueTextBox_TextChanged(object? sender, EventArgs? e)
        {
            // Gray means placeholder, so programmatic placeholder writes are skipped. Checks
            // update immediately, while FilterApplied waits for the debounce tick.
            if (searchValueTextBox.ForeColor != SystemColors.GrayText)
            {
                searchTimer.Stop();
                searchTimer.Start();
                // 텍스트 검색 모드로 설정
                currentState.Mode = SyncGantt.Models.Filter.FilterMode.TextSearch;
                ApplyTextSearchToCheckBoxes();
            }
        }

        private void SearchValue2TextBox_Enter(object? sender, EventArgs? e)
        {
            if (searchValue2TextBox.Text == PlaceholderTo && searchValue2TextBox.ForeColor == SystemColors.GrayText)
            {
                searchValue2TextBox.Text = "";
                searchValue2TextBox.ForeColor = SystemColors.WindowText;
                // Entering the second box alone switches to text search mode, even before anything
                // is typed.
                currentState.Mode = SyncGantt.Models.Filter.FilterMode.TextSearch;
            }
        }

        private void SearchValue2TextBox_Leave(object? sender, EventArgs? e)
        {
            if (string.IsNullOrWhiteSpace(searchValue2TextBox.Text))
            {
                searchValue2TextBox.Text = PlaceholderTo;
                searchValue2TextBox.ForeColor = SystemColors.GrayText;
            }
        }

        private void SearchValue2TextBox_TextChanged(object? sender, EventArgs? e)
        {
            // Same debounce and immediate check update as the first value box.
            if (searchValue2TextBox.ForeColor != SystemColors.GrayText)
            {
                searchTimer.Stop();
                searchTimer.Start();
                // 텍스트 검색 모드로 설정
                currentState.Mode = SyncGantt.Models.Filter.FilterMode.TextSearch;
                ApplyTextSearchToCheckBoxes();
            }
        }

        private void RestoreTextSearchMode()
        {
            // The values are saved first because selecting a new combo index runs
            // ApplyFilterImmediately, and UpdateCurrentStateFromUI then overwrites SearchValue
            // from the boxes.
            string? savedValue = currentState.SearchValue;
            string? savedValue2 = currentState.SearchValue2;
            // The combo is matched by condition value. With no match, or when the index is already
            // selected, no SelectedIndexChanged fires.
            for (int i = 0; i < conditionComboBox.Items.Count; i++)
            {
                if (conditionComboBox.Items[i] is ComboBoxItem item && item.Value == currentState.Condition)
                {
                    conditionComboBox.SelectedIndex = i;
                    break;
                }
            }
            // Null becomes an empty string. ForeColor is left unchanged, so the TextChanged
            // handlers react only if the box is already in normal color.
            searchValueTextBox.Text = savedValue ?? "";
            searchValue2TextBox.Text = savedValue2 ?? "";
            currentState.SearchValue = savedValue;
            // Writes back the values saved before the combo change, in case the handler replaced
            // them.
            currentState.SearchValue2 = savedValue2;

            // Only text search mode re-derives checks from the condition, so a restored checkbox
            // selection is not overwritten.
            if (currentState.Mode == SyncGantt.Models.Filter.FilterMode.TextSearch)
            {
                ApplyTextSearchToCheckBoxes();
            }
        }

        private void ApplyTextSearchToCheckBoxes()
        {
            string searchValue = searchValueTextBox.Text;
            string searchValue2 = searchValue2TextBox.Text;

            // 플레이스홀더가 입력된 경우 검색값을 빈 문자열로 처리하여 전체 선택
            bool searchValue1IsPlaceholder = (searchValue == PlaceholderFilter || searchValue == PlaceholderFrom);
            bool searchValue2IsPlaceholder = (searchValue2 == PlaceholderTo);

            string actualSearchValue = searchValue1IsPlaceholder ? "" : searchValue;
            string actualSearchValue2 = searchValue2IsPlaceholder ? "" : searchValue2;

            // An empty value for a condition that needs one resets everything. For example,
            // Contains with the box showing "Filter..." makes every item checked and visible
            // again, which also undoes list search hiding.
            if (string.IsNullOrEmpty(actualSearchValue) && currentState.Condition != SyncGantt.Models.Filter.TextSearchCondition.IsEmpty &&
                currentState.Condition != SyncGantt.Models.Filter.TextSearchCondition.IsNotEmpty)
            {
                foreach (var item in allFilterItems)
                {
                    item.IsChecked = true;
                    item.IsVisible = true;
                }
                RefreshCheckedListBox();
                UpdateCheckAllState();
                return;
            }

            // Each item is evaluated by the service. For example, Contains "ab" over "abc" and
            // "xyz" leaves "abc" checked and shown, and "xyz" unchecked and hidden.
            foreach (var item in allFilterItems)
            {
                bool matches = EvaluateTextSearchCondition(item.FilterValue, actualSearchValue, actualSearchValue2, currentState.Condition);
                item.IsChecked = matches;
                // 텍스트 검색 중에는 IsVisible = IsChecked로 설정
                item.IsVisible = matches;
            }

            RefreshCheckedListBox();
            UpdateCheckAllState();
        }

        private bool EvaluateTextSearchCondition(string? itemValue, string? searchValue, string? searchValue2, SyncGantt.Models.Filter.TextSearchCondition condition)
        {
            // Passes straight through to the service, so condition rules such as case handling or
            // numeric comparison live there.
            return _filterService.EvaluateCondition(itemValue, searchValue, searchValue2, condition);
        }

        private string BuildFilterExpression()
        {
            // 현재 UI 상태를 currentState에 반영
            UpdateCurrentStateFromUI();

            // Built after UpdateCurrentStateFromUI, so the service sees the current box values
            // together with the current item checks.
            string filterExpression = _filterService.BuildFilterExpression(columnName, currentState, allFilterItems);

            // 필터 식을 생성한 후 allFilterItems의 상태를 currentState에 반영
            _filterService.UpdateStateFromItems(currentState, allFilterItems, currentState.Mode);

            return filterExpression;
        }

        /// <summary>
        /// 현재 UI 상태를 currentState에 반영
        /// </summary>
        private void UpdateCurrentStateFromUI()
        {
            // 텍스트 필터 상태 업데이트
            string searchValue1 = searchValueTextBox.Text;
            string searchValue2 = searchValue2TextBox.Text;
            // Unlike ApplyTextSearchToCheckBoxes, a gray color alone also counts as placeholder
            // here.
            bool searchValue1IsPlaceholder = (searchValue1 == PlaceholderFilter || searchValue1 == PlaceholderFrom || searchValueTextBox.ForeColor == SystemColors.GrayText);
            bool searchValue2IsPlaceholder = (searchValue2 == PlaceholderTo || searchValue2TextBox.ForeColor == SystemColors.GrayText);

            // Placeholders are stored as an empty string, never null.
            currentState.SearchValue = searchValue1IsPlaceholder ? "" : searchValue1;
            currentState.SearchValue2 = searchValue2IsPlaceholder ? "" : searchValue2;
        }

        #endregion

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (searchTimer != null)
                {
                    // Stopped and unhooked before disposal so no Tick reaches the handler
                    // afterwards. The null assignment makes a repeated Dispose skip this block.
                    searchTimer.Stop();
                    searchTimer.Tick -= SearchTimer_Tick;
                    searchTimer.Dispose();
                    searchTimer = null!;
                }

                // 이벤트 핸들러 해제 - 메모리 누수 방지
                // VisibleChanged 이벤트 핸들러 해제
                this.VisibleChanged -= FilterPopupControl_VisibleChanged;

                // Leave 이벤트 핸들러 해제
                DetachLeaveEventFromControl(this);
                // Mirrors SetupChildControlFocusTracking, removing Control_Leave from the same six
                // controls.
                DetachLeaveEventFromControl(listSearchTextBox);
                DetachLeaveEventFromControl(conditionComboBox);
                DetachLeaveEventFromControl(searchValueTextBox);
                DetachLeaveEventFromControl(searchValue2TextBox);
                DetachLeaveEventFromControl(textSearchModePanel);

                // The null-conditional call skips disposal when no container was created.
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Removing a handler that was never added has no effect, so a null or unhooked control is
        /// harmless here.
        /// </summary>
        private void DetachLeaveEventFromControl(Control? control)
        {
            if (control != null)
            {
                control.Leave -= Control_Leave;
            }
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Assigned only in InitializeComponent, which the constructor calls before any other use.
        /// The null! initializer only satisfies nullable analysis.
        /// </summary>
        private ComboBox conditionComboBox = null!;
        private TextBox searchValueTextBox = null!;
        private TextBox searchValue2TextBox = null!;
        private System.ComponentModel.IContainer? components = null;
        private TextBox listSearchTextBox = null!;
        private CheckBox checkAllCheckBox = null!;
        private CheckedListBox filterCheckedListBox = null!;
        private Panel checkBoxModePanel = null!;
        private Panel textSearchModePanel = null!;

        /// <summary>
        /// Pairs a display label with its TextSearchCondition. RestoreTextSearchMode matches on
        /// Value, and the combo displays Text through ToString.
        /// </summary>
        private class ComboBoxItem
        {
            public string Text { get; set; }
            public SyncGantt.Models.Filter.TextSearchCondition Value { get; set; }

            public ComboBoxItem(string text, SyncGantt.Models.Filter.TextSearchCondition value)
            {
                Text = text;
                Value = value;
            }

            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// Builds the designer layout. ApplyBDesignStyle later replaces many of these sizes, fonts,
        /// paddings and colors. The value boxes start gray with their placeholder text, matching
        /// the placeholder convention. CheckOnClick makes a single click toggle a row and raise
        /// ItemCheck.
        /// </summary>
        private void InitializeComponent()
        {
            textSearchModePanel = new Panel();
            conditionComboBox = new ComboBox();
            searchValueTextBox = new TextBox();
            searchValue2TextBox = new TextBox();
            checkBoxModePanel = new Panel();
            listSearchTextBox = new TextBox();
            checkAllCheckBox = new CheckBox();
            filterCheckedListBox = new CheckedListBox();
            textSearchModePanel.SuspendLayout();
            checkBoxModePanel.SuspendLayout();
            SuspendLayout();
            // 
            // textSearchModePanel
            // 
            textSearchModePanel.Controls.Add(conditionComboBox);
            textSearchModePanel.Controls.Add(searchValueTextBox);
            textSearchModePanel.Controls.Add(searchValue2TextBox);
            textSearchModePanel.Dock = DockStyle.Top;
            textSearchModePanel.Location = new Point(0, 0);
            textSearchModePanel.Name = "textSearchModePanel";
            textSearchModePanel.Padding = new Padding(5);
            textSearchModePanel.Size = new Size(200, TextSearchPanelHeightNormal);
            textSearchModePanel.TabIndex = 0;
            // 
            // conditionComboBox
            // 
            conditionComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            conditionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            conditionComboBox.Font = new Font("Segoe UI", 9F);
            conditionComboBox.Location = new Point(5, 5);
            conditionComboBox.Name = "conditionComboBox";
            conditionComboBox.Size = new Size(190, 23);
            conditionComboBox.TabIndex = 0;
            // 
            // searchValueTextBox
            // 
            searchValueTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            searchValueTextBox.Font = new Font("Segoe UI", 9F);
            searchValueTextBox.ForeColor = SystemColors.GrayText;
            searchValueTextBox.Location = new Point(5, 33);
            searchValueTextBox.Name = "searchValueTextBox";
            searchValueTextBox.Size = new Size(190, 23);
            searchValueTextBox.TabIndex = 1;
            searchValueTextBox.Text = PlaceholderFilter;
            // 
            // searchValue2TextBox
            // 
            searchValue2TextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            searchValue2TextBox.Font = new Font("Segoe UI", 9F);
            searchValue2TextBox.ForeColor = SystemColors.GrayText;
            searchValue2TextBox.Location = new Point(5, 60);
            searchValue2TextBox.Name = "searchValue2TextBox";
            searchValue2TextBox.Size = new Size(190, 23);
            searchValue2TextBox.TabIndex = 2;
            searchValue2TextBox.Text = PlaceholderTo;
            searchValue2TextBox.Visible = false;
            // 
            // checkBoxModePanel
            // 
            checkBoxModePanel.Controls.Add(listSearchTextBox);
            checkBoxModePanel.Controls.Add(checkAllCheckBox);
            checkBoxModePanel.Controls.Add(filterCheckedListBox);
            checkBoxModePanel.Dock = DockStyle.Fill;
            checkBoxModePanel.Location = new Point(0, TextSearchPanelHeightNormal);
            checkBoxModePanel.Name = "checkBoxModePanel";
            checkBoxModePanel.Padding = new Padding(5);
            checkBoxModePanel.Size = new Size(200, 278);
            checkBoxModePanel.TabIndex = 1;
            // 
            // listSearchTextBox
            // 
            listSearchTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            listSearchTextBox.Font = new Font("Segoe UI", 9F);
            listSearchTextBox.ForeColor = SystemColors.GrayText;
            listSearchTextBox.Location = new Point(5, 5);
            listSearchTextBox.Name = "listSearchTextBox";
            listSearchTextBox.Size = new Size(190, 23);
            listSearchTextBox.TabIndex = 0;
            listSearchTextBox.Text = PlaceholderListSearch;
            // 
            // checkAllCheckBox
            // 
            checkAllCheckBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            checkAllCheckBox.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            checkAllCheckBox.Location = new Point(5, 35);
            checkAllCheckBox.Name = "checkAllCheckBox";
            checkAllCheckBox.Size = new Size(190, 20);
            checkAllCheckBox.TabIndex = 1;
            checkAllCheckBox.Text = "(전체 선택)";
            // 
            // filterCheckedListBox
            // 
            filterCheckedListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            filterCheckedListBox.BackColor = SystemColors.Menu;
            filterCheckedListBox.BorderStyle = BorderStyle.None;
            filterCheckedListBox.CheckOnClick = true;
            filterCheckedListBox.Font = new Font("Segoe UI", 9F);
            filterCheckedListBox.IntegralHeight = false;
            filterCheckedListBox.Location = new Point(5, 61);
            filterCheckedListBox.Name = "filterCheckedListBox";
            filterCheckedListBox.Size = new Size(190, 212);
            filterCheckedListBox.TabIndex = 2;
            // 
            // FilterPopupControl
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Menu;
            BorderStyle = BorderStyle.None;
            Controls.Add(checkBoxModePanel);
            Controls.Add(textSearchModePanel);
            Size = new Size(200, 340);
            textSearchModePanel.ResumeLayout(false);
            textSearchModePanel.PerformLayout();
            checkBoxModePanel.ResumeLayout(false);
            checkBoxModePanel.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
