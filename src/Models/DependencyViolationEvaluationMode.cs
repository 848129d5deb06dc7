namespace SyncGantt.Models;

public enum DependencyViolationEvaluationMode
{
    /// <summary>
    /// Auto is value 0 and the default evaluation mode.
    /// </summary>
    Auto,
    External
}
