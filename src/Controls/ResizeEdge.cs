using System.Windows.Forms;
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Controls;

/// <summary>
/// Which horizontal edge a task-bar resize gesture grabbed.
/// </summary>
public enum ResizeEdge
{
    /// <summary>
    /// None is value 0, meaning no edge was grabbed.
    /// </summary>
    None,
    Left,
    Right,
}
