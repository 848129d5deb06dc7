namespace SyncGantt.Services;

/// <summary>
/// Pure route validation for pool drag-and-drop operations.
/// Determines whether a drop is a valid park, unpark, or no-op
/// based on source (fromMain) and target (overMain/overUnassigned) zones.
/// </summary>
internal static class DragDropRouteValidator
{
    /// <summary>
    /// Determines the action to take when a drag drop event occurs.
    /// </summary>
    internal enum DropAction
    {
        /// <summary>Invalid or no-op — do not show drop indicator and do nothing on drop.</summary>
        None,
        /// <summary>Move task to unassigned pool (park).</summary>
        Park,
        /// <summary>Move task to main tasks (unpark).</summary>
        Unpark
    }

    /// <summary>
    /// Returns true if the cursor is over a valid drop target for the given drag context.
    /// </summary>
    internal static bool IsValidDropTarget(bool fromMain, bool overMain, bool overUnassigned)
    {
        return ResolveDropAction(fromMain, overMain, overUnassigned) != DropAction.None;
    }

    /// <summary>
    /// Resolves the drop action for the given context.
    /// Park: from main zone and over unassigned zone.
    /// Unpark: from unassigned zone and over main zone.
    /// Same-zone and void drops return None.
    /// </summary>
    internal static DropAction ResolveDropAction(bool fromMain, bool overMain, bool overUnassigned)
    {
        // Park needs a main-zone source over the unassigned zone. A main-zone source over the main
        // zone gives None.
        if (fromMain && overUnassigned) return DropAction.Park;
        // Unpark needs a source outside the main zone over the main zone. overUnassigned is not
        // read here, so it has no effect on this case.
        if (!fromMain && overMain) return DropAction.Unpark;
        return DropAction.None;
    }
}
