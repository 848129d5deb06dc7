namespace SyncGantt.Services;

/// <summary>
/// Maps key presses to <see cref="KeyboardCommandType"/> commands.
/// </summary>
public interface IGanttKeyboardHandler
{
    /// <summary>
    /// Raised when a key press maps to a command.
    /// </summary>
    event EventHandler<KeyboardCommandEventArgs>? CommandRequested;

    /// <summary>
    /// Keys the host handles itself; the handler raises no command for them.
    /// </summary>
    ICollection<Keys> HostReservedKeys { get; }

    bool HandlePreviewKeyDown(PreviewKeyDownEventArgs e);

    bool HandleKeyDown(KeyEventArgs e);
}
