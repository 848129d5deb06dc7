using SkiaSharp;

namespace SyncGantt.Controls;

/// <summary>
/// Tracks the rubber-band (marquee) drag state extracted from GanttChartControl.
/// Pure state machine, no WinForms control references.
/// </summary>
internal sealed class RubberBandSelectionHandler
{
    public bool IsActive { get; private set; }
    public int StartX { get; private set; }
    public int StartY { get; private set; }
    public int CurrentX { get; private set; }
    public int CurrentY { get; private set; }
    public Keys StartModifiers { get; private set; }

    // The selection present when the drag began (the "base"), frozen at Start.
    // Frozen so composition never compounds from an already-composed selection.
    // Empty when the base selection was empty or the drag was cancelled.
    public ISet<int> BaseSelectionSnapshot { get; private set; } = EmptySet;

    /// <summary>
    /// A single shared empty set; it is never mutated, so returning it from several places is fine.
    /// </summary>
    private static readonly HashSet<int> EmptySet = new();

    public SKRect SelectionRect
    {
        get
        {
            // Normalised so a drag up or to the left still gives a rectangle with positive width
            // and height.
            var left = Math.Min(StartX, CurrentX);
            var top = Math.Min(StartY, CurrentY);
            var right = Math.Max(StartX, CurrentX);
            var bottom = Math.Max(StartY, CurrentY);
            return new SKRect(left, top, right, bottom);
        }
    }

    public void Start(int x, int y, Keys modifiers, ISet<int> baseSelection)
    {
        IsActive = true;
        StartX = x;
        StartY = y;
        CurrentX = x;
        CurrentY = y;
        StartModifiers = modifiers;
        // Snapshot (not a reference) so later selection mutation cannot alter the base.
        BaseSelectionSnapshot = baseSelection.Count == 0
            ? EmptySet
            : new HashSet<int>(baseSelection);
    }

    public void Update(int x, int y)
    {
        if (!IsActive)
            return;
        CurrentX = x;
        CurrentY = y;
    }

    public bool HasReachedThreshold(int minDistance)
    {
        if (!IsActive)
            return false;
        var dx = Math.Abs(CurrentX - StartX);
        var dy = Math.Abs(CurrentY - StartY);
        // Either axis alone is enough, so a purely horizontal or vertical drag still activates the
        // marquee.
        return dx >= minDistance || dy >= minDistance;
    }

    public void Cancel()
    {
        IsActive = false;
        BaseSelectionSnapshot = EmptySet;
    }

    public static bool KeepsBaseSelectionOnClick(Keys modifiers) =>
        KeepsBaseSelectionOnClick(modifiers, DefaultShortcuts);

    public static bool KeepsBaseSelectionOnClick(Keys modifiers, Models.MouseShortcutSettings shortcuts) =>
        shortcuts.AnyRoleHeld(modifiers);

    private static readonly Models.MouseShortcutSettings DefaultShortcuts = Models.MouseShortcutSettings.CreateDefault();

    public static HashSet<int> ComposeSelection(ISet<int> baseSelection, IEnumerable<int> candidates, Keys modifiers) =>
        ComposeSelection(baseSelection, candidates, modifiers, DefaultShortcuts);

    public static HashSet<int> ComposeSelection(ISet<int> baseSelection, IEnumerable<int> candidates, Keys modifiers, Models.MouseShortcutSettings shortcuts)
    {
        // Reuses the caller's HashSet without copying; the set operations below only read it.
        var candidateSet = candidates as HashSet<int> ?? new HashSet<int>(candidates);

        // Checked in a fixed order: Subtract wins over Toggle, and Toggle wins over Extend when
        // several roles are held.
        if (shortcuts.IsHeld(Models.MouseModifierRole.SubtractSelection, modifiers))
        {
            // Subtract: remove ONLY the indices the marquee intersects
            // (candidates); base indices it doesn't touch stay.
            var result = new HashSet<int>(baseSelection);
            // Example: base {1,2,3} minus candidates {2,4} gives {1,3}.
            result.ExceptWith(candidateSet);
            return result;
        }

        if (shortcuts.IsHeld(Models.MouseModifierRole.ToggleSelection, modifiers))
        {
            // Toggle: XOR — marquee-only candidates added, base∩candidates
            // removed, base-only untouched.
            var result = new HashSet<int>(baseSelection);
            // Example: base {1,2} with candidates {2,3} gives {1,3}.
            result.SymmetricExceptWith(candidateSet);
            return result;
        }

        if (shortcuts.IsHeld(Models.MouseModifierRole.ExtendSelection, modifiers))
        {
            // Add: Base ∪ Candidate.
            var result = new HashSet<int>(baseSelection);
            // Example: base {1} with candidates {2,3} gives {1,2,3}.
            result.UnionWith(candidateSet);
            return result;
        }

        // Plain drag: exactly the candidates.
        return new HashSet<int>(candidateSet);
    }
}
