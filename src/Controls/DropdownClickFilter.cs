/*
 * Closes an inline dropdown panel when a left mouse button press lands outside it or any of its
 * visible descendants, by watching every message in the application's message loop. The filter
 * also closes the panel when the control is null, has no parent, is disposed, or hit-testing
 * throws. In each closing case it removes itself from the message loop before invoking the close
 * action, and it never consumes a message.
 */
using System;
using System.Windows.Forms;

namespace SyncGantt.Controls
{
    /// <summary>
    /// Click-outside-closes filter for an inline dropdown panel.
    /// Because the panel is inline (not a <see cref="ToolStripDropDown"/>), Windows.Forms focus
    /// machinery does not auto-close it, so we close it ourselves when the user clicks outside
    /// the panel. The filter removes itself when it closes the panel.
    /// </summary>
    public class DropdownClickFilter : IMessageFilter
    {
        private readonly Control _dropdownControl;
        private readonly Action _closeAction;

        public DropdownClickFilter(Control dropdownControl, Action closeAction)
        {
            _dropdownControl = dropdownControl;
            _closeAction = closeAction;
        }

        /// <summary>
        /// Every path returns false, so the click still reaches its target window; the filter only
        /// observes.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            const int WM_LBUTTONDOWN = 0x0201;

            if (m.Msg == WM_LBUTTONDOWN)
            {
                // A detached or disposed panel cannot be hit-tested, so it is treated as a click
                // outside.
                if (_dropdownControl == null || _dropdownControl.Parent == null || _dropdownControl.IsDisposed)
                {
                    Application.RemoveMessageFilter(this);
                    _closeAction?.Invoke();
                    return false;
                }

                try
                {
                    // Control.MousePosition is already in screen coordinates, which matches the
                    // screen rectangles built in IsPointInsideControl.
                    var clickPoint = Control.MousePosition;

                    if (!IsClickInsideDropdown(clickPoint))
                    {
                        Application.RemoveMessageFilter(this);
                        _closeAction?.Invoke();
                        return false;
                    }
                }
                catch (Exception)
                {
                    Application.RemoveMessageFilter(this);
                    _closeAction?.Invoke();
                    return false;
                }
            }
            return false;
        }

        private bool IsClickInsideDropdown(System.Drawing.Point clickPoint)
        {
            return IsPointInsideControl(_dropdownControl, clickPoint);
        }

        /// <summary>
        /// The point counts as inside when it falls in this control's screen rectangle or,
        /// recursively, in any child's. A hidden or disposed control and all its children never
        /// count.
        /// </summary>
        private bool IsPointInsideControl(Control control, System.Drawing.Point screenPoint)
        {
            if (control == null || control.IsDisposed || !control.Visible)
                return false;

            try
            {
                System.Drawing.Rectangle screenBounds;
                // Location is relative to the parent, so the parent converts it to screen space;
                // without a parent, Location is used unchanged.
                if (control.Parent != null)
                {
                    screenBounds = new System.Drawing.Rectangle(
                        control.Parent.PointToScreen(control.Location),
                        control.Size);
                }
                else
                {
                    screenBounds = new System.Drawing.Rectangle(control.Location, control.Size);
                }

                if (screenBounds.Contains(screenPoint))
                    return true;

                foreach (Control child in control.Controls)
                {
                    if (IsPointInsideControl(child, screenPoint))
                        return true;
                }
            }
            catch
            {
                // Any failure while measuring counts as a click outside, which closes the panel.
                return false;
            }

            return false;
        }
    }
}
