using SyncGantt.Models;

namespace SyncGantt.Services;

/// <summary>
/// 호스트가 사용자 지정 의존성 위반 판정을 `DependencyViolationEvaluationMode`로 선택하도록 합니다. 기본값인
/// <see cref="DependencyViolationEvaluationMode.Auto"/>, <see cref="Resolver"/> 델리게이트, 또는 외부에 따라
/// <see cref="Describe">위반 설명</see>과 <see cref="Refresh">재계산 흐름</see>이 결정됩니다.
/// </summary>
public sealed class DependencyViolationCoordinator
{
    private readonly IDependencyService _dependencyService;
    private Func<DependencyViolationContext, bool>? _resolver;
    private DelegateDependencyViolationEvaluator? _resolverEvaluator;

    public DependencyViolationCoordinator(IDependencyService dependencyService)
    {
        _dependencyService = dependencyService
                          ?? throw new ArgumentNullException(nameof(dependencyService));
    }

    /// <summary>
    /// BuiltIn is the enum's default value only if it is defined first; only External disables
    /// local evaluation.
    /// </summary>
    public DependencyViolationEvaluationMode EvaluationMode { get; set; }

    /// <summary>
    /// <see cref="DependencyViolationEvaluationMode.Auto"/> 규칙보다 우선하는 호스트 판정 델리게이트입니다.
    /// </summary>
    public Func<DependencyViolationContext, bool>? Resolver
    {
        get => _resolver;
        set
        {
            _resolver = value;
            // The wrapper is built once here so Refresh does not allocate it on every call.
            _resolverEvaluator = value == null ? null : new DelegateDependencyViolationEvaluator(value);
        }
    }

    /// <summary>
    /// 로컬 판정을 계산합니다. 판정을 외부(<see cref="DependencyViolationEvaluationMode.External"/> 모드)에서
    /// 관리할 때는 아무 것도 계산하지 않고 <see langword="false"/>를 반환합니다.
    /// </summary>
    public bool Refresh(IList<GanttTask> tasks)
    {
        // In External mode this is null and IsViolated keeps whatever ApplyViolationStates last
        // wrote.
        var evaluator = ActiveEvaluator;
        if (evaluator == null)
            return false;

        _dependencyService.UpdateConflictStates(tasks, evaluator);
        return true;
    }

    /// <summary>
    /// <see cref="Refresh">재계산</see>한 뒤 모인 목록을 반환합니다. `External` 모드에서는 `IsViolated`를
    /// 건드리지 않고 그대로 모읍니다.
    /// </summary>
    public DependencyConflictResult Detect(IList<GanttTask> tasks)
    {
        Refresh(tasks);
        return Collect(tasks);
    }

    /// <summary>
    /// 이미 평가된 의존성 상태(`TaskDependency.IsViolated`)를 모읍니다.
    /// </summary>
    public DependencyConflictResult Collect(IList<GanttTask> tasks)
    {
        return _dependencyService.CollectConflicts(tasks, Describe);
    }

    /// <summary>
    /// 위반 설명 문구를 반환합니다. 기본 규칙을 사용할 때는 상세 문구를, <c>External</c> 모드이거나
    /// <see cref="Resolver"/>가 설정된 경우에는 정형화된 문구를 사용합니다.
    /// </summary>
    public string Describe(TaskDependency link, GanttTask predecessor, GanttTask successor)
    {
        // A Resolver can disagree with the built-in dates, so the detailed gap text could
        // contradict the verdict.
        if (!UsesBuiltInRule)
            return DependencyViolationDescriber.DescribeExternal(link);

        return DependencyViolationDescriber.Describe(link, predecessor, successor);
    }

    /// <summary>
    /// 선행/후행 Task 중 하나라도 없으면 정형화된 문구를 쓰고, 그렇지 않으면 <see cref="Describe"/>의 결과를
    /// 반환합니다.
    /// </summary>
    public string DescribeForTooltip(TaskDependency link, GanttTask? predecessor, GanttTask? successor)
    {
        // Missing tasks means no dates can be computed, so only the link type is shown.
        if (predecessor == null || successor == null)
            return $"{link.Type} 의존성 위반";

        return Describe(link, predecessor, successor);
    }

    private IDependencyViolationEvaluator? ActiveEvaluator
    {
        get
        {
            if (EvaluationMode == DependencyViolationEvaluationMode.External)
                return null; // 외부가 판정: `IsViolated`는 마지막 적용 상태 값을 유지합니다.

            return (IDependencyViolationEvaluator?)_resolverEvaluator ?? LagConstraintViolationEvaluator.Instance;
        }
    }

    /// <summary>
    /// 문구는 기본 규칙(<see cref="DependencyViolationDescriber"/>)을 따릅니다. <see cref="Resolver"/>는 판정만
    /// 대체하므로 위반 여부와 문구가 서로 어긋날 수 있어, `BuiltIn` 모드가 아니거나 `Resolver`가 설정된
    /// 경우에는 상세 문구를 쓰지 않고 정형화된 문구를 사용합니다.
    /// </summary>
    private bool UsesBuiltInRule => EvaluationMode == DependencyViolationEvaluationMode.Auto && _resolverEvaluator == null;
}
