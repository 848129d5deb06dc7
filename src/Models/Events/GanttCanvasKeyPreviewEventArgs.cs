using System.Windows.Forms;

namespace SyncGantt.Models.Events;

/// <summary>
/// 캔버스가 키를 처리하기 직전에 호스트에게 키 입력을 미리 보여준다.
/// </summary>
public sealed class GanttCanvasKeyPreviewEventArgs : EventArgs
{
    public GanttCanvasKeyPreviewEventArgs(Keys keyData)
    {
        KeyData = keyData;
    }

    public Keys KeyData { get; }

    /// <summary>
    /// Masks off modifier bits to leave only the key itself.
    /// </summary>
    public Keys KeyCode => KeyData & Keys.KeyCode;

    /// <summary>
    /// Each flag is tested on the full KeyData, so Ctrl+Shift+A reports both Control and Shift.
    /// </summary>
    public bool Alt => KeyData.HasFlag(Keys.Alt);

    public bool Control => KeyData.HasFlag(Keys.Control);

    public bool Shift => KeyData.HasFlag(Keys.Shift);

    /// <summary>호스트 핸들러가 true로 두면 캔버스 기본 처리가 중단된다.</summary>
    public bool YieldToHost { get; set; }
}
