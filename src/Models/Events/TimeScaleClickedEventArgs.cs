using System.Drawing;
using System.Windows.Forms;

namespace SyncGantt.Models.Events;

/// <summary>
/// 타임스케일 헤더가 클릭되었을 때 발생하는 EventArgs.
/// </summary>
public sealed class TimeScaleClickedEventArgs : EventArgs
{
    /// <summary>
    /// 클릭 좌표(X)에 해당하는 시각.
    /// </summary>
    public required DateTime ClickedTime { get; init; }

    /// <summary>
    /// ClickedTime is the time under the click's X position.
    /// </summary>
    public required MouseButtons Button { get; init; }

    /// <summary>클릭 위치(컨트롤 좌표계).</summary>
    public required Point Location { get; init; }
}
