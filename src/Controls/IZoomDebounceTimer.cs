using System;
using System.Windows.Forms;
using SkiaSharp;
using SyncGantt.Services;
using SyncGantt.Models.Units;

namespace SyncGantt.Controls;

/// <summary>
/// 줌 말미 재빌드를 디바운스하는 타이머. Restart로 대기를 다시 시작하고, Stop으로 대기를 취소하며,
/// 대기가 끝나면 Elapsed를 한 번 발생시킨다.
/// </summary>
internal interface IZoomDebounceTimer : IDisposable
{
    /// <summary>
    /// True while a wait started by Restart is running.
    /// </summary>
    bool IsPending { get; }

    void Restart();

    void Stop();

    event Action Elapsed;
}
