namespace SyncGantt.Models;

/// <summary>The line end carrying the arrowhead: route end (target), route start (source), or the midpoint of the routed line.</summary>
public enum ArrowPosition
{
    /// <summary>
    /// End is value 0 and the default placement.
    /// </summary>
    End,
    Start,
    Middle,
}
