namespace SyncGantt.Services;

/// <summary>
/// Event args for keyboard command events.
/// </summary>
public class KeyboardCommandEventArgs : EventArgs
{
    /// <summary>
    /// The command being requested.
    /// </summary>
    public KeyboardCommandType Command { get; }

    /// <summary>
    /// Set to true to indicate the command was handled and should not be passed to the default handler.
    /// </summary>
    public bool Handled { get; set; }

    /// <summary>
    /// The command is fixed when the args are created. Only Handled is meant to be changed by
    /// subscribers.
    /// </summary>
    public KeyboardCommandEventArgs(KeyboardCommandType command)
    {
        Command = command;
    }
}

/// <summary>
/// Standalone keyboard handler for Gantt chart interactions.
/// </summary>
public class GanttKeyboardHandler : IGanttKeyboardHandler
{
    /// <summary>
    /// The key is the key code plus exact modifier flags, so Ctrl+Shift+Left matches no default
    /// mapping.
    /// </summary>
    private readonly Dictionary<(Keys key, bool shift, bool ctrl, bool alt), KeyboardCommandType> _keyMappings;

    /// <summary>
    /// Event raised when a keyboard command should be executed.
    /// </summary>
    public event EventHandler<KeyboardCommandEventArgs>? CommandRequested;

    /// <inheritdoc />
    public ICollection<Keys> HostReservedKeys { get; } = new HashSet<Keys>();

    public GanttKeyboardHandler()
    {
        _keyMappings = CreateDefaultKeyMappings();
    }

    private static Dictionary<(Keys key, bool shift, bool ctrl, bool alt), KeyboardCommandType> CreateDefaultKeyMappings()
    {
        return new Dictionary<(Keys key, bool shift, bool ctrl, bool alt), KeyboardCommandType>
        {
            // Intra-row navigation
            [(Keys.Left, false, false, false)] = KeyboardCommandType.SelectPreviousTaskInRow,
            [(Keys.Right, false, false, false)] = KeyboardCommandType.SelectNextTaskInRow,

            // Inter-row navigation
            [(Keys.Up, false, false, false)] = KeyboardCommandType.SelectTaskInRowAbove,
            [(Keys.Down, false, false, false)] = KeyboardCommandType.SelectTaskInRowBelow,

            // Day-by-day movement with arrow keys
            [(Keys.Left, false, true, false)] = KeyboardCommandType.MoveTaskBackwardByDay,
            [(Keys.Right, false, true, false)] = KeyboardCommandType.MoveTaskForwardByDay,

            // Hour-by-hour movement with arrow keys
            [(Keys.Left, true, false, false)] = KeyboardCommandType.MoveTaskBackwardByHour,
            [(Keys.Right, true, false, false)] = KeyboardCommandType.MoveTaskForwardByHour,

            // Minute-by-minute movement with arrow keys
            [(Keys.Left, false, false, true)] = KeyboardCommandType.MoveTaskBackwardByMinute,
            [(Keys.Right, false, false, true)] = KeyboardCommandType.MoveTaskForwardByMinute,

            // Tab cycles dependency-graph neighbours (forward / backward)
            [(Keys.Tab, false, false, false)] = KeyboardCommandType.SelectNextDependencyTask,
            [(Keys.Tab, true, false, false)] = KeyboardCommandType.SelectPreviousDependencyTask,

            // Other commands
            [(Keys.Escape, false, false, false)] = KeyboardCommandType.ClearSelection,
            [(Keys.Delete, false, false, false)] = KeyboardCommandType.DeleteSelectedTask,
            [(Keys.Enter, false, false, false)] = KeyboardCommandType.EditSelectedTask,
            [(Keys.A, false, true, false)] = KeyboardCommandType.SelectAll
        };
    }

    /// <summary>
    /// Handles preview key down and determines if the key should be handled.
    /// </summary>
    public bool HandlePreviewKeyDown(PreviewKeyDownEventArgs e)
    {
        // Returning true for these keys lets Tab and the arrow keys reach KeyDown instead of
        // moving focus. This list is fixed and does not follow changes to the mappings.
        bool isHandledKey = e.KeyCode switch
        {
            Keys.Tab => true,
            Keys.Enter => true,
            Keys.Escape => true,
            Keys.Left => true,
            Keys.Right => true,
            Keys.Up => true,
            Keys.Down => true,
            Keys.Delete => true,
            Keys.A => true,
            _ => false
        };

        return isHandledKey;
    }

    /// <summary>
    /// Handles key down and raises CommandRequested event if a matching command is found.
    /// </summary>
    public bool HandleKeyDown(KeyEventArgs e)
    {
        var key = e.KeyCode;
        var shift = e.Shift;
        var ctrl = e.Control;
        var alt = e.Alt;

        // Try to find exact match
        if (_keyMappings.TryGetValue((key, shift, ctrl, alt), out var command) && command != KeyboardCommandType.None)
        {
            var args = new KeyboardCommandEventArgs(command);
            CommandRequested?.Invoke(this, args);

            // The key is consumed only when a subscriber sets Handled. With no subscriber, it
            // always returns false.
            if (args.Handled)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                return true;
            }
        }

    return false;
}

/// <summary>
/// Sets a custom keyboard mapping for a specific key.
/// </summary>
public void SetKeyMapping(Keys key, bool shift, bool ctrl, bool alt, KeyboardCommandType command)
{
    // This overwrites any existing mapping for the same key and modifier combination.
    _keyMappings[(key, shift, ctrl, alt)] = command;
}

/// <summary>
/// Removes a keyboard mapping.
/// </summary>
public void RemoveKeyMapping(Keys key, bool shift, bool ctrl, bool alt)
{
    _keyMappings.Remove((key, shift, ctrl, alt));
}

/// <summary>
/// Clears all keyboard mappings.
/// </summary>
public void ClearKeyMappings()
{
    _keyMappings.Clear();
}

/// <summary>
/// Resets keyboard mappings to defaults.
/// </summary>
public void ResetToDefaultMappings()
{
    _keyMappings.Clear();
    foreach (var mapping in CreateDefaultKeyMappings())
    {
        // A fresh default dictionary is copied into the existing instance, so references from
        // GetKeyMappings stay valid.
        _keyMappings[mapping.Key] = mapping.Value;
    }
}

/// <summary>
/// Gets all current keyboard mappings.
/// </summary>
public IReadOnlyDictionary<(Keys key, bool shift, bool ctrl, bool alt), KeyboardCommandType> GetKeyMappings() => _keyMappings;
}
