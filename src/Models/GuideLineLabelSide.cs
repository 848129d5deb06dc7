namespace SyncGantt.Models;

/// <summary>Side of the guide line on which its label is drawn.</summary>
public enum GuideLineLabelSide
{
    /// <summary>
    /// Right is value 0, so an unset side puts the label after the line.
    /// </summary>
    Right,
    Left,
}
