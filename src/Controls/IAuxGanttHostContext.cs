using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Controls;

/// <summary>
/// Shared member surface of the park/unpark and command host contracts: the renderer,
/// viewport scale, task and resource views, calendar services, selection, message and font
/// settings, and the wheel and layout hooks of the auxiliary panes.
/// </summary>
internal interface IAuxGanttHostContext
{
    /// <summary>
    /// Fully qualified because this file does not import SyncGantt.Components.
    /// </summary>
    SyncGantt.Components.GanttChartRenderer Renderer { get; }
    float ScaleFactor { get; }
    IReadOnlyList<Resource> ResourceView { get; }
    IEnumerable<GanttTask> AllTasks { get; }
    List<GanttTask> GetCurrentDisplayTasks();
    IWorkCalendarService CalendarService { get; }
    /// <summary>
    /// Per-resource calendar lookup, alongside the single CalendarService above.
    /// </summary>
    Func<Resource, IWorkCalendarService> ResourceCalendarResolver { get; }
    TaskSelectionService SelectionService { get; }
    AuxGanttMessageSettings Messages { get; }
    GanttFontSettings FontSettings { get; }
    SplitContainer MainSplitContainer { get; }
    void EnsureResourceAllocationsLinked();
    /// <summary>
    /// Aux panes hand wheel input they did not consume back to the host through this.
    /// </summary>
    void ForwardUnhandledWheel(MouseEventArgs e);
    bool IsHostOwnedWheelGesture();
    void RefreshMainLayoutAfterAuxChange();
}
