using System;
using System.Collections.Generic;
using System.Linq;
using SyncGantt.Models;
using SyncGantt.Services;

namespace SyncGantt.Controls;

/// <summary>Resolves and applies the current Movable resource highlight channel.</summary>
/// <remarks>
/// Channel precedence is drag > pin > selection. In particular selection changes while pinned or dragging do
/// not replace the current highlight or recompute the pinned tasks.
/// </remarks>
internal sealed class MovableResourceHighlightCoordinator
{
    private readonly Func<int, ISet<int>?> _resolveByTaskId;
    private readonly Func<int, bool> _taskExists;
    private readonly Func<IEnumerable<ISet<int>?>> _resolveSelection;
    private readonly Action<ISet<int>?, bool> _applyGridIndicator;
    private readonly Action _requestRepaint;

    private ISet<int>? _dragIds;
    private ISet<int>? _pinIds;
    private ISet<int>? _selectionIds;

    // Defaults are replaced by ApplySettings; keep non-null for earlier channel handlers in constructor wiring.
    private MovableResourceHighlightSettings _settings = MovableResourceHighlightSettings.Default;
    /// <summary>
    /// Task ids behind the current pin, kept so RefreshPin can recompute the set or drop the pin
    /// once a task disappears.
    /// </summary>
    private int[] _pinnedTaskIds = [];
    /// <summary>
    /// Starts stale so the first SelectionIds read resolves the selection instead of returning the
    /// unset null.
    /// </summary>
    private bool _selectionStale = true;

    public MovableResourceHighlightCoordinator(
        Func<int, ISet<int>?> resolveByTaskId,
        Func<int, bool> taskExists,
        Func<IEnumerable<ISet<int>?>> resolveSelection,
        Action<ISet<int>?, bool> applyGridIndicator,
        Action requestRepaint)
    {
        _resolveByTaskId = resolveByTaskId;
        _taskExists = taskExists;
        _resolveSelection = resolveSelection;
        _applyGridIndicator = applyGridIndicator;
        _requestRepaint = requestRepaint;
    }

    public MovableResourceHighlightSettings Settings => _settings;

    /// <summary>Movable set for the chart resource column / resource cards (drag > pin, else nothing).</summary>
    public ISet<int>? ActiveResourceIds
    {
        get
        {
            if (!_settings.Enabled)
                return null;
            if (_dragIds != null)
                return _settings.ShowWhileDragging ? _dragIds : null;
            return _settings.ShowWhilePinned ? _pinIds : null;
        }
    }

    public bool TintNonMovableRows =>
        _dragIds != null ? _settings.TintNonMovableRowsWhileDragging : _settings.TintNonMovableRowsWhilePinned;

    /// <summary>Movable set for the grid indicator, which extends selection-only marking to drag and pin.</summary>
    public ISet<int>? GridResourceIds
    {
        get
        {
            if (!_settings.Enabled)
                return null;
            if (_dragIds != null || _pinIds != null)
                return ActiveResourceIds;
            return _settings.ShowInGridWhileSelected ? SelectionIds : null;
        }
    }

    public bool GridTintNonMovableRows =>
        _dragIds == null && _pinIds == null
            ? _settings.TintNonMovableRowsWhileSelected
            : TintNonMovableRows;

    /// <summary>True while a persisted pin owns the highlight, so selection changes must not repaint it.</summary>
    public bool IsPinActive => _pinIds != null;

    public void ApplySettings(MovableResourceHighlightSettings? settings)
    {
        // Cloned so that the Enabled setter, which writes into _settings, never changes the
        // caller's instance.
        _settings = settings?.Clone() ?? MovableResourceHighlightSettings.Default;
        // The combine mode may have changed, so the cached selection set has to be recombined on
        // the next read.
        _selectionStale = true;
        SyncSurfaces();
    }

    /// <summary>Switches markers on or off without changing selection, pin, channel precedence, or persisted settings.</summary>
    public bool Enabled
    {
        get => _settings.Enabled;
        set
        {
            if (_settings.Enabled == value)
                return;
            // Only this flag changes; drag, pin and selection state stay, so turning markers back
            // on restores the same channel.
            _settings.Enabled = value;
            SyncSurfaces();
        }
    }

    public void BeginDrag(ISet<int>? movableIds)
    {
        // Compared by reference, so passing an equal set that is a different instance still
        // resyncs the surfaces.
        if (ReferenceEquals(_dragIds, movableIds))
            return;
        _dragIds = movableIds;
        SyncSurfaces();
    }

    public void EndDrag()
    {
        if (_dragIds == null)
            return;
        _dragIds = null;
        SyncSurfaces();
    }

    public bool Pin(IReadOnlyCollection<int>? taskIds)
    {
        if (taskIds == null || taskIds.Count == 0)
        {
            ClearPin();
            return false;
        }

        // Duplicates are removed before combining, so one task listed twice is resolved only once.
        int[] distinctTaskIds = taskIds.Distinct().ToArray();
        ISet<int>? combined = MovableResourceSetCombiner.Combine(
            distinctTaskIds.Select(_resolveByTaskId),
            _settings.MultiTaskCombineMode);
        // When nothing combines, the call returns false and leaves any earlier pin in place.
        if (combined == null)
            return false;

        _pinnedTaskIds = distinctTaskIds;
        _pinIds = combined;
        SyncSurfaces();
        // May be false while the pin is still stored, when markers are disabled or ShowWhilePinned
        // is off.
        return ActiveResourceIds != null;
    }

    public void ClearPin()
    {
        if (_pinIds == null)
            return;
        _pinIds = null;
        _pinnedTaskIds = [];
        SyncSurfaces();
    }

    /// <summary>Recomputes the pin from current task data and clears it when any pinned task no longer exists.</summary>
    public void RefreshPin()
    {
        if (_pinIds == null)
            return;

        foreach (int id in _pinnedTaskIds)
        {
            // A single missing task drops the whole pin rather than pinning the tasks that are
            // left.
            if (!_taskExists(id))
            {
                ClearPin();
                return;
            }
        }

        ISet<int>? combined = MovableResourceSetCombiner.Combine(
            _pinnedTaskIds.Select(_resolveByTaskId),
            _settings.MultiTaskCombineMode);
        if (combined == null)
        {
            ClearPin();
            return;
        }

        _pinIds = combined;
        SyncSurfaces();
    }

    public void OnSelectionChanged()
    {
        // Marked stale even while hidden, so the set is recomputed once drag or pin ends and
        // selection shows again.
        _selectionStale = true;
        if (IsSelectionChannelShown)
            ApplyGridIndicator();
    }

    public void OnDataChanged()
    {
        _selectionStale = true;
        // With a pin active, only the pin is refreshed; the grid keeps the pin's set instead of
        // the selection's.
        if (_pinIds != null)
        {
            RefreshPin();
            return;
        }
        if (IsSelectionChannelShown)
            ApplyGridIndicator();
    }

    private bool IsSelectionChannelShown =>
        _settings.Enabled && _settings.ShowInGridWhileSelected && _dragIds == null && _pinIds == null;

    private ISet<int>? SelectionIds
    {
        get
        {
            if (_selectionStale)
            {
                // Resolved lazily and cached until selection, data or settings change, so repeated
                // grid reads do not recombine.
                _selectionIds = MovableResourceSetCombiner.Combine(_resolveSelection(), _settings.MultiTaskCombineMode);
                _selectionStale = false;
            }
            return _selectionIds;
        }
    }

    private void ApplyGridIndicator()
        => _applyGridIndicator(GridResourceIds, GridTintNonMovableRows);

    private void SyncSurfaces()
    {
        // Non-grid surfaces (chart, resource cards, dependency canvas) read the shared state lazily during repaint.
        ApplyGridIndicator();
        _requestRepaint();
    }
}
