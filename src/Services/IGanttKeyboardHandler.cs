namespace SyncGantt.Services;

/// <summary>
/// Maps key presses to <see cref="KeyboardCommandType"/> commands.
/// </summary>
public interface IGanttKeyboardHandler
{
    /// <summary>
    /// Keys the host handles itself; the handler raises no command for them.
    /// </summary>
    ICollection<Keys> HostReservedKeys { get; }
}
