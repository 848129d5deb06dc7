using System.Windows.Forms;
using SyncGantt.Controls;
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Controls;

/// <summary>
/// What a direct gesture on a calendar break band does: create a new break, or move / resize
/// an existing one.
/// </summary>
internal enum BreakGestureKind
{
    /// <summary>
    /// None is value 0, so an unset gesture does nothing.
    /// </summary>
    None,
    Create,
    Move,
    ResizeStart,
    ResizeEnd,
}
