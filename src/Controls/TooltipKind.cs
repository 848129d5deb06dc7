namespace SyncGantt.Controls;

internal enum TooltipKind
{
    /// <summary>
    /// None is value 0, so an unset tooltip shows nothing.
    /// </summary>
    None,
    HiddenGap,
    DependencyViolation,
    Task,
    GuideLine,
}
