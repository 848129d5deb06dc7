/*
 * Drives a column filter over a list of FilterItem values, where each item carries a checked flag
 * for selection and a visible flag for what the list currently shows. FilterService is a facade
 * that forwards to an evaluator, an expression builder and a state manager. It adds only the mode
 * switch for expression building and the select-everything defaults for missing or empty input.
 * FilterStateManager applies the text condition and the list search text to the item flags and
 * restores those flags from a saved FilterState. It also writes the checked values back into a
 * FilterState, with every condition check going through the shared IFilterConditionEvaluator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SyncGantt.Models.Filter;

namespace SyncGantt.Services.FilterService
{
    /// <summary>
    /// フィルタ機能の全体を統括するサービスクラス
    /// フィルタ式生成、条件評価、状態管理の統合インターフェースを提供
    /// 各サブモジュールへの委譲によるアーキテクチャ分離
    /// </summary>
    public class FilterService : IFilterService
    {
        /// <summary>
        /// The three collaborators are set once in a constructor and never replaced.
        /// </summary>
        private readonly IFilterConditionEvaluator _evaluator;
        private readonly IFilterExpressionBuilder _expressionBuilder;
        private readonly IFilterStateManager _stateManager;

        /// <summary>
        /// サブモジュールを注入受けるコンストラクタ
        /// テスタビリティ確保のため依存関係を明示的に指定
        /// </summary>
        public FilterService(
            IFilterConditionEvaluator evaluator, 
            IFilterExpressionBuilder expressionBuilder, 
            IFilterStateManager stateManager)
        {
            _evaluator = evaluator;
            _expressionBuilder = expressionBuilder;
            _stateManager = stateManager;
        }

        /// <summary>
        /// デフォルトコンストラクタ
        /// サブモジュールを内部で生成（依存関係逆転未対応の簡易デフォルト）
        /// </summary>
        public FilterService()
        {
            _evaluator = new FilterConditionEvaluator();
            _expressionBuilder = new FilterExpressionBuilder();
            // The state manager receives this same evaluator, so EvaluateCondition and the state
            // manager judge conditions with one instance; with the injecting constructor, keeping
            // the two consistent is left to the caller.
            _stateManager = new FilterStateManager(_evaluator);
        }

        /// <summary>
        /// フィルタ式構築に委譲
        /// FilterModeに応じて文字列検索条件式生成を切り替え
        /// </summary>
        public string? BuildFilterExpression(string columnName, FilterState state, IEnumerable<FilterItem> allItems)
        {
            // Any mode other than CheckBoxList is treated as a text search here, so a new FilterMode
            // value would fall into this branch too.
            if (state.Mode != FilterMode.CheckBoxList)
            {
                // 文字列検索条件式生成に委譲
                return _expressionBuilder.BuildTextSearchExpression(
                    columnName, state.Condition, state.SearchValue, state.SearchValue2);
            }
            
            // チェックボックス式生成に委譲
            return _expressionBuilder.BuildCheckBoxExpression(columnName, allItems);
        }

        /// <summary>
        /// フィルタ状態初期化に委譲
        /// 前回状態復元または全選択状態の設定を状態管理モジュールで実行
        /// </summary>
        public void InitializeState(IEnumerable<FilterItem> items, FilterState state, FilterState? previousState)
        {
            // Without a saved state every item starts checked and visible. With one, restoring
            // runs before list search, and the order matters because list search leaves items that
            // fail the text condition with whatever visibility restoring gave them.
            if (previousState != null)
            {
                // 状態管理モジュールに委譲して前回状態から復元
                _stateManager.RestoreFromState(items, previousState);
                
                // リスト検索が設定されていれば自動適用
                if (!string.IsNullOrEmpty(previousState.ListSearchText))
                {
                    // Both the list search text and the text condition are read from previousState
                    // here.
                    _stateManager.ApplyListSearch(items, previousState);
                }
            }
            else
            {
                // 初期化時は全て表示状態・選択状態に設定
                foreach (var item in items)
                {
                    item.IsChecked = true;
                    item.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// リスト検索適用に委譲
        /// </summary>
        public void ApplyListSearch(IEnumerable<FilterItem> items, FilterState state)
        {
            _stateManager.ApplyListSearch(items, state);
        }

        /// <summary>
        /// 文字列検索条件適用（特殊条件処理含む）
        /// IsEmpty/IsNotEmpty以外で検索値空の場合は全選択
        /// </summary>
        public void ApplyTextSearchCondition(IEnumerable<FilterItem> items, FilterState state)
        {
            // IsEmpty/IsNotEmpty以外で検索値が空の場合は全選択
            if (state.Condition != TextSearchCondition.IsEmpty && 
                state.Condition != TextSearchCondition.IsNotEmpty &&
                string.IsNullOrEmpty(state.SearchValue))
            {
                // An empty search value is not passed to the evaluator but means no filtering, so
                // every item is shown and selected. IsEmpty and IsNotEmpty are excluded because
                // they need no search value.
                foreach (var item in items)
                {
                    item.IsChecked = true;
                    item.IsVisible = true;
                }
            }
            else
            {
                // In every other case both flags follow the condition, so any item the condition
                // hides is also unchecked.
                _stateManager.ApplyTextSearchCondition(items, state.SearchValue, state.SearchValue2, state.Condition);
            }
        }

        /// <summary>
        /// 表示中項目の選択状態一括設定に委譲
        /// </summary>
        public void SetAllVisibleItemsChecked(IEnumerable<FilterItem> items, bool isChecked)
        {
            _stateManager.SetAllVisibleItemsChecked(items, isChecked);
        }

        /// <summary>
        /// 表示中項目の全選択状態確認に委譲
        /// </summary>
        public bool AreAllVisibleItemsChecked(IEnumerable<FilterItem> items)
        {
            return _stateManager.AreAllVisibleItemsChecked(items);
        }

        /// <summary>
        /// フィルタ状態更新に委譲
        /// アイテム状態から選択値リストと表示フラグを再構築
        /// </summary>
        public void UpdateStateFromItems(FilterState state, IEnumerable<FilterItem> items, FilterMode mode)
        {
            _stateManager.UpdateState(state, items, mode);
        }

        /// <summary>
        /// 条件評価に委譲
        /// 汎用的な(アイテム, 条件) → (結果)評価をプロパティアクセス無しで提供
        /// </summary>
        public bool EvaluateCondition(string itemValue, string searchValue, string searchValue2, TextSearchCondition condition)
        {
            return _evaluator.Evaluate(itemValue, searchValue, searchValue2, condition);
        }
    }

    /// <summary>
    /// フィルタの状態管理を担当するサブモジュール
    /// リスト検索・文字列検索・一括選択状態の管理
    /// </summary>
    public class FilterStateManager : IFilterStateManager
    {
        private readonly IFilterConditionEvaluator _evaluator;

        public FilterStateManager(IFilterConditionEvaluator evaluator)
        {
            _evaluator = evaluator;
        }

        /// <summary>
        /// リスト検索状態の適用
        /// </summary>
        public void ApplyListSearch(IEnumerable<FilterItem> items, FilterState state)
        {
            // リスト検索テキストが空の場合は文字列検索条件のみで表示フラグを設定
            if (string.IsNullOrWhiteSpace(state.ListSearchText))
            {
                // With empty or whitespace list text, visibility comes only from the text
                // condition, and checked flags are not touched.
                foreach (var item in items)
                {
                    // 文字列検索条件を適用して表示フラグを設定
                    bool visible = _evaluator.Evaluate(
                        item.FilterValue, state.SearchValue, state.SearchValue2, state.Condition);
                    item.IsVisible = visible;
                }
            }
            else
            {
                // 文字列検索条件に合致するアイテムのみ対象
                foreach (var item in items)
                {
                    // Items that fail the text condition are skipped and keep their current
                    // IsVisible. For the rest, string.Contains is an ordinal, case-sensitive match
                    // on SearchableText, so the list text "tok" does not show an item whose text
                    // is "Tokyo".
                    if (_evaluator.Evaluate(item.FilterValue, state.SearchValue, state.SearchValue2, state.Condition))
                    {
                        // 検索可能テキストに対するリスト検索のための文字列包含判定
                        item.IsVisible = item.SearchableText.Contains(state.ListSearchText);
                    }
                }
            }
        }

        /// <summary>
        /// 文字列検索条件の適用
        /// 条件に合致するアイテムの表示状態・選択状態を同時に変更
        /// </summary>
        public void ApplyTextSearchCondition(IEnumerable<FilterItem> items, string searchValue, string? searchValue2, TextSearchCondition condition)
        {
            foreach (var item in items)
            {
                // Unlike list search, this sets IsChecked as well, so hiding an item also
                // deselects it.
                bool shouldShow = _evaluator.Evaluate(item.FilterValue, searchValue, searchValue2, condition);
                
                // 表示フラグと選択フラグを同時に設定
                item.IsChecked = shouldShow;
                item.IsVisible = shouldShow;
            }
        }

        /// <summary>
        /// 表示中項目の選択状態一括設定
        /// </summary>
        public void SetAllVisibleItemsChecked(IEnumerable<FilterItem> items, bool isChecked)
        {
            // Items hidden by the list search or the text search keep their checked state, so a
            // select-all during a search does not affect values that are out of view.
            foreach (var item in items.Where(i => i.IsVisible))
            {
                item.IsChecked = isChecked;
            }
        }

        /// <summary>
        /// 表示中項目の全選択状態確認
        /// リスト検索での全選択チェックボックス表示状態決定に使用
        /// </summary>
        public bool AreAllVisibleItemsChecked(IEnumerable<FilterItem> items)
        {
            // Materialized once so that Any and All do not enumerate the items twice.
            var visibleItems = items.Where(i => i.IsVisible).ToList();
            // No visible items gives false, so a select-all box stays unchecked when the search
            // shows nothing.
            if (!visibleItems.Any())
                return false;
            
            return visibleItems.All(i => i.IsChecked);
        }

        /// <summary>
        /// 選択済みアイテムからHashSet値生成
        /// </summary>
        public HashSet<string> GetCheckedValues(IEnumerable<FilterItem> items)
        {
            // The HashSet drops duplicate FilterValues, and its default comparer is
            // case-sensitive, so "A" and "a" stay separate entries.
            return items.Where(i => i.IsChecked)
                       .Select(i => i.FilterValue)
                       .ToHashSet();
        }

        /// <summary>
        /// 前回保存状態からのアイテム状態復元
        /// チェックボックスモード・文字列検索モードで状態を正確に再現
        /// </summary>
        public void RestoreFromState(IEnumerable<FilterItem> items, FilterState state)
        {
            // CheckBoxList mode with an empty saved selection is not restored from SelectedValues;
            // it falls through to the last branch, which selects everything.
            if (state.Mode == FilterMode.CheckBoxList && state.SelectedValues.Any())
            {
                // チェックボックスモード: 選択値リストベースの復元
                foreach (var item in items)
                {
                    // 選択値リストに基づく状態設定
                    item.IsChecked = state.SelectedValues.Contains(item.FilterValue);
                    
                    // 文字列検索条件が事前設定されていた場合の表示制御
                    if (!string.IsNullOrEmpty(state.SearchValue))
                    {
                        // Visibility is recomputed only when a search value was saved; otherwise
                        // each item keeps whatever IsVisible it already had.
                        bool visible = _evaluator.Evaluate(item.FilterValue, state.SearchValue, state.SearchValue2, state.Condition);
                        item.IsVisible = visible;
                    }
                }
            }
            else if (state.Mode == FilterMode.TextSearch && !string.IsNullOrEmpty(state.SearchValue))
            {
                // 文字列検索モード: 条件評価ベースの復元
                foreach (var item in items)
                {
                    // TextSearch mode with a saved search value: both flags follow the condition,
                    // as they do in ApplyTextSearchCondition.
                    bool shouldShow = _evaluator.Evaluate(item.FilterValue, state.SearchValue, state.SearchValue2, state.Condition);
                    item.IsChecked = shouldShow;  // 文字列検索では表示と選択を同じに設定
                    item.IsVisible = shouldShow;
                }
            }
            else
            {
                // デフォルト状態: 全選択
                foreach (var item in items)
                {
                    // Any other combination, including TextSearch with an empty search value,
                    // resets every item to checked and visible.
                    item.IsChecked = true;
                    item.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// アイテム状態ベースでのフィルタ状態更新
        /// 選択値リスト生成によってフィルタ評価で使える形式に変換
        /// </summary>
        public void UpdateState(FilterState state, IEnumerable<FilterItem> items, FilterMode mode)
        {
            // The mode is always stored, but SelectedValues is rebuilt only in CheckBoxList mode and
            // otherwise keeps its earlier contents.
            state.Mode = mode;
            
            // SelectedValues is replaced by a new set of the checked values and visibility is
            // ignored, so a checked item hidden by a search stays selected.
            if (mode == FilterMode.CheckBoxList)
            {
                // チェックボックスモードでは表示状態ではなく選択状態を使用
                state.SelectedValues = GetCheckedValues(items);
            }
        }
    }
}
