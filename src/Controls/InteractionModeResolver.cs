using SyncGantt.Models;

namespace SyncGantt.Controls;

/// <summary>
/// Pure single-source-of-truth resolver for the Pager's mode buttons. Enforces the mutual
/// exclusivity of the three mode-button modes — at most one of Panning / LinkCreation / BreakEdit
/// is active at a time. Turning one ON switches the mode to that one (implicitly releasing the
/// others); turning one OFF while it is the active mode returns to the plain <c>Pointer</c>
/// selection mode. No domain space involved: a property-based unit test can drive it directly.
/// </summary>
public static class InteractionModeResolver
{
    /// <summary>
    /// Returns the next mode for the Panning button (<c>on == true</c> when the button was
    /// just pressed and is now ON). If turning off, only releases Panning→Pointer if it is
    /// currently the Panning mode; otherwise leaves the mode untouched.
    /// </summary>
    public static InteractionMode ApplyPanning(InteractionMode current, bool on)
    {
        // Turning off a button that is not the active mode leaves the mode unchanged, so a stale
        // OFF event from another button never cancels the mode that replaced it.
        if (!on)
            return current == InteractionMode.Panning ? InteractionMode.Pointer : current;

        // Turning on returns Panning whatever the current mode is, which is what drops
        // LinkCreation or BreakEdit and keeps the three modes exclusive.
        return InteractionMode.Panning;
    }

    /// <summary>
    /// Returns the next mode for the LinkCreation button (<c>on == true</c> when the button
    /// was just pressed and is now ON). If turning off, only releases LinkCreation→Pointer if it
    /// is currently the LinkCreation mode; otherwise leaves the mode untouched.
    /// </summary>
    public static InteractionMode ApplyLink(InteractionMode current, bool on)
    {
        // As with Panning, OFF only falls back to Pointer when LinkCreation is the active mode.
        if (!on)
            return current == InteractionMode.LinkCreation ? InteractionMode.Pointer : current;

        return InteractionMode.LinkCreation;
    }

    /// <summary>
    /// Returns the next mode for the BreakEdit button (<c>on == true</c> when the button was
    /// just pressed and is now ON). If turning off, only releases BreakEdit→Pointer if it is
    /// currently the BreakEdit mode; otherwise leaves the mode untouched.
    /// </summary>
    public static InteractionMode ApplyBreakEdit(InteractionMode current, bool on)
    {
        // As with Panning, OFF only falls back to Pointer when BreakEdit is the active mode.
        if (!on)
            return current == InteractionMode.BreakEdit ? InteractionMode.Pointer : current;

        return InteractionMode.BreakEdit;
    }
}
