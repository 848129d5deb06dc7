using System.Drawing;

namespace SyncGantt.Controls;

/// <summary>
/// selectionList 패널 배치 계산. WinForms 의존이 없게 분리했다.
/// </summary>
public static class SelectionPanelPlacement
{
    /// <summary>앵커(화면 좌표) 옆에 panelSize를 놓는다.</summary>
    /// <remarks>
    /// 오른쪽·아래로 열고, 화면 경계를 넘어가면 그쪽 반대면으로 뒤집은 뒤 작업 영역 안으로 클램프한다.
    /// </remarks>
    public static Point NearAnchor(Point anchor, Size panelSize, Rectangle workingArea, int offset = 12)
    {
        int x = anchor.X + offset;
        int y = anchor.Y + offset;

        // Each axis flips on its own, so the panel can open left and down, right and up, or left
        // and up.
        if (x + panelSize.Width > workingArea.Right)
        {
            x = anchor.X - offset - panelSize.Width;
        }
        if (y + panelSize.Height > workingArea.Bottom)
        {
            y = anchor.Y - offset - panelSize.Height;
        }

        // Clamping runs after the flip. If the panel is wider than the working area, the Max wins
        // and the panel is aligned to the left edge.
        x = Math.Max(workingArea.Left, Math.Min(x, workingArea.Right - panelSize.Width));
        y = Math.Max(workingArea.Top, Math.Min(y, workingArea.Bottom - panelSize.Height));

        return new Point(x, y);
    }
}
