namespace SyncGantt.Controls;

/// <summary>
/// 미할당 보조 창 선택 변경의 raise 정책(지연 가능 + entry/exit 단일 끝점 비교).
/// 지연 묶음 내에서 선택이 원상복귀되면 묶음 종료 시 한 번도 raise하지 않아 사용자 처리기
/// 재진입을 구조적으로 제거한다. UI 스레드 전제.
/// </summary>
internal sealed class UnassignedSelectionNotifier
{
    private readonly Func<int?> _currentSelection;
    private readonly Action<int?> _raise;
    private int _deferDepth;
    private int? _deferEntrySelection;

    public UnassignedSelectionNotifier(Func<int?> currentSelection, Action<int?> raise)
    {
        _currentSelection = currentSelection;
        _raise = raise;
    }

    public void Notify(int? taskId)
    {
        if (_deferDepth > 0)
        {
            return;
        }
        _raise(taskId);
    }

    public IDisposable Defer()
    {
        if (_deferDepth++ == 0)
        {
            _deferEntrySelection = _currentSelection();
        }
        return new DeferScope(this);
    }

    private void Release()
    {
        if (--_deferDepth > 0)
        {
            return;
        }

        // Only the outermost release compares the selection at exit with the one at entry and
        // raises at most once.
        var exitSelection = _currentSelection();
        if (exitSelection == _deferEntrySelection)
        {
            return;
        }
        _raise(exitSelection);
    }

    private sealed class DeferScope : IDisposable
    {
        private UnassignedSelectionNotifier? _owner;

        public DeferScope(UnassignedSelectionNotifier owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Dispose is idempotent: a second call finds no owner and does not release the depth
        /// again.
        /// </summary>
        public void Dispose()
        {
            var owner = _owner;
            _owner = null;
            owner?.Release();
        }
    }
}
