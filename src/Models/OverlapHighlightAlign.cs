namespace SyncGantt.Models;

/// <summary>Vertical alignment of the overlap highlight within a row.</summary>
public enum OverlapHighlightAlign
{
    Top,
    Center,
    Bottom,
}
