/*
 * Maps modifier-key combinations to mouse-wheel actions, alongside a tilt-wheel toggle. Bind and
 * Resolve both mask their input to Keys.Modifiers, so a combination that also carries an ordinary
 * key still finds the same entry. Binding WheelAction.None removes the entry, and an unbound
 * combination resolves to None. The two factory presets differ in which modifiers drive time zoom,
 * scale zoom and horizontal scroll.
 */
using System.Windows.Forms;
namespace SyncGantt.Models;
public sealed class WheelShortcutSettings
{
    private readonly Dictionary<Keys, WheelAction> _bindings = new();
    public bool TiltWheelEnabled { get; set; } = true;
    public static WheelShortcutSettings CreateDefault() => new WheelShortcutSettings()
        .Bind(Keys.None, WheelAction.VerticalScroll).Bind(Keys.Control, WheelAction.TimeZoom)
        .Bind(Keys.Shift, WheelAction.HorizontalScroll).Bind(Keys.Control | Keys.Shift, WheelAction.ScaleZoom);
    public static WheelShortcutSettings CreateSmartGanttCompatible() => new WheelShortcutSettings()
        .Bind(Keys.None, WheelAction.VerticalScroll).Bind(Keys.Shift, WheelAction.TimeZoom)
        .Bind(Keys.Control, WheelAction.ScaleZoom).Bind(Keys.Control | Keys.Shift, WheelAction.HorizontalScroll);
    public IReadOnlyDictionary<Keys, WheelAction> Bindings => _bindings;
    public WheelShortcutSettings Bind(Keys modifiers, WheelAction action)
    {
        var key = Normalize(modifiers);
        if (action == WheelAction.None) _bindings.Remove(key);
        else _bindings[key] = action;
        return this;
    }
    public WheelAction Resolve(Keys activeModifiers) => _bindings.TryGetValue(Normalize(activeModifiers), out var value) ? value : WheelAction.None;
    /// <summary>
    /// Returns the first match in dictionary enumeration order, so if several combinations map to
    /// one action, which one comes back depends on that order.
    /// </summary>
    public Keys? FindModifiersFor(WheelAction action) { foreach (var (keys, mapped) in _bindings) if (mapped == action) return keys; return null; }
    /// <summary>
    /// Copies the entries into the new instance's own dictionary, so a later Bind on either object
    /// leaves the other unchanged.
    /// </summary>
    public WheelShortcutSettings Clone() { var value = new WheelShortcutSettings { TiltWheelEnabled = TiltWheelEnabled }; foreach (var (keys, mapped) in _bindings) value._bindings[keys] = mapped; return value; }
    private static Keys Normalize(Keys keys) => keys & Keys.Modifiers;
}
