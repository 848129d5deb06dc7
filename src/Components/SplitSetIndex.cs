/*
 * Groups tasks by split-group key into two maps: key to members in input order, and task id to
 * key. Build is the only code that fills these maps; afterwards the index is read through
 * SetCount, KeyOf and Members. Summaries and tasks without a usable key are left out entirely.
 */
using System;
using System.Collections.Generic;
using SyncGantt.Models;

namespace SyncGantt.Components
{
    /// <summary>
    /// 描画入力の <see cref="GanttTask"/> 列から、分割セットのメンバー索引を構築する。
    /// <para>
    /// このクラスは「既に存在する分割セット」を束ねるだけのデータ構築専用であり、
    /// 分割・結合の状態遷移には関与しない。
    /// </para>
    /// <para>
    /// 結果は入力列だけに依存するため、呼び出しごとに構築して構わない。
    /// </para>
    /// </summary>
    internal sealed class SplitSetIndex
    {
        /// <summary>
        /// 分割セットを持たない共有インスタンス。
        /// </summary>
        public static readonly SplitSetIndex Empty = new SplitSetIndex();

        /// <summary>
        /// 存在しない分割セットに対して返す共有空リスト。0 件の空列はミューテートされないので共有して安全。
        /// </summary>
        private static readonly IReadOnlyList<GanttTask> NoMembers = Array.Empty<GanttTask>();

        /// <summary>
        /// Ordinal comparison, so keys that differ only in letter case form separate sets.
        /// </summary>
        private readonly Dictionary<string, List<GanttTask>> _byKey
            = new Dictionary<string, List<GanttTask>>(StringComparer.Ordinal);

        /// <summary>
        /// Reverse lookup used by KeyOf.
        /// </summary>
        private readonly Dictionary<int, string> _keyByTaskId = new Dictionary<int, string>();

        /// <summary>分割セットに属する列かどうか（サマリーでなく、分割キーを持つ）。</summary>
        public static bool IsMember(GanttTask task)
        {
            // Null tasks, summaries, and keys that are empty or whitespace are not members.
            return task != null
                && !task.IsSummary
                && !string.IsNullOrWhiteSpace(task.SplitGroupKey);
        }

        /// <summary>列から索引を構築する。</summary>
        public static SplitSetIndex Build(IReadOnlyList<GanttTask> tasks)
        {
            // Each call builds a fresh index; the shared Empty instance is never filled.
            SplitSetIndex index = new SplitSetIndex();
            for (int i = 0; i < tasks.Count; i++)
            {
                GanttTask task = tasks[i];
                if (!IsMember(task))
                {
                    continue;
                }

                // Cannot be null here because IsMember has already rejected blank keys.
                string key = task.SplitGroupKey!;
                if (!index._byKey.TryGetValue(key, out List<GanttTask>? members))
                {
                    members = new List<GanttTask>();
                    index._byKey[key] = members;
                }

                members.Add(task);
                // If a task id repeats, the last key seen wins here, while the task stays in every
                // member list it was added to.
                index._keyByTaskId[task.Id] = key;
            }

            return index;
        }

        /// <summary>分割セットの数。</summary>
        public int SetCount => _byKey.Count;

        /// <summary>タスクが属する分割セットの論理キー。属さないタスクでは null。</summary>
        public string? KeyOf(int taskId)
        {
            // A missing id leaves key at null, which is what is returned.
            _keyByTaskId.TryGetValue(taskId, out string? key);
            return key;
        }

        /// <summary>分割セットのメンバー一覧。存在しない分割セットでは空リスト（null を返さない）。</summary>
        public IReadOnlyList<GanttTask> Members(string key)
        {
            // Returns the internal list itself as a read-only view; unknown keys get the shared
            // empty array.
            return _byKey.TryGetValue(key, out List<GanttTask>? members)
                ? members
                : NoMembers;
        }
    }
}
