using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace SyncGantt.Controls;

/// <summary>
/// The two WinForms DPI members (.NET Framework 4.7) that Mono's WinForms lacks. Under Mono, which has no
/// per-monitor DPI, logical units are device units and the DPI never changes; elsewhere the real members run.
/// Each call to a missing member stays in its own method, so Mono never compiles it.
/// </summary>
internal static class MonoWinForms
{
    internal static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

    public static int LogicalToDeviceUnits(Control control, int value) => IsMono ? value : DeviceUnits(control, value);

    public static void OnDpiChangedAfterParent(Control control, EventHandler handler)
    {
        if (!IsMono) HookDpiChanged(control, handler);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static int DeviceUnits(Control control, int value) => control.LogicalToDeviceUnits(value);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void HookDpiChanged(Control control, EventHandler handler)
    {
        control.DpiChangedAfterParent -= handler;
        control.DpiChangedAfterParent += handler;
    }
}
