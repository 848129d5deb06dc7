/*
 * Picks a cell color for a column and value by asking each policy registered for that column and
 * keeping the non-null result with the highest Priority. That outcome is then cached by column
 * name and value, and a null outcome is cached too. RegisterPolicy and UnregisterPolicy keep a
 * flat policy list and a per-column index in step, and EvaluateColor reads only the index. Neither
 * registration method touches the cache, so results computed before a policy change keep being
 * returned until ClearCache is called.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SyncGantt.Services.CellColoringSystem
{
    /// <summary>
    /// DataGridViewセル着色ルールエンジン
    /// 列名と値の組み合わせからセル色を計算し、キャッシュして最適化
    /// 複数の着色ポリシーを統合管理し、優先度に基づいて着色結果を決定
    /// </summary>
    public sealed class CellColorRuleEngine
    {
        /// <summary>
        /// Every registered policy in registration order; within this class it is read only by
        /// GetRegisteredPolicyNames.
        /// </summary>
        private readonly List<ICellColorPolicy> _policies = new();
        /// <summary>
        /// Maps a column name to the policies that listed it in SupportedColumns, in registration
        /// order, and that order settles ties in EvaluateColor. Keys use the default string
        /// comparer, so column names match case-sensitively.
        /// </summary>
        private readonly Dictionary<string, List<ICellColorPolicy>> _columnPolicyMap = new();
        /// <summary>
        /// Stores null results as well, so a column and value that no policy colors is not
        /// evaluated again. rowData is not part of the key, so the result computed for the first
        /// row is reused for later rows with the same value.
        /// </summary>
        private readonly ConcurrentDictionary<CacheKey, CellColorResult?> _colorCache = new();

        /// <summary>
        /// 着色ポリシーを登録
        /// </summary>
        public void RegisterPolicy(ICellColorPolicy policy)
        {
            _policies.Add(policy);
            
            // 列とポリシーのマッピングを作成
            foreach (string columnName in policy.SupportedColumns)
            {
                // A policy that lists the same column twice is added twice to that column's list.
                if (!_columnPolicyMap.ContainsKey(columnName))
                {
                    _columnPolicyMap[columnName] = new List<ICellColorPolicy>();
                }
                _columnPolicyMap[columnName].Add(policy);
            }
        }

        /// <summary>
        /// 着色ポリシーの登録を解除
        /// </summary>
        public void UnregisterPolicy(ICellColorPolicy policy)
        {
            _policies.Remove(policy);
            
            // 列とポリシーのマッピングから削除
            foreach (string columnName in policy.SupportedColumns)
            {
                if (_columnPolicyMap.TryGetValue(columnName, out var policies))
                {
                    policies.Remove(policy);
                    if (policies.Count == 0)
                    {
                        // Emptied lists are dropped, so the map holds only columns with at least
                        // one policy.
                        _columnPolicyMap.Remove(columnName);
                    }
                }
            }
        }

        /// <summary>
        /// キャッシュをクリア
        /// ポリシー変更時に呼び出す
        /// </summary>
        public void ClearCache()
        {
            _colorCache.Clear();
        }

        /// <summary>
        /// 指定した列と値の着色結果を取得
        /// キャッシュから取得し、なければ計算して設定
        /// </summary>
        /// <param name="columnName">列名</param>
        /// <param name="value">セル値</param>
        /// <param name="rowData">行データ</param>
        /// <returns>着色結果、対象外の場合はnull</returns>
        public CellColorResult? EvaluateColor(string columnName, object? value, object? rowData = null)
        {
            // The key holds the value itself, so only equal values share a cached result.
            var cacheKey = new CacheKey(columnName, value);
            
            // キャッシュから取得
            if (_colorCache.TryGetValue(cacheKey, out var cachedResult))
            {
                // A stored null is returned here too, because TryGetValue succeeds for a null
                // value.
                return cachedResult;
            }

            // ポリシーから着色結果を取得
            CellColorResult? finalResult = null;
            // A column with no registered policy leaves finalResult null, and that null is cached
            // below.
            if (_columnPolicyMap.TryGetValue(columnName, out var policies))
            {
                foreach (var policy in policies)
                {
                    var result = policy.EvaluateColor(columnName, value, rowData);
                    if (result != null)
                    {
                        // 優先度が高い着色結果を選択
                        if (finalResult == null || result.Priority > finalResult.Priority)
                        {
                            // Strict greater-than keeps the earlier policy on equal Priority; with
                            // results of priority 2, 5 and 5 from three policies, the first 5
                            // wins.
                            finalResult = result;
                        }
                    }
                }
            }

            // キャッシュに保存
            _colorCache[cacheKey] = finalResult;
            
            return finalResult;
        }

        /// <summary>
        /// 登録されているポリシーの一覧を取得
        /// </summary>
        public IReadOnlyList<string> GetRegisteredPolicyNames()
        {
            return _policies.Select(p => p.PolicyName).ToList();
        }

        /// <summary>
        /// キャッシュキー構造体
        /// </summary>
        private readonly record struct CacheKey(string ColumnName, object? Value);
    }
}
