namespace SyncGantt.Models;

/// <summary>How the seams of hidden (collapsed) time are shown: as a gap, or only as background with no header seams.</summary>
public enum HiddenSeamMode
{
    Gap,
    Background,
}
