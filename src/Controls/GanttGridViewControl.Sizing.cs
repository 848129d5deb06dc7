using SyncGantt.Utils;

namespace SyncGantt.Controls;

public partial class GanttGridViewControl
{
    public int HorizontalScrollingOffset
    {
        get => dataGridView1.HorizontalScrollingOffset;
        set => dataGridView1.HorizontalScrollingOffset = value;
    }

    public int FirstDisplayedScrollingRowIndex
    {
        get => dataGridView1.FirstDisplayedScrollingRowIndex;
        set => MonoWinForms.SetFirstDisplayedScrollingRowIndex(dataGridView1, value);
    }

    /// <summary>화면 기준 첫 표시 행의 '보이는 행' 인덱스.</summary>
    internal int FirstDisplayedVisibleRowOrdinal =>
        GridVisibleRowIndex.VisibleOrdinalOf(dataGridView1.Rows, dataGridView1.FirstDisplayedScrollingRowIndex);

    /// <summary>
    /// '보이는 행' 순서로 첫 표시 행을 지정한다.
    /// </summary>
    internal bool TrySetFirstDisplayedVisibleRow(int visibleOrdinal)
    {
        var rowIndex = GridVisibleRowIndex.AbsoluteIndexOf(dataGridView1.Rows, visibleOrdinal);
        if (rowIndex < 0) return false;
        // Visible ordinal is turned into an absolute row index so hidden rows are skipped.
        MonoWinForms.SetFirstDisplayedScrollingRowIndex(dataGridView1, rowIndex);
        return true;
    }

    public int ColumnHeadersHeight
    {
        get => dataGridView1.ColumnHeadersHeight;
        set => dataGridView1.ColumnHeadersHeight = value;
    }

    /// <summary>
    /// 헤더 필터 TextBox 노출 여부 (기본값: true)
    /// true이면 각 컬럼 헤더 하단에 즉시 필터 입력창을 표시합니다.
    /// </summary>
    public bool HeaderFilterVisible
    {
        get => _headerFilterVisible;
        set
        {
            _headerFilterVisible = value;
            ApplyHeaderCellSettings();
        }
    }

    /// <summary>
    /// 컬럼 헤더 높이 설정
    /// </summary>
    public void SetColumnHeadersHeight(int height)
    {
        _baseColumnHeadersHeight = height;
        // The extra 1 px is added after scaling; example: base 48 at zoom 1.5 gives 73.
        dataGridView1.ColumnHeadersHeight = ScaleH(height) + 1;
    }

    /// <summary>zoom scale 을 반영한 표시 높이.</summary>
    private int ScaleH(int h) => _zoomScale == 1f ? h : Math.Max(1, (int)Math.Round(h * _zoomScale));

    /// <summary>zoom — 그리드 셀 폰트·행 높이·헤더 높이 연동.</summary>
    public void ApplyZoomFactor(float scale)
    {
        // Zero or negative scale falls back to 1.
        _zoomScale = scale <= 0 ? 1f : scale;
        ApplyScaledFonts();
        // Fonts are scaled first, then rows and the header are resized from the unscaled heights.
        ResetRowHeights();
        SetColumnHeadersHeight(_baseColumnHeadersHeight);
    }

    private void ApplyScaledFonts()
    {
        var cellFont = GanttFontResolver.CreateGdiFont(in _cellFontStyle, _zoomScale);
        var headerFont = GanttFontResolver.CreateGdiFont(in _headerFontStyle, _zoomScale);
        dataGridView1.DefaultCellStyle.Font = cellFont;
        dataGridView1.ColumnHeadersDefaultCellStyle.Font = headerFont;
        var themeColor = ColorTranslator.FromHtml("#1A1D23");
        dataGridView1.ColumnHeadersDefaultCellStyle.ForeColor =
            _headerFontStyle.Color is { } headerColor ? Color.FromArgb(headerColor.Red, headerColor.Green, headerColor.Blue) : themeColor;
        dataGridView1.DefaultCellStyle.ForeColor =
            _cellFontStyle.Color is { } cellColor ? Color.FromArgb(cellColor.Red, cellColor.Green, cellColor.Blue) : themeColor;
        // The old fonts are disposed only after the grid styles point at the new ones.
        _scaledCellFont?.Dispose();
        _scaledHeaderFont?.Dispose();
        _scaledCellFont = cellFont;
        _scaledHeaderFont = headerFont;
    }

    /// <summary>
    /// 셸 폰트 설정 적용. 빌트인 기본값이 계속 유지되면 아무것도 바꾸지 않는다.
    /// </summary>
    internal void ApplyFontSettings(in ResolvedFontStyle header, in ResolvedFontStyle cell)
    {
        var isDefaults = header.IsBuiltInDefault && cell.IsBuiltInDefault;
        // Built-in defaults on a control that was never customised skip rebuilding the fonts.
        if (isDefaults && !_fontCustomized)
            return; // 빌트인 기본값 유지
        // Going back to defaults still rebuilds fonts once, then clears the flag.
        _fontCustomized = !isDefaults; // 비기본값 지정 시 on, 기본값 복귀 시 off
        _headerFontStyle = header;
        _cellFontStyle = cell;
        ApplyScaledFonts();
    }

    /// <summary>
    /// 보이는 컬럼 너비 합계
    /// </summary>
    public int TotalColumnWidth
    {
        get
        {
            var totalWidth = 0;
            foreach (DataGridViewColumn column in dataGridView1.Columns)
            {
                if (column.Visible)
                    totalWidth += column.Width;
            }
            return totalWidth;
        }
    }

    /// <summary>
    /// 컬럼 너비 설정
    /// </summary>
    public void SetColumnWidth(int columnIndex, int width)
    {
        if (columnIndex >= 0 && columnIndex < dataGridView1.Columns.Count)
        {
            var column = dataGridView1.Columns[columnIndex];
            // Width is never set below the column's MinimumWidth.
            column.Width = Math.Max(column.MinimumWidth, width);
        }
    }
}
