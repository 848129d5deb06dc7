namespace SyncGantt.Services;

/// <summary>What the resource row tooltip does on a hover change.</summary>
public enum ResourceTooltipAction
{
    Keep,
    Show,
    Hide,
}
