using System.Drawing;
using System.Windows.Forms;

namespace SyncGantt.Models.Events;

/// <summary>
/// 가이드 라인이 클릭될 때 발생.
/// </summary>
public sealed class GuideLineClickedEventArgs : EventArgs
{
    /// <summary>클릭된 가이드 라인.</summary>
    public required GuideLine GuideLine { get; init; }

    /// <summary>클릭된 마우스 버튼.</summary>
    public required MouseButtons Button { get; init; }

    /// <summary>클릭 위치(컨트롤 좌표계).</summary>
    public required Point Location { get; init; }
}
