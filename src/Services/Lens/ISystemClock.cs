using System;

namespace SyncGantt.Services.Lens;

/// <summary>
/// The one-shot timers the lens preview waits on, so that tests can drive time.
/// </summary>
public interface ISystemClock
{
    /// <summary>
    /// Runs <paramref name="callback"/> once after <paramref name="delay"/>; disposing the handle
    /// cancels it.
    /// </summary>
    ITimerHandle Schedule(TimeSpan delay, Action callback);
}
