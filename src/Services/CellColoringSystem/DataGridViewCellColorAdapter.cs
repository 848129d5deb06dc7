/*
 * Colours DataGridView cells from user-edited rules: the adapter owns a rule manager, wraps its
 * binding list in a dynamic policy and registers that policy with a rule engine. Once a grid is
 * attached, each CellFormatting event takes the column's DataPropertyName, the cell value and the
 * row's bound item, asks the engine for a colour result and writes it into the cell style. A
 * change to the rule list clears the engine cache, registers the policy again and invalidates the
 * grid so cells format anew. ColorRule raises PropertyChanged from each notifying setter;
 * ColumnInfo holds a column's name, display name, type and operators.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SyncGantt.Services.CellColoringSystem
{
    /// <summary>
    /// 着色ルール
    /// INotifyPropertyChangedで変更通知を行う
    /// </summary>
    public class ColorRule : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field of Operator; with no initializer it starts at value 0, Equals.
        /// </summary>
        private ComparisonOperator _operator;
        /// <summary>
        /// Id raises no change notification, unlike the other properties.
        /// </summary>
        public int Id { get; set; }
        
        public string Name 
        { 
            get => _name; 
            // Each setter raises PropertyChanged every time, even when the new value equals the
            // old one.
            set { _name = value; OnPropertyChanged(nameof(Name)); }
        }
        
        public string ColumnName 
        { 
            get => _columnName; 
            set { _columnName = value; OnPropertyChanged(nameof(ColumnName)); }
        }
        
        public ComparisonOperator Operator 
        { 
            get => _operator; 
            set { _operator = value; OnPropertyChanged(nameof(Operator)); }
        }
        
        public string Value 
        { 
            get => _value; 
            set { _value = value; OnPropertyChanged(nameof(Value)); }
        }
        
        public string ValueTo 
        { 
            get => _valueTo; 
            set { _valueTo = value; OnPropertyChanged(nameof(ValueTo)); }
        }
        
        public Color BackgroundColor 
        { 
            get => _backgroundColor; 
            set { _backgroundColor = value; OnPropertyChanged(nameof(BackgroundColor)); }
        }
        
        public Color ForegroundColor 
        { 
            get => _foregroundColor; 
            set { _foregroundColor = value; OnPropertyChanged(nameof(ForegroundColor)); }
        }
        
        public int Priority 
        { 
            get => _priority; 
            set { _priority = value; OnPropertyChanged(nameof(Priority)); }
        }
        
        public bool IsEnabled 
        { 
            get => _isEnabled; 
            set { _isEnabled = value; OnPropertyChanged(nameof(IsEnabled)); }
        }

        // フィールド定義
        private string _name = string.Empty;
        /// <summary>
        /// New rules start white background on black text, priority 1 and enabled; string fields
        /// start empty rather than null.
        /// </summary>
        private string _columnName = string.Empty;
        private string _value = string.Empty;
        private string _valueTo = string.Empty;
        private Color _backgroundColor = Color.White;
        private Color _foregroundColor = Color.Black;
        private int _priority = 1;
        private bool _isEnabled = true;

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// 列情報
    /// </summary>
    public class ColumnInfo
    {
        public string Name { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        /// <summary>
        /// DataType defaults to string and SupportedOperators to an empty list, so neither is null
        /// on a new instance.
        /// </summary>
        public Type DataType { get; set; } = typeof(string);
        public List<ComparisonOperator> SupportedOperators { get; set; } = new();
    }

    /// <summary>
    /// DataGridViewに着色ルールエンジンを接続するアダプタ
    /// CellFormattingイベントでルールに基づくセル着色を行う
    /// </summary>
    public sealed class DataGridViewCellColorAdapter : IDisposable
    {
        /// <summary>
        /// Holds the registered policies and the colour cache that rule edits, data changes and
        /// InvalidateColorCache clear.
        /// </summary>
        private readonly CellColorRuleEngine _ruleEngine;
        private readonly ColorRuleManager _colorRuleManager;
        /// <summary>
        /// The single policy built over the manager's binding list; it is unregistered and
        /// registered again after each list change.
        /// </summary>
        private readonly DynamicColorPolicy _dynamicPolicy;
        /// <summary>
        /// Starts true, so colours apply as soon as a grid is attached.
        /// </summary>
        private bool _isEnabled = true;
        /// <summary>
        /// Null while detached; at most one grid is attached at a time.
        /// </summary>
        private DataGridView? _targetDataGridView;

        /// <summary>
        /// 着色ルールマネージャー
        /// </summary>
        public ColorRuleManager RuleManager => _colorRuleManager;

        public DataGridViewCellColorAdapter()
        {
            _ruleEngine = new CellColorRuleEngine();
            _colorRuleManager = new ColorRuleManager();
            // The policy is built from the same list instance the handler below listens to, so
            // both see the same rules.
            _dynamicPolicy = new DynamicColorPolicy(_colorRuleManager.GetBindingList());
            
            // 動的ポリシーを登録
            _ruleEngine.RegisterPolicy(_dynamicPolicy);
            
            // ルール変更時にキャッシュをクリア — on the list itself, after the policy's own handler,
            // so the policy's SupportedColumns already include the edit when it is registered again.
            _colorRuleManager.GetBindingList().ListChanged += (s, e) =>
            {
                // The cache is cleared before the repaint, so the repainted cells are not given
                // results computed from the old rules.
                _ruleEngine.ClearCache();
                RefreshPolicyMapping();
                RefreshDataGridView();
            };
        }

        /// <summary>
        /// 着色機能を有効にするかどうか
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Only a real change repaints; setting the same value does nothing.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    // The repaint reruns CellFormatting, which skips colouring while disabled, so
                    // cells fall back to the grid's own styles.
                    RefreshDataGridView();
                }
            }
        }

        /// <summary>
        /// DataGridViewに対して着色機能をアタッチ
        /// </summary>
        public void AttachToDataGridView(DataGridView dataGridView)
        {
            // Detaching first unhooks any previous grid, so attaching again, even to the same
            // grid, leaves exactly one CellFormatting handler.
            DetachFromDataGridView();
            
            _targetDataGridView = dataGridView;
            _targetDataGridView.CellFormatting += OnCellFormatting;
            
            // DataSourceの変更を監視してキャッシュをクリア
            if (_targetDataGridView.DataSource is INotifyPropertyChanged inpc)
            {
                inpc.PropertyChanged += (s, e) => _ruleEngine.ClearCache();
            }
        }

        /// <summary>
        /// DataGridViewから着色機能をデタッチ
        /// </summary>
        public void DetachFromDataGridView()
        {
            // Does nothing when no grid is attached, so calling it again has no effect.
            if (_targetDataGridView != null)
            {
                _targetDataGridView.CellFormatting -= OnCellFormatting;
                _targetDataGridView = null;
            }
        }

        /// <summary>
        /// キャッシュをクリアして再描画
        /// </summary>
        public void InvalidateColorCache()
        {
            _ruleEngine.ClearCache();
            RefreshDataGridView();
        }

        /// <summary>
        /// ルール編集UIを表示
        /// </summary>
        public void ShowRuleEditor(IWin32Window owner, Func<IWin32Window, ColorRuleManager, bool> editor)
        {
            // The callback gets the owner and the rule manager and returns whether to apply; on
            // false the cache and grid are left as they are.
            if (editor(owner, _colorRuleManager))
            {
                _ruleEngine.ClearCache();
                RefreshDataGridView();
            }
        }

        /// <summary>
        /// 登録されているポリシーの一覧を取得
        /// </summary>
        public IReadOnlyList<string> GetRegisteredPolicies()
        {
            return _ruleEngine.GetRegisteredPolicyNames();
        }

        /// <summary>
        /// DataGridViewのCellFormattingイベントハンドラ
        /// </summary>
        private void OnCellFormatting(object? sender, DataGridViewCellFormattingEventArgs e)
        {
            // Header cells have negative indexes; they, like every cell while the adapter is
            // disabled, keep the grid's default formatting.
            if (!_isEnabled || e.RowIndex < 0 || e.ColumnIndex < 0)
                return;

            if (sender is not DataGridView dgv || e.ColumnIndex >= dgv.Columns.Count)
                return;

            // Rules match by DataPropertyName, the bound property, not the column's Name or header
            // text; unbound columns have it empty and are skipped, as are null cell values.
            string columnName = dgv.Columns[e.ColumnIndex].DataPropertyName;
            if (string.IsNullOrEmpty(columnName) || e.Value == null)
                return;

            // DataBoundItem is null for an unbound grid or the new row, and rowData stays null
            // past the last row; null is then passed to the engine.
            object? rowData = null;
            if (e.RowIndex < dgv.Rows.Count)
            {
                rowData = dgv.Rows[e.RowIndex].DataBoundItem;
            }

            var colorResult = _ruleEngine.EvaluateColor(columnName, e.Value, rowData);
            // On a null result the cell style is left untouched.
            if (colorResult != null)
            {
                // Uses the row's Selected flag, so a cell counts as selected only when its whole
                // row is.
                ApplyCellColor(e, colorResult, dgv.Rows[e.RowIndex].Selected);
            }
        }

        /// <summary>
        /// 着色結果をセルに適用
        /// 選択状態を適切に処理
        /// </summary>
        private void ApplyCellColor(DataGridViewCellFormattingEventArgs e, CellColorResult colorResult, bool isSelected)
        {
            // With no CellStyle there is nothing to write to.
            var cellStyle = e.CellStyle;
            if (cellStyle == null) return;

            // Selected rows get only the rule's foreground, as SelectionForeColor; background and
            // font stay as the grid draws selection.
            if (isSelected)
            {
                // 選択状態の場合は選択色を適用
                if (colorResult.ForeColor.HasValue)
                {
                    cellStyle.SelectionForeColor = colorResult.ForeColor.Value;
                }
                // 選択時はBackColorの変更を避ける（デフォルトの選択色を維持）
            }
            else
            {
                // 非選択状態の場合は着色を適用
                if (colorResult.BackColor.HasValue)
                {
                    cellStyle.BackColor = colorResult.BackColor.Value;
                }
                if (colorResult.ForeColor.HasValue)
                {
                    cellStyle.ForeColor = colorResult.ForeColor.Value;
                }
                // フォントスタイルを適用
                if (colorResult.FontStyle.HasValue)
                {
                    // The cell's font is used, or else the attached grid's default cell font; with
                    // neither, the font style is skipped.
                    var originalFont = cellStyle.Font ?? _targetDataGridView?.DefaultCellStyle.Font;
                    if (originalFont != null)
                    {
                        // The new font keeps family and size and replaces only the style, e.g. a
                        // 9pt Regular font with a Bold result becomes 9pt Bold.
                        cellStyle.Font = new Font(originalFont, colorResult.FontStyle.Value);
                    }
                }
            }
        }

        /// <summary>
        /// DataGridViewを再描画
        /// </summary>
        private void RefreshDataGridView()
        {
            // Invalidate only schedules a repaint; new colours appear when CellFormatting runs for
            // the repainted cells. Does nothing while detached.
            _targetDataGridView?.Invalidate();
        }

        /// <summary>
        /// 動的ポリシーを再マッピング
        /// </summary>
        private void RefreshPolicyMapping()
        {
            // 既存のポリシーを削除して再登録
            _ruleEngine.UnregisterPolicy(_dynamicPolicy);
            // Called only from the rule list handler.
            _ruleEngine.RegisterPolicy(_dynamicPolicy);
        }

        public void Dispose()
        {
            // Dispose only detaches from the grid; the rule manager and engine are left as they
            // are, and the adapter can be attached again.
            DetachFromDataGridView();
        }
    }
}
