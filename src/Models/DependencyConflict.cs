namespace SyncGantt.Models;

/// <summary>
/// 단일 Finish-Start 의존성 위반.
/// ActualDate: 후행 작업의 현재 시작일.
/// RequiredDate: 후행 작업이 시작해야 할 가장 이른 시각.
/// </summary>
public sealed class DependencyConflict
{
    /// <summary>
    /// The type is non-nullable but has no default, so an object initializer should always set it.
    /// </summary>
    public TaskDependency Link { get; init; }

    public DateTime ActualDate { get; init; }

    public DateTime RequiredDate { get; init; }

    /// <summary>
    /// Positive when the successor starts too early. For example, a required start of 10:00 and an
    /// actual start of 08:00 gives 2 hours.
    /// </summary>
    public TimeSpan ViolationAmount => RequiredDate - ActualDate;

    public string Description { get; init; } = string.Empty;
}

/// <summary>
/// 의존성 위반 집계.
/// </summary>
public sealed class DependencyConflictResult
{
    public IReadOnlyList<DependencyConflict> Conflicts { get; }

    /// <summary>
    /// Conflicts is not null-checked. Passing null makes these members throw.
    /// </summary>
    public bool HasConflicts => Conflicts.Count > 0;

    public int TotalCount => Conflicts.Count;

    public DependencyConflictResult(IReadOnlyList<DependencyConflict> conflicts)
    {
        Conflicts = conflicts;
    }

    /// <summary>
    /// This is a shared instance over an empty array, used as the default event result.
    /// </summary>
    public static readonly DependencyConflictResult Empty = new([]);
}

/// <summary>
/// 의존성 위반 변경 이벤트 인수.
/// </summary>
public class DependencyConflictEventArgs : EventArgs
{
    public DependencyConflictResult Result { get; init; } = DependencyConflictResult.Empty;
}
