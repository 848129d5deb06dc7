using SyncGantt.Models.Events;

namespace SyncGantt.Controls;

/// <summary>
/// 캘린더 변경 이벤트를 묶음 조작 중에는 모았다가, 마지막 스코프가 닫힐 때 한 번에 넘기는 내부 도우미.
/// 열린 스코프가 없으면 변경마다 즉시 넘긴다.
///
/// Begin이 돌려준 핸들을 dispose할 때까지 보류한다. 스코프가 중첩되면 가장 바깥 스코프가 닫힐 때 비운다.
/// </summary>
internal sealed class CalendarChangeBatch
{
    private readonly Action<bool, IReadOnlyList<CalendarChangedEventArgs>> _flush;
    private readonly List<CalendarChangedEventArgs> _pending = new List<CalendarChangedEventArgs>();
    private bool _remeasurePending;
    private int _depth;

    public CalendarChangeBatch(Action<bool, IReadOnlyList<CalendarChangedEventArgs>> flush)
    {
        _flush = flush;
    }

    /// <summary>변경 이벤트 하나를 보고한다. 열린 스코프가 없으면 즉시, 있으면 보류했다가 비울 때 한 번에 넘긴다.</summary>
    public void Commit(CalendarChangedEventArgs change, bool remeasureTimeline)
    {
        if (_depth == 0)
        {
            // With no open scope each change is delivered alone, carrying its own remeasure flag.
            _flush(remeasureTimeline, new[] { change });
            return;
        }

        _pending.Add(change);
        // Remeasure is OR-ed so the batch remeasures if any single change asked for it.
        _remeasurePending |= remeasureTimeline;
    }

    /// <summary>묶음 조작을 시작한다. 바깥 스코프까지 모두 닫히면 누적된 이벤트를 한 번에 넘긴다.</summary>
    public IDisposable Begin()
    {
        _depth++;
        return new Scope(this);
    }

    private void End()
    {
        _depth--;
        // Closing a scope with nothing pending raises no flush.
        if (_depth > 0 || _pending.Count == 0)
            return;

        // The batch is copied and the state reset before the callback, so a Commit or Begin made
        // from inside _flush starts a fresh batch.
        CalendarChangedEventArgs[] batch = _pending.ToArray();
        bool remeasure = _remeasurePending;
        _pending.Clear();
        _remeasurePending = false;
        _flush(remeasure, batch);
    }

    private sealed class Scope : IDisposable
    {
        private CalendarChangeBatch? _owner;

        public Scope(CalendarChangeBatch owner)
        {
            _owner = owner;
        }

        public void Dispose()
        {
            // The owner reference is cleared first so a second Dispose does not decrement the
            // depth again.
            CalendarChangeBatch? owner = _owner;
            _owner = null;
            owner?.End();
        }
    }
}
