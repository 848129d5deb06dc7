/*
 * Finds the part of a control's client area that is visible on screen by clipping it, in screen
 * coordinates, against each ancestor's client area, returning null when the control cannot be
 * measured.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SyncGantt.Controls;

/// <summary>컨트롤의 화면 영역을 부모 컨트롤들의 클라이언트 영역으로 잘라 돌려주는 도우미다.</summary>
internal static class ControlVisibleBounds
{
    public static Rectangle? TryGetVisibleScreenBounds(Control control)
    {
        if (control is null || control.IsDisposed || !control.IsHandleCreated ||
            !control.Visible)
            return null;

        Rectangle bounds = control.RectangleToScreen(control.ClientRectangle);
        for (Control? parent = control.Parent; parent is not null; parent = parent.Parent)
        {
            // A disposed or handle-less ancestor stops the clipping, and the bounds clipped so far
            // are returned.
            if (parent.IsDisposed || !parent.IsHandleCreated)
                break;

            bounds = Rectangle.Intersect(
                bounds,
                parent.RectangleToScreen(parent.ClientRectangle));
            // A fully clipped control gives Rectangle.Empty rather than null, so callers can tell
            // hidden from unmeasurable.
            if (bounds.IsEmpty)
                return Rectangle.Empty;
        }

        return bounds;
    }
}
