using System;

namespace SyncGantt.Services.Lens;

/// <summary>
/// A timer started by <see cref="ISystemClock.Schedule"/>; Dispose cancels it if it has not fired.
/// </summary>
public interface ITimerHandle : IDisposable
{
}
