using SyncGantt.Controls;
using System.Drawing;
using System.Windows.Forms;

namespace SyncGantt.Models.Events;

/// <summary>
/// 보조 차트 클릭 시 발생.
/// </summary>
public sealed class AuxChartClickedEventArgs : EventArgs
{
    public required AuxChartMode Mode { get; init; }

    public required MouseButtons Button { get; init; }

    public required Point Location { get; init; }

    /// <summary>클릭 위치에 해당하는 시각. 없으면 null이다.</summary>
    public DateTime? ClickedTime { get; init; }
}
