using System;
using System.Windows.Forms;
using SyncGantt.Models;

namespace SyncGantt.Controls;

/// <summary>
/// Drives <see cref="SplitContainer.SplitterDistance"/> for the Show-in-Gantt panel
/// through three explicit states, then re-derives it from those states after every layout change.
/// Every writer to SplitterDistance should go through <see cref="Apply"/>.
/// </summary>
internal sealed class LeftPanelWidthCoordinator {
    private bool _userDragging;
    private int? _userWidth;
    private double? _explicitRatio;

    /// <summary>Non-null when the next <see cref="Apply"/> should resolve via a fixed ratio. Read-only access for tests.</summary>
    public double? ExplicitRatio => _explicitRatio;

    /// <summary>Non-null when the next <see cref="Apply"/> should resolve via a captured user width. Read-only access for tests.</summary>
    public int? CapturedWidth => _userWidth;

    /// <summary>Flags the next SplitterMoved as user-initiated.</summary>
    public void OnUserDragStart() => _userDragging = true;

    /// <summary>
    /// If a drag is in progress, captures <c>SplitterDistance</c> as the user width and clears
    /// any explicit ratio so future Apply calls derive from this user intent.
    /// </summary>
    public void OnSplitterMoved(SplitContainer main) {
        // Only a move preceded by OnUserDragStart counts as the user's choice; moves caused by
        // Apply or by resizing leave the stored state untouched.
        if (!_userDragging) return;
        // Cleared before any early return, so one drag start never claims a later, unrelated move.
        _userDragging = false;

        var d = main.SplitterDistance;
        // A zero or negative distance is not kept, so the previous width or ratio stays in effect.
        if (d <= 0) return;

        _userWidth = d;
        // The latest user drag and the latest explicit ratio replace each other, so at most one is
        // set at a time.
        _explicitRatio = null;
    }

    /// <summary>
    /// Sets a fixed-ratio intent and clears any captured user width.
    /// The ratio is clamped to <c>[0, 1]</c>.
    /// </summary>
    public void SetExplicitRatio(double ratio) {
        _explicitRatio = Math.Clamp(ratio, 0.0, 1.0);
        _userWidth = null;
    }

    /// <summary>
    /// Resolves and assigns <c>SplitterDistance</c> from current state. Silent no-op if the host
    /// has not been laid out yet (Width &lt;= 0), if no target is resolved, or if the target is rejected by WinForms
    /// (caught <see cref="InvalidOperationException"/>/<see cref="ArgumentOutOfRangeException"/>).
    /// </summary>
    /// <param name="maxLeftWidth">Dynamic upper bound for the left panel width.</param>
    /// <param name="preferredWidth">
    /// Optional width preference for the next layout.
    /// Defaults to 350 px.
    /// </param>
    public void Apply(SplitContainer main, int maxLeftWidth, int? preferredWidth = null) {
        // Before the first layout the width is zero, and nothing could be resolved against it.
        if (main.Width <= 0) return;

        var target = SplitLayoutMath.ResolveLeftPanelDistance(
            _explicitRatio, _userWidth,
            preferredWidth ?? GanttConstants.DefaultLeftPanelWidth, main.Width, main.Panel1MinSize, GanttConstants.LeftPanelDiagramMinWidth,
            main.SplitterWidth, maxLeftWidth);
        // A null result means no target was resolved, and the current distance is left as it is.
        if (target is not { } dist) return;

        try {
            // Setting this raises SplitterMoved, which OnSplitterMoved ignores unless a drag was
            // flagged.
            main.SplitterDistance = dist;
        }
        catch (InvalidOperationException) {
            // SplitContainer not yet sized; ignore.
        }
        catch (ArgumentOutOfRangeException) {
            // Target rejected by WinForms; ignore.
        }
    }
}
