namespace SyncGantt.Services.Lens;

/// <summary>State of the lens preview popup.</summary>
public enum LensPreviewState
{
    Idle,
    Pending,
    Visible,
    Hidden,
}
