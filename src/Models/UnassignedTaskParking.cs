/*
 * Keeps the list of parked tasks together with an enabled flag, and raises Changed after every
 * actual mutation. Only code inside the assembly can add, remove or clear entries. Public callers
 * read through Parked, Contains and Find, which scan the list linearly by Task.Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SyncGantt.Models;

public sealed class UnassignedTaskParking
{
    /// <summary>
    /// The BindingList is exposed only as IReadOnlyList, so outside code can read the entries but
    /// cannot modify them.
    /// </summary>
    private readonly BindingList<ParkedTask> _parked = new();
    private bool _isEnabled;

    public IReadOnlyList<ParkedTask> Parked => _parked;
    public int Count => _parked.Count;

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            // Assigning the current value again raises no Changed event.
            if (_isEnabled == value)
            {
                return;
            }

            _isEnabled = value;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler? Changed;

    internal void AddInternal(ParkedTask parked)
    {
        // No duplicate check is made, so if two entries share a Task.Id, lookups and removal act
        // on the first one.
        _parked.Add(parked);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    internal bool RemoveInternal(int taskId)
    {
        for (var index = 0; index < _parked.Count; index++)
        {
            if (_parked[index].Task.Id != taskId)
                continue;

            _parked.RemoveAt(index);
            Changed?.Invoke(this, EventArgs.Empty);
            return true;
        }

        return false;
    }

    internal void ClearInternal()
    {
        // Clearing an already empty list raises no event.
        if (_parked.Count == 0)
        {
            return;
        }
        _parked.Clear();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public bool Contains(int taskId)
    {
        for (var index = 0; index < _parked.Count; index++)
        {
            if (_parked[index].Task.Id == taskId)
                return true;
        }

        return false;
    }

    public ParkedTask? Find(int taskId)
    {
        for (var index = 0; index < _parked.Count; index++)
        {
            if (_parked[index].Task.Id == taskId)
                return _parked[index];
        }

        return null;
    }
}
