using System.Collections;
using System.ComponentModel;
using System.Globalization;
using SyncGantt.Components.Skia;
using SyncGantt.Controls;
using SyncGantt.Models.Filter;
using SyncGantt.Services.FilterService;

namespace SyncGantt.Components.DataGridViewAutoFilter;

/// <summary>
/// Column header cell with an auto-filter: the caption sits over a filter text box and a filter
/// button (<see cref="HeaderCellLayoutMath"/>). The button opens a <see cref="FilterPopupControl"/>
/// over the column's distinct values; the box filters by "contains" as the user types. Each cell
/// keeps its own <see cref="FilterState"/>; the filters of all columns together make the bound
/// list's Filter. A click elsewhere on the header sorts when automatic sorting is on.
/// </summary>
public class DataGridViewAutoFilterColumnHeaderCell : DataGridViewColumnHeaderCell
{
    private static readonly FilterService HeaderFilterService = new();
    private static readonly Color FilterBoxBorderColor = ColorTranslator.FromHtml("#E7E9EF");
    private static readonly Color ButtonColor = ColorTranslator.FromHtml("#5B6270");
    private static readonly Color ActiveButtonColor = ColorTranslator.FromHtml("#3D6BFF");

    private FilterState? _state;
    private FilterPopupControl? _popup;
    private DropdownClickFilter? _popupClickFilter;

    public DataGridViewAutoFilterColumnHeaderCell()
    {
    }

    /// <summary>
    /// Takes over the caption, style, tool tip and menu of the header cell it replaces.
    /// </summary>
    public DataGridViewAutoFilterColumnHeaderCell(DataGridViewColumnHeaderCell oldHeaderCell)
    {
        Value = oldHeaderCell.Value;
        ToolTipText = oldHeaderCell.ToolTipText;
        ContextMenuStrip = oldHeaderCell.ContextMenuStrip;
        if (oldHeaderCell.HasStyle) Style = oldHeaderCell.Style;
    }

    /// <summary>Whether the filter button and box are shown and work.</summary>
    public bool FilteringEnabled { get; set; } = true;

    /// <summary>Whether a click on the caption sorts by this column.</summary>
    public bool AutomaticSortingEnabled { get; set; } = true;

    /// <summary>Whether the filter text box band is shown under the caption.</summary>
    public bool HeaderTextBoxEnabled { get; set; } = true;

    /// <summary>Text renderer for the filter box, shared with the grid's cells.</summary>
    internal SkiaTextBridge? TextBridge { get; set; }

    private bool IsFiltered => !string.IsNullOrEmpty(_state?.FilterExpression);

    private string FilterColumnName =>
        string.IsNullOrEmpty(OwningColumn?.DataPropertyName) ? OwningColumn?.Name ?? string.Empty : OwningColumn!.DataPropertyName;

    private HeaderCellLayout ComputeLayout(Rectangle cellBounds, DataGridViewCellStyle cellStyle) =>
        HeaderCellLayoutMath.Compute(
            cellBounds,
            (cellStyle.Font ?? DataGridView!.Font).Height,
            DataGridView?.RightToLeft == RightToLeft.Yes,
            HeaderTextBoxEnabled);

    protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
        DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText,
        DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
    {
        if (!FilteringEnabled || DataGridView is null)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue,
                errorText, cellStyle, advancedBorderStyle, paintParts);
            return;
        }

        var layout = ComputeLayout(cellBounds, cellStyle);
        var rightToLeft = DataGridView.RightToLeft == RightToLeft.Yes;
        // Background and borders take the whole cell; the sort glyph only the title band.
        base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue,
            errorText, cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);
        if ((paintParts & DataGridViewPaintParts.ContentForeground) == 0) return;
        var title = layout.TitleBounds;
        if (!HeaderTextBoxEnabled && !layout.ButtonBounds.IsEmpty)
        {
            // Without the filter band the button shares the title row, so the caption gives way to it.
            var room = layout.ButtonBounds.Width + HeaderCellLayoutMath.FilterBoxMargin;
            title = new Rectangle(rightToLeft ? title.X + room : title.X, title.Y, title.Width - room, title.Height);
        }
        base.Paint(graphics, clipBounds, title, rowIndex, dataGridViewElementState, value, null,
            errorText, cellStyle, advancedBorderStyle, DataGridViewPaintParts.ContentForeground);

        // The caption goes through the grid's text bridge like the cells, clear of the sort glyph.
        var font = cellStyle.Font ?? DataGridView.Font;
        var glyphRoom = SortGlyphDirection == SortOrder.None ? 0 : 16;
        var caption = Rectangle.Inflate(title, -3, 0);
        caption = new Rectangle(rightToLeft ? caption.X + glyphRoom : caption.X, caption.Y, caption.Width - glyphRoom, caption.Height);
        DrawText(graphics, formattedValue as string ?? string.Empty, caption, font, cellStyle.ForeColor,
            SkiaTextBridge.ToContentAlignment(cellStyle.Alignment, rightToLeft));

        if (layout.ShowFilterBox)
        {
            using var border = new Pen(FilterBoxBorderColor);
            graphics.FillRectangle(Brushes.White, layout.FilterBoxBounds);
            graphics.DrawRectangle(border, layout.FilterBoxBounds.X, layout.FilterBoxBounds.Y,
                layout.FilterBoxBounds.Width - 1, layout.FilterBoxBounds.Height - 1);
            DrawText(graphics, _state?.HeaderFilterText ?? string.Empty, Rectangle.Inflate(layout.FilterBoxBounds, -3, 0),
                font, cellStyle.ForeColor, ContentAlignment.MiddleLeft);
        }

        if (!layout.ButtonBounds.IsEmpty)
        {
            // A down-pointing triangle; blue while this column filters the list.
            var b = layout.ButtonBounds;
            var half = Math.Max(2, b.Width / 4);
            var center = new Point(b.Left + b.Width / 2, b.Top + b.Height / 2);
            using var brush = new SolidBrush(IsFiltered ? ActiveButtonColor : ButtonColor);
            graphics.FillPolygon(brush, new[]
            {
                new Point(center.X - half, center.Y - half / 2),
                new Point(center.X + half + 1, center.Y - half / 2),
                new Point(center.X, center.Y + half / 2 + 1),
            });
        }
    }

    private void DrawText(Graphics graphics, string text, Rectangle bounds, Font font, Color color, ContentAlignment alignment)
    {
        if (TextBridge != null)
        {
            TextBridge.DrawText(graphics, text, bounds, font, color, alignment);
            return;
        }
        // Without a bridge (a grid other than GanttGridViewControl) GDI draws the text.
        TextRenderer.DrawText(graphics, text, font, bounds, color, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
    }

    protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
    {
        base.OnMouseClick(e);
        if (DataGridView is null || OwningColumn is null || e.Button != MouseButtons.Left) return;

        var cell = HeaderBounds(DataGridView);
        var layout = ComputeLayout(new Rectangle(Point.Empty, cell.Size), InheritedStyle);
        if (FilteringEnabled && layout.ButtonBounds.Contains(e.Location))
        {
            ShowDropDownList();
        }
        else if (FilteringEnabled && layout.ShowFilterBox && layout.FilterBoxBounds.Contains(e.Location))
        {
            var box = layout.FilterBoxBounds;
            BeginHeaderTextEdit(new Rectangle(cell.X + box.X, cell.Y + box.Y, box.Width, box.Height));
        }
        else if (AutomaticSortingEnabled)
        {
            var direction = DataGridView.SortedColumn == OwningColumn && DataGridView.SortOrder == SortOrder.Ascending
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;
            DataGridView.Sort(OwningColumn, direction);
        }
    }

    /// <summary>
    /// Mono's DataGridView raises ColumnHeaderMouseClick but never hands the click to the header
    /// cell's OnMouseClick, nor opens the cell's ContextMenuStrip on a right click, so under Mono
    /// the grid's event passes the click on and opens the menu.
    /// </summary>
    internal static void RouteMonoHeaderClicks(DataGridView grid)
    {
        if (!MonoWinForms.IsMono) return;
        grid.ColumnHeaderMouseClick += (_, e) => (grid.Columns[e.ColumnIndex].HeaderCell as DataGridViewAutoFilterColumnHeaderCell)?.OnMouseClick(e);
        grid.ColumnHeaderMouseClick += (_, e) =>
        {
            if (e.Button == MouseButtons.Right)
                grid.Columns[e.ColumnIndex].HeaderCell.ContextMenuStrip?.Show(grid, grid.GetCellDisplayRectangle(e.ColumnIndex, -1, false).Location + new Size(e.X, e.Y));
        };
    }

    /// <summary>
    /// Opens the filter popup under this header over the column's distinct values, restoring the
    /// column's last filter state.
    /// </summary>
    public void ShowDropDownList()
    {
        var grid = DataGridView;
        if (grid is null || OwningColumn is null || !FilteringEnabled) return;
        HideDropDownList();

        var popup = new FilterPopupControl();
        popup.Initialize(FilterColumnName, BuildFilterItems(grid), _state);
        // Handlers are attached after Initialize, so restoring the state does not re-apply it.
        popup.FilterApplied += (_, e) =>
        {
            ApplyState(e.State, e.FilterExpression);
            if (e.ClosePopup) HideDropDownList();
        };
        popup.FilterCanceled += (_, _) => HideDropDownList();

        // The panel is inline: it goes on the form, so it is not clipped by the grid.
        Control host = grid.FindForm() ?? (Control)grid;
        var cell = HeaderBounds(grid);
        var anchor = host.PointToClient(grid.PointToScreen(new Point(cell.Left, cell.Bottom)));
        popup.Location = new Point(
            Math.Max(0, Math.Min(anchor.X, host.ClientSize.Width - popup.Width)),
            Math.Max(0, Math.Min(anchor.Y, host.ClientSize.Height - popup.Height)));
        host.Controls.Add(popup);
        popup.BringToFront();
        _popup = popup;
        _popupClickFilter = new DropdownClickFilter(popup, HideDropDownList);
        Application.AddMessageFilter(_popupClickFilter);
        popup.Focus();
    }

    /// <summary>This header's rectangle in the grid, including any part scrolled out of view.</summary>
    private Rectangle HeaderBounds(DataGridView grid)
    {
        var column = grid.GetColumnDisplayRectangle(ColumnIndex, false);
        return new Rectangle(column.X, 0, column.Width, grid.ColumnHeadersHeight);
    }

    private void HideDropDownList()
    {
        if (_popupClickFilter != null) Application.RemoveMessageFilter(_popupClickFilter);
        _popupClickFilter = null;
        var popup = _popup;
        _popup = null;
        if (popup is null || popup.IsDisposed) return;
        popup.Parent?.Controls.Remove(popup);
        popup.Dispose();
    }

    /// <summary>
    /// Distinct values of this column among the rows the other columns' filters let through.
    /// This column's own filter is lifted for the read, with the grid's change events off.
    /// </summary>
    private List<FilterItem> BuildFilterItems(DataGridView grid)
    {
        var source = grid.DataSource as BindingSource;
        var list = source?.List ?? grid.DataSource as IList;
        var items = new List<FilterItem>();
        if (list is null) return items;

        var property = (list as ITypedList)?.GetItemProperties(null).Find(FilterColumnName, true)
                       ?? (list.Count > 0 ? TypeDescriptor.GetProperties(list[0]!).Find(FilterColumnName, true) : null);
        var ownFilter = IsFiltered;
        var boundFilter = source?.Filter;
        if (ownFilter && source != null)
        {
            source.RaiseListChangedEvents = false;
            source.Filter = CombinedFilter(grid, except: this);
        }
        try
        {
            var format = OwningColumn!.DefaultCellStyle.Format;
            var values = new Dictionary<string, object?>();
            foreach (var row in list)
            {
                var raw = property?.GetValue(row);
                // Dates are keyed in the round-trip form the list's filter parses in any culture.
                var key = raw is DateTime date ? date.ToString("s") : Convert.ToString(raw, CultureInfo.InvariantCulture) ?? string.Empty;
                if (!values.ContainsKey(key)) values[key] = raw;
            }
            foreach (var pair in values.OrderBy(p => p.Value is not null).ThenBy(p => p.Value as IComparable ?? p.Key, Comparer<object>.Default))
            {
                var display = pair.Key.Length == 0 ? "(비어있음)"
                    : pair.Value is IFormattable formattable && !string.IsNullOrEmpty(format) ? formattable.ToString(format, null)
                    : Convert.ToString(pair.Value) ?? pair.Key;
                items.Add(new FilterItem(display, pair.Key, isSpecialItem: pair.Key.Length == 0));
            }
        }
        finally
        {
            if (ownFilter && source != null)
            {
                source.Filter = boundFilter;
                source.RaiseListChangedEvents = true;
            }
        }
        return items;
    }

    /// <summary>
    /// A text box over the filter box; typing filters the column by "contains".
    /// </summary>
    private void BeginHeaderTextEdit(Rectangle bounds)
    {
        var grid = DataGridView!;
        var textBox = new TextBox
        {
            Bounds = bounds,
            BorderStyle = BorderStyle.FixedSingle,
            Font = InheritedStyle.Font ?? grid.Font,
            Text = _state?.HeaderFilterText ?? string.Empty,
        };
        textBox.TextChanged += (_, _) =>
        {
            var state = _state?.Clone() ?? new FilterState();
            state.Mode = FilterMode.TextSearch;
            state.Condition = TextSearchCondition.Contains;
            state.SearchValue = textBox.Text;
            state.SelectedValues.Clear();
            ApplyState(state, HeaderFilterService.BuildFilterExpression(FilterColumnName, state, Array.Empty<FilterItem>()));
        };
        textBox.KeyDown += (_, e) =>
        {
            if (e.KeyCode is Keys.Enter or Keys.Escape) grid.Focus();
        };
        textBox.Leave += (_, _) => textBox.BeginInvoke(new Action(textBox.Dispose));
        grid.Controls.Add(textBox);
        textBox.Focus();
        textBox.SelectAll();
    }

    private void ApplyState(FilterState state, string? filterExpression)
    {
        _state = state.Clone();
        _state.FilterExpression = filterExpression ?? string.Empty;
        // The box shows a plain "contains" search; any other filter leaves it empty.
        _state.HeaderFilterText = _state.Mode == FilterMode.TextSearch && _state.Condition == TextSearchCondition.Contains
            ? _state.SearchValue
            : string.Empty;
        if (DataGridView != null) SetBoundFilter(DataGridView, CombinedFilter(DataGridView, except: null));
    }

    /// <summary>
    /// The filters of every auto-filter column but <paramref name="except"/>, as one expression.
    /// The list's filter engine has no parentheses (it splits on OR, then on AND), so the columns'
    /// filters are multiplied out into OR-joined AND terms.
    /// </summary>
    private static string CombinedFilter(DataGridView grid, DataGridViewAutoFilterColumnHeaderCell? except)
    {
        var terms = new List<string> { string.Empty };
        foreach (DataGridViewColumn column in grid.Columns)
        {
            if (column.HeaderCell is not DataGridViewAutoFilterColumnHeaderCell cell || cell == except || !cell.IsFiltered) continue;
            var parts = cell._state!.FilterExpression.Split(new[] { " OR " }, StringSplitOptions.None);
            terms = terms.SelectMany(_ => parts, (t, p) => t.Length == 0 ? p : t + " AND " + p).ToList();
        }
        return string.Join(" OR ", terms);
    }

    private static void SetBoundFilter(DataGridView grid, string filter)
    {
        if (grid.DataSource is BindingSource source)
        {
            if (filter.Length == 0) source.RemoveFilter();
            else source.Filter = filter;
        }
        else if (grid.DataSource is IBindingListView view && view.SupportsFiltering)
        {
            if (filter.Length == 0) view.RemoveFilter();
            else view.Filter = filter;
        }
        grid.Invalidate(new Rectangle(0, 0, grid.Width, grid.ColumnHeadersHeight));
    }

    /// <summary>
    /// Drops the filters of every auto-filter column of <paramref name="dataGridView"/> and the
    /// bound list's filter.
    /// </summary>
    internal static void RemoveFilter(DataGridView dataGridView)
    {
        foreach (DataGridViewColumn column in dataGridView.Columns)
        {
            if (column.HeaderCell is DataGridViewAutoFilterColumnHeaderCell cell) cell._state = null;
        }
        SetBoundFilter(dataGridView, string.Empty);
    }
}
