namespace SyncGantt.Services.Lens;

/// <summary>Why the lens preview closed.</summary>
public enum LensCloseReason
{
    Esc,
    ExternalClick,
    ModalOpened,
    SettingsChanged,
    ViewChanged,
    Timeout,
}
