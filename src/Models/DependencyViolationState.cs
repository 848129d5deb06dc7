namespace SyncGantt.Models;

/// <summary>An externally judged violation state of the link between two tasks.</summary>
public sealed class DependencyViolationState
{
    public int PredecessorId { get; set; }
    public int SuccessorId { get; set; }
    public bool IsViolated { get; set; }
}
