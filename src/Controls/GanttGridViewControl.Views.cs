/*
 * Holds color-rule pass-throughs, column sorting, and the helpers that paint the Name cell in tree
 * mode. PaintTaskTreeNameDecorations draws an expand/collapse triangle for summary tasks, indents
 * the text area by hierarchy depth, and returns the rectangle and font for OnCellTextPainting to
 * draw with. Summary rows use a bold font that is cached and rebuilt only when the base font's
 * family, size, unit or style changes.
 */
using System.ComponentModel;
using System.Drawing.Drawing2D;
using SyncGantt.Models;
using SyncGantt.Services;
using SyncGantt.Services.CellColoringSystem;
using SyncGantt.Utils;
using DrawingRect = System.Drawing.Rectangle;

namespace SyncGantt.Controls
{
    public partial class GanttGridViewControl
    {
        #region ColorRules
        public void ShowColorRuleEditor()
        {
            // The rule editor needs an owning form and a dialog provider; without either, the call
            // does nothing.
            var form = this.FindForm();
            if (form is null || DialogProvider is null) return;
            _cellColorAdapter.ShowRuleEditor(form, DialogProvider.EditColorRules);
        }

        // 외부에서 접근 필요한 프로퍼티들

        /// <summary>
        /// 지정한 DataPropertyName 컬럼으로 정렬
        /// </summary>
        public void SortByColumn(string dataPropertyName, ListSortDirection direction)
        {
            // 해당 컬럼 찾기
            foreach (DataGridViewColumn column in dataGridView1.Columns)
            {
                // Only the first column with that DataPropertyName is sorted; if none matches,
                // nothing happens.
                if (column.DataPropertyName == dataPropertyName)
                {
                    dataGridView1.Sort(column, direction);
                    break;
                }
            }
        }

        // 범용 컬러 정책 적용을 위한 추가 메서드들

        /// <summary>
        /// 등록된 색상 정책 이름 목록
        /// </summary>
        public IReadOnlyList<string> GetRegisteredColorPolicies()
        {
            return _cellColorAdapter.GetRegisteredPolicies();
        }

        // ===== 기타 공개 메서드 =====

        /// <summary>
        /// 셀 색상 캐시 수동 무효화
        /// </summary>
        public void RefreshCellColors()
        {
            _cellColorAdapter.InvalidateColorCache();
        }

        /// <summary>
        /// 활성화된 색상 규칙 개수
        /// </summary>
        public int GetActiveColorRulesCount()
        {
            // Counts only enabled rules, not every registered rule.
            return _cellColorAdapter.RuleManager.Rules.Count(r => r.IsEnabled);
        }
        #endregion
        #region TreePainting

        /// <summary>
        /// One static brush is shared by every grid instance and is never disposed.
        /// </summary>
        private static readonly SolidBrush TreeGlyphBrush = new SolidBrush(ColorTranslator.FromHtml("#1A1D23"));

        /// <summary>
        /// Returns the rectangle and font that the caller should use for the text, after drawing
        /// any glyph.
        /// </summary>
        private ValueTuple<DrawingRect, Font> PaintTaskTreeNameDecorations(
            Graphics graphics, DrawingRect cellBounds, GanttTask task, Font cellFont)
        {
            if (task.IsSummary)
            {
                // With no chart attached, a summary is drawn as expanded.
                var expanded = GanttChart?.IsTaskExpanded(task.Id) ?? true;
                DrawTreeGlyph(graphics, TaskTreeGridLayout.GetGlyphBounds(cellBounds, task.HierarchyDepth), expanded);
            }

            // The indented left edge is capped at the cell's right edge, and 2 px are kept free on
            // the right.
            var textBounds = DrawingRect.FromLTRB(
                Math.Min(TaskTreeGridLayout.GetTextLeft(cellBounds, task.HierarchyDepth), cellBounds.Right),
                cellBounds.Top,
                cellBounds.Right - 2,
                cellBounds.Bottom);
            // Only summary rows get the bold font; other rows keep the cell font.
            return (textBounds, task.IsSummary ? GetTreeSummaryFont(cellFont) : cellFont);
        }

        private static void DrawTreeGlyph(Graphics graphics, DrawingRect bounds, bool expanded)
        {
            // Expanded draws a downward triangle and collapsed a right-pointing one. For 8×8
            // bounds at (0,0), expanded gives (0,2), (8,2), (4,8) and collapsed gives (2,0),
            // (2,8), (8,4).
            var points = expanded
                ? new[]
                {
                    new Point(bounds.Left, bounds.Top + bounds.Height / 3),
                    new Point(bounds.Right, bounds.Top + bounds.Height / 3),
                    new Point(bounds.Left + bounds.Width / 2, bounds.Bottom),
                }
                : new[]
                {
                    new Point(bounds.Left + bounds.Width / 4, bounds.Top),
                    new Point(bounds.Left + bounds.Width / 4, bounds.Bottom),
                    new Point(bounds.Right, bounds.Top + bounds.Height / 2),
                };
            // The caller's smoothing mode is saved and restored, so the antialiasing does not
            // carry over into the text drawn next.
            var smoothingMode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.FillPolygon(TreeGlyphBrush, points);
            graphics.SmoothingMode = smoothingMode;
        }

        /// <summary>
        /// Falls back to the grid font when the cell style has none.
        /// </summary>
        private Font GetTreeSummaryFont(Font? cellFont)
        {
            var baseFont = cellFont ?? dataGridView1.Font;
            var baseKey = (baseFont.FontFamily.Name, baseFont.Size, baseFont.Unit, baseFont.Style);
            // The key tuple is compared instead of the Font objects, which avoids building a new
            // font on each paint unless the base changes.
            if (_treeSummaryFont is null || _treeSummaryBaseKey != baseKey)
            {
                // The previous bold font is owned here and disposed before it is replaced.
                _treeSummaryFont?.Dispose();
                _treeSummaryFont = GanttFonts.CreateGdiBoldVariant(baseFont);
                _treeSummaryBaseKey = baseKey;
            }
            return _treeSummaryFont;
        }
        #endregion
    }
}
