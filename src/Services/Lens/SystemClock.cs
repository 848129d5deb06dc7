/*
 * Supplies the current UTC time and one-shot delayed callbacks driven by a WinForms timer, so
 * callbacks run on the message loop's thread. Schedule starts the timer at once. The handle tears
 * the timer down on its first tick before running the callback, and Dispose cancels a timer that
 * has not fired yet.
 */
using System;
using System.Windows.Forms;

namespace SyncGantt.Services.Lens;

/// <summary>
/// Production implementation of <see cref="ISystemClock"/> for the WinForms host:
/// uses <see cref="System.Windows.Forms.Timer"/> (message-loop driven) and
/// <see cref="DateTime.UtcNow"/>.
/// </summary>
public sealed class SystemClock : ISystemClock
{
    public DateTime UtcNow => DateTime.UtcNow;

    public ITimerHandle Schedule(TimeSpan delay, Action callback)
    {
        return new WinFormsTimerHandle(delay, callback);
    }

    private sealed class WinFormsTimerHandle : ITimerHandle, IDisposable
    {
        private System.Windows.Forms.Timer? _timer;
        private readonly Action _callback;

        public WinFormsTimerHandle(TimeSpan delay, Action callback)
        {
            _callback = callback;
            // The interval is clamped to at least 1 ms, so zero, negative or sub-millisecond
            // delays fire on the next tick.
            _timer = new System.Windows.Forms.Timer
            {
                Interval = Math.Max(1, (int)delay.TotalMilliseconds)
            };
            _timer.Tick += OnTick;
            _timer.Start();
        }

        public bool IsPending => _timer?.Enabled == true;

        private void OnTick(object? sender, EventArgs e)
        {
            var timer = _timer;
            if (timer == null) return;
            // Nulling the field first makes the tick one-shot, turns IsPending false and makes a
            // later Dispose a no-op.
            _timer = null;
            timer.Stop();
            timer.Tick -= OnTick;
            timer.Dispose();
            _callback();
        }

        public void Dispose()
        {
            var timer = _timer;
            _timer = null;
            if (timer == null) return;
            timer.Stop();
            timer.Tick -= OnTick;
            timer.Dispose();
        }
    }
}
